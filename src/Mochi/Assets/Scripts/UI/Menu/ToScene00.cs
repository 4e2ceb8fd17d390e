using UnityEngine;
using UnityEngine.SceneManagement;

public class ToScene00 : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // The name must match a scene included in the build.
        SceneManager.LoadScene("00 Fetch Servers");
	}
}
