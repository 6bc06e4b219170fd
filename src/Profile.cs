/*
 * Profile screen of the logged-in user: nickname, total victories and bot wins summed over all
 * cars, an avatar and a paged strip of car previews. OnAwake registers the static instance that
 * Refresh and SetAvatar use. Avatar changes go from the native image picker to AvatarEditor, are
 * shown at once and uploaded, and are cleared again if the upload fails. The two scroll methods
 * slide a window of visibleCarsCount active cars over the list.
 */
#pragma warning disable 0618
using LitJson;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using VoxelBusters.NativePlugins;

public class Profile : MonoBehaviour, IAwakeable
{
    public RawImage avatar;
    public InputField nickname;
    public Text victories;
    public Text botWins;
    [Header("Cars")]
    public ProfileCar profileCarPrefab;
    public Transform container;
    public int visibleCarsCount = 4;

    List<ProfileCar> cars = new List<ProfileCar>();
    int visibleCarIndex;

    public static Profile self;

    public void OnAwake()
    {
        self = this;
    }

    public void OnStart()
    {

    }

    public static void Refresh()
    {
        self.Init();
    }

    public void Init()
    {
        // Guards against a destroyed component reached through the static self.
        if (!this)
        {
            return;
        }
        if (Core.user != null)
        {
            nickname.text = Core.user["name"].ToString();
            // Rebuilding from scratch resets the scroll window to the start.
            container.RemoveChildren();
            cars.Clear();
            visibleCarIndex = 0;
            int v = 0;
            int b = 0;
            foreach (string key in Core.cars.Keys)
            {
                v += int.Parse(Core.cars[key]["wins"].ToString());
                b += int.Parse(Core.cars[key]["bot_wins"].ToString());
                ProfileCar car = Utils.Instantiate(profileCarPrefab, container, true, true, false);
                car.Init(key);
                cars.Add(car);
                // Only the first visibleCarsCount cars start active.
                if (cars.Count > visibleCarsCount)
                {
                    car.gameObject.SetActive(false);
                }
            }
            victories.text = v.ToString();
            botWins.text = b.ToString();
            // Cleared first so the previous avatar does not stay when loading fails.
            avatar.texture = null;
            BundlesManager.TryLoadAvatar(Core.userID, OnTryLoadAvatar);
        }
    }

    private void OnTryLoadAvatar(UnityWebRequest www)
    {
        if (!this)
        {
            return;
        }
        // On an error or an empty download, the cleared avatar is left as is.
        if (!www.isError && www.downloadedBytes > 0)
        {
            // The 1x1 size is replaced by LoadImage with the decoded image's size.
            Texture2D texture = new Texture2D(1, 1);
            if (texture.LoadImage(www.downloadHandler.data))
            {
                SetAvatar(texture);
            }
            else {
                SetAvatar(null);
            }
        }
    }

    public static void SetAvatar(Texture2D texture)
    {
        if (self && self.avatar)
        {
            self.avatar.texture = texture;
        }
    }

    public void SaveNickname()
    {
        string text = nickname.text.Trim();
        // Empty or unchanged names are not sent; otherwise the local user, the server and the
        // Photon nickname are all updated without waiting for a reply.
        if (!string.IsNullOrEmpty(text) && Core.user["name"].ToString() != text)
        {
            Core.user["name"] = text;
            JsonData post = new JsonData();
            post["name"] = text;
            PHP.Request(PHPAction.ChangeNickName, post, null, false);
            PhotonNetwork.player.NickName = text;
        }
    }

    public void Logout()
    {
        PlayerPrefs.SetInt("login_service", -1);
        Core.OnLogout();
    }

    public void CleanCache()
    {
        Resources.UnloadUnusedAssets();
        BundlesManager.CleanCache();
        Caching.CleanCache();
    }

    public void CompleteQuit()
    {
        CleanCache();
        // Removes every saved preference, including sound settings and the login service.
        PlayerPrefs.DeleteAll();
        Application.Quit();
    }

    //---------------------------------------------------
    // Select Avatar
    //---------------------------------------------------
    public void SelectAvatar()
    {
        NPBinding.UI.SetPopoverPointAtLastTouchPosition();
        NPBinding.MediaLibrary.PickImage(eImageSource.ALBUM, 1f, SelectAvatarCallback);
    }
    void SelectAvatarCallback(ePickImageFinishReason _reason, Texture2D _image)
    {
        if (_reason == ePickImageFinishReason.SELECTED)
        {
            AvatarEditor.Show(_image, 150, OnAvatartEdited);
        }
    }

    public void OnAvatartEdited(Texture2D texture) 
    {
        SetAvatar(texture);
        // A null texture from the editor only clears the shown avatar and skips the upload.
        if (texture)
        {
            Gui.Loading(true);
            WWWForm post = new WWWForm();
            post.AddBinaryData("avatar", texture.EncodeToPNG());
            PHP.Request(PHPAction.SetAvatar, post, null, SaveAvatarCallback, false);
        }
    }
    void SaveAvatarCallback(JsonData responce)
    {
        Gui.Loading(false);
        if (!PHP.IsSuccess(responce))
        {
            SetAvatar(null);
        }
    }
    //---------------------------------------------------

    public void CarsScrollRight()
    {
        // With 6 cars and a window of 4, index 0 shows cars 0-3; one step hides 0 and shows 4, a
        // second shows 2-5, and a third is refused since 2+4 is not below 6.
        if (visibleCarIndex + visibleCarsCount < cars.Count)
        {
            cars[visibleCarIndex].gameObject.SetActive(false);
            cars[visibleCarIndex + visibleCarsCount].gameObject.SetActive(true);
            visibleCarIndex++;
        }
    }
    public void CarsScrollLeft()
    {
        if (visibleCarIndex > 0)
        {
            --visibleCarIndex;
            cars[visibleCarIndex].gameObject.SetActive(true);
            if (visibleCarIndex + visibleCarsCount < cars.Count)
            {
                cars[visibleCarIndex + visibleCarsCount].gameObject.SetActive(false);
            }
        }
    }
}
