/*
 * Runs character speech bubbles on a shared set of dialog templates. Callers start speeches with
 * BeginSpeech, which staggers start times behind earlier speeches. Each LateUpdate then rates
 * every instance's visibility, gives each template the instance it should draw, and picks one
 * instance to receive taps and typed text. It animates that template's avatar, bubble and text,
 * and removes instances that have faded out, keeping every stored instance index aligned. A
 * Scene.Busy token is held from the first added speech until the last one is removed. Taps on the
 * manager complete or dismiss the focused speech.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Usage:
// dialogManager.Templates - general dialog templates
// dialogManager.Characters - list of DCharacter instances for characters

public class DialogManager : MonoBehaviour, IPointerDownHandler
{
	/// <summary>
	/// One line of speech, with TemplateId indexing Templates. While active, activeTime is the
	/// start time; after Deactivate it is shifted so TimeSinceActive counts the fade-out.
	/// </summary>
	public class SpeechInstance
	{
		public DCharacterVariant Character;
		public int TemplateId;
		public string Text;
		public bool Sound;
		public Vector3 DialogPosition;
		/// <summary>
		/// A negative Duration means untimed: the tap cue never shows and a tap never dismisses it,
		/// though a forced cancel still does.
		/// </summary>
		public float Duration = -1;
		/// <summary>
		/// Set once typing has reached the last character, or early by a tap; from then on the full
		/// Text is shown.
		/// </summary>
		public bool DialogComplete;

		bool isActive;
		float activeTime;

		public SpeechInstance(DCharacterVariant character, int templateId, string text, float duration = -1)
		{
			Character = character;
			TemplateId = templateId;
			Text = text;
			Duration = duration;
		}

		public bool IsActive { get { return isActive; } }
		public float ActiveTime { get { return activeTime; } }
		public float TimeSinceActive { get { return Time.time - activeTime; } }

		/// <summary>
		/// -1 means now; BeginSpeech may pass a later time, making TimeSinceActive negative until
		/// then.
		/// </summary>
		public void Activate(float startTime = -1)
		{
			if (startTime == -1) {
				startTime = Time.time;
			}
			
			activeTime = startTime;
			isActive = true;

			// While some dialog is active, time is NOT single-threaded, therefore
			// the higher time quality.
			Scene.Instance.TimeQuality.Require(0.5f, 0);
		}

		public void Deactivate()
		{
			// Repeated calls return early, so a second cancel does not restart the fade-out.
			if (!isActive) {
				return;
			}

			// Phase is measured against the 0.2 s fade-in; once isActive clears, GetActivationDur
			// returns the 0.3 s fade-out. E.g. a cancel 0.1 s in gives phase 0.5 and
			// TimeSinceActive 0.15, so visibility stays at 0.5 across the switch.
			float phase = Mathf.Clamp01(TimeSinceActive / GetActivationDur());
			isActive = false;
			activeTime = Time.time - (1-phase) * GetActivationDur();

			// While some dialog is active, time is NOT single-threaded, therefore
			// the higher time quality.
			Scene.Instance.TimeQuality.Require(0.5f, 0);
		}

		public void SetActiveTime(float time)
		{
			activeTime = time;
		}

		float GetActivationDur()
		{
			return IsActive ? SpeechActivation : SpeechDeactivation;
		}

		public void SetWorldPosition(Vector3 wpos)
		{
			DialogPosition = wpos;
		}
	}

	const float SpeechActivation = 0.2f;
	const float SpeechDeactivation = 0.3f;
	const float SpeechLinger = 0.05f;
	
	/// <summary>
	/// Index into instances of the speech that gets typing and taps, or -1.
	/// </summary>
	[NonSerialized] private int activeInstance = -1;
	/// <summary>
	/// Per template, the index of the instance it currently draws, or -1.
	/// </summary>
	[NonSerialized] private int[] templateActInst;

	public DDialogTemplate[] Templates;
	public DCharacter[] Characters;

	private List<SpeechInstance>    instances = new List<SpeechInstance>();
	private StringBuilder			builder = new StringBuilder();

	/// <summary>
	/// Created when a speech is added to an empty list and disposed when the list empties again.
	/// </summary>
	Scene.Busy busy;

	struct TemplateActivation
	{
		public int Id;
		public float Amount;
	}
	/// <summary>
	/// Scratch buffer reused each LateUpdate; while it is null, the templates have not been
	/// initialised yet.
	/// </summary>
	TemplateActivation[] _tmpTemplateActive;

	// Access

	public DDialogTemplate GetTemplate(string name)
	{
		for (int i = 0; i < Templates.Length; i++) {
			if (Templates[i].Name == name) {
				return Templates[i];
			}
		}
		return null;
	}

	public DCharacter GetCharacter(string name)
	{
		for (int i = 0; i < Characters.Length; i++) {
			if (Characters[i].IsNamed(name)) {
				return Characters[i];
			}
		}
		Debug.LogError("Character " + name + " not found");
		return null;
	}

	/// <summary>
	/// Variant -1 picks the last avatar sprite, and an out-of-range variant falls back to 0. A
	/// missing character gives default(DCharacterVariant).
	/// </summary>
	public DCharacterVariant GetCharacterVariant(string name, int variant = -1)
	{
		var character = GetCharacter(name);
		if(character == null) {
			return default(DCharacterVariant);
		}

		if(variant == -1) {
			variant = character.AvatarSprites.Length - 1;
		}
		if(variant >= character.AvatarSprites.Length) {
			Debug.LogError("Variant id is out of range for " + name + ", using 0");
			variant = 0;
		}

		return new DCharacterVariant(character, variant);
	}

	// Updating

	float GetVisActivation(SpeechInstance instance)
	{
		// Visibility rises from 0 to 1 over 0.2 s after activation and falls over 0.3 s after
		// deactivation. A start still in the future gives 0.
		return instance.IsActive ?
			Mathf.InverseLerp(0, SpeechActivation, instance.TimeSinceActive) :
			Mathf.InverseLerp(SpeechDeactivation, 0, instance.TimeSinceActive);
	}

	public SpeechInstance BeginSpeech(DCharacterVariant character, DDialogTemplate template, string text, float duration = -1, bool sound = true)
	{
		// The template must be an element of Templates, because the resulting index is used
		// directly into per-template arrays.
		int templateId = Array.IndexOf(Templates, template);
		return BeginSpeech(new SpeechInstance(character, templateId, text, duration) {
			Sound = sound,
		});
	}

	public SpeechInstance BeginSpeech(SpeechInstance speech)
	{
		gameObject.SetActive(true);

		if (instances.Count == 0) {
			busy = new Scene.Busy(Scene.BusyId_Conversation);
		}

		// Find a start time so that the speech simulates perfect sequential
		// display.
		float startTime = Time.time;
		// An active speech pushes the start to now + 0.05 s, and a fading one to 0.05 s after its
		// fade began. E.g. a speech deactivated 0.02 s ago gives now + 0.03.
		for(int i = 0; i < instances.Count; i++) {
			var spch = instances[i];
			startTime = Mathf.Max(startTime, Time.time + SpeechLinger - (spch.IsActive ? 0 : spch.TimeSinceActive));
		}

		speech.Activate(startTime);
		instances.Add(speech);
		// Updating at once lets the templates reflect the new speech in the same frame.
		LateUpdate();
		return speech;
	}

	public void LateUpdate()
	{
		// Disabling the GameObject also stops LateUpdate until BeginSpeech enables it again.
		if (instances.Count == 0) {
			gameObject.SetActive(false);
			return;
		}

		// Templates are hidden and initialised once, the first time there is something to show.
		if(_tmpTemplateActive == null) {
			templateActInst = new int[Templates.Length];
			for (int i = 0; i < Templates.Length; i++) {
				templateActInst[i] = 0;

				Templates[i].gameObject.SetActive(false);
				Templates[i].Initialise(this);
			}

			_tmpTemplateActive = new TemplateActivation[templateActInst.Length];
		}

		// Find the active controller for every template.
		for (int i = 0; i < _tmpTemplateActive.Length; i++) {
			_tmpTemplateActive[i].Id = -1;
			_tmpTemplateActive[i].Amount = 0;
		}
		float fractionDisallowed = 0;

		// Walks newest to oldest, so newer speeches claim visibility first. Each active speech is
		// scaled by what newer ones leave; fading ones are not. E.g. a newest speech at 0.7 leaves
		// an older active one at most 0.3.
		for (int i = instances.Count - 1; i >= 0; i--) {
			SpeechInstance inst = instances[i];
			float vis = GetVisActivation(inst);
			if (inst.IsActive) {
				vis *= (1 - fractionDisallowed);
			}

			int templateId = inst.TemplateId;
			// Per template, the most visible instance wins, and the strict comparison keeps the
			// newer one on ties. Instances with zero visibility never claim a template.
			if (vis > _tmpTemplateActive[templateId].Amount) {
				_tmpTemplateActive[templateId] = new TemplateActivation() { Id = i, Amount = vis };
			}

			fractionDisallowed += vis;
		}

		// Update instance on all templates so that they draw appropriately.
		for (int i = 0; i < templateActInst.Length; i++) {
			SetTemplateActiveInstance(i, _tmpTemplateActive[i].Id);
			if (templateActInst[i] >= 0) {
				UpdateInstanceVisuals(templateActInst[i]);
			}
		}

		// Pick which instance we want to use for interaction.
		int activeTempId = -1;
		// Ties keep the lowest template index. If every amount is 0, template 0 is picked and its
		// Id of -1 clears the active instance.
		for (int i = 0; i < _tmpTemplateActive.Length; i++) {
			if (activeTempId == -1 || _tmpTemplateActive[i].Amount > _tmpTemplateActive[activeTempId].Amount) {
				activeTempId = i;
			}
		}

		int activeInst = _tmpTemplateActive[activeTempId].Id;
		if(activeInstance != activeInst) {
			SetActiveInstance(activeInst);
		}

		// Kill off old instances
		for (int i = 0; i < instances.Count; i++) {
			var v = instances[i];
			if (!v.IsActive && GetVisActivation(v) <= 0) {
				if (activeInstance > i) {
					activeInstance--;
				} else if (activeInstance == i) {
					SetActiveInstance(-1);
				}

				for (int k = 0; k < Templates.Length; k++) {
					if (templateActInst[k] > i) {
						templateActInst[k]--;
					} else if (templateActInst[k] == i) {
						SetTemplateActiveInstance(k, -1);
					}
				}

				instances.RemoveAt(i--);

				if (instances.Count == 0) {
					busy.Dispose();
				}
			}
		}
	}

	/// <summary>
	/// Acts only on a change. It hides the old instance's template, then shows and primes the new
	/// one.
	/// </summary>
	void SetTemplateActiveInstance(int templateId, int instanceId)
	{
		if(templateActInst[templateId] != instanceId) {
			if(templateActInst[templateId] >= 0) {
				SetInstanceActive(templateActInst[templateId], false);
			}
			templateActInst[templateId] = instanceId;
			if(templateActInst[templateId] >= 0) {
				SetInstanceActive(templateActInst[templateId], true);
			}
		}
	}

	void UpdateInstanceVisuals(int instanceId)
	{
		// Calculate instance values from basic attributes
		SpeechInstance inst = instances[instanceId];
		DCharacterVariant chara = inst.Character;
		DDialogTemplate template = Templates[inst.TemplateId];
		float		timeSinceActive = inst.TimeSinceActive;
		bool		isActive = inst.IsActive;

		// Live instance management: if another speech started after this one,
		// follow its animation timing.
		if (instanceId != instances.Count - 1) {
			var nextSpch = instances[instanceId + 1];

			if(!isActive) {
				timeSinceActive = Mathf.Max(timeSinceActive, nextSpch.TimeSinceActive);
			} else {
				// if another speech started, we want to mimic exactly the next
				// animation
				timeSinceActive = nextSpch.TimeSinceActive;
				isActive = !nextSpch.IsActive;
			}
		}


		// Start extracting necessary things

		CanvasGroup cgroup = template.Group;
		RectTransform speechBubble = template.SpeechBubble;
		Image avatar = template.Avatar;

		// Animate the character avatar
		Vector3 wantedScale = Vector3.one;
		float typeTime = timeSinceActive;

		var activationCount = 0;
		// Only the focused instance types. Characters are appended until one is reached whose
		// reveal time has not been passed by last frame's time; that character is included. E.g.
		// for "Hi. Ok", H, i, '.', ' ' and O appear at 0, 0.01, 0.02, 0.03 and 0.05 s.
		if (activeInstance == instanceId && isActive) {
			string text = inst.Text;
			if (!inst.DialogComplete) {
				builder.Length = 0;
				float time = 0;
				bool triggeredStep = false;

				for (int i = 0; i < text.Length; i++) {
					builder.Append(text[i]);
					
					// A word start whose reveal time was crossed during this frame triggers the
					// beep.
					if (timeSinceActive - UnityEngine.Time.deltaTime < time) {
						// Check for sound-triggering moment
						if (timeSinceActive >= time) {
							bool isWordStart =
								!char.IsWhiteSpace(text[i])
								&& (i == 0 || char.IsWhiteSpace(text[i - 1]));
							if (isWordStart) {
								triggeredStep = true;
							}
						}
						typeTime = 0;
						break;
					}

					// different delays
					bool isPunctuation = text[i] == '.' || text[i] == '!';
					// A '.' or '!' pauses 0.1 s only after more than 3 characters without
					// punctuation; otherwise it costs the default 0.01 s.
					if (text[i] == ' ')
						time += 0.02f;
					else if (text[i] == ',')
						time += 0.03f;
					else if (isPunctuation && activationCount > 3)
						time += 0.1f;
					else
						time += 0.01f;

					activationCount = isPunctuation ? 0 : activationCount + 1;
				}

				// Completion is set as soon as the last character has been appended, even when the
				// loop broke on it.
				if (text.Length == builder.Length) {
					inst.DialogComplete = true;
				}
				if(triggeredStep) {
					PlayAudioBeep(instanceId);
				}
				// After a break this leaves typeTime at -time, so AnimateAfterText holds at 0.
				// Once all text is out, it becomes seconds since the last character's slot.
				typeTime -= time;
				text = builder.ToString();
			}
			template.SpeechText.text = text;
		}

		if(template.TapCue != null) {
			// Shown only for timed speeches past their Duration, fading in over the following 0.5
			// s.
			template.TapCue.gameObject.SetActive(inst.Duration >= 0 && timeSinceActive > inst.Duration);
			template.TapCue.color = template.TapCue.color.SetA(Mathf2.Unlerp(0f, 0.5f, timeSinceActive - inst.Duration));
		}

		if (avatar != null) {
			RectTransform avatarRt = avatar.rectTransform;

			// Different ways to animate - character has a world position, or is on a UI pane
			if (inst.DialogPosition != Vector3.zero) {
				if(template.AvatarInfo != null) {
					template.AvatarInfo.Apply(avatarRt);
				}

				if (isActive) {
					// Convert the position to UI coordinates
					Vector3 wsPos = inst.DialogPosition;
					CameraManager cameraMan = Scene.Instance.CameraManager;
					Vector3 scPos = cameraMan.MainCamera.WorldToScreenPoint(wsPos);
					Ray path = cameraMan.UICamera.ScreenPointToRay(scPos);
					wsPos = path.ProjectTo(Vector3.forward);

					Vector3 fromPosition = avatarRt.position;

					// For 0.8 s the avatar grows from scale 0.3 at the world point. From 0.8 to
					// 1.3 s it reaches full size and moves to its panel position, with the pivot
					// sliding from centre to the character's side.
					float phase1 = Mathf.InverseLerp(0f, 0.8f, timeSinceActive);
					float phase2 = Mathf.InverseLerp(0.8f, 1.3f, timeSinceActive);
					wantedScale = new Vector3(0.3f, 0.3f, 1);
					Vector2 endPivot = GetDesiredPivot(template.Avatar, chara);
					Vector2 pivot = Vector2.Lerp(new Vector2(0.5f, 0.5f), endPivot, phase2);
					avatarRt.pivot = pivot;

					wantedScale.y = Easing.BubbleEase(0, wantedScale.y, 1, 3, phase1);
					wantedScale = Vector3.Lerp(wantedScale, Vector3.one, Easing.PowerInOut(0, 1, 3, phase2));
					Vector3 wantedPos = Vector3.Lerp(wsPos,
						fromPosition + Vector3.right * Easing.PowerOut(10, 0, 3, phase2),
						Easing.PowerInOut(0, 1, 3, phase2));

					avatarRt.localScale = wantedScale;
					avatarRt.position = wantedPos;
				}
			} else if(template.AllowParentChange) {
				avatarRt.localScale = Vector3.one * (
						isActive ?
							Easing.BackOut(0, 1, 0.2f, Mathf2.Unlerp(0, 0.25f, timeSinceActive)) :
							Easing.PowerIn(1, 0, 3, Mathf2.Unlerp(0.05f, 0.3f, timeSinceActive))
					);
			} else {
				if (template.AvatarInfo != null) {
					template.AvatarInfo.Apply(avatarRt);
				}

				avatarRt.localScale = Vector3.one * (
						isActive ?
							Easing.BackOut(0.5f, 1, 0.2f, Mathf2.Unlerp(0, 0.35f, timeSinceActive)) :
							Easing.PowerIn(1, 0, 3, Mathf2.Unlerp(0.05f, 0.3f, timeSinceActive))
					);
				// The avatar slides in from the character's side and slides back out; any position
				// other than Left uses the right.
				avatarRt.localPosition += (chara.Character.Position == DCharacter.Positions.Left ?
					Vector3.left : Vector3.right)
						* (isActive ?
							Easing.PowerOut(100, 0, 3, Mathf2.Unlerp(0, 0.35f, timeSinceActive)) :
							Easing.PowerIn(0, 200, 3, Mathf2.Unlerp(0.05f, 0.2f, timeSinceActive))
						);
			}
		}

		// Animate speech bubble
		if (speechBubble != null) {
			if (isActive) {
				// Negative parts of the ease lower the bubble's bottom edge, and positive parts
				// stretch it vertically. E.g. 30 gives a y scale of 1.1.
				float scaleEase = Easing.BubbleEase(-200, 0, 0.5f, 2, Mathf2.Unlerp(0, 0.8f, timeSinceActive));
				SetOffsetMin(speechBubble, new Vector2(0, Mathf.Min(0, scaleEase)));
				speechBubble.localScale = new Vector3(1, 1 + Mathf.Max(0, scaleEase) / 300, 1);
				if (cgroup != null) {
					cgroup.alpha = Mathf2.Unlerp(0f, 0.2f, timeSinceActive);
				}
			} else {
				SetOffsetMin(speechBubble, new Vector2(0, Easing.PowerIn(0f, -200, 3, Mathf2.Unlerp(0f, 0.15f, timeSinceActive))));
				speechBubble.localScale = new Vector3(1, Easing.PowerIn(1f, 0.9f, 2, Mathf2.Unlerp(0f, 0.15f, timeSinceActive)), 1);
				if (cgroup != null) {
					cgroup.alpha = Mathf2.Unlerp(0.15f, 0f, timeSinceActive);
				}
			}
		}

		// Other animations
		if (isActive && template.AnimateAfterText != null) {
			for (int i = 0; i < template.AnimateAfterText.Length; i++) {
				Transform tr = template.AnimateAfterText[i];
				tr.localScale = Vector3.one * Easing.BubbleEase(0, 1, 1, 3, Mathf.InverseLerp(0, 1f, typeTime));
			}
		}
	}

	private void PlayAudioBeep(int instanceId)
	{
		var instance = instances[instanceId];
		var chara = instance.Character;
		chara.Character.SpeechAudio.PlayOrNull(Vector3.zero, chara.Character.Pitch);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		CancelSpeech(false);
	}

	public void CancelSpeech(SpeechInstance instance)
	{
		instance.Deactivate();
	}

	/// <summary>
	/// With a focused speech, only that one is affected. A tap first completes the typing, and only
	/// a later tap dismisses a timed speech whose Duration has passed; force skips both checks.
	/// </summary>
	public void CancelSpeech(bool force = true)
	{
		for (int i = 0; i < instances.Count; i++) {
			if (activeInstance >= 0 && i != activeInstance) {
				// only allow skipping speaking speeches
				continue;
			}
			SpeechInstance instance = instances[i];
			if (!instance.IsActive) {
				continue;
			}

			if (!force) {
				if(!instance.DialogComplete) {
					instance.DialogComplete = true;
					continue;
				} else if(instance.Duration < 0 || instance.TimeSinceActive < instance.Duration) {
					// Don't allow overriding the timer
					continue;
				}
			}

			instance.Deactivate();
		}
	}

	void SetInstanceActive(int instanceId, bool active)
	{
		// Calculate instance values from basic attributes
		SpeechInstance inst = instances[instanceId];
		DDialogTemplate template = Templates[inst.TemplateId];
		DCharacterVariant chara = inst.Character;

		template.gameObject.SetActive(active);

		if(active) {
			if (template.Avatar != null) {
				Vector2 endPivot = GetDesiredPivot(template.Avatar, chara);
				template.Avatar.rectTransform.pivot = endPivot;
				template.Avatar.sprite = chara.Sprite;
			}
			if (template.NameText != null) {
				template.NameText.text = chara.Name;
			}
			if (template.SpeechText != null) {
				// Clearing the text makes the new instance start typing from empty.
				template.SpeechText.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// Gaining focus plays the character's speech sound once; -1 disables the manager object.
	/// </summary>
	void SetActiveInstance(int instanceId)
	{
		activeInstance = instanceId;
		if (activeInstance >= 0) {
			gameObject.SetActive(true);
			PlayAudioBeep(activeInstance);
		} else {
			gameObject.SetActive(false);
		}
	}

	Vector2 GetDesiredPivot(Image avatar, DCharacterVariant character)
	{
		if(avatar == null || character.Character == null) {
			return new Vector2(0.5f, 0.5f);
		}

		Vector2 pivot = avatar.rectTransform.pivot;
		// Left maps to x 0, Right to 1 and anything else to 0.5; y keeps the current pivot.
		pivot.x = character.Character.Position == DCharacter.Positions.Left ? 0 :
			(character.Character.Position == DCharacter.Positions.Right ? 1 : 0.5f);
		return pivot;
	}

	private void SetOffsetMin(RectTransform bubble, Vector2 offMin)
	{
		// Moves the rect's bottom-left offset while keeping its size, so the bubble shifts rather
		// than resizes.
		Vector2 size = bubble.offsetMax - bubble.offsetMin;
		bubble.offsetMin = offMin;
		bubble.offsetMax = offMin + size;
	}
}
