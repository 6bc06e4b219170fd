// Stand-in for Photon PUN classic: one client in this process and no real network. Connecting, the lobby, creating,
// joining and leaving rooms change this state and call PUN's callbacks by name on every active MonoBehaviour a frame later.
// A room made here has the local player as master client; joining a room this process did not make fails.
using System;
using IEnumerator = System.Collections.IEnumerator;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, none = 4, au = 5, usw = 6, sa = 7, cae = 8, kr = 9, @in = 10 }
public enum ServerConnection { MasterServer = 0, GameServer = 1, NameServer = 2 }
public enum DisconnectCause { DisconnectByClientTimeout = 1040, DisconnectByServerLogic = 1043, ExceptionConnect = 1023 }
public enum PhotonTargets { All = 0, Others = 1, MasterClient = 2 }

public class Region
{
	public CloudRegionCode Code;
	public int Ping;
}

public class ServerSettings : ScriptableObject
{
	public string AppID = "local";
}

public class TypedLobby { }

public class RaiseEventOptions { }

public class RoomOptions
{
	public byte MaxPlayers;
	public Hashtable CustomRoomProperties;
}

public class RoomInfo
{
	public string Name { get; internal set; }
	public Hashtable CustomProperties { get; } = new Hashtable();
	public byte MaxPlayers { get; internal set; }
}

public class Room : RoomInfo
{
	public bool IsOpen { get; set; } = true;
	public bool IsVisible { get; set; } = true;
	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		// Values are copied in with expectedValues and webForward ignored, and no
		// OnPhotonCustomRoomPropertiesChanged callback follows, which PUN sends after a room
		// property change.
		foreach (var p in propertiesToSet) CustomProperties[p.Key] = p.Value;
	}
}

public class PhotonPlayer
{
	public readonly bool IsLocal;
	public int ID { get; internal set; }
	public string NickName { get; set; } = "";
	public Hashtable CustomProperties { get; } = new Hashtable();
	public PhotonPlayer(bool isLocal, int id) { IsLocal = isLocal; ID = id; }
	/// <summary>In a room, every client hears of the change (OnPhotonPlayerPropertiesChanged) a frame later.</summary>
	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		// expectedValues is ignored here, so the change always applies; PUN applies it only when
		// the expected values still match.
		foreach (var p in propertiesToSet) CustomProperties[p.Key] = p.Value;
		if (PhotonNetwork.inRoom) PhotonNetwork.Later(() => PhotonNetwork.SendMonoMessage("OnPhotonPlayerPropertiesChanged", new object[] { this, propertiesToSet }));
	}
	public override string ToString() => NickName;
}

public class NetworkingPeer
{
	public List<Region> AvailableRegions { get; internal set; }
	public CloudRegionCode CloudRegion { get; internal set; } = CloudRegionCode.none;
	public string AppId, GameVersion;
	public void SetApp(string appId, string gameVersion) { AppId = appId; GameVersion = gameVersion; }
	/// <summary>Gets the region list, then connects to the preferred region's master server.</summary>
	public bool ConnectToNameServer()
	{
		PhotonNetwork.Later(() =>
		{
			AvailableRegions = PhotonNetwork.Regions();
			PhotonNetwork.ConnectToRegion(PhotonHandler.BestRegionCodeInPreferences);
		});
		return true;
	}
}

public class PhotonHandler : UnityEngine.MonoBehaviour
{
	static PhotonHandler sp;
	public static PhotonHandler SP
	{
		get
		{
			if (!sp) { var go = new GameObject("PhotonMono"); DontDestroyOnLoad(go); sp = go.AddComponent<PhotonHandler>(); }
			return sp;
		}
	}
	public static CloudRegionCode BestRegionCodeInPreferences
	{
		get => (CloudRegionCode)PlayerPrefs.GetInt("PUNCloudBestRegion", (int)CloudRegionCode.none);
		set => PlayerPrefs.SetInt("PUNCloudBestRegion", (int)value);
	}
	/// <summary>Measures each region's ping (here: a fixed distance per region) and keeps the best one when asked.</summary>
	public IEnumerator PingAvailableRegionsCoroutine(bool connectToBest)
	{
		yield return null;
		var regions = PhotonNetwork.networkingPeer.AvailableRegions ?? (PhotonNetwork.networkingPeer.AvailableRegions = PhotonNetwork.Regions());
		// Ping is 30 + 15 × the region's enum value (eu 30, us 45, asia 60), so eu always comes
		// first and becomes the stored best region, where PUN measures real round trips.
		Region best = regions.OrderBy(r => r.Ping).First();
		BestRegionCodeInPreferences = best.Code;
		if (connectToBest) PhotonNetwork.ConnectToRegion(best.Code);
	}
}

public static class PhotonNetwork
{
	public delegate void EventCallback(byte eventCode, object content, int senderId);
	/// <summary>
	/// Nothing in this stub invokes OnEventCall, so handlers never receive events; PUN calls it for
	/// each event another client raises.
	/// </summary>
	public static event EventCallback OnEventCall;
	public static NetworkingPeer networkingPeer = new NetworkingPeer();
	public static ServerSettings PhotonServerSettings = ScriptableObject.CreateInstance<ServerSettings>();
	static readonly List<Room> myRooms = new List<Room>();
	static readonly List<PhotonPlayer> others = new List<PhotonPlayer>();

	public static bool connected { get; private set; }
	public static bool insideLobby { get; private set; }
	public static Room room { get; private set; }
	public static bool inRoom => room != null;
	public static PhotonPlayer player { get; private set; } = new PhotonPlayer(true, 1);
	public static PhotonPlayer masterClient => inRoom ? player : null;
	public static PhotonPlayer[] playerList => inRoom ? new[] { player }.Concat(others).ToArray() : new PhotonPlayer[0];
	public static PhotonPlayer[] otherPlayers => others.ToArray();
	public static ServerConnection Server => ServerConnection.MasterServer;
	public static bool automaticallySyncScene { get; set; }
	/// <summary>
	/// Gives the chosen region's fixed ping from the table (30 for eu), not a measured one, and 0
	/// when not connected.
	/// </summary>
	public static int GetPing() => connected ? networkingPeer.AvailableRegions?.FirstOrDefault(r => r.Code == networkingPeer.CloudRegion)?.Ping ?? 0 : 0;

	internal static List<Region> Regions() => Enum.GetValues(typeof(CloudRegionCode)).Cast<CloudRegionCode>().Where(c => c != CloudRegionCode.none)
		.Select(c => new Region { Code = c, Ping = 30 + 15 * (int)c }).ToList();

	internal static void Later(Action a) => EngineLoop.AtEndOfFrame(a);

	/// <summary>Calls a PUN callback by name on every active MonoBehaviour.</summary>
	public static void SendMonoMessage(string name, params object[] args)
	{
		foreach (var mb in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
			if (mb.isActiveAndEnabled) Messages.Call(mb, name, args.Length == 0 ? null : args.Length == 1 ? args[0] : args, args.Length > 0);
	}

	internal static void ConnectToRegion(CloudRegionCode code)
	{
		if (code == CloudRegionCode.none) code = CloudRegionCode.eu;
		networkingPeer.CloudRegion = code;
		connected = true;
		SendMonoMessage("OnConnectedToMaster");
	}

	public static bool ConnectUsingSettings(string gameVersion)
	{
		networkingPeer.GameVersion = gameVersion;
		if (networkingPeer.AvailableRegions == null) return networkingPeer.ConnectToNameServer();
		Later(() => ConnectToRegion(PhotonHandler.BestRegionCodeInPreferences));
		return true;
	}

	public static void Disconnect()
	{
		if (!connected) return;
		connected = false;
		insideLobby = false;
		bool hadRoom = room != null;
		room = null;
		others.Clear();
		Later(() =>
		{
			if (hadRoom) SendMonoMessage("OnLeftRoom");
			SendMonoMessage("OnDisconnectedFromPhoton");
		});
	}

	public static bool JoinLobby()
	{
		if (!connected || room != null) return false;
		insideLobby = true;
		Later(() => SendMonoMessage("OnJoinedLobby"));
		return true;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!connected || room != null) return false;
		var r = new Room { Name = roomName ?? Guid.NewGuid().ToString(), MaxPlayers = roomOptions?.MaxPlayers ?? 0 };
		if (roomOptions?.CustomRoomProperties != null) r.SetCustomProperties(roomOptions.CustomRoomProperties);
		myRooms.Add(r);
		room = r;
		insideLobby = false;
		Later(() => { SendMonoMessage("OnCreatedRoom"); SendMonoMessage("OnJoinedRoom"); });
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (!connected || room != null) return false;
		Room r = myRooms.FirstOrDefault(x => x.Name == roomName && x.IsOpen);
		if (r == null)
		{
			Later(() => SendMonoMessage("OnPhotonJoinRoomFailed", new object[] { (short)32758, "Game does not exist" }));
			return true;
		}
		room = r;
		insideLobby = false;
		Later(() => SendMonoMessage("OnJoinedRoom"));
		return true;
	}

	public static bool LeaveRoom(bool becomeInactive = true)
	{
		if (room == null) return false;
		Room leaving = room;
		// The room leaves the list at once, so it cannot be joined again, and becomeInactive is
		// ignored.
		myRooms.Remove(room);
		// as in PUN, the room stays until the leave is done
		Later(() =>
		{
			if (room != leaving) return;
			room = null;
			others.Clear();
			SendMonoMessage("OnLeftRoom");
			if (connected) SendMonoMessage("OnConnectedToMaster");
		});
		return true;
	}

	/// <summary>Another player entering the room (the tests' or the bot's side of a match).</summary>
	public static PhotonPlayer AddRemotePlayer(string nickName)
	{
		var p = new PhotonPlayer(false, 2 + others.Count) { NickName = nickName };
		others.Add(p);
		Later(() => SendMonoMessage("OnPhotonPlayerConnected", p));
		return p;
	}

	public static void LoadLevel(string levelName) => UnityEngine.SceneManagement.SceneManager.LoadScene(levelName);

	/// <summary>There is no other client: the event reaches nobody but is accepted when in a room.</summary>
	public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
	{
		return inRoom;
	}


	/// <summary>Back to a new client (between runs in one process).</summary>
	public static void Reset()
	{
		connected = insideLobby = false;
		room = null;
		myRooms.Clear();
		others.Clear();
		networkingPeer = new NetworkingPeer();
	}
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class PhotonView : UnityEngine.MonoBehaviour
{
	public List<Component> ObservedComponents = new List<Component>();
	/// <summary>RPCs run the [PunRPC] method on this object's scripts locally (all targets include this client).</summary>
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		// Others returns without running anything, since no other client exists; PUN would run it
		// on the other clients only.
		if (target == PhotonTargets.Others) return;
		foreach (var mb in GetComponents<UnityEngine.MonoBehaviour>())
		{
			var m = mb.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
				.FirstOrDefault(x => x.Name == methodName && x.IsDefined(typeof(PunRPC), true));
			if (m == null) continue;
			var ps = m.GetParameters();
			object[] args = ps.Select((p, i) => i < parameters.Length ? parameters[i] : p.DefaultValue).ToArray();
			Messages.Invoke(mb, m, args);
		}
	}
}

public class PhotonTransformView : UnityEngine.MonoBehaviour
{
	public PhotonView view;
	public void SetPhotonView(PhotonView view) => this.view = view;
}

public class PhotonRigidbody2DView : UnityEngine.MonoBehaviour { }

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView => GetComponent<PhotonView>() ?? GetComponentInParent<PhotonView>();
	}
}

namespace ExitGames.Client.Photon
{
	/// <summary>Dictionary whose indexer answers null for a missing key.</summary>
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get => TryGetValue(key, out var v) ? v : null;
			set => base[key] = value;
		}
	}
}
