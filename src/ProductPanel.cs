/*
 * One shop tile, filled from store data for a paid product or from game settings for a rewarded
 * ad. Buy either starts a purchase by product id or runs the ad flow: it waits for a ready
 * rewardedVideo placement, shows it, and on a finished view asks the server for gold or silver.
 */
using LitJson;

using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class ProductPanel : MonoBehaviour
{
    public Text count;
    public Text bonus;
    public Text price;
    public GameObject action;
    public Image goldImage;
    public Image silverImage;

    string id;
    bool forAd;
    bool isGold;

    /// <summary>
    /// data holds the price at 0, the amount at 1, the bonus at 2 (hidden when 0) and an action
    /// flag at 3 (badge hidden when 0); this overload takes the store's localized price instead of
    /// data[0].
    /// </summary>
    public void Init(string id, string localizedPrice, JsonData data)
    {
        this.id = id;
        price.text = localizedPrice;
        count.text = data[1].ToString();
        bonus.text = "+" + data[2];
        bonus.gameObject.SetActive((int)data[2] != 0);
        action.gameObject.SetActive((int)data[3] != 0);
        // The icon is picked by the id prefix after the bundle identifier; an id matching neither
        // leaves both icons hidden.
        goldImage.gameObject.SetActive(id.StartsWith(Application.bundleIdentifier + ".gold"));
        silverImage.gameObject.SetActive(id.StartsWith(Application.bundleIdentifier + ".silver"));
    }

    public void Init(string id, JsonData data)
    {
        this.id = id;
        price.text = data[0] + " $";
        count.text = data[1].ToString();
        bonus.text = "+" + data[2];
        bonus.gameObject.SetActive((int)data[2] != 0);
        action.gameObject.SetActive((int)data[3] != 0);
        goldImage.gameObject.SetActive(id.StartsWith(Application.bundleIdentifier + ".gold"));
        silverImage.gameObject.SetActive(id.StartsWith(Application.bundleIdentifier + ".silver"));
    }

    public void InitForAds(bool isGold)
    {
        // forAd stays true for the life of this panel, routing every Buy to the ad flow.
        forAd = true;
        this.isGold = isGold;
        bonus.gameObject.SetActive(false);
        action.gameObject.SetActive(false);
        count.text = (isGold ? GameSettings.GoldForAds : GameSettings.SilverForAds).ToString();
        price.text = Localization.Get("free");
        goldImage.gameObject.SetActive(isGold);
        silverImage.gameObject.SetActive(!isGold);
    }

    public void Buy()
    {
        if (forAd)
        {
            StartCoroutine(CheckForAds());
        }
        else
        {
            Purchaser.BuyProduct(id);
        }
    }

    IEnumerator CheckForAds()
    {
        Gui.Loading(true);
        int seconds = 0;
        // seconds is raised before each wait and checked after it, so the loop gives up after 11
        // one-second waits.
        while (!UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideo"))
        {
            seconds++;
            yield return new WaitForSeconds(1);
            if (seconds > 10)
            {
                break;
            }
        }
        if (UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideo"))
        {
            UnityEngine.Advertisements.ShowOptions options = new UnityEngine.Advertisements.ShowOptions();
            options.resultCallback = HandleAdsResult;
            UnityEngine.Advertisements.Advertisement.Show("rewardedVideo", options);
        }
        else
        {
            ConfirmPanel.Show(Localization.Get("ad_result_not_ready"));
        }
        // Loading is hidden once Show is called; the result arrives later in HandleAdsResult.
        Gui.Loading(false);
    }

    void HandleAdsResult(UnityEngine.Advertisements.ShowResult result)
    {
        switch (result)
        {
            case UnityEngine.Advertisements.ShowResult.Finished:
                // Loading stays on until RewardForAdsCallback answers.
                Gui.Loading(true);
                JsonData post = new JsonData();
                post["gold"] = isGold;
                PHP.Request(PHPAction.RewardForAds, post, RewardForAdsCallback, false);
                break;

            case UnityEngine.Advertisements.ShowResult.Skipped:
                ConfirmPanel.Show(Localization.Get("ad_result_skipped"));
                break;

            case UnityEngine.Advertisements.ShowResult.Failed:
                ConfirmPanel.Show(Localization.Get("ad_result_failed"));
                break;
        }
    }

    private void RewardForAdsCallback(JsonData responce)
    {
        // The response is only passed to PHP.IsSuccess; its return value is not used here.
        PHP.IsSuccess(responce);
        Gui.Loading(false);
    }
}
