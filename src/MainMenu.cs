/*
 * Runs the main menu. On start it requests the player state and updates, shows the welcome tooltip
 * once per user, shows gold and silver, and counts menu loads so that a rewarded ad is shown from
 * time to time. BotMatch and TestCar check that the player is not in a Photon room and that the
 * car is finished before loading the War scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using Facebook.Unity;
using Photon;

using LitJson;

using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

public class MainMenu : UnityEngine.MonoBehaviour
{
    public static MainMenu self = null;
	//reference objects player actions
    public GameObject wellcomeTooltip;

    public Text gold;
    public Text silver;

    void Awake()
    {
        self = this;
    }

    void Start()
    {
        JsonData param = new JsonData();
        param["in"] = "menu";

        PHP.Request(PHPAction.PlayerState, param, null, false);
        
        Resources.UnloadUnusedAssets();

        // The per-user firstTime_ key makes the tooltip appear only on that user's first menu
        // start on this device.
        if(!PlayerPrefs.HasKey("firstTime_" + Core.userID))
        {
            wellcomeTooltip.SetActive(true);
            PlayerPrefs.SetInt("firstTime_" + Core.userID, 1);
        }

        SetCurrency();
        GetUpdates();
        StartCoroutine(CheckForAds());
    }

    /// <summary>
    /// Static, so the count survives scene reloads: with BattlesForAds 3, loads one to three raise
    /// it to 3, and the fourth load shows an ad and resets it.
    /// </summary>
    static int loadForAds = 0;
    IEnumerator CheckForAds()
    {
        if(loadForAds >= GameSettings.BattlesForAds)
        {
            loadForAds = 0;

            int seconds = 0;
            // Polls readiness once a second and gives up after 11 waits; the ad is shown only if
            // it is ready by then.
            while(!Advertisement.IsReady("rewardedVideo"))
            {
                seconds++;
                yield return new WaitForSeconds(1f);
                if(seconds > 10)
                {
                    break;
                }
            }

            if (Advertisement.IsReady("rewardedVideo"))
            {
                var options = new ShowOptions { resultCallback = HandleAdsResult };
                Advertisement.Show("rewardedVideo", options);
            }
        }
        else
        {
            loadForAds++;
        }
    }

    void HandleAdsResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:

                break;
            case ShowResult.Skipped:
               
                break;
            case ShowResult.Failed:
                
                break;
        }
    }

    public void BotMatch(int map)
    {
        Resources.UnloadUnusedAssets();

        if (PhotonNetwork.inRoom)
        {
            ConfirmPanel.Show(Localization.Get("test_while_bid"));
            
            return;
        }
        else
        {
            if (!Hangar.self.editingVehicle.IsFinished())
            {
                ConfirmPanel.Show(Localization.Get("car_not_finished"));
                return;
            }
            Gui.Loading(true, "loading");
            // A bot match sets matchWithBot, whereas TestCar below clears both it and
            // simulateEnemy.
            MatchController.matchWithBot = true;
            SceneManager.LoadScene("War");
        }
    }

	public void TestCar (int map)
	{
        Resources.UnloadUnusedAssets();

		if (PhotonNetwork.inRoom)
		{
            ConfirmPanel.Show(Localization.Get("test_while_bid"));
			
			return;
		}
		else
        {
            if (!Hangar.self.editingVehicle.IsFinished())
            {
                ConfirmPanel.Show(Localization.Get("car_not_finished"));
                return;
            }
            Gui.Loading(true, "loading");
            MatchController.matchWithBot = false;
            MatchController.simulateEnemy = false;
            SceneManager.LoadScene("War");
        }
	}

	public static void SetCurrency ()
	{
		// Skipped when no user data is loaded or the menu is not alive; each text is set only if
		// it is assigned.
		if (Core.user != null && self)
		{
			if (self.gold)
			{
				self.gold.text = Core.user ["gold"].ToString ();
			}
			
			if (self.silver)
			{
                self.silver.text = Core.user["silver"].ToString();
            }
		}
	}

    public static void GetUpdates()
    {
        // Sends no parameters; the response is handled by Core.OnUpdates.
        PHP.Request(PHPAction.Updates, null, Core.OnUpdates, false);
    }
}
