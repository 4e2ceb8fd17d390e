/*
 * Shows a short message that hides itself after three seconds. Instance loads the "Toast" prefab
 * from Resources the first time it is used and keeps it across scene loads. Show returns the
 * toast, so a position call can follow, for example Toast.Instance.Show(msg).Top().
 */
using ArabicSupport;
using DG.Tweening;
using UnityEngine;

public class Toast : MonoBehaviour
{
    private static Toast _instance;

    public TMPro.TextMeshPro textMeshPro;

    public static Toast Instance
    {
        get
        {

            if (_instance == null)
            {
                GameObject prefab = (GameObject)Instantiate(Resources.Load("Toast"));
                _instance = prefab.GetComponent<Toast>();
                DontDestroyOnLoad(prefab);
            }
            return _instance;
        }
    }

    /// <summary>
    /// The text is localized unless skipLocalization is true.
    /// </summary>
    public Toast Show(string message, bool skipLocalization = false)
    {
        textMeshPro.text = skipLocalization ? message : KUtil.Localize(message);
        return Show();
    }

    [ContextMenu("Show The Toast")]
    public Toast Show()
    {
        gameObject.SetActive(true);
        // Cancelling a pending Hide first means each Show restarts the full three seconds.
        CancelInvoke("Hide");
        Invoke("Hide", 3f);
        return this;
    }

    private void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Center, Top and Bottom move the toast to Y 0, 500 and -500 through KUtil.MoveTo.
    /// </summary>
    public void Center()
    {
        KUtil.MoveTo(transform, "y", 0f);
    }

    public void Top()
    {
        KUtil.MoveTo(transform, "y", 500f);
    }

    public void Bottom()
    {
        KUtil.MoveTo(transform, "y", -500f);
    }
}
