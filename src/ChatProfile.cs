/*
 * Shows another player's profile. Init resets the view and starts both an avatar download and a
 * ChatGetProfile request. GetProfileCallback then fills the car list and sums wins over all cars.
 * Only a window of visibleCarsCount cars, starting at visibleCarIndex, is active, and the scroll
 * methods move that window by one.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ChatProfile : MonoBehaviour, IAwakeable
{
    public ChatProfileCar carPrefab;
    public int visibleCarsCount;
    public Text username;
    public Text wins;
    public Text bot_wins;
    public RawImage avatar;
    public Transform grid;
    public Button up;
    public Button down;
    public GameObject loading;

    private List<ChatProfileCar> cars = new List<ChatProfileCar>();
    /// <summary>
    /// Index of the first active car; the active range runs from here to visibleCarIndex +
    /// visibleCarsCount - 1.
    /// </summary>
    private int visibleCarIndex;

    private static ChatProfile self;

    void IAwakeable.OnAwake()
    {
        self = this;
    }

    void IAwakeable.OnStart()
    {
    }

    public static void Open(string id, string name)
    {
        self.Init(id, name);
    }

    public void Init(string id, string name)
    {
        gameObject.SetActive(true);

        cars.Clear();
        grid.RemoveChildren();
        username.text = name;
        // The previous avatar texture is destroyed before being replaced, because Unity textures
        // are not released by garbage collection.
        if (avatar.texture) Destroy(avatar.texture);
        avatar.texture = null;
        BundlesManager.TryLoadAvatar(id, OnTryLoadAvatar);
        loading.SetActive(true);

        JsonData data = new JsonData();
        data["id"] = id;
        PHP.Request(PHPAction.ChatGetProfile, data, GetProfileCallback);
    }

    private void GetProfileCallback(JsonData responce)
    {
        // !this skips the update when the panel was destroyed before the reply arrived.
        if (!this)
            return;

        loading.SetActive(false);
        if (PHP.IsSuccess(responce))
        {
            visibleCarIndex = 0;
            var winsCount = 0;
            var botWinsCount = 0;

            foreach (string key in responce["cars"].Keys)
            {
                winsCount += int.Parse(responce["cars"][key]["wins"].ToString());
                botWinsCount += int.Parse(responce["cars"][key]["bot_wins"].ToString());
                var car = Utils.Instantiate(carPrefab, grid);
                car.Init(responce["cars"][key]);
                cars.Add(car);

                // Cars past the first visibleCarsCount start hidden; with visibleCarsCount 3 and
                // five cars, cars 3 and 4 are inactive.
                if (cars.Count > visibleCarsCount)
                {
                    car.gameObject.SetActive(false);
                }
            }

            wins.text = winsCount.ToString();
            bot_wins.text = botWinsCount.ToString();
        }
    }

    private void OnTryLoadAvatar(UnityWebRequest www)
    {
        if (!this)
            return;

        if (!www.isError && www.downloadedBytes > 0)
        {
            Texture2D tex = new Texture2D(1, 1);
            if (tex.LoadImage(www.downloadHandler.data))
            {
                avatar.texture = tex;
            }
            else
            {
                avatar.texture = null;
            }
        }
    }

    public void CarsScrollRight()
    {
        // With 3 visible out of 5 cars, the window moves from 0-2 to 1-3 and then to 2-4, where 2
        // + 3 < 5 fails and scrolling stops.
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
            visibleCarIndex--;
            cars[visibleCarIndex].gameObject.SetActive(true);
            // If the list is shorter than the window, no car sits past it, so the hide step is
            // skipped.
            if (visibleCarIndex + visibleCarsCount < cars.Count)
            {
                cars[visibleCarIndex + visibleCarsCount].gameObject.SetActive(false);
            }
        }
    }
}
