// The start: does Unity's and the phone's part. Builds scene 0 through the stand-in SceneManager, runs frames at a
// fixed step and reads typed commands (README lists them) from standard input or from the file named as argument.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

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
			Press(string.Join(" ", a.Skip(1)));
			Engine.Step(Step);
			break;
		case "back":
			Input.SimulateKeyDown(KeyCode.Escape);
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

	/// <summary>The active controls a tap can reach (none under a canvas group that lets taps through).</summary>
	static IEnumerable<Selectable> Controls()
	{
		return Engine.AllObjects<Selectable>(false).Where(c => c.IsActive() && c.interactable && c.GetComponentsInParent<CanvasGroup>().All(g => !g.enabled || g.blocksRaycasts));
	}

	/// <summary>
	/// A tap on the active Button named NAME (its onClick), or NAME = VALUE set on the active Toggle or Slider of that
	/// name (its listeners run). Type.Method calls a designer's [ContextMenu] method, as the editor does.
	/// </summary>
	public static bool Press(string command)
	{
		int eq = command.IndexOf(" = ");
		string name = eq >= 0 ? command.Substring(0, eq) : command;
		Selectable control = Controls().FirstOrDefault(c => c.name == name && (c is Button) == (eq < 0));
		if (control is Button)
			((Button)control).OnPointerClick(new PointerEventData(EventSystem.current));
		else if (control is Toggle)
			((Toggle)control).isOn = bool.Parse(command.Substring(eq + 3));
		else if (control is Slider)
			((Slider)control).value = F(command.Substring(eq + 3));
		else if (!DesignerAction(command))
		{
			Console.WriteLine("! no active control is named " + name);
			return false;
		}
		return true;
	}

	static bool DesignerAction(string command)
	{
		int dot = command.LastIndexOf('.');
		Type type = dot > 0 ? typeof(Game).Assembly.GetType(command.Substring(0, dot)) : null;
		MethodInfo method = type == null ? null : type.GetMethod(command.Substring(dot + 1), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes);
		if (method == null || !method.IsDefined(typeof(ContextMenu)) || !typeof(Component).IsAssignableFrom(type))
			return false;
		// The designer picks the object in the editor (shown or not), or adds the component to a new one.
		Component self = Engine.AllObjects(type, false).Concat(Engine.AllObjects(type)).Cast<Component>().FirstOrDefault() ?? new GameObject(type.Name).AddComponent(type);
		method.Invoke(self, null);
		return true;
	}

	/// <summary>The screen stand-in: active pages and dialogs, the text of every active Text/TMP component, the active controls (toggles and sliders with their values).</summary>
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
		Console.WriteLine("controls: " + string.Join(", ", Controls().Select(c => c is Toggle ? c.name + "=" + ((Toggle)c).isOn.ToString().ToLowerInvariant()
			: c is Slider ? c.name + "=" + ((Slider)c).value.ToString(CultureInfo.InvariantCulture) : c.name).Distinct()));
	}
}
