/*
 * Holds one lab part's state and drives each player action on it through a check, a confirmation
 * and a server request. Its static data comes from Laboratory.labData under its key, where "p" is
 * the parent, "m" the max count, "l" the upgrade levels and "c" the free count. Research,
 * FinishResearch, Buy, Upgrade and Sell first check prices against Core.user, then show
 * ConfirmPanel. The matching *Confirm callback sends a PHP request. Every reply goes to
 * BuyCallback, which applies the returned count, level and time and then refreshes the hangar and
 * lab views.
 */
using System;
using System.Linq;
using LitJson;

public class DetailInfo
{
    public string key;
    public int currentCount;
    public int count;
    public int maxCount;
    public int level;
    public int maxLevel;
    public int researchEndTime;
    public string detailName;
    public bool IsOpened;
    public bool researched;
    public DetailType type;

    // количество продаваемых деталек в одном запросе
    private int sell_count;

    public DetailInfo(string key)
    {
        this.key = key;
        // The type is found once, from the lab hierarchy, so the static lab tables must be loaded
        // before any instance is built.
        SetType();
    }

    public JsonData data
    {
        get { return Laboratory.labData[key]; }
    }

    public int freeCount
    {
        // Falls back to 0 when the key has no lab data, so CanSell can use it without a null
        // check.
        get { return data == null ? 0 : (int) data["c"]; }
    }

    public void SetType()
    {
        // Get parent hierarchy
        string key = GetMainParent();

        // Stays -1 when no hierarchy value matches the root, and then no category index matches,
        // so type keeps its default.
        int parentID = -1;
        foreach (string k in Laboratory.labHierarchy.Keys)
        {
            if (key == Laboratory.labHierarchy[k].ToString() && int.TryParse(k, out parentID))
            {
                break;
            }
        }

        // labCategs is matched by its position in enumeration order, not by key.
        int i = 0;
        foreach (string k in Laboratory.labCategs.Keys)
        {
            if (i == parentID)
            {
                // The text after the first dot is parsed as the enum number, so "x.3" gives
                // (DetailType)3.
                string[] type = Laboratory.labCategs[k].ToString().Split('.');
                this.type = (DetailType) int.Parse(type[1]);
                break;
            }

            i++;
        }
    }

    public string GetMainParent()
    {
        var id = data["p"].ToString();
        // A part with no parent is its own root.
        if (id == "0") return key;

        while (Laboratory.labData[id]["p"].ToString() != "0")
        {
            id = Laboratory.labData[id]["p"].ToString();
        }

        return id;
    }

    public void Refresh(int count, int level, int researchEndTime = 0, bool researched = true)
    {
        this.count = count;
        this.level = level;
        this.researchEndTime = researchEndTime;
        // Level 1 keeps the bare key and level 3 gives key + "_3".
        detailName = key + (level > 1 ? "_" + level : string.Empty);

        this.researched = researched;
        // A part counts as opened only after it is researched and its end time has passed.
        IsOpened = researched && researchEndTime <= Utils.GetTimeStamp();

        if (researchEndTime > Utils.GetTimeStamp())
        {
            Laboratory.SetResearchingItem(this);
        }
        
        maxLevel = 1;
        if (data.ContainsKey("l"))
        {
            // Each entry in "l" prices one step up, so two entries give maxLevel 3.
            maxLevel = data["l"].Count + 1;
        }

        maxCount = (int) data["m"];
        detailName = key + (level > 1 ? "_" + level : string.Empty);
        
        var labItem = Laboratory.GetItem(key);
        if (labItem)
        {
            labItem.Refresh();
        }
    }

    public void FinishResearch()
    {
        var curTime = Utils.GetTimeStamp();
        if (data != null && researchEndTime > curTime)
        {
            // The gold cost is derived from the seconds left on the hangar's entry for this key.
            var cost = Utils.TimeToGold(Hangar.currentDetails[key].researchEndTime - curTime);

            if ((int) Core.user["gold"] < cost)
            {
                ConfirmPanel.Show(Localization.Get("no_currency"));
                return;
            }

            ConfirmPanel.Show(Localization.Get("finish_research_confirm"), FinishResearchConfirm, cost);
        }
    }

    public void FinishResearchConfirm(bool confirmed)
    {
        if (confirmed)
        {
            Gui.Loading(true, "loading");

            var request = new JsonData();
            request["car"] = Hangar.SelectedCarID;
            request["key"] = key;

            PHP.Request(PHPAction.FinishResearch, request, BuyCallback);
        }
    }

    public void Research()
    {
        if (Laboratory.IsResearchInProgress())
        {
            ConfirmPanel.Show(Localization.Get("another_research_in_progress"));
            return;
        }

        if (data != null && !researched)
        {
            // Research is priced from "g" and "s", while buying and selling use "bg" and "bs".
            var goldPrice = (int) data["g"];
            var silverPrice = (int) data["s"];

            if ((int) Core.user["gold"] < goldPrice || (int) Core.user["silver"] < silverPrice)
            {
                ConfirmPanel.Show(Localization.Get("no_currency"));
                return;
            }

            ConfirmPanel.Show(Localization.Get("research_confirm"), ResearchConfirm, goldPrice, silverPrice);
        }
    }

    public void ResearchConfirm(bool confirmed)
    {
        if (confirmed)
        {
            Gui.Loading(true, "loading");

            var request = new JsonData();
            request["car"] = Hangar.SelectedCarID;
            request["key"] = key;

            PHP.Request(PHPAction.ResearchDetail, request, BuyCallback);
        }
    }

    public void Buy()
    {
        // Buying is offered only below the "m" cap.
        if (data != null && count < maxCount)
        {
            var goldPrice = (int) data["bg"];
            var silverPrice = (int) data["bs"];

            if ((int) Core.user["gold"] < goldPrice || (int) Core.user["silver"] < silverPrice)
            {
                ConfirmPanel.Show(Localization.Get("no_currency"));
                return;
            }

            ConfirmPanel.Show(Localization.Get("buy_detail_confirm"), BuyConfirm, goldPrice, silverPrice);
        }
    }

    public void BuyConfirm(bool confirmed)
    {
        if (confirmed)
        {
            Gui.Loading(true, "loading");

            var request = new JsonData();
            request["car"] = Hangar.SelectedCarID;
            request["key"] = key;

            PHP.Request(PHPAction.BuyDetail, request, BuyCallback);
        }
    }

    public void Upgrade()
    {
        if (data != null && level > 0 && level < maxLevel)
        {
            // Entry level - 1 prices the step from the current level, so level 2 reads l[1]. The
            // level < maxLevel guard keeps the index inside "l".
            var goldPrice = (int) data["l"][level - 1]["g"];
            var silverPrice = (int) data["l"][level - 1]["s"];

            if ((int) Core.user["gold"] < goldPrice || (int) Core.user["silver"] < silverPrice)
            {
                ConfirmPanel.Show(Localization.Get("no_currency"));
                return;
            }

            ConfirmPanel.Show(Localization.Get("upgrade_detail_confirm"), UpgradeConfirm, goldPrice, silverPrice);
        }
    }

    public void UpgradeConfirm(bool confirmed)
    {
        if (confirmed)
        {
            Gui.Loading(true, "loading");

            var request = new JsonData();
            request["car"] = Hangar.SelectedCarID;
            request["key"] = key;

            PHP.Request(PHPAction.UpgradeDetail, request, BuyCallback);
        }
    }

    public void Sell(int count = 1)
    {
        // CanSell already returns 0 when both sale prices are zero, so this branch is reached only
        // when a price exists.
        if (CanSell() >= count)
        {
            var goldPrice = (int) data["bg"];
            var silverPrice = (int) data["bs"];

            if (goldPrice == 0 && silverPrice == 0) return;
            sell_count = count;
            // The unit prices are passed by ref and replaced with the total for count parts before
            // they are shown.
            Utils.DetailSellPrice(count, ref goldPrice, ref silverPrice);
            ConfirmPanel.Show(Localization.Get("sell_detail_confirm"), SellConfirm, goldPrice, silverPrice);
            return;
        }

        ConfirmPanel.Show(Localization.Get("cant_sell_detail"));
    }

    public void SellConfirm(bool confirmed)
    {
        // Checks again that the owned count is above the free count "c" before the request is
        // sent.
        if (confirmed && data != null && count > (int) data["c"])
        {
            Gui.Loading(true, "loading");

            var request = new JsonData();
            request["car"] = Hangar.SelectedCarID;
            request["key"] = key;
            request["count"] = sell_count;

            PHP.Request(PHPAction.SellDetail, request, BuyCallback);
        }
    }

    private void BuyCallback(JsonData response)
    {
        // Turns off the loading indicator that every *Confirm turned on, whether or not the
        // request succeeded.
        Gui.Loading(false, "loading");

        if (PHP.IsSuccess(response))
        {
            // Without "t" the timestamp stays 0, and researchEndTime becomes just Core.timeDiff.
            var timestamp = 0;
            if (response.ContainsKey("t"))
            {
                timestamp = (int) response["t"];
            }

            // The local end time is shifted by Core.timeDiff, but Hangar.SetDetail receives the
            // unshifted timestamp.
            researchEndTime = timestamp + Core.timeDiff;
            // Refresh is called with its default researched = true, so every successful action
            // marks the part researched.
            Refresh((int) response["c"], (int) response["l"], timestamp + Core.timeDiff);
            currentCount = count;

            Hangar.SetDetail(key, count, level, timestamp);
            if (researchEndTime > Utils.GetTimeStamp())
            {
                Laboratory.SetResearchingItem(this);
            }

            var labItem = Laboratory.GetItem(key);
            if (labItem)
            {
                labItem.Refresh();
            }

            Hangar.ReplaceDetail(key, key);
            LabDetailsPanel.Refresh(this);

            Hangar.RefreshDetails();
        }
    }

    public int CanSell()
    {
        // A part with no lab data, or with both sale prices zero, can never be sold.
        if (data == null || (int) data["bg"] == 0 && (int) data["bs"] == 0)
        {
            return 0;
        }

        var res = count;

        // Shell parts can all be sold, and other types keep back some parts unless other hangar
        // parts of the same type cover them.
        if (type != DetailType.Shell)
        {
            var i = 0;
            foreach (var it in Hangar.currentDetails.Values)
            {
                if (it.type == type && it != this)
                {
                    // i totals the counts of the other hangar parts of this type.
                    i += it.count;
                }
            }

            switch (type)
            {
                case DetailType.Body:
                case DetailType.Driver:
                case DetailType.Weapon:
                    if (i < 1)
                    {
                        // With no other part of this type, one part or the free count stays
                        // behind, whichever is larger, so count 2 and freeCount 0 allow 1.
                        res = count - UnityEngine.Mathf.Max(1, freeCount);
                    }
                    break;
                case DetailType.Suspension:
                case DetailType.Wheel:
                    if (i < 2)
                    {
                        // Two parts are needed in all, so with i = 1, count 3 and freeCount 0 the
                        // result is 3 - max(1, 0) = 2.
                        res = count - UnityEngine.Mathf.Max(2 - i, freeCount);
                    }
                    break;
            }
        }

        return res;
    }

    /// <summary>
    /// Lets callers test an instance directly, as in if (labItem), instead of comparing it with
    /// null.
    /// </summary>
    public static implicit operator bool(DetailInfo di)
    {
        return di != null;
    }
}
