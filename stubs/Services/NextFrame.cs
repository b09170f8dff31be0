// Stand-in for the phone services' asynchronous answers (ads, billing, Play Games): their callbacks
// run on the next frame of the stand-in engine's loop, from a hidden behaviour.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIns
{
	public static class NextFrame
	{
		static readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();
		static NextFrameRunner runner;

		public static void Run(Action action)
		{
			// A runner destroyed with its world (Engine.Reset) takes that world's pending answers with it.
			if (runner == null)
			{
				queue.Clear();
				var go = new GameObject("[services]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<NextFrameRunner>();
			}
			queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
		}

		internal static void RunDue()
		{
			while (queue.Count > 0 && queue[0].Key < Time.frameCount)
			{
				var action = queue[0].Value;
				queue.RemoveAt(0);
				action();
			}
		}
	}

	internal sealed class NextFrameRunner : MonoBehaviour
	{
		void Update()
		{
			NextFrame.RunDue();
		}
	}
}
