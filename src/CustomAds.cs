/*
 * Shows the asset's custom ads in turn on the panels, each for adDuration seconds: the shown panel slides
 * out as the next one is set and slides in, round again after the last; an empty list shows nothing.
 */
using System.Collections;
using UnityEngine;

public class CustomAds : MonoBehaviour
{
    public CustomAdsObject ads;
    public CustomAdPanel[] panels;

    CustomAdPanel shown;

    void OnEnable()
    {
        StartCoroutine(ShowAds());
    }

    IEnumerator ShowAds()
    {
        for (int i = 0; i < ads.list.Count; i = (i + 1) % ads.list.Count)
        {
            if (shown)
            {
                shown.Hide();
            }
            shown = panels[(System.Array.IndexOf(panels, shown) + 1) % panels.Length];
            shown.Init(ads.list[i]);
            shown.Show();
            yield return new WaitForSeconds(ads.adDuration);
        }
    }
}
