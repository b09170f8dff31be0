/*
 * Base tab page with a notification badge that shows while the notification count exceeds the last
 * dismissed count.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class UITab : UIPage
{
	public Button Button;
	public GameObject ICO_Notification;

	[NonSerialized]
	protected int dismissedNotifC = -1;

	public new GUITabManager Manager
	{
		get
		{
			return (GUITabManager)base.Manager;
		}
	}

	/// <summary>
	/// "TAB_Foo" gives "Foo"; other names are returned unchanged.
	/// </summary>
	public string Name { get
		{
			string name = base.name;

			if(name.StartsWith("TAB_"))
			{
				name = name.Substring(4);
			}

			return name;
		}
	}

	new public void Awake()
	{
		base.Awake();
	}

	public override void Activate()
	{
		base.Activate();
	}

	public override void Deactivate()
	{
		ClearNotification();
		// With no active tab or a slide in progress, the object stays enabled, and Update disables
		// it 0.12s after deactivation.
		if(Manager.Active == null || Manager.OffsetSlide != Vector2.zero)
		{
			Deactivate_NoDisable();
		} else {
			base.Deactivate();
		}
	}

	public void ClearNotification()
	{
		dismissedNotifC = GetNotificationCount();
	}

	public void Update()
	{
		if (!IsActive && TimeSinceDeactivation >= 0.12f)
		{
			gameObject.SetActive(false);
		}
	}

	public virtual int GetNotificationCount()
	{
		return 0;
	}

	public virtual void BGUpdate()
	{
		if(ICO_Notification != null)
		{
			if(IsActive)
			{
				ICO_Notification.SetActive(false);
			} else
			{
				int n = GetNotificationCount();

				if(dismissedNotifC == -1)
				{
					dismissedNotifC = n;
				}
				// A falling count lowers the baseline. With baseline 3, a count of 1 resets it to
				// 1, and a later 2 shows the badge.
				if(n < dismissedNotifC)
				{
					dismissedNotifC = n;
				}
				ICO_Notification.SetActive(n > dismissedNotifC);
			}
		}
	}
}
