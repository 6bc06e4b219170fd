/*
 * A car shown in the hangar, the car lists and profiles. Built from {"b": body, "h": {slot key: part}}
 * with the parts from the bundles. The main preview is the car being edited: it spends the hangar's
 * part counts as it builds, highlights the slots a selected part fits, places the part in the slot
 * picked and serializes back to the same JSON; once built, the hangar shows its level and the parts
 * left.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class PreviewVehicle : VehicleBase
{
    public bool mainPreviewCar;

    public override void Construct(JsonData data, bool preload = false)
    {
        if (mainPreviewCar)
        {
            Hangar.ResetDetailCounts();
        }
        constructed = false;
        foreach (Additional part in GetComponentsInChildren<Additional>(true))
        {
            Destroy(part.gameObject);
        }
        body = null;
        base.Construct(data, preload);
    }

    protected override void OnConstructed()
    {
        if (!this) return;
        base.OnConstructed();
        if (mainPreviewCar)
        {
            CalcLevel();
            Hangar.self.carLevel.text = level + " " + Localization.Get("lvl");
            Hangar.RefreshDetails();
        }
    }

    /// <summary>
    /// Finished when every required slot holds a part.
    /// </summary>
    public bool IsFinished()
    {
        if (!body) return false;
        foreach (BodySlot slot in body.slots)
        {
            if (!slot.CheckForRequireds()) return false;
        }
        return true;
    }

    /// <summary>
    /// Clears the highlight; with a detail key, highlights every slot the part fits, showing it there.
    /// </summary>
    public void HightlightDetail(string key)
    {
        if (!body) return;
        foreach (BodySlot slot in body.slots)
        {
            slot.HightLightAll(false);
        }
        if (string.IsNullOrEmpty(key) || !Hangar.currentDetails.ContainsKey(key))
        {
            return;
        }
        BundlesManager.Load<Additional>(Hangar.currentDetails[key].detailName, part =>
        {
            if (!this || !body || !part) return;
            var compatible = new List<BodySlot>();
            foreach (BodySlot slot in body.slots)
            {
                slot.FindCompatible(part, ref compatible);
            }
            foreach (BodySlot slot in compatible)
            {
                slot.HightLight(true, part);
            }
        });
    }

    /// <summary>
    /// Puts the selected hangar detail into the slot of the part clicked and rebuilds the car.
    /// </summary>
    public void SelectSlot(Additional additional)
    {
        if (!Hangar.selectedDetail || !additional.slot || !Hangar.currentDetails.ContainsKey(Hangar.selectedDetail.key))
        {
            return;
        }
        JsonData car = Hangar.editedCar["car"];
        if (!car.ContainsKey("h") || !car["h"].IsObject)
        {
            car["h"] = new JsonData();
            car["h"].SetJsonType(JsonType.Object);
        }
        car["h"][additional.slot.key] = Hangar.currentDetails[Hangar.selectedDetail.key].detailName;
        Hangar.SelectDetail(null);
        Construct(car);
        Hangar.self.SetCarEdited(true);
    }

    public JsonData Serialize()
    {
        JsonData result = new JsonData();
        result["b"] = body ? data["b"].ToString() : "0";
        JsonData holds = new JsonData();
        holds.SetJsonType(JsonType.Object);
        if (body)
        {
            foreach (BodySlot slot in body.slots)
            {
                slot.Serialize(holds);
            }
        }
        result["h"] = holds;
        return result;
    }

    public void SetSortingLayerName(string layerName)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.sortingLayerName = layerName;
        }
    }
}
