/*
 * Preloads the listed bundles while a progress bar counts them, then loads the Main scene once the
 * preload coroutine has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using LitJson;

public class UpdatesChecker : MonoBehaviour
{
	public ProgressBar progress;
	public List<string> bundles;

	void Start ()
	{
        VersionsLoaded();
	}

	void VersionsLoaded()
	{
		progress.Min = 0;
		progress.Value = 0;
		StartCoroutine(CheckBundles());
	}

	IEnumerator CheckBundles()
	{
		// The bar's range is the number of bundles, and Progress sets its value to whatever count
		// Preload reports.
		progress.Max = bundles.Count;
		yield return StartCoroutine(BundlesManager.Preload(bundles, Progress));
		SceneManager.LoadScene("Main");
	}

	void Progress(int i)
	{
		progress.Value = i;
	}
}
