using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Build index 1: everything the game reads in its scene, in its plainest working form. Structure
/// the logic depends on is wired here; what only needs an object for looks is left to Placeholders.
/// </summary>
public static partial class MainScene
{
	static List<GameObject> roots = new List<GameObject>();

	static Scene scene;
	static Game game;
	static CameraManager cameras;
	static WorldManager worldManager;
	static PlanetManager planetManager;
	static GalaxyManager galaxyManager;
	static Coordinator coordinator;

	public static void Build()
	{
		roots.Clear();

		GameObject main = Go("Main");
		scene = main.AddComponent<Scene>();
		// Game wakes last, as the scene's other objects (planets among them) have woken before it
		// hides the managers.
		game = Go("Game", null, false).AddComponent<Game>();
		Go("GPGames").AddComponent<GPGames>();

		BuildCameras();
		BuildWorldManager();
		BuildSolarManagers();
		BuildContent();
		BuildUI();
		BuildCoordinator();

		scene.Game = game;
		scene.IOSAppId = "com.example.game";
		scene.CameraManager = cameras;
		scene.Persistence = main.AddComponent<Persistence>();
		scene.Settings = main.AddComponent<Settings>();
		scene.AudioManager = main.AddComponent<AudioManager>();
		scene.AdvertManager = main.AddComponent<AdvertManager>();
		scene.AdvertManager.AndroidBannerId = "ca-app-pub-0000000000000000/0000000000";
		scene.PurchaseManager = main.AddComponent<PurchaseManager>();
		scene.PurchaseManager.Game = game;
		scene.PurchaseManager.Technologies = new Technology[] { game.TechnologyGlobal, game.TechnologyOffers };
		scene.Persistence.DLG_CloudConflict = dlgCloudConflict;
		scene.Canvas = canvas;
		scene.CanvasScaler = canvas.GetComponent<CanvasScaler>();

		for (int i = 0; i < roots.Count; i++)
			Placeholders.Fill(roots[i]);
		roots.Clear();
		game.gameObject.SetActive(true);
	}

	// Building blocks

	static GameObject Go(string name, Transform parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent, false);
		else
			roots.Add(go);
		go.SetActive(active);
		return go;
	}

	static T Go<T>(string name, Transform parent = null, bool active = true) where T : Component
	{
		return Go(name, parent, active).AddComponent<T>();
	}

	/// <summary>A UI object stretched over its parent.</summary>
	static GameObject Ui(string name, Transform parent, bool active = true)
	{
		GameObject go = new GameObject(name);
		RectTransform rt = go.AddComponent<RectTransform>();
		go.transform.SetParent(parent, false);
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = Vector2.zero;
		go.SetActive(active);
		return go;
	}

	static T Ui<T>(string name, Transform parent, bool active = true) where T : Component
	{
		return Ui(name, parent, active).AddComponent<T>();
	}

	/// <summary>A UI object over the part of its parent between the anchors.</summary>
	static GameObject Ui(string name, Transform parent, float x0, float y0, float x1, float y1, bool active = true)
	{
		GameObject go = Ui(name, parent, active);
		RectTransform rt = (RectTransform)go.transform;
		rt.anchorMin = new Vector2(x0, y0);
		rt.anchorMax = new Vector2(x1, y1);
		return go;
	}

	static T Ui<T>(string name, Transform parent, float x0, float y0, float x1, float y1, bool active = true) where T : Component
	{
		return Ui(name, parent, x0, y0, x1, y1, active).AddComponent<T>();
	}

	static TextAsset Map(string file)
	{
		string path = Path.Combine(AppContext.BaseDirectory, "Scenes", "Maps", file);
		return new TextAsset(File.ReadAllText(path)) { name = Path.GetFileNameWithoutExtension(file) };
	}

	// Cameras

	static void BuildCameras()
	{
		cameras = Go<CameraManager>("Cameras");
		Transform t = cameras.transform;
		cameras.MainCamera = Go<Camera>("Main", t);
		cameras.MainCamera.tag = "MainCamera";
		cameras.CameraShake = cameras.MainCamera.gameObject.AddComponent<CameraShake>();
		cameras.UICamera = Go<Camera>("UI", t);
		cameras.UICamera.orthographic = true;
		cameras.OverlayCamera = Go<Camera>("Overlay", t);
		cameras.ClearCamera = Go<Camera>("Clear", t);
	}

	static Camera ViewCamera(string name, Transform parent, Vector3 position, float pitch)
	{
		Camera camera = Go<Camera>(name, parent);
		camera.transform.position = position;
		camera.transform.rotation = Quaternion.Euler(pitch, 0f, 0f);
		return camera;
	}
}
