/*
 * Builds a random loadout for the computer vehicle with ratings matched to the player's. Init must
 * run its three steps in order: FillStructedDetails indexes every detail listed in
 * Laboratory.lab["slots"] by slot type and size, FindRatings reads the player's data for the body
 * type and the highest rating per slot type, and MakeVehicle picks a body. Each chosen detail is
 * loaded through BundlesManager, and FillSlots fills the slots it exposes, loading suspensions in
 * turn so that their own slots are filled under a prefixed key. A counter of pending loads decides
 * when the data is complete and passed to AIController.OnCarRandomed.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System;

public class AIRandomCar : MonoBehaviour
{
    private AIController aIController;
    /// <summary>
    /// Result being built: "b" holds the body key and "h" maps slot indices, prefixed for nested
    /// slots such as "2-0", to detail keys, with "0" for a slot left empty.
    /// </summary>
    private JsonData data = new JsonData();
    private Dictionary<BodySlot.Type, Dictionary<BodySlot.Size, List<StructedDetail>>> structedDetails;
    private Dictionary<string, StructedDetail> structedDictionary;

    private JsonData playerData;

    private BodyBase.Type bodyType;

    /// <summary>
    /// Highest rating the player has per slot type; each stays 0 if the player has nothing of that
    /// type.
    /// </summary>
    private int r_body;
    private int r_melee;
    private int r_ranged;
    private int r_driver;
    private int r_susp;
    private int r_wheel;
    private int r_exhaust;
    /// <summary>
    /// GetDetail accepts weapons that are not controllable only when this is true.
    /// </summary>
    private bool useRams;

    /// <summary>
    /// Number of LoadDetail calls whose FillSlots has not yet run; completion is reported when it
    /// falls to 0.
    /// </summary>
    private int detailsInLoad;

    /// <summary>
    /// Picked on the first suspension or wheel slot and reused for every later one, so all slots of
    /// a type get the same part.
    /// </summary>
    private string selected_susp;
    private string selected_wheel;

    public void Init(AIController aIController, JsonData playerData)
    {
        this.aIController = aIController;
        this.playerData = playerData;

        FillStructedDetails();
        FindRatings();
        MakeVehicle();
    }

    /// <summary>
    /// Entries are strings, either a bare key or a comma-separated key followed by type-specific
    /// fields. A body's second field is a BodyBase.Type number; a weapon's second field "0" marks
    /// melee and its third field "1" marks it controllable, so weapon entries need three fields; a
    /// suspension's or wheel's second field is a PositionType number. Slot and size keys must parse
    /// as integers, and a detail key listed twice anywhere makes Dictionary.Add throw.
    /// </summary>
    private void FillStructedDetails()
    {
        structedDetails = new Dictionary<BodySlot.Type, Dictionary<BodySlot.Size, List<StructedDetail>>>();
        structedDictionary = new Dictionary<string, StructedDetail>();

        //get a list type of details, based on slot key (body detail - 0, weapon detail - 3 etc).
        foreach (string slotKey in Laboratory.lab["slots"].Keys)
        {
            BodySlot.Type slotType = (BodySlot.Type)int.Parse(slotKey);

            // init a dictionary, that holds details by size
            structedDetails.Add(slotType, new Dictionary<BodySlot.Size, List<StructedDetail>>());

            // split details to groups by size
            foreach (string sizeKey in Laboratory.lab["slots"][slotKey].Keys)
            {
                BodySlot.Size size = (BodySlot.Size)int.Parse(sizeKey);
                structedDetails[slotType].Add(size, new List<StructedDetail>());

                // add detail to group with size key
                for (int i = 0; i < Laboratory.lab["slots"][slotKey][sizeKey].Count; i++)
                {
                    string key = Laboratory.lab["slots"][slotKey][sizeKey][i].ToString();
                    string[] keyComponents = key.Split(',');
                    if (keyComponents.Length > 1)
                    {
                        StructedDetail structuredDetail = new StructedDetail(keyComponents[0], slotType, size);
                        if (slotType == BodySlot.Type.Body)
                        {
                            structuredDetail.bodyType = (BodyBase.Type)int.Parse(keyComponents[1]);
                        }
                        else if (slotType == BodySlot.Type.Weapon)
                        {
                            structuredDetail.isMelee = keyComponents[1] == "0";
                            structuredDetail.isControllable = keyComponents[2] == "1";
                        }
                        else if (slotType == BodySlot.Type.Suspension || slotType == BodySlot.Type.Wheel)
                        {
                            structuredDetail.position = (PositionType)int.Parse(keyComponents[1]);
                        }
                        structedDetails[slotType][size].Add(structuredDetail);
                        structedDictionary.Add(keyComponents[0], structuredDetail);
                    }
                    else
                    {
                        StructedDetail structuredDetail = new StructedDetail(key, slotType, size);
                        structedDetails[slotType][size].Add(structuredDetail);
                        structedDictionary.Add(key, structuredDetail);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the maximum counts: a player with suspensions rated 3 and 5 gives r_susp 5. Keys of "0"
    /// and keys missing from the index are skipped; the body key is read without that check.
    /// </summary>
    private void FindRatings()
    {
        string key = playerData["b"].ToString();
        StructedDetail structedBody = GetStructed(key);
        bodyType = structedBody.bodyType;

        r_body = structedBody.rating;

        foreach (string subKey in playerData["h"].Keys)
        {
            key = playerData["h"][subKey].ToString();

            if (key != "0")
            {
                StructedDetail structedDetail = GetStructed(key);
                if (structedDetail != null)
                {
                    switch (structedDetail.type)
                    {
                        case BodySlot.Type.Driver:
                            r_driver = Mathf.Max(structedDetail.rating, r_driver);
                            break;
                        case BodySlot.Type.Exhaust:
                            r_exhaust = Mathf.Max(structedDetail.rating, r_exhaust);
                            break;
                        case BodySlot.Type.Suspension:
                            r_susp = Mathf.Max(structedDetail.rating, r_susp);
                            break;
                        case BodySlot.Type.Wheel:
                            r_wheel = Mathf.Max(structedDetail.rating, r_wheel);
                            break;
                        case BodySlot.Type.Weapon:
                            {
                                if (structedDetail.isMelee)
                                {
                                    r_melee = Mathf.Max(structedDetail.rating, r_melee);
                                }
                                else
                                {
                                    r_ranged = Mathf.Max(structedDetail.rating, r_ranged);
                                }
                                break;
                            }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the load chain; OnCarRandomed is called later from FillSlots, not here.
    /// </summary>
    private void MakeVehicle()
    {
        string key = GetRandomBody(r_body, bodyType);

        data["b"] = key;
        data["h"] = new JsonData();
        LoadDetail(key);
    }

    /// <summary>
    /// Callback for each loaded detail. When the component was destroyed or the load gave nothing,
    /// the pending count is still decremented so completion can fire. Slot types with no case keep
    /// key "0". A suspension's key is loaded again with a prefix like "3-", so the slots it carries
    /// are written as "3-0", "3-1" and so on.
    /// </summary>
    private void FillSlots(Additional add, string prefix = "")
    {
        if (!this || !add)
        {
            detailsInLoad--;
            if (detailsInLoad <= 0 && aIController)
            {
                aIController.OnCarRandomed(data);
            }
            return;
        }
        foreach (BodySlot slot in add.slots)
        {
            if (!slot)
                continue;
            string key = "0";
            switch (slot.type)
            {
                case BodySlot.Type.Exhaust:
                    key = GetDetail(BodySlot.Type.Exhaust, slot.size, r_exhaust);
                    break;
                case BodySlot.Type.Driver:
                    key = GetDetail(BodySlot.Type.Driver, slot.size, r_driver);
                    break;
                case BodySlot.Type.Suspension:
                    {
                        if (String.IsNullOrEmpty(selected_susp))
                        {
                            selected_susp = GetRandomSuspension(slot.size, r_susp, slot.position);
                        }
                        key = selected_susp;
                        break;
                    }
                case BodySlot.Type.Wheel:
                    {
                        if (String.IsNullOrEmpty(selected_wheel))
                        {
                            selected_wheel = GetRandomWheel(slot.size, r_wheel, slot.position);
                        }
                        key = selected_wheel;
                        break;
                    }
                case BodySlot.Type.Weapon:
                    {
                        if (slot.weaponType == BodySlot.WeaponType.Melee)
                        {
                            key = GetRandomWeapon(slot.size, r_melee, true);
                        }
                        else
                        {
                            key = GetRandomWeapon(slot.size, r_ranged, false);
                        }
                        break;
                    }
            }
            data["h"][prefix + slot.index] = key;
            if (slot.type == BodySlot.Type.Suspension)
            {
                LoadDetail(key, prefix + slot.index + "-");
            }
        }
        // Every nested suspension load started above has already incremented the count, so it
        // cannot reach 0 here until those loads have finished too.
        detailsInLoad--;
        if (detailsInLoad <= 0 && aIController)
        {
            aIController.OnCarRandomed(data);
        }
    }

    /// <summary>
    /// Counts the load before starting it, so a callback that runs at once cannot drive the count
    /// to 0 early.
    /// </summary>
    private void LoadDetail(string detail, string prefix = "")
    {
        detailsInLoad++;
        BundlesManager.Load<Additional>(detail, (Additional part) =>
        {
            FillSlots(part, prefix);
        });
    }

    #region GetRandomDetail

    private string GetRandomBody(int rating, BodyBase.Type type)
    {
        // Universal size lets bodies of every size through, leaving only body type and rating as
        // filters.
        return GetDetail(BodySlot.Type.Body, BodySlot.Size.Universal, rating, type);
    }

    private string GetRandomWheel(BodySlot.Size size, int rating, PositionType position)
    {
        // bodyType is only checked for bodies, so Scout here has no effect.
        return GetDetail(BodySlot.Type.Wheel, size, rating, BodyBase.Type.Scout, position);
    }

    private string GetRandomSuspension(BodySlot.Size size, int rating, PositionType position)
    {
        return GetDetail(BodySlot.Type.Suspension, size, rating, BodyBase.Type.Scout, position);
    }

    private string GetRandomWeapon(BodySlot.Size size, int rating, bool isMelee)
    {
        return GetDetail(BodySlot.Type.Weapon, size, rating, BodyBase.Type.Scout, PositionType.Forward, isMelee);
    }

    /// <summary>
    /// Collects candidates of the given slot type whose size is no larger than the slot's (a
    /// Universal slot accepts every size) and whose rating is within add_rating_difference of the
    /// target, then picks one uniformly. Bodies must match bodyType, suspensions and wheels must
    /// match position unless either side is Universal, and weapons must match melee or ranged. With
    /// no candidate it retries with the tolerance widened by GameSettings.RatingDifference: with a
    /// difference of 2 the passes use 0, 2, 4, 6, 8 and 10, then return "0". RatingDifference must
    /// be positive or the retries never end.
    /// </summary>
    private string GetDetail(BodySlot.Type type, BodySlot.Size size, int rating, BodyBase.Type bodyType = BodyBase.Type.Scout, PositionType position = PositionType.Universal, bool isMelee = true, int add_rating_difference = 0)
    {
        Dictionary<BodySlot.Size, List<StructedDetail>> details = structedDetails[type];
        List<StructedDetail> list = new List<StructedDetail>();
        foreach (KeyValuePair<BodySlot.Size, List<StructedDetail>> item in details)
        {
            // Sizes are compared by their enum values.
            if (size == BodySlot.Size.Universal || item.Key <= size)
            {
                foreach (StructedDetail actualDetail in item.Value)
                {
                    if (Mathf.Abs(actualDetail.rating - rating) <= add_rating_difference)
                    {
                        switch (type)
                        {
                            case BodySlot.Type.Body:
                                {
                                    if (actualDetail.bodyType != bodyType)
                                    {
                                        // This continue moves the enclosing foreach to the next
                                        // detail, so the detail is not added.
                                        continue;
                                    }
                                    break;
                                }
                            case BodySlot.Type.Suspension:
                            case BodySlot.Type.Wheel:
                                {
                                    if (actualDetail.position != position && position != PositionType.Universal &&
                                        actualDetail.position != PositionType.Universal)
                                    {
                                        continue;
                                    }
                                    break;
                                }
                            case BodySlot.Type.Weapon:
                                {
                                    if (actualDetail.isMelee != isMelee || (!useRams && actualDetail.isControllable == false))
                                    {
                                        continue;
                                    }
                                    break;
                                }
                        }
                        list.Add(actualDetail);
                    }
                }
            }
        }
        if (list.Count == 0)
        {
            if (add_rating_difference < GameSettings.RatingDifference * 5)
            {
                return GetDetail(type, size, rating, bodyType, position, isMelee, (add_rating_difference + GameSettings.RatingDifference));
            }
            return "0";
        }
        // Random.Range with int arguments excludes the upper bound, so every index from 0 to Count
        // - 1 is possible.
        return list[UnityEngine.Random.Range(0, list.Count)].key;
    }

    #endregion

    #region Structure

    /// <summary>
    /// Returns null for keys that FillStructedDetails did not index.
    /// </summary>
    private StructedDetail GetStructed(string key)
    {
        if (structedDictionary.ContainsKey(key))
        {
            return structedDictionary[key];
        }
        return null;
    }

    #endregion

}
