/*
 * A navigable screen that records when it was activated and deactivated and remembers the page it
 * was reached from. Navigation deactivates the current page, activates the target and notifies the
 * nearest GUIManager above it, before and after, which updates the manager's Active page.
 * GetActivation turns the two times into a 0 to 1 value for transitions, and the static Animate
 * helpers drive RectTransformInfo lists from such a value.
 */
using System.ComponentModel;
using System.Collections.Generic;
using UnityEngine;

public class UIPage : MonoBehaviour, INotifyPropertyChanged
{
	/// <summary>
	/// These starting values make a fresh page inactive, with both transitions long finished.
	/// </summary>
	protected float activationTime   = float.MinValue;
	protected float deactivationTime = -100.0f;
	private GUIManager manager;
	
	public RectTransform rectTransform
	{
		get
		{
			return (RectTransform)this.transform;
		}
	}
	
	public UIPage PreviousPage
	{
		get; private set;
	}
	
	public GUIManager Manager
	{
		get
		{
			if (this.manager == null)
			{
				// Searches ancestors only and caches the first manager found; when none is found
				// the error is logged and the search repeats on the next access.
				for (var t = this.transform.parent; t != null && this.manager == null; t = t.parent)
				{
					this.manager = t.GetComponent<GUIManager>();
				}
				
				if (this.manager == null)
				{
					Debug.LogError("Unable to find manager for " + this);
				}
			}
			
			return this.manager;
		}
	}
	
	public float TimeSinceActivation
	{
		get
		{
			return Time.time - this.activationTime;
		}
	}
	
	public float TimeSinceDeactivation
	{
		get
		{
			return Time.time - this.deactivationTime;
		}
	}
	
	public bool IsActive
	{
		get
		{
			// Activate and Deactivate keep the other time at least 0.01 s behind, so this follows
			// the latest call.
			return this.activationTime >= this.deactivationTime;
		}
	}
	
	/// <summary>
	/// a is fade-in progress and b fade-out progress; the 0.01 floor avoids dividing by zero. While
	/// active the result is a + 1 - b, e.g. 0.5 s into a 1 s fade-in long after the last
	/// deactivation gives 0.5. While inactive it is a - b, e.g. 0.25 s after deactivating a fully
	/// shown page gives 0.75.
	/// </summary>
	public float GetActivation(float inTime = 1.0f, float outTime = 1.0f, float inDelay = 0.0f, float outDelay = 0.0f)
	{
		var a = Mathf.Clamp01((this.TimeSinceActivation - inDelay) / Mathf.Max(inTime, 0.01f));
		var b = Mathf.Clamp01((this.TimeSinceDeactivation - outDelay) / Mathf.Max(outTime, 0.01f));
		
		return Mathf.Clamp01(this.IsActive ? a + (1.0f - b) : a + 0.0f - b);
	}

	public event PropertyChangedEventHandler PropertyChanged;

	protected void NotifyPropertyChanged(string name)
	{
		if (this.PropertyChanged != null)
		{
			PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
	
	public void Awake()
	{
	}
	
	public virtual void Activate()
	{
		// In the first frame the time is pushed 10 s back, so GetActivation reports the page fully
		// in at once.
		this.activationTime   = Time.frameCount == 0 ? -10.0f : Time.time;
		this.deactivationTime = Mathf.Min(this.deactivationTime, this.activationTime - 0.01f);
		
		this.gameObject.SetActive(true);
	}
	
	public virtual void Deactivate()
	{
		this.Deactivate_NoDisable();
		this.gameObject.SetActive(false);
	}
	
	protected void Deactivate_NoDisable()
	{
		this.deactivationTime = Time.time;
		
		// A page already hidden gets its deactivation moved 10 s back, so it reads as fully out at
		// once.
		if (this.gameObject.activeInHierarchy == false)
		{
			this.deactivationTime -= 10.0f;
		}
		
		this.activationTime   = Mathf.Min(this.activationTime, this.deactivationTime - 0.01f);
	}
	
	/// <summary>
	/// Hands this page's PreviousPage to the target, so going back from it skips this page.
	/// </summary>
	public void NavigateSwap(UIPage page)
	{
		var prev = this.PreviousPage;
		
		this.NavigateTo(page);
		
		page.PreviousPage = prev;
	}
	
	public void NavigateTo(UIPage page)
	{
		this.NavigateTo(page, true);
	}
	
	public void NavigateTo(UIPage page, bool changePrevious)
	{
		UIPage prev = null;
		
		if (page != null && changePrevious == true)
		{
			var current = this;
			
			// Follows up to 10 PreviousPage links; if the target is in this chain the move is
			// treated as going back and the target keeps its own link, e.g. C going to A in A, B,
			// C leaves A's link unchanged.
			for (var i = 10; i --> 0;)
			{
				if (current == null || current == page)
				{
					break;
				}
				
				current = current.PreviousPage;
			}
			
			if (current == page)
			{
				changePrevious = false;
			}

			if (changePrevious == true)
			{
				prev = this;
			}
		}
		
		if (prev != null)
		{
			page.PreviousPage = prev;
		}
		
		// Begin updates the manager's Active before the swap; NotifyTransition after it raises
		// OnNavigation.
		if (this.Manager != null)
		{
			this.Manager.NotifyTransitionBegin(this, page);
		}
		
		this.Deactivate();
		
		if (page != null)
		{
			page.Activate();
		}
		
		if (this.Manager != null)
		{
			this.Manager.NotifyTransition(this, page);
		}
	}
	
	[ContextMenu("Navigate to back")]
	public void NavigateBack()
	{
		this.AttemptNavigateBack();
	}
	
	/// <summary>
	/// Only an active page goes back, keeping the previous page's own link; with no PreviousPage it
	/// navigates to null and only deactivates.
	/// </summary>
	public bool AttemptNavigateBack()
	{
		if (this.IsActive == false)
		{
			return false;
		}
		else
		{
			this.NavigateTo(this.PreviousPage, false);
			
			return true;
		}
	}
	
	public bool AttemptNavigateToSelf()
	{
		if (this.IsActive == true)
		{
			return false;
		}
		else
		{
			this.NavigateToSelf();
			
			return true;
		}
	}
	
	[ContextMenu("Navigate to self")]
	public void NavigateToSelf()
	{
		// Navigates from the manager's active page so the back link is recorded; with no active
		// page the page is activated directly and the transition reported from null.
		if (this.Manager != null)
		{
			if (this.Manager.Active != null)
			{
				this.Manager.Active.NavigateTo(this);
			}
			else
			{
				this.Manager.NotifyTransitionBegin(null, this);
				this.Activate();
				this.Manager.NotifyTransition(null, this);
			}
		}
	}
	
	/// <summary>
	/// When already active, returns to the entry page or, with none, asks the manager to go back.
	/// </summary>
	[ContextMenu("Toggle self")]
	public void ToggleSelf()
	{
		if (this.IsActive == false)
		{
			this.NavigateToSelf();
		}
		else if (this.Manager.Entry != null)
		{
			this.Manager.Entry.NavigateToSelf();
		}
		else
		{
			this.Manager.SendBack();
		}
	}
	
	/// <summary>
	/// Follows the manager's BackAction, or Previous when there is no manager; returns whether it
	/// navigated.
	/// </summary>
	public virtual bool SendBack()
	{
		switch (this.Manager != null ? this.Manager.BackAction : GUIManager.BackActions.Previous)
		{
			case GUIManager.BackActions.None: return false;
			
			case GUIManager.BackActions.Entry:
				this.NavigateTo(this.Manager.Entry);
				return true;
			
			default:
				if (this.PreviousPage != null)
				{
					this.AttemptNavigateBack();
					return true;
				}
				break;
		}
		
		return false;
	}
	
	/// <summary>
	/// At activation 1 the delay is 0; as activation falls, item i's input is the delay minus 0.1
	/// per index, so items start in index order. Each is offset upward by up to amount*(i+1),
	/// tilted, squashed and hidden once its begin reaches 1. E.g. 3 items at activation 0: delay
	/// 0.8, inputs 0.8, 0.7, 0.6.
	/// </summary>
	protected static void AnimateSlide(List<RectTransformInfo> items, float activation, float amount = 1000.0f)
	{
		var delay = (1.0f - activation) * (0.5f + items.Count * 0.1f);
		
		for (var i = 0; i < items.Count; i++)
		{
			var item = items[i];
			
			var begin = Mathf2.Unlerp(0.0f, 0.5f, delay - (0.1f * i));

			item.Transform.gameObject.SetActive(begin < 1.0f);
			item.Offset     = Vector2.up * Easing.PowerIn(0.0f, amount * (i + 1), 3 + i, begin);
			item.Transform.localRotation = Quaternion.AngleAxis(Easing.PowerIn(0.0f, 5.0f, 3 + i, begin), Vector3.forward);
			var scale = Easing.PowerIn(1.0f, 1.0f / (i * 0.1f + 1.0f), 3 + i, begin);
			item.Transform.localScale    = new Vector3(
				scale,
				1.0f / scale,
				1.0f
			);
		}
	}
	
	/// <summary>
	/// Item i maps over 0.05i to 1 + 0.05i, so later items start later; at activation 1, total
	/// equals 1 + 0.05(n-1), the upper end of the last item's range. Each item is shown only while
	/// its begin is above 0.
	/// </summary>
	protected static void AnimateZoom(List<RectTransformInfo> items, float activation, float depth = 1000.0f)
	{
		var total = activation * (1.0f + (items.Count - 1) * 0.05f);
		
		for (var i = 0; i < items.Count; i++)
		{
			var item  = items[i];
			var begin = Mathf2.Unlerp(0.05f * i, 1.0f + 0.05f * i, total);
			
			item.Transform.gameObject.SetActive(begin > 0.0f);
			item.Depth   = Easing.PowerOut(depth, 0.0f, 2 + i, begin);
			item.Alpha   = Easing.PowerInOut(0.0f, 1.0f, 2.0f, begin);
		}
	}
}
