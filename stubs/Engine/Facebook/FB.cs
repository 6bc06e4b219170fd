// Stand-in for the Facebook SDK 7.x: sign-in succeeds as a local account made from the operating system's user name,
// and the Graph call /me answers that account's name and email. No Facebook service is called.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
	public enum HttpMethod { GET = 0, POST = 1, DELETE = 2 }

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}
	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }

	class Result : ILoginResult, IGraphResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; internal set; }
		public string UserId { get; internal set; }
	}

	public class FB : UnityEngine.ScriptableObject
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;
		static string LocalUser => Environment.UserName;

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			// The callback runs before Init returns, where the SDK calls it later.
			onInitComplete?.Invoke();
		}
		public static void ActivateApp() { }
		public static void LogOut() => AccessToken.CurrentAccessToken = null;
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			AccessToken.CurrentAccessToken = new AccessToken { UserId = "local_" + LocalUser, TokenString = Guid.NewGuid().ToString("N") };
			// Permissions are ignored and the callback runs at once, without error, where the SDK
			// shows a dialog and may report a cancel or an error.
			callback?.Invoke(new Result());
		}
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			var r = new Result();
			if (!IsLoggedIn) r.Error = "not_logged_in";
			else if (query.StartsWith("/me"))
			{
				r.ResultDictionary["name"] = LocalUser;
				r.ResultDictionary["email"] = LocalUser + "@localhost";
			}
			else r.Error = "unknown_query";
			callback?.Invoke(r);
		}
	}

	public static class Utilities
	{
		public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
		{
			if (dictionary.TryGetValue(key, out object o) && o is T t) { value = t; return true; }
			value = default;
			return false;
		}
	}
}
