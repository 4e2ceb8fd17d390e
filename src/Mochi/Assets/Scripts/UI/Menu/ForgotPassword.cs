/*
 * Picks which password-recovery panel shows at start: the reset-request panel unless both
 * recover_email and recover_code are stored in PlayerPrefs, then the change-password panel.
 * NewPassword switches panels back through the static instance.
 */
using UnityEngine;

public class ForgotPassword : MonoBehaviour
{
    public GameObject resetPassword;
    public GameObject changePassword;

    public static ForgotPassword instance;
    
    private void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        if (string.IsNullOrEmpty(PlayerPrefs.GetString("recover_email", null)) || string.IsNullOrEmpty(PlayerPrefs.GetString("recover_code", null)))
        {
            resetPassword.SetActive(true);
            changePassword.SetActive(false);
        }

        else
        {
            resetPassword.SetActive(false);
            changePassword.SetActive(true);
        }
    }


}
