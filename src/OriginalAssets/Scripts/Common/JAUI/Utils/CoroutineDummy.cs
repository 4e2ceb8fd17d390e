using System;
using System.Collections;
using UnityEngine;

// Runs coroutines for static code: Instance lives in the current scene, PermenantInstance across scene loads.
public class CoroutineDummy : MonoBehaviour
{
    private static CoroutineDummy instance;
    private static CoroutineDummy permenantInstance;

    public static CoroutineDummy Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("CoroutineDummy").AddComponent<CoroutineDummy>();
            }
            return instance;
        }
    }

    public static CoroutineDummy PermenantInstance
    {
        get
        {
            if (permenantInstance == null)
            {
                GameObject go = new GameObject("PermenantCoroutineDummy");
                permenantInstance = go.AddComponent<CoroutineDummy>();
                DontDestroyOnLoad(go);
            }
            return permenantInstance;
        }
    }

    // Waits for the request, then hands over its text, or null on an error.
    public static void WWWRequest(WWW www, Action<string> onDone)
    {
        PermenantInstance.StartCoroutine(WaitForRequest(www, onDone));
    }

    private static IEnumerator WaitForRequest(WWW www, Action<string> onDone)
    {
        yield return www;
        onDone(www.error == null ? www.text : null);
    }
}
