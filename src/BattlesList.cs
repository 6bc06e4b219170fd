/*
 * Drives the battle lobby on Photon. It connects to a cloud region, shows open rooms reported by
 * the PHP backend, and creates, joins or cancels two-player rooms. Start-up calls Connect, which
 * runs Init, and Photon callbacks (connected to master, joined lobby, joined room, player
 * connected) move the flow on from there. Two repeating invokes poll the backend for online counts
 * and keep the player's own room alive. The static self reference lets static helpers such as
 * ChangeRegion and HideAllBids reach the scene instance, so OnAwake must run before them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;
using LitJson;

public class BattlesList : Photon.MonoBehaviour, IAwakeable {
	public GameObject loading;

	public Text bountyText;

	public Text testBountyText;

	public Toggle filterToggle;

	public Transform container;
	public BattleBid bidPrefab;

	public GameObject createButton;
	public GameObject cancelButton;
	public GameObject randomButton;

	public Text roomsCount;
	public Text playerCount;
	public Text regionPlayersCount;

	public Text regionText;
	public Text pingText;

	/// <summary>
	/// Every bid object the list can show. HideAllBids rebuilds the free pool from it, so the
	/// number of rooms shown at once is capped by its count.
	/// </summary>
	public List<BattleBid> allBids;
	/// <summary>
	/// Bids not yet assigned to a room; UpdateOnlineInfoCallback takes them from the front.
	/// </summary>
	private List<BattleBid> bidsPool;
	/// <summary>
	/// Maps a room name to the bid currently showing it.
	/// </summary>
	private Dictionary<string, BattleBid> bidsList = new Dictionary<string, BattleBid>();

	private bool listWithFilter = true;

	/// <summary>
	/// Time of the last confirmed backend keep-alive. Update cancels the room once it is older than
	/// GameSettings.BattleExpirationTime.
	/// </summary>
	private float lastRoomUpdateTime;
	/// <summary>
	/// Set when this player's room becomes ready, and compared with GameSettings.MaxRoomWaitTime to
	/// start a bot match.
	/// </summary>
	private float roomCreatedTime;

	/// <summary>
	/// True while this player hosts a room whose id property is set. It gates the keep-alive in
	/// ListRoomsUpdate and is cleared by OnCloseRoom.
	/// </summary>
	private static bool roomReady;
	private static bool waitingForBot;
	/// <summary>
	/// Backend battle id kept between CreateMatch and OnJoinedRoom, which copies it into the room's
	/// id property.
	/// </summary>
	private static int battle_id;

	private static BattlesList self;

	/// <summary>
	/// Static, so the language-based region switch in OnConnectedToMaster happens at most once
	/// while the app runs, even across scene loads.
	/// </summary>
	private static bool regionChangedToStandard;

	/// <summary>
	/// Set when a match was asked for while offline. OnJoinedLobby clears it and calls RandomMatch.
	/// </summary>
	private bool findMatchAfterConnet;

	void IAwakeable.OnAwake() {
		self = this;
	}

	void IAwakeable.OnStart() {
		bountyText.text = GameSettings.SilverForWin.ToString();
		testBountyText.text = GameSettings.SilverForTestMatch.ToString();
		// The filter defaults to on (1) when the preference was never saved.
		listWithFilter = PlayerPrefs.GetInt("list_room_filter", 1) == 1;
		filterToggle.isOn = listWithFilter;
		Connect();
		// Cancelling first keeps repeated starts from stacking duplicate repeating invokes. Both
		// invokes first fire after 10 seconds.
		CancelInvoke("ListRoomsUpdate");
		CancelInvoke("UpdateOnlineInfo");
		InvokeRepeating("ListRoomsUpdate", 10f, GameSettings.BattlesRefreshFrequency);
		InvokeRepeating("UpdateOnlineInfo", 10f, GameSettings.UpdateOnlineInfoFrequency);
	}

	/// <summary>
	/// Region to use on the next Init. ChangeRegion sets it before disconnecting, and Init resets
	/// it to none once it is used.
	/// </summary>
	private static CloudRegionCode nextRegion = CloudRegionCode.none;

	public static CloudRegionCode CloudRegion {
		get {
			return PhotonNetwork.networkingPeer.CloudRegion;
		}
	}

	private static string GameVersion {
		get {
			// For example, a GameSettings.GameVersion of "1.4" gives "1.4.0".
			return GameSettings.GameVersion + ".0";
		}
	}

	private void OnApplicationFocus(bool focus) {
		// Regaining focus while disconnected forces a reconnect to the current region; force skips
		// the same-region check.
		if (focus && !PhotonNetwork.connected) {
			ChangeRegion(PhotonNetwork.networkingPeer.CloudRegion, true);
		}
	}

	void Update() {
		if (PhotonNetwork.room != null) {
			// Example: with BattleExpirationTime 30 and the last keep-alive at 100 s, the room is
			// cancelled once the time passes 130 s. Resetting lastRoomUpdateTime afterwards stops
			// the timeout from firing again on every frame.
			if (lastRoomUpdateTime + GameSettings.BattleExpirationTime < Time.timeSinceLevelLoad) {
				CancelMatch();
				ConfirmPanel.Show(Localization.Get("connection_timeout"));
				lastRoomUpdateTime = Time.timeSinceLevelLoad;
			} else if (GameSettings.EnableBot && waitingForBot && roomCreatedTime + GameSettings.MaxRoomWaitTime < Time.timeSinceLevelLoad) {
				StartMatchWithBot();
			}
		}
	}

	public static void Connect() {
		// Does nothing until OnAwake has stored the instance.
		if (self)
			self.Init();
	}

	public void Init() {
		// Unity's bool check is false for a destroyed component, so calls that arrive after the
		// object is gone are ignored.
		if (!this)
			return;

		MatchController.matchWithBot = false;
		MatchController.simulateEnemy = false;
		
		// Region priority is a pending nextRegion, then the saved preference, then eu when nothing
		// is saved.
		if (nextRegion != CloudRegionCode.none) {
			PhotonHandler.BestRegionCodeInPreferences = nextRegion;
		}
		else if (PhotonHandler.BestRegionCodeInPreferences == CloudRegionCode.none) {
			PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.eu;
		}
		nextRegion = CloudRegionCode.none;

		loading.SetActive(true);
		// The spinner is hidden after 5 seconds whatever the connection state.
		Invoke("HideLoading", 5f);

		waitingForBot = false;
		roomReady = false;
		HideAllBids();

		// With no region list yet, the app id and version are set and the name server is
		// contacted; otherwise ConnectToPhoton is used.
		if (PhotonNetwork.networkingPeer.AvailableRegions == null) {
			PhotonNetwork.networkingPeer.SetApp(PhotonNetwork.PhotonServerSettings.AppID, GameVersion);
			PhotonNetwork.networkingPeer.ConnectToNameServer();
		}
		else {
			ConnectToPhoton();
		}
	}

	private void HideLoading() {
		loading.SetActive(false);
	}

	private void ConnectToPhoton() {
		if (!PhotonNetwork.connected) {
			PhotonNetwork.ConnectUsingSettings(GameVersion);
		}
		else { // чтобы не вис вечно
			loading.SetActive(false);
		}
	}

	public static void ChangeRegion(CloudRegionCode code, bool force = false) {
		if (PhotonNetwork.networkingPeer.CloudRegion != code || force) {
			// A live connection cannot switch regions directly. The target is kept in nextRegion,
			// and OnDisconnectedFromPhoton reconnects with it.
			if (PhotonNetwork.connected) {
				RegionsWindow.SetLoading();
				self.loading.SetActive(true);
				self.Invoke("HideLoading", 5f);
				nextRegion = code;
				PhotonNetwork.Disconnect();
			}
			else {
				PhotonHandler.BestRegionCodeInPreferences = code;
				Connect();
			}
		}
	}

	private void OnDisconnectedFromPhoton() {
		// Only a pending region change triggers a reconnect here; other disconnects leave
		// nextRegion at none.
		if (nextRegion != CloudRegionCode.none) {
			PhotonHandler.BestRegionCodeInPreferences = nextRegion;
            Connect();
        }
	}
	
	public virtual void OnConnectedToMaster() {
		// On the first master connection the region follows the language: ch goes to asia, kor
		// goes to kr, and en or any other language goes to eu. If the current region differs,
		// ChangeRegion reconnects and this call returns. The flag is already set, so the next call
		// goes on normally.
		if (!regionChangedToStandard) {
			regionChangedToStandard = true;
			CloudRegionCode code = CloudRegionCode.eu;
            switch (Localization.currentLang) {
			case "en": code = CloudRegionCode.eu; break;
			case "ch": code = CloudRegionCode.asia; break;
			case "kor": code = CloudRegionCode.kr; break;
			}
			if (PhotonNetwork.networkingPeer.CloudRegion != code) {
				ChangeRegion(code);
				return;
			}
		}
		loading.SetActive(false);
		PhotonNetwork.automaticallySyncScene = true;
		PhotonNetwork.player.NickName = Core.user["name"].ToString();
		if (!PhotonNetwork.insideLobby) {
			if (!PhotonNetwork.JoinLobby()) {
				ConfirmPanel.Show(Localization.Get("er_join_lobby"));
			}
		}

		// Reports the connected region to the backend.
		JsonData requestData = new JsonData();
		requestData["r"] = CloudRegion.ToString();
		PHP.Request(PHPAction.SetRegion, requestData);

		UpdateOnlineInfo();
		RegionsWindow.Refresh();
		if (PhotonNetwork.networkingPeer.AvailableRegions != null) {
			regionText.text = CloudRegion.ToString().ToUpper();
			foreach (Region region in PhotonNetwork.networkingPeer.AvailableRegions) {
				if (region.Code == CloudRegion) {
					pingText.text = region.Ping.ToString();
				}
			}
		}
	}
	
	private void OnConnectionFail(DisconnectCause cause) {
		// With internet available, the saved region is cleared and Init reconnects, falling back
		// to eu unless a region change is pending.
		if (Core.isInternetReachable) {
			PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.none;
			Connect();
			Debug.LogWarning("[CODE] " + Localization.Get("er_photon_disconnect") + ": " + cause);
		}
		else {
			loading.SetActive(false);
			ConfirmPanel.Show(Localization.Get("er_no_internet"));
		}
	}
	
	private void OnFailedToConnectToPhoton(DisconnectCause cause) {
		// Same recovery as OnConnectionFail, but for a failed first connection.
		if (Core.isInternetReachable) {
			PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.none;
			Connect();
			Debug.LogWarning("[CODE] " + Localization.Get("er_photon_connect_faile") + ": " + cause);
		}
		else {
			loading.SetActive(false);
			ConfirmPanel.Show(Localization.Get("er_no_internet"));
		}
	}

	void OnJoinedLobby() {
		ListRoomsUpdate();
		if (findMatchAfterConnet) {
			findMatchAfterConnet = false;
			RandomMatch();
		}
	}

	public void UpdateOnlineInfo() {
		if (!this)
			return;

		// The backend is queried only while the list is visible.
		if (container.gameObject.activeInHierarchy) {
			JsonData requestData = new JsonData();
			requestData["r"] = CloudRegion.ToString();
			// With the filter on and a car loaded as a JSON object, the car's rating is sent as l.
			if (listWithFilter && Hangar.currentCar != null && Hangar.currentCar.GetJsonType() == JsonType.Object) {
				requestData["l"] = Hangar.currentCar["rating"];
			}
			requestData["v"] = GameSettings.GameVersion;
			PHP.Request(PHPAction.UpdateOnlineInfo, requestData, UpdateOnlineInfoCallback);
		}
	}
	private void UpdateOnlineInfoCallback(JsonData responce) {
		if (!this)
			return;

		// The region and ping labels update whether or not the request succeeded.
		if (PhotonNetwork.networkingPeer.AvailableRegions != null) {
			regionText.text = CloudRegion.ToString().ToUpper();
			foreach (Region region in PhotonNetwork.networkingPeer.AvailableRegions) {
				if (region.Code == CloudRegion) {
					pingText.text = region.Ping.ToString();
				}
			}
		}
		if (PHP.IsSuccess(responce)) {
			roomsCount.text = responce["rooms"].ToString();
			playerCount.text = responce["online"].ToString();
			if (responce.ContainsKey("region")) {
				regionPlayersCount.text = responce["region"].ToString();
			}
			else {
				regionPlayersCount.text = "0";
			}
			// All bids go back to the pool before the list is rebuilt in the order the backend
			// sent.
			HideAllBids();
			JsonData list = responce["list"];
			if (list.Count > 0) {
				int k = 0;
				foreach (string roomName in list.Keys) {
					if (bidsList.ContainsKey(roomName)) {
						bidsList[roomName].Check(list[roomName]);
						// k is the row position, so the order on screen matches the order of the
						// response.
						bidsList[roomName].transform.SetSiblingIndex(k);
					}
					else {
						// When the pool runs out the loop stops, so rooms beyond the number of bid
						// objects are not shown.
						if (bidsPool.Count == 0) {
							break;
						}
						bidsPool[0].Init(list[roomName]);
						bidsPool[0].gameObject.SetActive(true);
						bidsPool[0].transform.SetSiblingIndex(k);
						bidsList[roomName] = bidsPool[0];
						bidsPool.RemoveAt(0);
					}
					k++;
				}
			}
		}
	}

	public void SetListRoomsFilter(bool val) {
		// Saves the toggle and refreshes the list at once with the new filter.
		PlayerPrefs.SetInt("list_room_filter", val ? 1 : 0);
		PlayerPrefs.Save();
		listWithFilter = val;
		UpdateOnlineInfo();
	}

	public void ListRoomsUpdate() {
		if (!this)
			return;

		// The keep-alive is sent only for a room this player has set up. Each success pushes back
		// the timeout checked in Update.
		if (PhotonNetwork.room != null && roomReady) {
			JsonData requestData = new JsonData();
			requestData["id"] = PhotonNetwork.room.CustomProperties["id"].ToString();
			PHP.Request(PHPAction.UpdateRoom, requestData, OnRoomUpdate);
		}
	}

	public void OnRoomUpdate(JsonData response) {
		if (PHP.IsSuccess(response, true)) {
			lastRoomUpdateTime = Time.timeSinceLevelLoad;
		}
	}

	/// <summary>
	/// Static and depends on self. Besides hiding rows, it resets the pool to all bids and empties
	/// the name map.
	/// </summary>
	public static void HideAllBids() {
		foreach (BattleBid bid in self.allBids) {
			bid.gameObject.SetActive(false);
		}
		self.bidsPool = new List<BattleBid>(self.allBids);
		self.bidsList = new Dictionary<string, BattleBid>();
	}

	public static void TakeBid(string roomName) {
		// Joining happens only on the master server; on any other server the call does nothing.
		if (PhotonNetwork.Server == ServerConnection.MasterServer) {
			if (!Hangar.self.editingVehicle.IsFinished()) {
				ConfirmPanel.Show(Localization.Get("car_not_finished"));
			}
			else {
				// A player who is already in a room is refused.
				if (PhotonNetwork.room == null) {
					if (PhotonNetwork.JoinRoom(roomName)) {
						Gui.Loading(true, "loading");
					}
					else {
						ConfirmPanel.Show(Localization.Get("er_join_room"));
					}
				}
				else {
					ConfirmPanel.Show(Localization.Get("batlle_while_bid"));
				}
			}
		}
	}

	public void CreateMatch(int id, string roomId) {
		// When offline, the request is remembered and retried as RandomMatch after the lobby is
		// joined, not as CreateMatch.
		if (!PhotonNetwork.connected) {
			findMatchAfterConnet = true;
			Connect();
			return;
		}

		if (!Hangar.self.editingVehicle.IsFinished()) {
			ConfirmPanel.Show(Localization.Get("car_not_finished"));
		}
		else {
			if (PhotonNetwork.room == null) {
				Hangar.SelectDetail(null);
				RoomOptions options = new RoomOptions();
				// Host plus one opponent, matching the two-player check in
				// OnPhotonPlayerConnected.
				options.MaxPlayers = 2;
				battle_id = id;
				if (PhotonNetwork.CreateRoom(roomId, options, null)) {
					Gui.Loading(true, "loading");
					randomButton.SetActive(false);
					cancelButton.SetActive(true);
				}
				else {
					ConfirmPanel.Show(Localization.Get("er_create_room"));
				}
			}
			else {
				// Already in a room: only the buttons switch to the waiting state.
				randomButton.SetActive(false);
				cancelButton.SetActive(true);
			}
		}
	}

	public void RandomMatch() {
		if (!PhotonNetwork.connected) {
			findMatchAfterConnet = true;
			Connect();
			return;
		}

		if (!Hangar.self.editingVehicle.IsFinished()) {
			ConfirmPanel.Show(Localization.Get("car_not_finished"));
		}
		else {
			Gui.Loading(true, "loading");
			JsonData requestData = new JsonData();
			requestData["rating"] = Hangar.currentCar["rating"];
			requestData["car"] = Hangar.currentCar["id"];
			requestData["v"] = GameSettings.GameVersion;
			requestData["r"] = CloudRegion.ToString();
			MatchController.matchWithBot = false;
			MatchController.simulateEnemy = false;
			PHP.Request(PHPAction.RandomRoom, requestData, RandomMatchCallback);
		}
	}

	public void RandomMatchCallback(JsonData response) {
		if (PHP.IsSuccess(response, true)) {
			// A room name starting with this user's id means this player should host it; any other
			// name is another player's room to join.
			if (response["room"].ToString().StartsWith(Core.userID)) {
				Gui.Loading(false, "loading");
				CreateMatch((int)response["id"], response["room"].ToString());
			}
			else {
				TakeBid(response["room"].ToString());
			}
		}
		else {
			Gui.Loading(false, "loading");
		}
	}

	public void CancelMatch() {
		if (PhotonNetwork.room != null) {
			Gui.Loading(true, "cancelling_bid");
			PhotonNetwork.LeaveRoom();
			createButton.SetActive(true);
			randomButton.SetActive(true);
			cancelButton.SetActive(false);
			JsonData requestData = new JsonData();
			requestData["id"] = PhotonNetwork.room.CustomProperties["id"].ToString();
			requestData["r"] = CloudRegion.ToString();
			PHP.Request(PHPAction.CloseRoom, requestData, OnCloseRoom);
		}
		else {
			createButton.SetActive(true);
			randomButton.SetActive(true);
			cancelButton.SetActive(false);
		}
	}

	public void StartMatchWithBot() {
		waitingForBot = false;
		// Only the host, still alone in the room, may start a bot match.
		if (PhotonNetwork.masterClient == PhotonNetwork.player && PhotonNetwork.playerList.Length == 1) {
			Gui.Loading(true, "entering_battle");
			// The room is hidden and closed so no one else joins, and car is sent as 0 because no
			// opponent joined.
			PhotonNetwork.room.IsVisible = false;
			PhotonNetwork.room.IsOpen = false;
			JsonData requestData = new JsonData();
			requestData["id"] = PhotonNetwork.room.CustomProperties["id"].ToString();
			requestData["car"] = 0;
			requestData["r"] = CloudRegion.ToString();
			PHP.Request(PHPAction.CloseRoom, requestData);
			PhotonNetwork.LeaveRoom();
			// The MatchController flags mark this as a bot match before the War scene loads.
			MatchController.matchWithBot = true;
			MatchController.simulateEnemy = true;
			SceneManager.LoadScene("War");
		}
	}

	void OnPhotonJoinRoomFailed(object[] codeAndMsg) {
		Gui.Loading(false, "loading");
		ConfirmPanel.Show(Localization.Get("er_join_room"));
	}

	void OnJoinedRoom() {
		// Starting the keep-alive clock on join keeps Update from timing out a room that was just
		// joined.
		lastRoomUpdateTime = Time.timeSinceLevelLoad;

		if (PhotonNetwork.masterClient == PhotonNetwork.player) {
			Gui.Loading(false, "loading");
			// A master client whose room name does not start with its user id is not the intended
			// host, so it leaves.
			if (!PhotonNetwork.room.Name.StartsWith(Core.userID)) {
				PhotonNetwork.LeaveRoom();
				ConfirmPanel.Show(Localization.Get("er_join_room"));
			}
			else {
				ExitGames.Client.Photon.Hashtable roomSettings = new ExitGames.Client.Photon.Hashtable();
				// Stores the backend battle id, which the keep-alive and close requests read back.
				roomSettings["id"] = battle_id;
				PhotonNetwork.room.SetCustomProperties(roomSettings);
				lastRoomUpdateTime = Time.timeSinceLevelLoad;
				roomCreatedTime = Time.timeSinceLevelLoad;
				// roomReady starts the keep-alive, and waitingForBot starts the bot countdown in
				// Update.
				roomReady = true;
				waitingForBot = true;
			}
		}
	}

	void OnPhotonJoinRoomFailed() {
		Gui.Loading(false, "loading");
		ConfirmPanel.Show(Localization.Get("join_room_failed"));
		randomButton.SetActive(false);
		cancelButton.SetActive(true);
	}

	void OnPhotonPlayerConnected(PhotonPlayer otherPlayer) {
		// When the second player arrives, the host closes the room, reports the opponent's car and
		// loads War. Because automaticallySyncScene is set in OnConnectedToMaster, LoadLevel also
		// moves the other client.
		if (PhotonNetwork.masterClient == PhotonNetwork.player && PhotonNetwork.playerList.Length == 2) {
			waitingForBot = false;
			Gui.Loading(true, "entering_battle");
			PhotonNetwork.room.IsVisible = false;
			PhotonNetwork.room.IsOpen = false;
			JsonData requestData = new JsonData();
			requestData["id"] = PhotonNetwork.room.CustomProperties["id"].ToString();
			// The opponent must carry a car custom property.
			requestData["car"] = otherPlayer.CustomProperties["car"].ToString();
			requestData["r"] = CloudRegion.ToString();
			PHP.Request(PHPAction.CloseRoom, requestData, OnCloseRoom);
			PhotonNetwork.LoadLevel("War");
		}
	}

	void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
		// When the other player leaves, the room is closed on the backend and left.
		ConfirmPanel.Show(Localization.Get("enemy_disconnected"));
		JsonData requestData = new JsonData();
		requestData["id"] = PhotonNetwork.room.CustomProperties["id"].ToString();
		requestData["r"] = CloudRegion.ToString();
		PHP.Request(PHPAction.CloseRoom, requestData, OnCloseRoom);
		PhotonNetwork.LeaveRoom();
		Gui.Loading(false, "loading");
	}

	private void OnCloseRoom(JsonData response) {
		// Stops the keep-alive. The loading overlay is hidden only while Main is still the active
		// scene, since a battle may already be loading.
		roomReady = false;
		if (SceneManager.GetActiveScene().name == "Main")
			Gui.Loading(false, "loading");
	}
}
