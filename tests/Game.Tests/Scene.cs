using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds what a scene would hold and runs the frame loop, as the engine would.</summary>
public static class Scene
{
    /// <summary>A fresh engine, PlayerPrefs in a new folder, and the game's static state cleared.</summary>
    public static void Reset()
    {
        EngineLoop.Reset();
        PhotonNetwork.Reset();
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", folder);
        Localization.langs.Clear();
        Localization.dictionary.Clear();
        Localization.fields.Clear();
        Localization.currentLang = null;
        Core.authData = null;
        Core.sessionID = null;
        BundlesManager.CleanCache();
        Debug.errors.Clear();
    }

    public static GameObject Object(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        return Object(name, parent, active).AddComponent<T>();
    }

    public static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++) EngineLoop.Step();
    }

    /// <summary>Steps until the condition holds, letting real replies arrive; fails after the timeout.</summary>
    public static void StepUntil(Func<bool> condition, double seconds = 10)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("Condition not met; errors: " + string.Join("\n", Debug.errors));
            EngineLoop.Step();
            Thread.Sleep(1);
        }
    }

    /// <summary>Puts a bundle into the download cache, as if fetched before.</summary>
    public static void CacheBundle(string name, string json)
    {
        string folder = Path.Combine(Application.temporaryCachePath, "bundles");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, name), json);
    }

    public static void Click(Component c) => UnityEngine.EventSystems.ExecuteEvents.Click(c.gameObject);
}
