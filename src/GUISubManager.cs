/*
 * A nested manager that ignores Escape and declines back navigation while its entry page is
 * showing, leaving it to its parent.
 */
using UnityEngine;

public class GUISubManager : GUIManager
{
	public void Update()
	{
	}
	
	public void RevertActive()
	{
		for (var i = 10; i --> 0 && this.Active != this.Entry;)
		{
			this.SendBackToActive();
		}
	}

	public override bool SendBack()
	{
		if (this.SendBackToSubManagers() == true)
		{
			return true;
		}

		
		if (this.Active == this.Entry)
		{
			return false;
		}
		else if (this.SendBackToActive())
		{
			return true;
		}

		return false;
	}
}
