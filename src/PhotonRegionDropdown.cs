/*
 * Lists Photon cloud regions in a dropdown with measured pings and switches region on selection.
 * Refresh, allowed only outside a room and not during a check, fills labels ending in dots and
 * starts CheckPings, which pings every region, rebuilds the labels with milliseconds and
 * reconnects the battle list. The isChekingPing flag blocks overlapping checks, and pingChecked
 * makes OnEnable start a check at most once.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class PhotonRegionDropdown : MonoBehaviour
{
    public Dropdown dropdown;
    public bool chekingPingOnEnable;
    private bool isChekingPing;
    private bool pingChecked;

    private void OnEnable() {
        if (!pingChecked && chekingPingOnEnable)
        {
            Refresh();
        }
    }

    public void Refresh()
    {
        if (isChekingPing) {
            return;
        }
        if (PhotonNetwork.room == null)
        {
            dropdown.ClearOptions();
            if(PhotonNetwork.networkingPeer.AvailableRegions != null)
            {
                foreach(Region region in PhotonNetwork.networkingPeer.AvailableRegions)
                {
                    dropdown.options.Add(new Dropdown.OptionData(Localization.Get("region_" + region.Code) + ": ...."));
                }
                dropdown.value = RegionToIndex(PhotonNetwork.networkingPeer.CloudRegion); // чтобы показать регион в dropdown при открытии
                dropdown.captionText.text = dropdown.options[dropdown.value].text;
            }
            StartCoroutine(CheckPings());
        }
        else
        {
            ConfirmPanel.Show(Localization.Get("er_check_ping_in_batlle"));
        }
    }

    public int RegionToIndex (CloudRegionCode code) {
        // Dropdown indices skip the none enum member: a code one past none maps to none's own
        // value, and codes below none map unchanged.
        return code > CloudRegionCode.none ? (int)code - 1 : (int)code;
    }

    public CloudRegionCode IndexToRegion(int code) {
        // This is the inverse of RegionToIndex: an index equal to none's value maps to the next
        // member.
        return (CloudRegionCode)(code >= (int)CloudRegionCode.none ? code + 1 : code);
    }

    public IEnumerator CheckPings()
    {
        Gui.Loading(true);
        // Set first so a later OnEnable does not start another check.
        pingChecked = true;
        isChekingPing = true;
        BattlesList.HideAllBids();
        // With no region list yet, reconnecting to the name server is what fetches one before
        // pinging.
        if (PhotonNetwork.networkingPeer.AvailableRegions == null)
        {
            PhotonNetwork.Disconnect();
            PhotonNetwork.networkingPeer.ConnectToNameServer();
        }
        yield return PhotonHandler.SP.PingAvailableRegionsCoroutine(false);
        // The ping session is dropped; BattlesList.Connect below opens the regular connection
        // again.
        PhotonNetwork.Disconnect();
        dropdown.Hide();
        dropdown.ClearOptions();
        if(PhotonNetwork.networkingPeer.AvailableRegions != null)
        {
            foreach(Region region in PhotonNetwork.networkingPeer.AvailableRegions)
            {
                dropdown.options.Add(new Dropdown.OptionData(Localization.Get("region_" + region.Code) + ": " + region.Ping + " ms"));
            }
            // Selects the preferred best region, not the currently connected one as Refresh does.
            dropdown.value = RegionToIndex(PhotonHandler.BestRegionCodeInPreferences);
            dropdown.captionText.text = dropdown.options[dropdown.value].text;
        }
        BattlesList.Connect();
        isChekingPing = false;
        Gui.Loading(false);
    }

    public void ChangeServer(int index)
    {
        if (PhotonNetwork.room == null)
        {
            CloudRegionCode region = IndexToRegion(index);
            // The same region means no reconnect; a new one is stored as the preferred region
            // before BattlesList.Connect.
            if(PhotonNetwork.networkingPeer.CloudRegion != region) {
                Debug.Log("ChangeServer " + region);
                PhotonNetwork.Disconnect();
                PhotonHandler.BestRegionCodeInPreferences = region;
                BattlesList.Connect();
            }
        }
    }
}
