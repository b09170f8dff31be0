/*
 * Routes back navigation and tracks which page is showing. Escape in Update calls SendBack, which
 * offers the request to each active sub-manager first and then to the active page; if none handles
 * it, the application quits. Pages call NotifyTransitionBegin before switching, to update Active
 * and LastActive, and NotifyTransition afterwards, to raise OnNavigation. Awake hides every child
 * page except Entry and activates Entry.
 */
using UnityEngine;

public class GUIManager : MonoBehaviour
{
	public enum BackActions
	{
		None,
		Previous,
		Entry
	}
	public enum NavigationDirection
	{
		None,
		Forward,
		Backward
	}
	public UIPage             Entry;
	public BackActions        BackAction   = BackActions.Previous;
	[HideInInspector] public UIPage LastActive;
	[HideInInspector] public UIPage Active;
	[HideInInspector] public NavigationDirection LastNavigation;
	public GUISubManager[]    SubManagers;
	
	public System.Action<UIPage, UIPage> OnNavigation;
	
	public void Awake()
	{
		// Skipped once a transition has already set LastNavigation.
		if (this.LastNavigation == NavigationDirection.None)
		{
			// Disable all children
			for (var i = 0; i < this.transform.childCount; i++)
			{
				var child  = this.transform.GetChild(i);
				var page   = child.GetComponent<UIPage>();
				
				// Only direct children carrying a UIPage are hidden; the entry page stays.
				if (page != null && page != this.Entry)
				{
					page.gameObject.SetActive(false);
				}
			}
			
			if (this.Entry != null)
			{
				this.Entry.Activate();
			}
			
			this.Active      = this.Entry;
			// Reported from null so OnNavigation listeners learn the initial page.
			this.NotifyTransition(null, this.Active);
		}
	}
	
	public virtual void NotifyTransitionBegin(UIPage oldPage, UIPage newPage)
	{
		// Forward when the new page records the old one as its previous page, e.g. A navigating to
		// B sets B.PreviousPage to A before this runs; anything else, including a null new page,
		// counts as Backward.
		this.LastNavigation = newPage != null && newPage.PreviousPage == oldPage ? NavigationDirection.Forward : NavigationDirection.Backward;
		this.LastActive     = this.Active;
		this.Active         = newPage;
	}
	
	public virtual void NotifyTransition(UIPage oldPage, UIPage newPage)
	{
		if (this.OnNavigation != null)
		{
			this.OnNavigation(oldPage, newPage);
		}
	}

	public void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && this.SendBack() == false)
		{
			Application.Quit();
		}
	}

	public bool SendBackToSubManagers()
	{
		// Array order sets priority: the first enabled sub-manager that handles back wins.
		for (var i = 0; i < this.SubManagers.Length; i++)
		{
			var subManager = this.SubManagers[i];
			
			if (subManager.isActiveAndEnabled && subManager.SendBack())
			{
				return true;
			}
		}
		
		return false;
	}
	
	public bool SendBackToActive()
	{
		if (this.Active != null && this.Active.SendBack())
		{
			return true;
		}
		
		return false;
	}
	
	public virtual bool SendBack()
	{
		if (this.SendBackToSubManagers() == true)
		{
			return true;
		}
		
		if (this.SendBackToActive())
		{
			return true;
		}
		
		return false;
	}
}
