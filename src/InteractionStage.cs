/*
 * Receives pointer and drag events over a UI element and feeds them into one Performance that
 * tracks every pointer of the current gesture. Each evaluation builds an InteractionState from
 * click count, drag distance and hold time. It then scores every enabled, non-blacklisted
 * Interaction and starts, confirms, notifies or stops the chosen one through Performance. Event
 * handlers evaluate immediately, and Update repeats the evaluation only in frames where no event
 * did.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class InteractionStage : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	/// <summary>
	/// Compared with TimeDown, the real time since the press began; at zero, any elapsed time makes
	/// a new press begin a fresh performance.
	/// </summary>
	public const float DoubleTapTime     = 0.0f;
	/// <summary>
	/// Screen-pixel radius, compared squared, within which a new press may continue the previous
	/// performance.
	/// </summary>
	public const float DoubleTapDistance = 40.0f;
	/// <summary>
	/// TotalDrag must exceed this many pixels before the gesture counts as dragged.
	/// </summary>
	public const float DragDistance      = 5.0f;
	
	public bool          SimulateTouch;
	public Interaction[] Interactions;
  
	/// <summary>
	/// Created on the first press and reused for every later gesture.
	/// </summary>
	private Performance         performance;
	/// <summary>
	/// State used at the last scoring; later states are compared with it to detect change.
	/// </summary>
	private InteractionState    performanceState;
	/// <summary>
	/// Frame of the last evaluation, so Update skips frames an event handler already evaluated.
	/// </summary>
	private int lastUpdateFrame = -1;
	
	/// <summary>
	/// Snapshot of the gesture passed to scoring; equality compares all eight fields, so a change
	/// in any one counts as a new state.
	/// </summary>
	public struct InteractionState
	{
		public int  ButtonId  ;
		public int  ClickCount;
		public bool IsDown    ;
		public bool IsDragged ;
		public bool IsHolding ;
		public bool CanDouble ;
		public bool CanDrag   ;
		public bool CanHold   ;
		
		public override bool Equals(object obj)
		{
			return obj is InteractionState && (InteractionState)obj == this;
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		public static bool operator ==(InteractionState s1, InteractionState s2)
		{
			return s1.ButtonId == s2.ButtonId && s1.ClickCount == s2.ClickCount && s1.IsDown == s2.IsDown && s1.IsDragged == s2.IsDragged && s1.IsHolding == s2.IsHolding && s1.CanDouble == s2.CanDouble && s1.CanDrag == s2.CanDrag && s1.CanHold == s2.CanHold;
		}
		
		public static bool operator !=(InteractionState s1, InteractionState s2)
		{
			return !(s1 == s2);
		}
	}
	
	public void OnPointerDown(PointerEventData eventData)
	{
		var screenPosition = eventData.position;

		if (this.performance == null)
		{
			this.performance = new Performance();
		}
		
		// With no pointer held, a press that comes too late or too far from the last click ends
		// the old performance and clears its devices, so click counting restarts.
		if (this.performance.TouchCount == 0)
		{
			var deltaTime     = this.performance.TimeDown;
			var deltaPosition = screenPosition - this.performance.ClickPosition;
			
			if (deltaTime > DoubleTapTime || deltaPosition.sqrMagnitude > DoubleTapDistance * DoubleTapDistance)
			{
				this.performance.Cancel();
				this.performance.Reset();
			}
		}
		
		// The first press of a gesture starts the timing TimeDown measures and reopens selection
		// of an interaction.
		if (!this.performance.IsDown)
		{
			this.performance.HasInteracted = false;
			this.performance.ClickTime     = Time.realtimeSinceStartup;
		}
		
		var desiredId = eventData.pointerId;
		// Starting at Count means not found; the loop replaces it with the index of a known
		// pointer.
		var deviceId  = this.performance.Devices.Count;
		
		for (var i = 0; i < this.performance.Devices.Count; i++)
		{
			if (this.performance.Devices[i].Id == desiredId)
			{
				deviceId = i;
				
				break;
			}
		}
		
		if (deviceId >= this.performance.Devices.Count)
		{
			this.performance.Devices.Add(new Performance.DeviceData() { Id = desiredId, ClickPosition = screenPosition, OldPosition = screenPosition, Position = screenPosition });
		}
		
		var device = this.performance.Devices[deviceId];
		
		// Counts a click only when the pointer turns down, so a repeated call for a held pointer,
		// as from OnBeginDrag, adds nothing.
		if (!device.Down)
		{
			device.DownTime = Time.time;
			this.performance.Devices[deviceId] = device;
			this.performance.ClickCount++;
		}
		
		// -1 makes ScoreInteraction skip its button test.
		this.performance.ButtonId = -1;
		this.UpdatePerformanceState(eventData.pointerId, eventData.position, true);
		this.UpdatePerformance();
		
		eventData.dragging = true;
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		this.UpdatePerformanceState(eventData.pointerId, eventData.position, false);
		this.UpdatePerformance();
	}
	
	public void OnBeginDrag(PointerEventData eventData)
	{
		// Reuses the press path; for a pointer already down this adds no click and keeps
		// ClickTime.
		this.OnPointerDown(eventData);
	}
	
	public void OnDrag(PointerEventData eventData)
	{
		this.UpdatePerformanceState(eventData.pointerId, eventData.position, true);
		this.UpdatePerformance();
	}
	
	public void OnEndDrag(PointerEventData eventData)
	{		
		this.OnPointerUp(eventData);
	}

	public void OnDisable()
	{
		// Cancels any running interaction, so its behaviour gets CancelInteraction or
		// EndInteraction.
		base.OnDisable();

		if (this.performance != null)
		{
			this.performance.Cancel();
		}
	}

	/// <summary>
	/// Updates only pointers OnPointerDown registered; unknown ids are ignored. Down or up time is
	/// stamped only when the state flips, so Down reflects the latest transition.
	/// </summary>
	private void UpdatePerformanceState(int pointId, Vector3 pointPos, bool down)
	{
		if (this.performance != null)
		{
			var deviceId = this.performance.Devices.Count;
			
			for (var i = 0; i < this.performance.Devices.Count; i++)
			{
				if (this.performance.Devices[i].Id == pointId)
				{
					deviceId = i;
					break;
				}
			}
			
			if (deviceId < this.performance.Devices.Count)
			{
				var device = this.performance.Devices[deviceId];
				device.Position = (Vector2)pointPos;

				if (down != device.Down)
				{
					if (down)
					{
						device.DownTime = Time.time;
					}
					else
					{
						device.UpTime = Time.time;
					}
				}

				this.performance.Devices[deviceId] = device;
			}
		}
	}
	
	public void Update()
	{
		if (Time.frameCount != this.lastUpdateFrame)
		{
			this.UpdatePerformance();
		}
	}
	
	private void UpdatePerformance()
	{
		this.lastUpdateFrame = Time.frameCount;
		
		if (this.performance != null)
		{
			// Drag grows by how far the averaged pointer position moved since the positions stored
			// at the end of the previous evaluation.
			if (this.performance.TouchCount > 0)
			{
				this.performance.TotalDrag += Vector2.Distance(this.performance.OldPosition, this.performance.CurrentPosition);
			}
			
			var fingerTime   = this.performance.TimeDown;
			var fingerDown   = this.performance.IsDown;

			var dragging   = this.performance.TotalDrag > DragDistance;
			
			// CanDrag and CanHold tell scoring whether a drag or hold requirement is still open:
			// ScoreInteraction treats it as changeable while Can differs from Is.
			var isHolding  = fingerDown && fingerTime > 0.0f;
			var canDouble  = fingerTime < 0.0f && dragging == false;
			var canDrag    = dragging || (fingerDown && fingerTime < 0.0f);
			var canHold    = isHolding || (fingerDown && dragging == false);
			
			var nextState  = new InteractionState
			{
				ButtonId  = this.performance.ButtonId,
				ClickCount= this.performance.ClickCount,
				IsDown    = fingerDown,
				IsDragged = dragging,
				IsHolding = isHolding,
				CanDouble = canDouble,
				CanDrag   = canDrag,
				CanHold   = canHold
			};
			
			// Re-scores when nothing runs and this press has not yet produced an interaction, or
			// when the running interaction is interruptible and the state differs from the last
			// scored one.
			var scoreCondition =
			                     this.performance.Interaction == null && this.performance.HasInteracted == false ||
			                     this.performance.Interaction != null && this.performance.Interaction.Interruptible == true && this.performanceState != nextState;

			if (this.performance.Interaction != null)
			{
				// Notifies the running interaction when hold or drag becomes true relative to the
				// last scored state.
				if (nextState.IsHolding && performanceState.IsHolding == false)
				{
					this.performance.NotifyEvent("NotifyHoldInteraction");
				}

				if (nextState.IsDragged && performanceState.IsDragged == false)
				{
					this.performance.NotifyEvent("NotifyDragInteraction");
				}
			}

			if (scoreCondition)
			{
				var canChange	 = false;
				
				var bestInteraction = this.GetBestInteraction(nextState, this.performance.Blacklist, out canChange);
			
				if (bestInteraction != null)
				{
					// A candidate takes over only when scores are settled or it is itself
					// interruptible; Start ignores the interaction already running.
					if (canChange == false || bestInteraction.Interruptible)
					{
						this.performance.Start(bestInteraction);
					}
				}
				
				// Once no score can still change, the running interaction gets ConfirmInteraction;
				// later re-scores may send it again.
				if (canChange == false && this.performance.Interaction != null)
				{
					this.performance.ConfirmStart();
				}
				
				this.performanceState = nextState;
			}

			// Releasing every pointer ends the running interaction with EndInteraction.
			if (fingerDown == false)
			{
				if (this.performance.Interaction != null)
				{
					this.performance.Stop();
				}
			}
		}
		
		// UpdateInteraction is sent on each evaluation while any pointer is down.
		if (this.performance != null && this.performance.IsDown)
		{
			this.performance.Update();
		}
		
		if (this.performance != null)
		{
			// Storing current positions as old ones makes the next drag increment measure only
			// movement after this point.
			for (var i = 0; i < this.performance.Devices.Count; i++)
			{
				var device = this.performance.Devices[i];
				device.OldPosition = device.Position;
				this.performance.Devices[i] = device;
			}
		}
	}
	
	/// <summary>
	/// Adds bonus when value equals desired, otherwise penalty. minScore and maxScore bound what
	/// the score could still become: when the condition can still change they take the penalty and
	/// the bonus, otherwise the actual amount. E.g. bonus 1.1, penalty -1, a changeable mismatch
	/// gives score -1, min -1, max 1.1.
	/// </summary>
	private void CalculateScores(bool value, bool desired, bool canChange, float bonus, float penalty, ref float score, ref float minScore, ref float maxScore)
	{
		var add = value == desired ? bonus : penalty;
		
		score += add;
		minScore += canChange ? penalty : add;
		maxScore += canChange ? bonus : add;
	}
	
	/// <summary>
	/// Sums condition scores, from 2 for a matching click count and 1.1 for a matching button, drag
	/// or hold down to penalties for mismatches, then adds Precedence. A behaviour may adjust the
	/// result through a public method named ScoreInteraction.
	/// </summary>
	private float ScoreInteraction(Interaction interaction, InteractionState state, out float minScore, out float maxScore)
	{
		var score = 0.0f;
		
		minScore = maxScore = score;
		
		// Click count
		var countMatch = interaction.RequiredClicks == 0 || interaction.RequiredClicks == state.ClickCount;
		
		// A click mismatch scores 0, not a penalty; it stays changeable only while fewer clicks
		// than required have happened, e.g. RequiredClicks 2 with ClickCount 1.
		CalculateScores(countMatch, true, !countMatch && interaction.RequiredClicks > state.ClickCount, 2.0f, 0.0f, ref score, ref minScore, ref maxScore);
		
		// Button ID
		if (state.ButtonId != -1)
		{
			if (interaction.RequiredButton == -1)
			{
				// An any-button interaction gets a flat point that stays out of min and max.
				score++;
			}
			else
			{
				// A mismatch is treated as changeable, so it widens min and max.
				CalculateScores(interaction.RequiredButton == state.ButtonId, true, interaction.RequiredButton != state.ButtonId, 1.1f, -2.0f, ref score, ref minScore, ref maxScore);
			}
		}
		
		// Drag type
		if (interaction.Drag != Interaction.RequiredTypes.Ignore)
		{
			var required = interaction.Drag == Interaction.RequiredTypes.Yes;
			
			CalculateScores(state.IsDragged, required, state.CanDrag != state.IsDragged, 1.1f, -1.0f, ref score, ref minScore, ref maxScore);
		}
		
		// Hold type
		if (interaction.Hold != Interaction.RequiredTypes.Ignore)
		{
			var required = interaction.Hold == Interaction.RequiredTypes.Yes;
			
			// While dragging a hold match earns nothing, but a wrong hold state is still
			// penalised.
			CalculateScores(state.IsHolding, required, state.CanHold != state.IsHolding, state.IsDragged ? 0.0f : 1.1f, -1.0f, ref score, ref minScore, ref maxScore);
		}
		
		score += interaction.Precedence;
		
		// Found by name alone; its parameter count decides what it receives: the performance, then
		// the score so far, then the state. With at most one parameter its result is added; with
		// more it replaces the score. It must return a float, since the result is unboxed to
		// float.
		var scoreInteractionMethod = interaction.Behaviour.GetType().GetMethod("ScoreInteraction");
		
		if (scoreInteractionMethod != null)
		{
			var parameters = new object[scoreInteractionMethod.GetParameters().Length];
			
			if (parameters.Length >= 1) parameters[0] = this.performance;
			if (parameters.Length >= 2) parameters[1] = score;
			if (parameters.Length >= 3) parameters[2] = state;
			
			var newScore = (float)scoreInteractionMethod.Invoke(interaction.Behaviour, parameters);
			
			if (parameters.Length <= 1)
			{
				score += newScore;
			}
			else
			{
				score = newScore;
			}
		}
		
		return score;
	}
	
	/// <summary>
	/// Returns the highest-scoring candidate, or null when none scores above 0, since bestScore
	/// starts there. canChange is true when the largest maxScore among all candidates exceeds the
	/// winner's minScore, e.g. winner min 2 and another candidate's max 3.1, so the winner could
	/// still be overtaken.
	/// </summary>
	private Interaction GetBestInteraction(InteractionState state, List<Interaction> blacklist, out bool canChange)
	{
		var bestInteraction = (Interaction)null;
		var bestScore       = 0.0f;
		var bestMinScore    = 0.0f;
		var bestMaxScore    = 0.0f;
		
		for (var i = 0; i < this.Interactions.Length; i++)
		{
			var interaction = this.Interactions[i];
			
			if (interaction.Enabled == false)
			{
				continue;
			}
			
			// Interactions deferred during this gesture are skipped.
			if (blacklist != null && blacklist.Contains(interaction))
			{
				continue;
			}
			
			var minScore = 0.0f;
			var maxScore = 0.0f;
			var score    = this.ScoreInteraction(interaction, state, out minScore, out maxScore);
			
			if (score > bestScore)
			{
				bestInteraction = interaction;
				bestScore       = score;
				bestMinScore    = minScore;
			}
			
			if (maxScore > bestMaxScore)
			{
				bestMaxScore = maxScore;
			}
		}
		
		canChange = bestMaxScore > bestMinScore;
		
		return bestInteraction;
	}
}
