/*
 * Holds one gesture across all its pointers: per-device positions and press times, click count,
 * accumulated drag and the running Interaction. Averages use the pressed devices, falling back to
 * devices released this frame and then to all devices. Start, ConfirmStart, Update, Stop, Cancel
 * and the notifiers send reflection events to the running behaviour, each method taking this
 * Performance as its only parameter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Performance
{
	public struct DeviceData
	{
		public int Id;
		public float DownTime;
		public float UpTime;
		public Vector2 ClickPosition;
		public Vector2 Position, OldPosition;
		
		public bool Down {
			get {
				// A new device, with both times 0, is not down.
				return this.DownTime > this.UpTime;
			}
		}
		
		public bool WasDownAt(float time)
		{
			// True if the press began at or before time and the release came after it.
			return this.DownTime <= time && this.UpTime > time;
		}
	}
	
	/// <summary>
	/// One static buffer for every instance; each call to GetActiveTouches overwrites the list it
	/// returned before.
	/// </summary>
	private static List<int> _activeTouches = new List<int>();
	public List<DeviceData> Devices = new List<DeviceData>();
	public float TotalDrag;
	public float ClickTime;
	public int ClickCount;
	public int ButtonId;
	/// <summary>
	/// True blocks selection of a new interaction until a press clears it.
	/// </summary>
	public bool HasInteracted = true;
	public Interaction Interaction;
	/// <summary>
	/// Interactions deferred during this gesture; scoring skips them until Reset.
	/// </summary>
	internal List<Interaction> Blacklist = new List<Interaction>();

	/// <summary>
	/// Cached UpdateInteraction lookup, cleared whenever the running interaction changes.
	/// </summary>
	private System.Reflection.MethodInfo updateMethodCache;
	
	private List<int> GetActiveTouches()
	{
		Performance._activeTouches.Clear();
		
		for (var i = 0; i < this.Devices.Count; i++)
		{
			if (this.Devices[i].Down)
			{
				Performance._activeTouches.Add(i);
			}
		}
		
		// With nothing pressed, devices released within the last millisecond still count, e.g. one
		// released in this frame, whose UpTime equals Time.time.
		if (Performance._activeTouches.Count == 0)
		{
			for (var i = 0; i < this.Devices.Count; i++)
			{
				if (this.Devices[i].WasDownAt(Time.time - 0.001f))
				{
					Performance._activeTouches.Add(i);
				}
			}
		}
		
		// As a last resort every device counts; with no devices the averages divide zero by zero.
		if (Performance._activeTouches.Count == 0)
		{
			for (var i = 0; i < this.Devices.Count; i++)
			{
				Performance._activeTouches.Add(i);
			}
		}
		
		return Performance._activeTouches;
	}
	
	public Vector2 ClickPosition
	{
		get
		{
			var total  = Vector2.zero;
			var count = 0.0f;
			var activeTouches = this.GetActiveTouches();
			
			for (var i = 0; i < activeTouches.Count; i++)
			{
				total += this.Devices[activeTouches[i]].ClickPosition;
				count++;
			}
			
			return total / count;
		}
	}
	
	public Vector2 CurrentPosition
	{
		get
		{
			var total   = Vector2.zero;
			var count = 0.0f;
			var activeTouches = this.GetActiveTouches();
			
			for (var i = 0; i < activeTouches.Count; i++)
			{
				total += this.Devices[activeTouches[i]].Position;
				count++;
			}
			
			return total / count;
		}
	}
	
	public Vector2 OldPosition
	{
		get
		{
			var total   = Vector2.zero;
			var count = 0.0f;
			var activeTouches = this.GetActiveTouches();
			
			for (var i = 0; i < activeTouches.Count; i++)
			{
				total += this.Devices[activeTouches[i]].OldPosition;
				count++;
			}
			
			return total / count;
		}
	}
	
	/// <summary>
	/// Mean distance of the active pointers from their average position, e.g. two fingers 100 px
	/// apart give 50.
	/// </summary>
	public float AverageDistance
	{
		get
		{
			var current = this.CurrentPosition;
			var total   = 0.0f;
			var count = 0.0f;
			var activeTouches = this.GetActiveTouches();
			
			for (var i = 0; i < activeTouches.Count; i++)
			{
				total += Vector2.Distance(current, this.Devices[activeTouches[i]].Position);
				count++;
			}
			
			return total / count;
		}
	}

	public float OldAverageDistance
	{
		get
		{
			var current = this.OldPosition;
			var total   = 0.0f;
			var count = 0.0f;
			var activeTouches = this.GetActiveTouches();
			
			for (var i = 0; i < activeTouches.Count; i++)
			{
				total += Vector2.Distance(current, this.Devices[activeTouches[i]].OldPosition);
				count++;
			}
			
			return total / count;
		}
	}
	
	public int TouchCount
	{
		get
		{
			var total   = 0;
			
			for (var i = 0; i < this.Devices.Count; i++)
			{
				if (this.Devices[i].Down)
				{
					total++;
				}
			}
			
			return total;
		}
	}
	
	public bool IsDown
	{
		get
		{
			for (var i = 0; i < this.Devices.Count; i++)
			{
				if (this.Devices[i].Down)
				{
					return true;
				}
			}
			
			return false;
		}
	}

	public float TimeDown
	{
		get
		{
			// ClickTime is set on the first press of a gesture, so this is real time since then.
			return Time.realtimeSinceStartup - this.ClickTime;
		}
	}
	
	public MonoBehaviour Behaviour
	{
		get
		{
			return this.Interaction != null ? this.Interaction.Behaviour : null;
		}
	}
	
	/// <summary>
	/// Clears devices and counters without sending events; InteractionStage calls Cancel before it.
	/// </summary>
	public void Reset()
	{
		this.Devices.Clear();
		this.TotalDrag        = 0.0f;
		this.ButtonId         = 0;
		this.ClickCount       = 0;
		this.Interaction      = null;
		this.updateMethodCache = null;
		this.HasInteracted    = true;
		this.Blacklist.Clear();
	}
	
	public void Start(Interaction interaction)
	{
		// Starting the running interaction again does nothing; otherwise the old one is cancelled
		// before BeginInteraction.
		if (this.Interaction == interaction) return;
		
		this.Cancel();
		
		this.Interaction   = interaction;
		this.HasInteracted = true;
		
		this.SendInteractionEvent(this.Behaviour, "BeginInteraction");
	}
	
	public void ConfirmStart()
	{
		this.SendInteractionEvent(this.Behaviour, "ConfirmInteraction");
	}
	
	public void Update()
	{
		this.SendInteractionEvent(this.Behaviour, "UpdateInteraction", ref updateMethodCache);
	}
	
	public void Stop()
	{
		this.SendInteractionEvent(this.Behaviour, "EndInteraction");
		
		this.Interaction = null;
		this.updateMethodCache = null;
	}
	
	public void Cancel()
	{
		if (this.Interaction != null)
		{
			// EndInteraction is sent instead when the behaviour has no CancelInteraction.
			this.SendInteractionEvent(this.Behaviour, "CancelInteraction", "EndInteraction");
			
			this.Interaction = null;
			this.updateMethodCache = null;
		}
		
		// Set even with nothing running, so no new interaction is picked until a press clears it.
		this.HasInteracted = true;
	}
	
	/// <summary>
	/// Blacklists and cancels the running interaction, then clears HasInteracted so the next
	/// evaluation picks another candidate.
	/// </summary>
	public void Defer(bool blacklist = true)
	{
		if (this.Interaction != null)
		{
			this.Blacklist.Add(this.Interaction);
		}
		
		this.Cancel();
		this.HasInteracted = false;
	}

	public void SendHover(MonoBehaviour behaviour)
	{
		this.SendInteractionEvent(behaviour, "HoverInteraction");
	}

	public void NotifyEvent(string eventName)
	{
		this.SendInteractionEvent(this.Behaviour, eventName);
	}

	private bool CanReceiveEvent(MonoBehaviour behaviour, string eventName)
	{
		return behaviour.GetType().GetMethod(eventName, eventParameterTypes) != null;
	}

	/// <summary>
	/// Event methods must take exactly one Performance parameter.
	/// </summary>
	private static Type[] eventParameterTypes = new Type[] { typeof(Performance) };
	private static object[] eventArguments = new object[1];

	private bool SendInteractionEvent(MonoBehaviour behaviour, string eventName, string fallback = null)
	{
		System.Reflection.MethodInfo methodCache = null;
		return this.SendInteractionEvent(behaviour, eventName, ref methodCache, fallback);
	}
	
	/// <summary>
	/// Looks the method up once and keeps it when the caller holds methodCache. Exceptions from
	/// lookup or invocation are logged, not thrown; returns true only when a method ran.
	/// </summary>
	private bool SendInteractionEvent(MonoBehaviour behaviour, string eventName, ref System.Reflection.MethodInfo methodCache, string fallback = null)
	{
		if (behaviour != null)
		{
			try
			{
				if (methodCache == null)
				{
					methodCache = behaviour.GetType().GetMethod(eventName, eventParameterTypes);
				}
				
				if (methodCache != null)
				{
					Performance.eventArguments[0] = this;
					methodCache.Invoke(behaviour, Performance.eventArguments);
					return true;
				}
				else if (fallback != null)
				{
					return this.SendInteractionEvent(behaviour, fallback);
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Error sending interaction event:  " + eventName + " to " + behaviour + " because " + e);
			}
		}
		
		return false;
	}
}
