/*
 * Plain data for a maintenance window: an enabled flag, the platforms and servers it covers (lists
 * start empty, not null), the shutdown time, and display text.
 */
using System;
using System.Collections.Generic;

public class MaintenanceInfo
{
	public bool isEnabled;
	public List<string> platforms = new List<string> ();
	public List<string> servers = new List<string> ();
	public DateTime shutdownDatetime;
	public string downTimeLengthText;
    public string shutdownMessage;
}
