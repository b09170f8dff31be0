// The start: does Unity's and the phone's part. Builds scene 0 through the stand-in SceneManager, runs frames at a
// fixed step and reads typed commands (README lists them) from standard input or from the file named as argument.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class Program
{
	const float Step = 1f / 30f;

	static int Main(string[] args)
	{
		TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		Scenes.Register();
		SceneManager.LoadScene(0);
		Frames(2f);
		string line;
		while (!Application.QuitRequested && (line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;
			Console.WriteLine("> " + line);
			try
			{
				if (!Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
					break;
			}
			catch (Exception e)
			{
				Console.WriteLine("! " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
			}
		}
		if (!Application.QuitRequested)
			Engine.SendQuit();
		return 0;
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	static bool paused;

	/// <summary>Runs frames paced to the wall clock, as a phone would: the game also measures time with DateTime.UtcNow.</summary>
	static void Frames(float seconds)
	{
		// A paused app (in the background) runs no frames; only the wall clock moves on.
		if (paused)
		{
			System.Threading.Thread.Sleep((int)(seconds * 1000));
			return;
		}
		var clock = System.Diagnostics.Stopwatch.StartNew();
		int frames = 0;
		for (float t = 0; t < seconds - 1e-4f; t += Step)
		{
			Engine.Step(Step);
			int ahead = (int)(++frames * Step * 1000 - clock.ElapsedMilliseconds);
			if (ahead > 0)
				System.Threading.Thread.Sleep(ahead);
		}
	}

	static bool Run(string[] a)
	{
		switch (a[0])
		{
		case "tap":
			Vector2 p = a[1] == "cell" ? CellPoint(int.Parse(a[2]), int.Parse(a[3])) : new Vector2(F(a[1]), F(a[2]));
			PointerInput.Tap(p);
			break;
		case "drag":
			PointerInput.Drag(new Vector2(F(a[1]), F(a[2])), new Vector2(F(a[3]), F(a[4])), 10);
			break;
		case "press":
			Press(a[1], a.Length > 2 ? string.Join(" ", a.Skip(2)) : null);
			Engine.Step(Step);
			break;
		case "wait":
			Frames(F(a[1]));
			break;
		case "pause":
			Engine.SendPause(true);
			Engine.Step(Step);
			paused = true;
			break;
		case "resume":
			paused = false;
			Engine.SendPause(false);
			Engine.Step(Step);
			break;
		case "show":
			Show();
			break;
		case "quit":
			Engine.SendQuit();
			return false;
		default:
			Console.WriteLine("! unknown command");
			break;
		}
		return true;
	}

	/// <summary>The screen point of hex cell X,Y of the world shown, at the wrapped copy nearest the camera (as World.Arrange places it).</summary>
	public static Vector2 CellPoint(int x, int y)
	{
		var world = Game.Instance.WorldManager.World;
		var camera = Scene.Instance.CameraManager.MainCamera;
		Vector2 focal = camera.ViewportPointToRay(new Vector3(0.5f, 0.6f, 0f)).ProjectTo(Vector3.up).XZ();
		float width = world.Width * PointH.HexHSize, height = world.Height * PointH.HexVSize;
		Vector2 cell = new PointH(x, y).ToVector2();
		cell.x += Mathf.Round((focal.x - cell.x) / (width + 0.01f)) * width;
		cell.y += Mathf.Round((focal.y - cell.y) / (height + 0.01f)) * height;
		return camera.WorldToScreenPoint(cell.Y(0f));
	}

	/// <summary>What a scene button wired to Type.Method does: call it on the active object of that type.</summary>
	static void Press(string target, string arg)
	{
		int dot = target.LastIndexOf('.');
		var type = typeof(Game).Assembly.GetType(target.Substring(0, dot), true);
		var methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
			.Where(m => m.Name == target.Substring(dot + 1) && m.GetParameters().Count(q => !q.IsOptional) <= (arg == null ? 0 : 1)
				&& m.GetParameters().Length >= (arg == null ? 0 : 1))
			.OrderBy(m => m.GetParameters().Length > 0 && !Convertible(m.GetParameters()[0].ParameterType) ? 1 : 0).ToArray();
		if (methods.Length == 0)
			throw new MissingMethodException(target);
		var method = methods[0];
		object self = null;
		if (!method.IsStatic)
		{
			self = Engine.AllObjects(type).Cast<Component>().FirstOrDefault(c => c.gameObject.activeInHierarchy);
			if (self == null)
				throw new InvalidOperationException("no active " + type.Name);
		}
		var parameters = method.GetParameters();
		object[] args = parameters.Select((q, i) => i == 0 && arg != null ? Convert(arg, q.ParameterType) : q.DefaultValue).ToArray();
		var result = method.Invoke(self, args);
		if (method.ReturnType != typeof(void))
			Console.WriteLine("= " + result);
	}

	static bool Convertible(Type type)
	{
		return type.IsEnum || type.IsPrimitive || type == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(type);
	}

	static object Convert(string arg, Type type)
	{
		if (type.IsEnum)
			return Enum.Parse(type, arg);
		if (typeof(UnityEngine.Object).IsAssignableFrom(type))
			return Engine.AllObjects(type).Cast<UnityEngine.Object>().FirstOrDefault(o => o.name == arg);
		return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
	}

	/// <summary>The screen stand-in: active pages and dialogs, then the text of every active Text/TMP component.</summary>
	static void Show()
	{
		foreach (var page in Engine.AllObjects(typeof(MonoBehaviour)).Cast<MonoBehaviour>()
			.Where(b => b.gameObject.activeInHierarchy && (b is UIPage || b.GetType().Name.StartsWith("DLG_"))))
			Console.WriteLine("[" + page.GetType().Name + "] " + page.name);
		foreach (var c in Engine.AllObjects(typeof(Component)).Cast<Component>().Where(c => c.gameObject.activeInHierarchy))
		{
			string text = c is UnityEngine.UI.Text ? ((UnityEngine.UI.Text)c).text : c is TMPro.TMP_Text ? ((TMPro.TMP_Text)c).text : null;
			if (!string.IsNullOrEmpty(text))
				Console.WriteLine("  " + c.name + ": " + text.Replace("\n", " | "));
		}
	}
}
