/*
 * Helpers shared by the game's scripts: instantiating prefabs under a parent, walking and cleaning
 * hierarchies, reading JSON values, time and price arithmetic, chances and colours.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using LitJson;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public static class Utils
{
    /// <summary>
    /// Clones the prefab under the parent keeping its local transform; each flag resets the clone's
    /// local position, rotation or scale.
    /// </summary>
    public static T Instantiate<T>(this T prefab, Transform parent, bool resetPosition = false, bool resetRotation = false, bool resetScale = false) where T : Object
    {
        // With worldPositionStays false, the prefab's local position, rotation and scale are kept
        // relative to the new parent.
        T clone = Object.Instantiate(prefab, parent, false);
        // T may be a GameObject or a component, and either way the transform the flags act on is
        // taken.
        Transform t = clone is GameObject go ? go.transform : ((Component)(Object)clone).transform;
        if (t)
        {
            if (resetPosition) t.localPosition = Vector3.zero;
            if (resetRotation) t.localRotation = Quaternion.identity;
            if (resetScale) t.localScale = Vector3.one;
        }
        return clone;
    }

    public static void ObjectDestroy(this GameObject go)
    {
        if (go)
        {
            Object.Destroy(go);
        }
    }

    public static void RemoveChildren(this Transform t)
    {
        // Each child is detached before Destroy, which runs only at the end of the frame, so
        // childCount drops at once. Going backwards keeps the remaining indices valid.
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            GameObject child = t.GetChild(i).gameObject;
            child.transform.SetParent(null, false);
            Object.Destroy(child);
        }
    }

    public static void SetLayer(this GameObject go, int layer, bool recursive = false)
    {
        go.layer = layer;
        if (recursive)
        {
            for (int i = 0; i < go.transform.childCount; i++)
            {
                // Children are visited depth first, so the whole subtree gets the layer.
                go.transform.GetChild(i).gameObject.SetLayer(layer, true);
            }
        }
    }

    /// <summary>
    /// The first T on the object or one above it; inactive objects count only when asked.
    /// </summary>
    public static T GetComponentInParentRecursively<T>(this Component c, bool includeInactive = false)
    {
        for (Transform t = c.transform; t; t = t.parent)
        {
            // An inactive object is skipped, but the search still goes on to its parents; if
            // nothing is found, the result is default(T), which is null for reference types.
            if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
            T found = t.GetComponent<T>();
            if (found != null) return found;
        }
        return default(T);
    }

    public static T[] GetComponentsInChildrenAll<T>(this Component c, bool includeInactive = false)
    {
        return c.GetComponentsInChildren<T>(includeInactive);
    }

    public static void RemoveComponents<T>(this Transform t) where T : Component
    {
        // The search covers the root itself and inactive children, and Destroy takes effect only
        // at the end of the frame.
        foreach (T c in t.GetComponentsInChildren<T>(true))
        {
            Object.Destroy(c);
        }
    }

    public static void RemovePhotonComponents(this Transform t)
    {
        t.RemoveComponents<PhotonTransformView>();
        t.RemoveComponents<PhotonRigidbody2DView>();
        t.RemoveComponents<PhotonView>();
    }

    public static void RemoveAllPhysics(this Transform t)
    {
        // Joints are queued for removal before the Rigidbody2D they hang on.
        t.RemoveComponents<Joint2D>();
        t.RemoveComponents<Rigidbody2D>();
    }

    /// <summary>
    /// Gives the part's object and its children (down to the next part) a CollisionTranslater, so
    /// contacts on any of their colliders reach the part.
    /// </summary>
    public static void AddCollisionTranlaters(Transform root, Additional additional)
    {
        // An existing translater is reused, so calling this again adds no duplicates and only
        // reassigns the links.
        CollisionTranslater translater = root.GetComponent<CollisionTranslater>();
        if (!translater)
        {
            translater = root.gameObject.AddComponent<CollisionTranslater>();
        }
        translater.additional = additional;
        AddChildTranslaters(root, translater);
    }

    static void AddChildTranslaters(Transform t, CollisionTranslater parent)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            // A child that is itself a part is skipped together with its whole subtree.
            if (child.GetComponent<Additional>()) continue;
            CollisionTranslater translater = child.GetComponent<CollisionTranslater>();
            if (!translater)
            {
                translater = child.gameObject.AddComponent<CollisionTranslater>();
            }
            // Children link to the translater above them, not to the part, so each chain ends at
            // the root's translater, which holds the part.
            translater.parent = parent;
            AddChildTranslaters(child, translater);
        }
    }

    public static int ToInt(this JsonData data)
    {
        if (data == null) return 0;
        // Numbers are truncated toward zero, so 2.9 gives 2 and -2.9 gives -2.
        if (data.IsInt) return (int)data;
        if (data.IsLong) return (int)(long)data;
        if (data.IsDouble) return (int)(double)data;
        if (data.IsBoolean) return (bool)data ? 1 : 0;
        int result;
        // Strings are parsed with the invariant culture as whole numbers only: "12" gives 12,
        // while "1.5" or null gives 0.
        return int.TryParse(data.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
    }

    public static float ToFloat(JsonData data)
    {
        if (data == null) return 0;
        if (data.IsDouble) return (float)(double)data;
        if (data.IsInt) return (int)data;
        if (data.IsLong) return (long)data;
        float result;
        // Parsing with the invariant culture makes "1.5" read the same under any device locale;
        // anything that does not parse gives 0.
        return float.TryParse(data.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
    }

    public static bool TryGet(this JsonData data, string key, out JsonData value)
    {
        value = null;
        // A null or non-object node, or a missing key, gives false with value null.
        if (data == null || !data.IsObject || !data.ContainsKey(key)) return false;
        value = data[key];
        return true;
    }

    /// <summary>
    /// Puts the value under key into value, converted to its type; false when there is none.
    /// </summary>
    public static bool TryGet<T>(this JsonData data, string key, ref T value)
    {
        JsonData found;
        if (!data.TryGet(key, out found)) return false;
        object converted;
        // For bool, a non-boolean goes through ToInt, so 1 or "1" is true and "true" as a string
        // is false. For string, a non-string is written as JSON, so the number 5 becomes "5".
        if (typeof(T) == typeof(JsonData) || typeof(T) == typeof(object)) converted = found;
        else if (typeof(T) == typeof(int)) converted = found.ToInt();
        else if (typeof(T) == typeof(float)) converted = ToFloat(found);
        else if (typeof(T) == typeof(bool)) converted = found.IsBoolean ? (bool)found : found.ToInt() != 0;
        else if (typeof(T) == typeof(string)) converted = found.IsString ? (string)found : found.ToJson();
        else return false;
        value = (T)converted;
        return true;
    }

    public static bool Contains(this JsonData data, string value)
    {
        if (data == null) return false;
        // In an array, each element's text is compared with value; in an object, only the keys are
        // checked; any other node gives false.
        if (data.IsArray)
        {
            for (int i = 0; i < data.Count; i++)
            {
                if (data[i] != null && data[i].ToString() == value) return true;
            }
            return false;
        }
        return data.IsObject && data.ContainsKey(value);
    }

    public static int GetTimeStamp()
    {
        // Seconds since the Unix epoch in UTC, as an int; DateTimeFromTimestamp turns such a value
        // back into local time.
        return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public static DateTime DateTimeFromTimestamp(int timestamp)
    {
        return DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;
    }

    public static string FormatDateTime(DateTime dateTime)
    {
        // A time from today shows only hours and minutes; any other day adds day, month and a
        // two-digit year.
        return dateTime.Date == DateTime.Now.Date ? dateTime.ToString("HH:mm") : dateTime.ToString("dd.MM.yy HH:mm");
    }

    /// <summary>
    /// "1:02:03" for 3723 seconds, with days in front when there are any ("2d 0:00:05").
    /// </summary>
    public static string FormatTimeLeft(int seconds)
    {
        // Negative input shows as "0:00:00"; 90061 seconds gives "1d 1:01:01".
        if (seconds < 0) seconds = 0;
        TimeSpan span = TimeSpan.FromSeconds(seconds);
        string time = string.Format("{0}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds);
        return span.Days > 0 ? span.Days + "d " + time : time;
    }

    /// <summary>
    /// Gold that finishes a research with this many seconds left: the config's price of a second, rounded up.
    /// </summary>
    public static int TimeToGold(int seconds)
    {
        if (seconds <= 0) return 0;
        // At 0.01 gold per second, 150 seconds gives ceil(1.5) = 2. Any positive time costs at
        // least 1, and none or negative costs 0.
        return Mathf.Max(1, Mathf.CeilToInt(seconds * GameSettings.GoldForSecond));
    }

    /// <summary>
    /// Turns unit prices into what count parts sell for: the config's share of their price.
    /// </summary>
    public static void DetailSellPrice(int count, ref int gold, ref int silver)
    {
        // Both prices are replaced in place and rounded down: with a share of 0.25, a unit price
        // of 10 and a count of 3 give floor(7.5) = 7.
        gold = Mathf.FloorToInt(gold * count * GameSettings.DetailSellPrice);
        silver = Mathf.FloorToInt(silver * count * GameSettings.DetailSellPrice);
    }

    /// <summary>
    /// True with the given chance in percent.
    /// </summary>
    public static bool Chance(float percent)
    {
        // A percent of 0 or less never passes; 25 passes when Random.value falls below 0.25.
        return Random.value * 100f < percent;
    }

    public static bool IsValid(Object obj)
    {
        // Unity's bool conversion makes this false both for null and for a destroyed object.
        return obj;
    }

    public static bool IsValidEmail(string email)
    {
        // The address needs one @ with text before it, and a dot with text on both sides after it,
        // with no spaces and no second @.
        return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }

    public static string GetString(this AuthService service)
    {
        switch (service)
        {
            case AuthService.FaceBook: return "fb";
            case AuthService.GooglePlay: return "gp";
            // Email and any value not listed map to "email".
            default: return "email";
        }
    }

    public static bool GetService(string name, out AuthService service)
    {
        // The first enum value whose string matches wins; an unknown name gives Email and false.
        foreach (AuthService s in Enum.GetValues(typeof(AuthService)))
        {
            if (s.GetString() == name)
            {
                service = s;
                return true;
            }
        }
        service = AuthService.Email;
        return false;
    }

    public static string ToHex(this Color c)
    {
        return ((Color32)c).ToHex();
    }

    public static string ToHex(this Color32 c)
    {
        // Bytes in hex in the order red, green, blue, alpha, so opaque red is "#FF0000FF".
        return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
    }

    public static float Remap(this float value, float from1, float to1, float from2, float to2)
    {
        // Maps the range from1..to1 linearly onto from2..to2 without clamping: 5 from 0..10 onto
        // 100..200 gives 150, and 15 gives 250.
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
}
