// Stand-in for the engine's host side: what the start and the tests do in the engine's place (build scenes, run frames, press keys).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Host
	{
		// PlayerPrefs file: the environment's PLAYERPREFS, else ~/.battlesim/playerprefs.txt.
		public static string PrefsPath
		{
			get { return Engine.prefsPath; }
			set { Engine.prefsPath = value; PlayerPrefs.Reload(); }
		}
		static Host()
		{
			Engine.prefsPath = Environment.GetEnvironmentVariable("PLAYERPREFS")
				?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".battlesim", "playerprefs.txt");
		}

		public static List<string> Log { get { return Engine.log; } }
		public static bool QuitRequested { get { return Engine.quit; } }
		public static int DrawMeshCalls { get { return Graphics.drawCalls; } }
		public static List<string> Labels { get { return GUI.labels; } }
		public static bool IsPlaying { set { Application.isPlaying = value; } }
		public static string DataPath { set { Application.dataPath = value; } }

		// Scenes in build order: the index is the one Application.LoadLevel(int) and OnLevelWasLoaded use.
		public static void RegisterScene(string name, Action build) { Engine.scenes.Add(new KeyValuePair<string, Action>(name, build)); }
		public static void LoadScene(string name) { Engine.LoadScene(name); }
		// Builds objects as a scene file would: every Awake comes after the whole build.
		public static void Build(Action build) { Engine.Build(build); }

		// The first live component of a type, as a test finds what a scene holds.
		public static T Find<T>() where T : Component { foreach (T c in Engine.Live<T>()) return c; return null; }

		public static void Frame(float dt = 1 / 30f) { Engine.Frame(dt); }
		public static void Frames(int n, float dt = 1 / 30f) { for (int i = 0; i < n; i++) Engine.Frame(dt); }
		public static bool RunUntil(Func<bool> done, int maxFrames, float dt = 1 / 30f)
		{
			for (int i = 0; i < maxFrames; i++) { if (done()) return true; Engine.Frame(dt); }
			return done();
		}

		public static void Key(KeyCode key, bool held) { if (held) Input.wanted.Add(key); else Input.wanted.Remove(key); }
		// Holds the key for one frame and lets it go in the next.
		public static void Press(KeyCode key, float dt = 1 / 30f) { Key(key, true); Frame(dt); Key(key, false); Frame(dt); }
		public static void Axis(string name, float value) { Input.axes[name] = value; }
		public static void Button(string name, bool held) { if (held) Input.buttons.Add(name); else Input.buttons.Remove(name); }
		public static void Mouse(Vector3 position) { Input.mousePosition = position; }

		// Back to a new engine: no objects, scenes, keys, prefs changes or clocks.
		public static void Reset(string prefsPath = null)
		{
			foreach (GameObject g in Engine.objects.ToArray()) Engine.DestroyNow(g);
			Engine.objects.Clear(); Engine.destroyQueue.Clear(); Engine.scenes.Clear(); Engine.log.Clear(); Engine.toWake.Clear();
			Engine.pendingScene = null; Engine.quit = false; Engine.building = 0; Engine.touching.Clear();
			Input.wanted.Clear(); Input.held.Clear(); Input.down.Clear(); Input.up.Clear(); Input.axes.Clear(); Input.buttons.Clear();
			Input.mousePosition = Vector3.zero;
			Time.timeScale = 1; Time.deltaTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = Time.time = 0; Time.frameCount = 0;
			Application.isPlaying = true; Cursor.visible = true; Screen.lockCursor = false;
			AudioListener.volume = 1;
			Random.Seed(0);
			Shader.Reset();
			UniExtensions.Async.Jobs.Reset();
			SteamVR_Controller.Reset();
			if (prefsPath != null) PrefsPath = prefsPath;
		}
	}
}
