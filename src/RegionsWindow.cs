/*
 * Lists the Photon regions with their pings, the current one marked; shows a loading indicator
 * while the region changes.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class RegionsWindow : MonoBehaviour, IAwakeable
{
    public GameObject loading;
    public Text list;

    /// <summary>
    /// Set in OnAwake; until then SetLoading and Refresh do nothing.
    /// </summary>
    static RegionsWindow self;

    public void OnAwake()
    {
        self = this;
    }

    public void OnStart()
    {
        Refresh();
    }

    public static void SetLoading()
    {
        if (self && self.loading)
        {
            self.loading.SetActive(true);
        }
    }

    public static void Refresh()
    {
        if (!self)
        {
            return;
        }
        // Refresh also ends the loading state that SetLoading started.
        if (self.loading)
        {
            self.loading.SetActive(false);
        }
        StringBuilder text = new StringBuilder();
        if (PhotonNetwork.networkingPeer.AvailableRegions != null)
        {
            foreach (Region region in PhotonNetwork.networkingPeer.AvailableRegions)
            {
                string line = Localization.Get("region_" + region.Code) + ": " + region.Ping + " ms";
                // Only the region the peer is connected to gets the "> " mark.
                text.AppendLine(region.Code == PhotonNetwork.networkingPeer.CloudRegion ? "> " + line : line);
            }
        }
        // TrimEnd drops the line break that AppendLine adds after the last region; the list is
        // empty while no regions are known.
        self.list.text = text.ToString().TrimEnd();
    }
}
