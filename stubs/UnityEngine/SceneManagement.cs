// Stand-in for UnityEngine.SceneManagement: scenes are built by code (SceneManager.Builders, build index -> builder).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	internal sealed class SceneData
	{
		internal static SceneData DontDestroy = new SceneData(-1) { loaded = true };

		internal readonly int buildIndex;
		internal bool loaded;

		internal SceneData(int buildIndex)
		{
			this.buildIndex = buildIndex;
		}
	}

	public struct Scene : IEquatable<Scene>
	{
		internal readonly SceneData data;

		internal Scene(SceneData data)
		{
			this.data = data;
		}

		public int buildIndex
		{
			get { return data == null ? -1 : data.buildIndex; }
		}

		public string name
		{
			// This stub builds the name from the build index ("Scene3" for index 3), while Unity
			// gives the scene asset's own name.
			get { return data == null ? "" : data == SceneData.DontDestroy ? "DontDestroyOnLoad" : "Scene" + data.buildIndex; }
		}

		public bool isLoaded
		{
			get { return data != null && data.loaded; }
		}

		public bool IsValid()
		{
			return data != null;
		}

		public bool Equals(Scene other)
		{
			return data == other.data;
		}

		public override bool Equals(object obj)
		{
			return obj is Scene s && Equals(s);
		}

		public override int GetHashCode()
		{
			return data == null ? 0 : data.GetHashCode();
		}

		public static bool operator ==(Scene a, Scene b)
		{
			return a.data == b.data;
		}

		public static bool operator !=(Scene a, Scene b)
		{
			return a.data != b.data;
		}
	}

	public static class SceneManager
	{
		/// <summary>Build index -> the code that builds that scene (registered by the game's scene code).</summary>
		public static readonly Dictionary<int, Action> Builders = new Dictionary<int, Action>();

		static readonly List<SceneData> loaded = new List<SceneData>();
		static readonly List<(int index, LoadSceneMode mode, AsyncOperation op)> asyncLoads = new List<(int, LoadSceneMode, AsyncOperation)>();
		static SceneData building;
		static int deferredLoad = -1;

		public static int sceneCount
		{
			get { return loaded.Count; }
		}

		public static Scene GetSceneByBuildIndex(int buildIndex)
		{
			foreach (var s in loaded)
				if (s.buildIndex == buildIndex)
					return new Scene(s);
			return new Scene(null);
		}

		/// <summary>The scene is replaced at the end of the frame (outside a frame, of the next one Engine.Step runs).</summary>
		public static void LoadScene(int sceneBuildIndex)
		{
			deferredLoad = sceneBuildIndex;
		}

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
		{
			// An additive load here runs the scene's builder at once, inside the call. Unity's
			// LoadScene finishes loading in the next frame in both modes. A single load here waits
			// for EndFrame.
			if (mode == LoadSceneMode.Single)
				LoadScene(sceneBuildIndex);
			else
				Build(sceneBuildIndex);
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			asyncLoads.Add((sceneBuildIndex, mode, op));
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			var op = new AsyncOperation();
			if (scene.data == null || !scene.data.loaded)
			{
				op.doneFrame = Time.frameCount;
				return op;
			}
			scene.data.loaded = false;
			loaded.Remove(scene.data);
			Engine.DestroyScene(scene.data);
			op.doneFrame = Time.frameCount + 1;
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
		{
			return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
		}

		static void LoadSingle(int index)
		{
			Engine.DestroyAllExcept(SceneData.DontDestroy);
			foreach (var s in loaded)
				s.loaded = false;
			loaded.Clear();
			Time.LevelLoaded();
			Build(index);
		}

		static void Build(int index)
		{
			if (!Builders.TryGetValue(index, out var builder))
				throw new ArgumentException("Scene with build index " + index + " has no builder in SceneManager.Builders");
			Engine.RunStartupMethods();
			var data = new SceneData(index);
			var prev = building;
			building = data;
			Engine.BeginBuild();
			try
			{
				builder();
			}
			finally
			{
				Engine.EndBuild();
				building = prev;
			}
			data.loaded = true;
			loaded.Add(data);
		}

		internal static SceneData SceneForNewObject()
		{
			if (building != null)
				return building;
			return loaded.Count > 0 ? loaded[loaded.Count - 1] : null;
		}

		internal static void BeginFrame()
		{
			var list = asyncLoads.ToArray();
			asyncLoads.Clear();
			foreach (var (index, mode, op) in list)
			{
				if (mode == LoadSceneMode.Single)
					LoadSingle(index);
				else
					Build(index);
				op.doneFrame = Time.frameCount + 1;
			}
		}

		internal static void EndFrame()
		{
			if (deferredLoad < 0)
				return;
			int index = deferredLoad;
			deferredLoad = -1;
			LoadSingle(index);
		}

		internal static void ResetAll()
		{
			loaded.Clear();
			asyncLoads.Clear();
			building = null;
			deferredLoad = -1;
		}
	}
}
