// The start: Unity's part of loading the first scene. It creates the first scene's objects (Core, UpdatesChecker with
// its ProgressBar and the bundles to preload), runs the frame loop until Application.Quit, reports the preload
// progress, and stops when the game asks for a scene this player does not have.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static readonly List<string> Preloaded = new List<string> { "lab", "langs", "flag" };

    /// <summary>The first scene's objects, as the scene holds them.</summary>
    public static UpdatesChecker CreateFirstScene()
    {
        new GameObject("Core").AddComponent<Core>();
        var root = new GameObject("UpdatesChecker");
        root.SetActive(false);
        var bar = new GameObject("Progress").AddComponent<ProgressBar>();
        bar.transform.SetParent(root.transform, false);
        bar.fill = new GameObject("Fill").AddComponent<Image>();
        bar.fill.transform.SetParent(bar.transform, false);
        bar.label = new GameObject("Label").AddComponent<Text>();
        bar.label.transform.SetParent(bar.transform, false);
        var checker = root.AddComponent<UpdatesChecker>();
        checker.progress = bar;
        checker.bundles = new List<string>(Preloaded);
        root.SetActive(true);
        return checker;
    }

    public static int Main(string[] args)
    {
        SceneManager.LoadNow("Boot");
        UpdatesChecker checker = CreateFirstScene();
        string missing = null;
        SceneManager.sceneLoaded += (scene, mode) => missing = scene.name;
        string shown = null;
        while (!Application.quitRequested && missing == null)
        {
            EngineLoop.Step();
            string progress = checker ? checker.progress.label.text + "/" + checker.progress.Max : null;
            if (progress != null && progress != shown)
            {
                Console.WriteLine("Loading bundles " + progress);
                shown = progress;
            }
            Thread.Sleep((int)(EngineLoop.FrameTime * 1000));
        }
        if (missing != null)
        {
            Console.WriteLine("The game loads the scene \"" + missing + "\", which this player does not have: it stops here.");
        }
        return 0;
    }
}
