/*
 * Leaderboard panel that requests one page of count rows for the selected car, either global or
 * among cars with the same flag, and fills a grid with RatingPanel rows. Refresh clears the grid
 * and sends the request; Callback shows the player's mmr and one-based position, highlights the
 * player's row and sets the paging buttons.
 */
using LitJson;


using UnityEngine;
using UnityEngine.UI;

public class Ratings : MonoBehaviour {
    public RatingPanel prefab;
    public bool combined;
    public bool isGlobal = true;
    public int count;
    public Toggle globalToggle;
    public Text rating;
    public Text position;
    public GridLayoutGroup grid;
    public Button pageUp;
    public Button pageDown;

    int page;

    public void SetGlobal(bool isGlobal)
    {
        this.isGlobal = isGlobal;
        page = 0;
        Refresh();
    }

    public void ScrollPage(int count)
    {
        // Both are enabled first so a Refresh that returns early does not leave paging locked.
        pageUp.interactable = true;
        pageDown.interactable = true;
        page += count;
        Refresh();
    }

    public void Open()
    {
        gameObject.SetActive(true);
        SetGlobal(true);
    }

    public void Refresh()
    {
        grid.transform.RemoveChildren();
        rating.text = "-";
        position.text = "-";

        // The non-global list needs a flag on the car, so without one the panel keeps its dashes.
        if (!Hangar.isFlagPlacedOnCar && !isGlobal)
        {
            return;
        }
        Gui.Loading(true);
        JsonData post = new JsonData();
        post["editor"] = 1;
        post["car"] = Hangar.SelectedCarID;
        post["flag"] = isGlobal || !Hangar.isFlagPlacedOnCar ? false : Hangar.currentCarPurchases["flag"];
        post["s"] = page;
        post["l"] = count;
        PHP.Request(PHPAction.GetRatings, post, Callback, false);
	}

    void Callback(JsonData responce)
    {
        Gui.Loading(false);
        if (!this)
        {
            return;
        }
        if (PHP.IsSuccess(responce))
        {
            rating.text = Hangar.currentCar["mmr"].ToString();
            int p = isGlobal ? Utils.ToInt(responce["mmr"]["global"]) : Utils.ToInt(responce["mmr"]["local"]);
            position.text = (p+1).ToString();
            bool top = false;
            for (int i = 0; i < responce["ratings"].Count; i++)
            {
                if (i == 0)
                {
                    // A first row with r equal to 0 means this is the top page.
                    top = int.Parse(responce["ratings"][0]["r"].ToString()) == 0;
                }
                RatingPanel panel = Utils.Instantiate(prefab, grid.transform, true, true, true);
                panel.Init(responce["ratings"][i], p == Utils.ToInt(responce["ratings"][i]["r"]));
            }

            pageUp.interactable = !top;
            // Down is disabled when fewer than count rows arrived on a page of 0 or more, e.g. 7
            // rows for a count of 10.
            pageDown.interactable = !(responce["ratings"].Count < count && !(page < 0));
        }
    }
}
