/*
 * Holds two static helpers. MobileRaycaster turns touches into 2D collider hits and sends input
 * messages up the hit object's hierarchy. PHP posts game actions to server paths, retries failed
 * sends, and parses the JSON reply. It passes the reply to Core.OnUpdates and then to an optional
 * callback, and tracks which actions are in flight. IsSuccess reads the reply's "r" and "c" fields
 * and shows the matching dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MobileRaycaster : MonoBehaviour
{
	public new Camera camera;
	GameObject lastHitObject;

	void Start()
	{
		if (!camera)
		{
			camera = GetComponent<Camera>();
		}
	}
	void Update()
	{
		if (camera)
		{
			// No touches are handled while either loading screen is active.
			if (Gui.self.loading && Gui.self.loading.activeInHierarchy || Gui.self.loadingOverlay && Gui.self.loadingOverlay.activeInHierarchy)
			{
				return;
			}

			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch t = Input.GetTouch(i);
				// Only the start and end of a touch matter; moving and stationary phases are
				// ignored.
				if (t.phase == TouchPhase.Began || t.phase == TouchPhase.Ended)
				{
					Collider2D hit = Physics2D.OverlapPoint(camera.ScreenToWorldPoint(t.position));
					if (hit)
					{
						GameObject hitObj = hit.gameObject;
						if (t.phase == TouchPhase.Began)
						{
							lastHitObject = hitObj;
							hitObj.SendMessageUpwards("OnInputDown", SendMessageOptions.DontRequireReceiver);
						}
						if (t.phase == TouchPhase.Ended)
						{
							// If a touch ends on the object it began on, the input counts as a
							// button press. Otherwise the first object gets a cancel and the new
							// one a plain up. lastHitObject is shared across all fingers and is
							// only cleared when the ending touch hits a collider.
							if (lastHitObject == hitObj)
							{
								hitObj.SendMessageUpwards("OnInputUpAsButton", SendMessageOptions.DontRequireReceiver);
							}
							else 
							{
								if (lastHitObject)
								{
									lastHitObject.SendMessageUpwards("OnInputCanceled", SendMessageOptions.DontRequireReceiver);
								}
								hitObj.SendMessageUpwards("OnInputUp", SendMessageOptions.DontRequireReceiver);
							}
							lastHitObject = null;
						}
					}
				}
			}

		}
	}
}

public class PHP : MonoBehaviour
{
	static Dictionary<PHPAction, string> actions = new Dictionary<PHPAction, string>()
	{
		{ PHPAction.Singup, 		"auth/singup/" }, 
		{ PHPAction.Login, 			"auth/login/" },
		{ PHPAction.Regcode, 		"auth/confirm/" }, 

		{ PHPAction.SaveCar, 		"save/car/" },
		{ PHPAction.SaveCars, 		"save/cars/" },
		{ PHPAction.ChangeNickName, "save/nickname/" },
		{ PHPAction.SetAvatar, 		"save/avatar/" }, 
		{ PHPAction.GetAvatar, 		"game/avatar/" }, 

		{ PHPAction.WinGame, 		"game/win/" }, 
		{ PHPAction.OpenRoom, 		"game/open/" }, 
		{ PHPAction.CloseRoom, 		"game/close/" }, 
		{ PHPAction.ListRooms, 		"game/get_list/" }, 
		{ PHPAction.RandomRoom, 	"game/random/" }, 
		{ PHPAction.UpdateRoom, 	"game/update_room/" }, 
		{ PHPAction.Updates, 	"game/get_updates/" }, 
		{ PHPAction.GetRatings, 	"game/get_mmr_list/" }, 
		{ PHPAction.UpdateOnlineInfo, 	"game/get_online/" },
		{ PHPAction.CheckReceipt, 	"shop/check/" },
		{ PHPAction.BuyCar, "shop/buy_car/" },
		{ PHPAction.BuyDetail, "shop/buy_detail/" },
		{ PHPAction.UpgradeDetail, "shop/upgrade_detail/" },
		{ PHPAction.ResearchDetail, "shop/research_detail/" },
		{ PHPAction.FinishResearch, "shop/finish_research/" },
		{ PHPAction.SellDetail, "shop/sell_detail/" },
		{ PHPAction.BuyPhrase, "shop/buy_phrase/" },
		{ PHPAction.BuyFlag, "shop/buy_flag/" },
		{ PHPAction.RewardForAds, "shop/reward/" },
		{ PHPAction.ChatGetData, "chat/get_data/" },
		{ PHPAction.ChatGetOnline, "chat/get_online/" },
		{ PHPAction.ChatCheck, "chat/check/" },
		{ PHPAction.ChatSend, "chat/send/" },
		{ PHPAction.ChatIgnore, "chat/ignore/" },
		{ PHPAction.ChatUnignore, "chat/unignore/" },
		{ PHPAction.ChatRead, "chat/read/" },
		{ PHPAction.ChatDelete, "chat/delete/" },
		{ PHPAction.ChatGetProfile, "chat/profile/" },
		{ PHPAction.SetRegion, "game/set_region/" },
		{ PHPAction.PlayerState, "game/set_state/" },
	};

	public static string MakeURL(PHPAction action)
	{
		// The dictionary indexer throws for any action missing from the table.
		return GameSettings.PHPUrl + actions[action];
	}
	
	/// <summary>
	/// Lists the actions now in flight; a List allows the same action twice, and Remove drops one
	/// entry.
	/// </summary>
	static List<PHPAction> currentRequests = new List<PHPAction>();
	public static void Request(PHPAction action, WWWForm form, JsonData data = null, Action<JsonData> callback = null, bool log = false)
	{
		Core.Coroutine(RequestIEnum(action, form, data, callback, log));
	}
	public static void Request(PHPAction action, JsonData data = null, Action<JsonData> callback = null, bool log = false)
	{
		Core.Coroutine(RequestIEnum(action, null, data, callback, log));
	}
	
	static IEnumerator RequestIEnum(PHPAction action, WWWForm form = null, JsonData data = null, Action<JsonData> callback = null, bool log = false)
	{
		if (form == null)
		{
			form = new WWWForm();
		}
		if (data != null)
		{
			if (log)
			{
				Debug.Log(action+" "+data.ToJson());
			}
			// The payload is sent as a single JSON string in field "d". Authorized calls add the
			// user and session ids; other calls send the game version instead.
			form.AddField("d", data.ToJson());
		}
		if (Core.isAuthorized)
		{
			form.AddField("u", Core.userID);
			form.AddField("i", Core.sessionID);
		}
		else
		{
			form.AddField("v", GameSettings.GameVersion);
		}

		currentRequests.Add(action);
		int tries = 1;
		int maxTries = 4;
		// Up to 4 attempts are made with the same form. After the last failure the coroutine shows
		// a connection dialog and throws, so no callback runs.
		while (tries <= maxTries)
		{
			UnityWebRequest uwr = UnityWebRequest.Post(MakeURL(action), form);
			yield return uwr.Send();
			if (uwr.isError)
			{
				if (tries == maxTries)
				{
					string errorString = uwr.url + " " + uwr.error;
					uwr.Dispose();
					currentRequests.Remove(action);
					ConfirmPanel.Show(Localization.Get("er_connection"));
					throw new System.Exception(errorString);
				}
				else
				{
					uwr.Dispose();
					tries++;
				}
			}
			else
			{
				// Setting tries past the limit and calling break both end the retry loop after a
				// reply arrives.
				tries = maxTries + 1;
				string urlString = uwr.url;
				string respString = uwr.downloadHandler.text;
				uwr.Dispose();
				if (log)
				{
					Debug.Log(action+" "+respString);
				}
				JsonData responce = null;
				try
				{
					responce = JsonMapper.ToObject(respString);
				}
				catch
				{
					currentRequests.Remove(action);
					ConfirmPanel.Show(Localization.Get("er_connection"));
					// A reply that is not JSON also shows the connection dialog and throws.
					throw new System.Exception(urlString +" Cannot conver to json: " + respString);
				}

				if (responce != null)
				{
					// Core sees every reply before the caller's callback does.
					Core.OnUpdates(responce);
					if (callback != null)
					{
						callback(responce);
					}
				}
				break;
			}
		}

		currentRequests.Remove(action);
	}

	static void OpenStore()
	{
		NPBinding.Utility.OpenStoreLink(VoxelBusters.NativePlugins.NPSettings.Application.StoreIdentifier);
	}

	static void QuitGame()
	{
		Application.Quit();
	}
	public static bool IsSuccess(JsonData response, bool showError = true)
	{
		try
		{
			// Reading order: "r" equal to "1" succeeds. "obsolete" offers the store. A "c" of "1"
			// shows the message keyed by "r" and quits on confirm. Other replies show that message
			// only when showError is set. Any exception while reading shows the server error, and
			// every case except the first returns false.
			if (response["r"].ToString() == "1")
			{
				return true;
			}
			else if (response["r"].ToString() == "obsolete")
			{
				ConfirmPanel.Show(Localization.Get("client_obsolete"), OpenStore);
			}
			else if (response["c"].ToString() == "1")
			{
				ConfirmPanel.Show(Localization.Get(response["r"].ToString()), QuitGame);
			}
			else if (showError)
			{
				ConfirmPanel.Show(Localization.Get(response["r"].ToString()));
			}
		}
		catch
		{
			if (showError)
			{
				ConfirmPanel.Show(Localization.Get("er_server"));
			}
		}
		return false;
	}

	public static bool Contains(PHPAction action)
	{
		return currentRequests.Contains(action);
	}
}
