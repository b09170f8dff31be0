using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Local notifications: keeps what is scheduled, by id (a new one replaces the old of that id).
/// </summary>
public static class Notifications
{
	public class Scheduled
	{
		public int Id;
		public TimeSpan Delay;
		public string Title;
		public string Message;
	}

	static readonly Dictionary<int, Scheduled> pending = new Dictionary<int, Scheduled>();

	public static IReadOnlyDictionary<int, Scheduled> Pending => pending;

	public static void SendNotification(int id, TimeSpan delay, string title, string message)
	{
		pending[id] = new Scheduled { Id = id, Delay = delay, Title = title, Message = message };
		Debug.Log("[Notifications] #" + id + " in " + delay + ": " + title + " - " + message);
	}

	public static void Clear()
	{
		pending.Clear();
		Debug.Log("[Notifications] cleared");
	}

	public static void RequestPermission()
	{
		Debug.Log("[Notifications] permission requested");
	}
}
