/*
 * Chooses the flag sprite a vehicle shows and offers a sorted list of localized flag names to pick
 * from. Construct registers the flag on its vehicle and loads its sprite. GetList fills static
 * collections shared by every Flag, and GetTexture(int) and GetCode(int) return only null or empty
 * until it has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class Flag : Additional
{
    public SpriteRenderer spriteRenderer;
    public Sprite[] textures;

    private static List<string> localizeds;
    private static Dictionary<string, int> codes;

    public static Flag Bundle
    {
        get
        {
            return BundlesManager.Get<Flag>("flag");
        }
    }

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        base.Construct(vehicle, slot);
        vehicle.flag = this;

        LoadFlag();
    }

    public string GetRandomCode()
    {
        return textures[Random.Range(0, textures.Length)].name;
    }

    /// <summary>
    /// The code comes from the player's own code, from the hangar's purchased flag for the main
    /// preview car, or from another preview's code. An empty code falls back to the default, and a
    /// vehicle with neither role keeps its sprite.
    /// </summary>
    public void LoadFlag()
    {
        if (vehicle.vPlayer)
        {
            spriteRenderer.sprite = GetTexture(!string.IsNullOrEmpty(vehicle.vPlayer.flagCode) ? vehicle.vPlayer.flagCode : GameSettings.DefaultFlag);
        }
        else if (vehicle.vPreview)
        {
            if (vehicle.vPreview.mainPreviewCar)
            {
                spriteRenderer.sprite = GetTexture(!string.IsNullOrEmpty(Hangar.currentCarPurchases["flag"].ToString()) ? Hangar.currentCarPurchases["flag"].ToString() : GameSettings.DefaultFlag);

            }
            else
            {
                spriteRenderer.sprite = GetTexture(!string.IsNullOrEmpty(vehicle.vPreview.flagCode) ? vehicle.vPreview.flagCode : GameSettings.DefaultFlag);
            }
        }
    }

    public List<string> GetList()
    {
        if (localizeds != null)
        {
            return localizeds;
        }

        // These are built once, from the textures of the first Flag that calls this. Localized
        // names must be distinct, since Dictionary.Add throws on a repeated key.
        localizeds = new List<string>();
        codes = new Dictionary<string, int>();

        foreach (var item in textures)
        {
            var s = Localization.Get("f_" + item.name);
            codes.Add(s, localizeds.Count);
            localizeds.Add(s);
        }

        // Sorting reorders only the list, so codes keeps each name's pre-sort texture index.
        // Example: textures [A, B] localized as "Zeta" and "Alpha" map Zeta to 0 and Alpha to 1;
        // the list becomes [Alpha, Zeta], so GetTexture(0) returns textures[1].
        localizeds.Sort();

        return localizeds;
    }

    public Sprite GetTexture(string flag)
    {
        // The code "1" is handled like the default flag. A code with no match returns null, which
        // clears the sprite in LoadFlag.
        if (flag == "1")
        {
            flag = GameSettings.DefaultFlag;
        }
        foreach (var item in textures)
        {
            if (item.name == flag)
            {
                return item;
            }
        }
        return null;
    }

    public Sprite GetTexture(int index)
    {
        if (localizeds != null && localizeds.Count > index && codes.ContainsKey(localizeds[index]))
        {
            return textures[codes[localizeds[index]]];
        }
        return null;
    }

    public string GetCode(int index)
    {
        if (localizeds != null && localizeds.Count > index && codes.ContainsKey(localizeds[index]))
        {
            return textures[codes[localizeds[index]]].name;
        }
        return string.Empty;
    }
}
