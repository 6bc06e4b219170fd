// Stand-in for UnityEngine.SceneManagement: a scene is a name; loading one at the end of the frame destroys the root
// objects not kept with DontDestroyOnLoad, then raises sceneLoaded so that the start or a test builds the scene's objects.
using System;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		public string name { get; internal set; }
	}

	public class SceneManager
	{
		internal static string activeName = "";
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static Scene GetActiveScene() => new Scene { name = activeName };
		public static void LoadScene(string sceneName) => EngineLoop.AtEndOfFrame(() => LoadNow(sceneName));
		/// <summary>Makes the scene active at once (the start's first scene).</summary>
		public static void LoadNow(string sceneName)
		{
			EngineLoop.UnloadScene();
			activeName = sceneName;
			Time.LevelLoaded();
			sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
		}
		internal static void Reset() { activeName = ""; }
	}
}
