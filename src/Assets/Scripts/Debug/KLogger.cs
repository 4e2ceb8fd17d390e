/*
 * Forwards each logged exception's stack trace to Google Analytics, and offers logging calls that
 * EnableLogging can switch off.
 */
using System;
using Assets.Scripts;
using UnityEngine;

public class KLogger : MonoBehaviour
{
	public static bool EnableLogging = true;

	void Awake()
	{
		Application.logMessageReceived += OnLog;
		// Kept across scene loads so the log hook stays alive.
		DontDestroyOnLoad(this.gameObject);
	}

    void OnLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception)
        {
            GoogleAnalyticsV4.getInstance().LogException(stackTrace, true);
        }
    }

	public static void Log(object obj)
	{
		if (EnableLogging) {
			Debug.Log(obj);
		}
	}
	
	public static void LogError(object obj)
	{
    	if (EnableLogging) {
			Debug.Log(obj);
		}
	}
}
