/*
 * Shows speech on a fixed set of character components, each holding its own avatar and bubble.
 * BeginSpeech registers the manager on the character, delays the start behind fading speeches, and
 * runs Update at once. Each Update drops instances faded for over 0.3 s while keeping
 * controlInstanceId aligned. It then picks the most visible instance per character and makes the
 * character showing the newest instance the input target. Finally it animates each shown
 * character's tap cue, avatar and bubble. Taps cancel the target's timed speech.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Right now this only supports a single avatar on screen at a time, but it
// could easily support multiple. I decided to omit that for now because it's
// one less thing for me to test.
public class LegacyDialogManager : MonoBehaviour, IPointerDownHandler
{
	/// <summary>
	/// One line for one character component; a negative Duration marks it as untimed.
	/// </summary>
	[Serializable]
	public class SpeechInstance
	{
		public LegacyDCharacter Character;
		public string Text;
		public bool Sound;

		bool isActive;
		float activeTime;
		public Vector3 DialogPosition;
		public float Duration = -1;

		public SpeechInstance(LegacyDCharacter character, string text, float duration = -1)
		{
			Character = character;
			Text = text;
			Duration = duration;
		}

		public bool IsActive { get { return isActive; } }
		public float TimeSinceActive { get { return Time.time - activeTime; } }

		public void Activate(float startTime = -1)
		{
			if (startTime == -1) {
				startTime = Time.time;
			}

			activeTime = startTime;
			isActive = true;
		}

		public void Deactivate()
		{
			// Phase is measured against the 0.2 s fade-in, and the new start is set against the
			// 0.3 s fade-out once isActive clears. E.g. a cancel 0.1 s in yields TimeSinceActive
			// 0.15.
			float phase = Mathf.Clamp01(TimeSinceActive / GetActivationDur());
			isActive = false;
			activeTime = Time.time - (1 - phase) * GetActivationDur();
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
	/// <summary>
	/// Gap kept between a speech starting to fade and the next one starting.
	/// </summary>
	const float SpeechLinger = 0.15f;

	/// <summary>
	/// List of sprite avatars that are not CharacterAvatars. Maybe don't do
	/// this unless the avatar is actually important.
	/// </summary>
	public LegacyDCharacter[] Characters;

	/// <summary>
	/// Per character, the index into ActiveInstances of the shown instance, or -1 for none. A value
	/// of -5 marks a removed instance, so the next selection always differs and hides the
	/// character.
	/// </summary>
	private int[] controlInstanceId;

	/// <summary>
	/// Current speech instances.
	/// </summary>
	public List<SpeechInstance> ActiveInstances = new List<SpeechInstance>();

	/// <summary>
	/// True while any instance has not been deactivated; fading instances do not count.
	/// </summary>
	public bool IsActive
	{
		get
		{
			for (int i = 0; i < ActiveInstances.Count; i++) {
				if (ActiveInstances[i].IsActive) {
					return true;
				}
			}
			return false;
		}
	}

	public float HmmDelay = 0.8f;


	// Prepare

	public void Awake()
	{
		for (int i = 0; i < Characters.Length; i++) {
			LegacyDCharacter avatar = Characters[i];
			avatar.Initialise();
		}
	}

	public LegacyDCharacter GetCharacter(string name)
	{
		for (int i = 0; i < Characters.Length; i++) {
			if (Characters[i].Name == name) {
				return Characters[i];
			}
		}
		return null;
	}


	public SpeechInstance BeginSpeech(LegacyDCharacter avatar, string text, float duration = -1, bool sound = true)
	{
		return BeginSpeech(new SpeechInstance(avatar, text, duration) {
			Sound = sound,
		});
	}

	public SpeechInstance BeginSpeech(SpeechInstance speech)
	{
		LegacyDCharacter cha = speech.Character;

		// Lets taps on the character's own component reach this manager.
		cha.Manager = this;
		ActiveInstances.Add(speech);

		// Find a start time so that the speech simulates perfect sequential
		// display.
		float startTime = Time.time;
		// Only fading speeches delay the start, each to 0.15 s after its fade began. E.g. a speech
		// fading for 0.05 s gives now + 0.10.
		for (int i = 0; i < ActiveInstances.Count; i++) {
			SpeechInstance spch = ActiveInstances[i];
			if (!spch.IsActive) {
				startTime = Mathf.Max(startTime, Time.time + SpeechLinger - spch.TimeSinceActive);
			}
		}

		speech.Activate(startTime);

		gameObject.SetActive(true);
		Update();

		if (cha.Avatar != null) {
			cha.AvatarInfo.Apply(cha.Avatar.rectTransform);
		}

		return speech;
	}

	float GetActivation(SpeechInstance instance)
	{
		// Visibility rises over 0.5 s after activation and falls over 0.3 s after deactivation; a
		// start still in the future gives 0.
		return instance.IsActive ?
			Mathf.InverseLerp(0, 0.5f, instance.TimeSinceActive) :
			Mathf.InverseLerp(0.3f, 0, instance.TimeSinceActive);
	}

	public void Update()
	{
		if (controlInstanceId == null || controlInstanceId.Length < Characters.Length) {
			controlInstanceId = new int[Characters.Length];
		}

		// Handle speech instances
		for (int i = 0; i < ActiveInstances.Count; i++) {
			SpeechInstance cur = ActiveInstances[i];
			// After 0.3 s of fading, GetActivation is 0, so the instance is no longer drawn.
			if (!cur.IsActive && cur.TimeSinceActive > 0.3f) {
				for (int j = 0; j < controlInstanceId.Length; j++) {
					if (controlInstanceId[j] > i) {
						controlInstanceId[j]--;
					} else if (controlInstanceId[j] == i) {
						controlInstanceId[j] = -5;
					}
				}
				ActiveInstances.RemoveAt(i--);
			}
		}

		// Select the per-avatar instance that is supposed to be displayed
		for (int i = 0; i < Characters.Length; i++) {
			LegacyDCharacter avatar = Characters[i];
			int bestInstId = -1;
			for (int k = 0; k < ActiveInstances.Count; k++) {
				if (ActiveInstances[k].Character == Characters[i]) {
					float vis = GetActivation(ActiveInstances[k]);
					// Zero visibility, including a start still ahead, never claims a character.
					if (vis <= 0) {
						continue;
					}

					if (bestInstId == -1 || GetActivation(ActiveInstances[bestInstId]) <= vis) {
						// The condition <= ensures that the later dialog instance
						// gets priority.
						bestInstId = k;
					}
				}
			}
			// Active state and text are set only when the chosen instance changes, not every
			// frame.
			if (bestInstId != controlInstanceId[i]) {
				controlInstanceId[i] = bestInstId;
				avatar.gameObject.SetActive(controlInstanceId[i] >= 0);
				if (controlInstanceId[i] >= 0) {
					avatar.SpeechText.text = ActiveInstances[controlInstanceId[i]].Text;
				}
			}
		}

		// Figure out which avatar receives input
		int controlAvatarId = GetActiveControlId();

		// Do avatar updating for animation
		for (int i = 0; i < Characters.Length; i++) {
			if (controlInstanceId[i] == -1) {
				continue;
			}

			LegacyDCharacter avatar = Characters[i];
			SpeechInstance speech = ActiveInstances[controlInstanceId[i]];

			float timeSinceActive = speech.TimeSinceActive;
			bool isActive = speech.IsActive;
			// Active speeches of other characters are drawn fading out on the focused speech's
			// clock.
			if (controlAvatarId != i && isActive) {
				SpeechInstance newSpeech = ActiveInstances[controlInstanceId[controlAvatarId]];
				timeSinceActive = newSpeech.TimeSinceActive;
				isActive = false;
			}

			RectTransform speechBubble = avatar.SpeechBubble;

			// Animate the character avatar
			Vector3 wantedScale = Vector3.one;
			
			if(avatar.TapCue != null) {
				// Shown only for timed speeches past their Duration, fading in over the following
				// 0.5 s.
				avatar.TapCue.gameObject.SetActive(speech.Duration >= 0 && timeSinceActive > speech.Duration);
				avatar.TapCue.color = avatar.TapCue.color.SetA(Mathf2.Unlerp(0f, 0.5f, timeSinceActive - speech.Duration));
			}

			if (avatar.Avatar != null) {
				// Different ways to animate - character has a world position, or is on a UI pane
				if (speech.DialogPosition != Vector3.zero) {
					avatar.AvatarInfo.Apply(avatar.Avatar.rectTransform);

					if (isActive) {
						// Convert the position to UI coordinates
						Vector3 wsPos = speech.DialogPosition;
						CameraManager cameraMan = Scene.Instance.CameraManager;
						Vector3 scPos = cameraMan.MainCamera.WorldToScreenPoint(wsPos);
						Ray path = cameraMan.UICamera.ScreenPointToRay(scPos);
						wsPos = path.ProjectTo(Vector3.forward);

						Vector3 fromPosition = avatar.Avatar.transform.position;

						float phase1 = Mathf.InverseLerp(0f, 0.8f, timeSinceActive);
						float phase2 = Mathf.InverseLerp(0.8f, 1.3f, timeSinceActive);
						wantedScale = new Vector3(0.3f, 0.3f, 1);

						wantedScale.y = Easing.BubbleEase(0, wantedScale.y, 1, 3, phase1);
						wantedScale = Vector3.Lerp(wantedScale, Vector3.one, Easing.PowerInOut(0, 1, 3, phase2));
						Vector3 wantedPos = Vector3.Lerp(wsPos,
							fromPosition + Vector3.right * Easing.PowerOut(10, 0, 3, phase2),
							Easing.PowerInOut(0, 1, 3, phase2));

						avatar.Avatar.transform.localScale = wantedScale;
						avatar.Avatar.transform.position = wantedPos;
					}
				} else {
					avatar.Avatar.transform.localScale = Vector3.one * (
						isActive ?
							Easing.BackOut(0, 1, 0.2f, Mathf2.Unlerp(0, 0.25f, timeSinceActive)) :
							Easing.PowerIn(1, 0, 3, Mathf2.Unlerp(0.05f, 0.3f, timeSinceActive))
					);
				}
			}

			// Animate speech bubble
			if (speechBubble != null) {
				if (isActive) {
					// Negative parts of the ease lower the bubble's bottom edge, and positive
					// parts stretch it vertically by value/300.
					float scaleEase = Easing.BubbleEase(-200, 0, 0.5f, 2, Mathf2.Unlerp(0, 0.8f, timeSinceActive));
					SetOffsetMin(speechBubble, new Vector2(0, Mathf.Min(0, scaleEase)));
					speechBubble.localScale = new Vector3(1, 1 + Mathf.Max(0, scaleEase) / 300, 1);
					if (avatar.Group != null) {
						avatar.Group.alpha = Mathf2.Unlerp(0f, 0.2f, timeSinceActive);
					}
				} else {
					SetOffsetMin(speechBubble, new Vector2(0, Easing.PowerIn(0f, -200, 3, Mathf2.Unlerp(0f, 0.15f, timeSinceActive))));
					speechBubble.localScale = new Vector3(1, Easing.PowerIn(1f, 0.9f, 2, Mathf2.Unlerp(0f, 0.15f, timeSinceActive)), 1);
					if (avatar.Group != null) {
						avatar.Group.alpha = Mathf2.Unlerp(0.15f, 0f, timeSinceActive);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the character whose shown instance has the highest index, which is the most recently
	/// added, or -1 if none is shown.
	/// </summary>
	int GetActiveControlId()
	{
		int ret = -1;
		for (int i = 0; i < Characters.Length; i++) {
			if (controlInstanceId[i] < 0) {
				continue;
			}
			if (ret < 0 || controlInstanceId[i] > controlInstanceId[ret]) {
				ret = i;
			}
		}
		return ret;
	}

	private void SetOffsetMin(RectTransform bubble, Vector2 offMin)
	{
		// Keeps the rect's size while moving its bottom-left offset.
		Vector2 size = bubble.offsetMax - bubble.offsetMin;
		bubble.offsetMin = offMin;
		bubble.offsetMax = offMin + size;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		CancelSpeech(false);
	}

	/// <summary>
	/// Only the focused character's instance is considered when one exists. An untimed speech is
	/// dismissed only with force, and there is no typing step to complete first.
	/// </summary>
	public void CancelSpeech(bool force = false)
	{
		int controlAvatarId = GetActiveControlId();
		int instanceId = controlAvatarId >= 0 ? controlInstanceId[controlAvatarId] : -1;
		for (int i = 0; i < ActiveInstances.Count; i++) {
			if (instanceId >= 0 && i != instanceId) {
				// only allow skipping speaking speeches
				continue;
			}
			if (ActiveInstances[i].IsActive) {
				if (force || ActiveInstances[i].Duration >= 0) {
					ActiveInstances[i].Deactivate();
				}
			}
		}
	}
}
