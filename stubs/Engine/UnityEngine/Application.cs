// Stand-in for Unity's Application, Debug, PlayerPrefs, Screen, Caching, Input, layers and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;

namespace UnityEngine
{
	public class Debug
	{
		/// <summary>Errors and exceptions logged so far (tests read them).</summary>
		public static readonly List<string> errors = new List<string>();
		static bool verbose = Environment.GetEnvironmentVariable("GAME_LOG") == "1";
		/// <summary>
		/// Log and LogWarning print only when GAME_LOG is 1, where Unity always writes them to its
		/// log.
		/// </summary>
		public static void Log(object message) { if (verbose) Console.WriteLine(message); }
		public static void LogWarning(object message) { if (verbose) Console.WriteLine("Warning: " + message); }
		public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogError(object message) { lock (errors) errors.Add(message?.ToString()); Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { lock (errors) errors.Add(e.ToString()); Console.Error.WriteLine("Exception: " + e); }
	}

	public enum SystemLanguage { English = 10, Russian = 30, Unknown = 42 }

	public class Application
	{
		/// <summary>Set by Quit: the start stops its frame loop.</summary>
		public static bool quitRequested;
		public static readonly List<string> openedUrls = new List<string>();
		public static bool isPlaying => true;
		public static string bundleIdentifier => "com.game.cars";
		/// <summary>
		/// The language comes from the LANG variable and is only ever Russian or English, where
		/// Unity reads the system setting and knows many more.
		/// </summary>
		public static SystemLanguage systemLanguage =>
			Environment.GetEnvironmentVariable("LANG")?.StartsWith("ru") == true ? SystemLanguage.Russian : SystemLanguage.English;
		/// <summary>The folder of PlayerPrefs and caches: GAME_DATA_PATH, else a folder under the user's data.</summary>
		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cars-game");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string temporaryCachePath => Path.Combine(persistentDataPath, "cache");
		public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("OpenURL " + url); }
		public static void Quit() { quitRequested = true; }
	}

	public class PlayerPrefs
	{
		static Dictionary<string, object> prefs;
		static string loadedFrom;
		static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs != null && loadedFrom == FilePath) return prefs;
				prefs = new Dictionary<string, object>();
				loadedFrom = FilePath;
				if (File.Exists(FilePath))
				{
					JsonData d = JsonMapper.ToObject(File.ReadAllText(FilePath));
					foreach (string k in d.Keys) prefs[k] = d[k].IsString ? (object)(string)d[k] : d[k].IsDouble ? (float)(double)d[k] : (object)(int)d[k];
				}
				return prefs;
			}
		}
		/// <summary>
		/// Every set or delete writes the whole file at once, where Unity keeps changes in memory
		/// until Save or quit.
		/// </summary>
		static void Set(string key, object v) { Prefs[key] = v; Save(); }
		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static void SetInt(string key, int value) => Set(key, value);
		public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static string GetString(string key) => GetString(key, "");
		public static void SetString(string key, string value) => Set(key, value);
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }
		public static void Save()
		{
			var d = new JsonData();
			d.SetJsonType(JsonType.Object);
			foreach (var p in Prefs) d[p.Key] = p.Value is string s ? new JsonData(s) : p.Value is float f ? new JsonData((double)f) : new JsonData((int)p.Value);
			File.WriteAllText(FilePath, d.ToJson());
		}
	}

	public class Screen
	{
		/// <summary>
		/// A fixed 1280×720 screen, where Unity reports the real display.
		/// </summary>
		public static int width = 1280;
		public static int height = 720;
	}

	public class Caching
	{
		public static bool CleanCache()
		{
			string p = Application.temporaryCachePath;
			if (Directory.Exists(p)) Directory.Delete(p, true);
			return true;
		}
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}
	public class Input
	{
		/// <summary>Touches of this frame, as a device would report them.</summary>
		public static readonly List<Touch> touches = new List<Touch>();
		public static int touchCount => touches.Count;
		public static Touch GetTouch(int index) => touches[index];
	}

	public struct LayerMask
	{
		public static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		public static int NameToLayer(string layerName)
		{
			int i = layers.IndexOf(layerName);
			// An unknown non-empty name is added and gets a new index, where Unity answers -1.
			if (i < 0 && !string.IsNullOrEmpty(layerName)) { layers.Add(layerName); i = layers.Count - 1; }
			return i;
		}
	}

	public struct SortingLayer
	{
		static readonly List<string> names = new List<string> { "Default" };
		public static int NameToID(string name)
		{
			if (!names.Contains(name)) names.Add(name);
			return names.IndexOf(name);
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
	public class CreateAssetMenuAttribute : Attribute { }
	public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}
