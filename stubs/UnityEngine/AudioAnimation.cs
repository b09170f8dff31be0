// Stand-in for UnityEngine's AudioSource, AudioClip, Audio.AudioMixer and Animator: they keep what they are told
// and play nothing (an AudioSource plays from Play until Stop; an Animator remembers the state it was sent to).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}

	public struct AnimatorStateInfo
	{
		internal int hash;
		internal float time;

		public int shortNameHash => hash;
		public float normalizedTime => time;
	}

	public class Animator : Behaviour
	{
		int stateHash;
		float stateTime;
		Dictionary<string, bool> bools = new Dictionary<string, bool>();
		HashSet<string> triggers = new HashSet<string>();

		public float speed { get; set; } = 1;

		// FNV-1a: any fixed hash of the name serves, as the states are only compared with each other.
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name)
				h = (h ^ c) * 16777619;
			return (int)h;
		}

		public void Play(string stateName) => Play(StringToHash(stateName), -1, float.NegativeInfinity);
		public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
		public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);

		// Without a time the state starts from 0, or keeps its time when it is already the current state.
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			if (!float.IsNegativeInfinity(normalizedTime))
				stateTime = normalizedTime;
			else if (stateNameHash != stateHash)
				stateTime = 0;
			stateHash = stateNameHash;
		}

		public void SetTrigger(string name) => triggers.Add(name);
		public void SetBool(string name, bool value) => bools[name] = value;

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { hash = stateHash, time = stateTime };

		// There are no clips to advance through.
		public void Update(float deltaTime)
		{
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		Dictionary<string, float> values = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			values[name] = value;
			return true;
		}

		// False for a parameter never set (the stand-in has no mixer asset exposing defaults).
		public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
	}
}
