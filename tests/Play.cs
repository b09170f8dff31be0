using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Starts the game as the host does (scene 0, the splash loading the main scene) in a fresh persistent-data folder, and plays it as the host's commands do.</summary>
public static class Play
{
	public const float Frame = 1f / 30f;
	public static string DataPath { get; private set; }

	public static Game Start()
	{
		DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		return Restart();
	}

	/// <summary>A second start on the same persistent data (continues the save).</summary>
	public static Game Restart()
	{
		Directory.CreateDirectory(DataPath);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
		// A new process starts with no conversation running and nothing busy; the game keeps both in static lists.
		var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
		((System.Collections.IList)typeof(Coordinator).GetNestedType("_ConversationInstance", flags).GetField("ActiveConvoStack").GetValue(null)).Clear();
		((System.Collections.IList)typeof(Scene.Busy).GetField("currentBusyIds", flags).GetValue(null)).Clear();
		Engine.Reset();
		Scenes.Register();
		SceneManager.LoadScene(0);
		Engine.Run(3f, Frame);
		return Game.Instance;
	}

	/// <summary>A fresh game past the intro: taps the cinematic conversation through, presses Begin, lands in the first world (tutorial running).</summary>
	public static Game StartInWorld()
	{
		var game = Start();
		var intro = Active<UICinematic>();
		for (int i = 0; i < 60 && !intro.CinematicScene.HasDialog; i++)
		{
			Tap(new Vector2(540f, 300f));
			Wait(0.5f);
		}
		Press("BTN_Begin");
		Wait(1f);
		return game;
	}

	public static void Wait(float seconds)
	{
		Engine.Run(seconds, Frame);
	}

	public static void Tap(Vector2 screen)
	{
		PointerInput.Tap(screen);
	}

	/// <summary>A touch on the screen point of hex cell x,y of the world shown.</summary>
	public static void TapCell(int x, int y)
	{
		PointerInput.Tap(CellPoint(x, y));
	}

	/// <summary>The cell's screen point, as the host's `tap cell` finds it.</summary>
	public static Vector2 CellPoint(int x, int y)
	{
		return Program.CellPoint(x, y);
	}

	/// <summary>A touch on a space object (planet, core, merchant, gate) of the planet or galaxy view.</summary>
	public static void TapSpace(Component target)
	{
		Tap(Scene.Instance.CameraManager.MainCamera.WorldToScreenPoint(target.transform.position));
	}

	/// <summary>The host's `press NAME` (or `press NAME = VALUE`): the active control of that name, as a tap on it.</summary>
	public static void Press(string control)
	{
		Assert.True(Program.Press(control), "no active control " + control);
		Wait(Frame);
	}

	/// <summary>Blast off to the planet view at once (the tutorial allows it only later).</summary>
	public static void BlastOff(Game game)
	{
		game.AllowBlastoff = true;
		Wait(Frame);
		Press("BTN_BlastOff");
		Wait(0.5f);
	}

	/// <summary>The phone's back key, as the host's `back`.</summary>
	public static void Back()
	{
		Input.SimulateKeyDown(KeyCode.Escape);
		Wait(0.5f);
	}

	/// <summary>Taps the speech bubble shown, as a player reading on does.</summary>
	public static void Talk(int taps = 1)
	{
		for (int i = 0; i < taps; i++)
		{
			var bubble = Engine.AllObjects<DDialogTemplate>(false).FirstOrDefault(d => d.gameObject.activeInHierarchy);
			if (bubble != null)
			{
				var corners = new Vector3[4];
				((RectTransform)bubble.transform).GetWorldCorners(corners);
				var camera = bubble.GetComponentInParent<Canvas>().worldCamera;
				Tap((Vector2)(camera.WorldToScreenPoint(corners[0]) + camera.WorldToScreenPoint(corners[2])) / 2f);
			}
			Wait(0.2f);
		}
	}

	/// <summary>Taps through the conversation that holds the screen's touches.</summary>
	public static void TalkThrough()
	{
		for (int i = 0; i < 50 && Coordinator.HasActiveConversation; i++)
			Talk();
	}

	public static void CopyFolder(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (var f in Directory.GetFiles(from))
			File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
		foreach (var d in Directory.GetDirectories(from))
			CopyFolder(d, Path.Combine(to, Path.GetFileName(d)));
	}

	/// <summary>The active object of type T.</summary>
	public static T Active<T>() where T : Component
	{
		foreach (var c in Engine.AllObjects<T>(false))
			return c;
		return null;
	}
}
