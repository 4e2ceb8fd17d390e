using System.Collections;
using UnityEngine;

// Looks up the device's location once from the menu; this build has no location service, so it stops at once.
public static class LocationManager
{
    public static IEnumerator Start()
    {
        Debug.Log("LocationManager: no location service on this device.");
        yield break;
    }
}
