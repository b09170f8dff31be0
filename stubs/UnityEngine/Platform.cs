// Stand-ins for UnityEngine's player services: Application, PlayerPrefs (a file), Debug (console), Screen, Input
// (set by the host/tests), QualitySettings, SystemInfo, TextAsset, RuntimePlatform.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public static class Application
	{
		static string dataPath;

		/// <summary>
		/// Always Android, whatever the host runs on, unlike Unity, which reports the platform the
		/// player actually runs on.
		/// </summary>
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>Set by Quit(); the host exits when it sees it.</summary>
		public static bool QuitRequested { get; private set; }

		/// <summary>Env var PERSISTENT_DATA_PATH, default &lt;current dir&gt;/persistent (created if missing).</summary>
		public static string persistentDataPath
		{
			get
			{
				if (dataPath == null)
				{
					string env = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
					dataPath = Path.GetFullPath(string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "persistent") : env);
					Directory.CreateDirectory(dataPath);
				}
				return dataPath;
			}
		}

		public static void Quit()
		{
			PlayerPrefs.Save();
			QuitRequested = true;
		}

		/// <summary>
		/// Only prints the address to the console; Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url)
		{
			Console.WriteLine("[OpenURL] " + url);
		}

		internal static void ResetAll()
		{
			dataPath = null;
			QuitRequested = false;
			targetFrameRate = -1;
		}
	}

	/// <summary>Kept in &lt;persistentDataPath&gt;/playerprefs.txt, one "type key value" line per key (tab separated, escaped).</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
					Load();
				return values;
			}
		}

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); }
		}

		static void Load()
		{
			values = new Dictionary<string, object>();
			if (!File.Exists(FilePath))
				return;
			foreach (var line in File.ReadAllLines(FilePath))
			{
				var parts = line.Split('\t');
				if (parts.Length != 3)
					continue;
				string key = Unescape(parts[1]), v = Unescape(parts[2]);
				switch (parts[0])
				{
					case "i":
						values[key] = int.Parse(v, CultureInfo.InvariantCulture);
						break;
					case "f":
						values[key] = float.Parse(v, CultureInfo.InvariantCulture);
						break;
					default:
						values[key] = v;
						break;
				}
			}
		}

		public static void Save()
		{
			if (values == null)
				return;
			var sb = new StringBuilder();
			foreach (var kv in values)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
			}
			File.WriteAllText(FilePath, sb.ToString());
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value;
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Values[key] = value;
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value ?? "";
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
		}

		internal static void ResetAll()
		{
			values = null;
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		/// <summary>
		/// The context object is ignored; in Unity it only links the console entry to that object
		/// in the Editor.
		/// </summary>
		public static void Log(object message, Object context)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.Error.WriteLine("[Warning] " + message);
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("[Error] " + message);
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine("[Exception] " + exception);
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed start values for a portrait phone screen, not read from any display as Unity does.
		/// </summary>
		public static int width { get; private set; } = 1080;
		public static int height { get; private set; } = 1920;
		public static float dpi { get; private set; } = 400f;
		public static bool fullScreen { get; set; } = true;

		/// <summary>
		/// The new size is visible at once here, whereas Unity applies a resolution change only
		/// when the current frame ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
			Transform.Changed();
		}

		internal static void ResetAll()
		{
			SetResolution(1080, 1920, true);
		}
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	/// <summary>What the host/tests simulate holds for the next frame only (cleared at the end of Engine.Step).</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static readonly bool[] mouseDown = new bool[3];

		public static Vector3 mousePosition { get; set; }
		public static int touchCount { get; set; }

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return mouseDown[button];
		}

		public static void SimulateKeyDown(KeyCode key)
		{
			keysDown.Add(key);
		}

		public static void SimulateMouseDown(int button, Vector2 position)
		{
			mouseDown[button] = true;
			mousePosition = new Vector3(position.x, position.y, 0f);
		}

		public static void SimulateMouseUp(int button, Vector2 position)
		{
			mousePosition = new Vector3(position.x, position.y, 0f);
		}

		internal static void EndFrame()
		{
			keysDown.Clear();
			for (int i = 0; i < 3; i++)
				mouseDown[i] = false;
		}

		internal static void ResetAll()
		{
			keysDown.Clear();
			for (int i = 0; i < 3; i++)
				mouseDown[i] = false;
			mousePosition = Vector3.zero;
			touchCount = 0;
		}
	}

	public static class QualitySettings
	{
		static int level = 2;

		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel()
		{
			return level;
		}

		public static void SetQualityLevel(int index)
		{
			level = index;
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = index;
		}
	}

	public static class SystemInfo
	{
		public static string deviceModel
		{
			get { return "StandIn Device"; }
		}

		public static string graphicsDeviceName
		{
			get { return "StandIn Graphics"; }
		}
	}

	public class TextAsset : Object
	{
		readonly string content;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			content = text ?? "";
		}

		public string text
		{
			get { return content; }
		}

		/// <summary>
		/// Always the UTF-8 encoding of text; in Unity, bytes gives the raw file contents, which
		/// can differ from text for binary or non-UTF-8 files.
		/// </summary>
		public byte[] bytes
		{
			get { return Encoding.UTF8.GetBytes(content); }
		}

		public override string ToString()
		{
			return content;
		}
	}
}
