/*
 * Serializable candidate gesture: the behaviour to notify and the button, click, drag and hold
 * conditions and precedence InteractionStage scores it by.
 */
using System;
using UnityEngine;

[Serializable]
public class Interaction
{
	public MonoBehaviour Behaviour;
	/// <summary>
	/// -1 accepts any button; RequiredClicks of 0 accepts any count.
	/// </summary>
	public int           RequiredButton = -1;
	public int           RequiredClicks;
	public RequiredTypes Drag;
	public RequiredTypes Hold;
	public float         Precedence;
	public bool          Interruptible;
	
	public bool Enabled
	{
		get
		{
			return this.Behaviour != null && this.Behaviour.isActiveAndEnabled && (!(this.Behaviour is IInteractionValid) || ((IInteractionValid)this.Behaviour).IsInteractionValid);
		}
	}
	
	public enum RequiredTypes
	{
		Ignore,
		Yes,
		No
	}
}
