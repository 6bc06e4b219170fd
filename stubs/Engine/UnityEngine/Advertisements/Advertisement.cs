// Stand-in for Unity Ads 2.x: ready once initialised, and every ad shown reports Finished. No ad service is called.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed = 0, Skipped = 1, Finished = 2 }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool isInitialized { get; private set; }
		/// <summary>How many ads were shown.</summary>
		public static int shown { get; private set; }
		public static void Initialize(string gameId) => Initialize(gameId, false);
		public static void Initialize(string gameId, bool testMode) => isInitialized = true;
		public static bool IsReady(string placementId = null) => isInitialized;
		public static void Show(string placementId, ShowOptions showOptions)
		{
			if (!isInitialized) { showOptions?.resultCallback?.Invoke(ShowResult.Failed); return; }
			shown++;
			EngineLoop.AtEndOfFrame(() => showOptions?.resultCallback?.Invoke(ShowResult.Finished));
		}
	}
}
