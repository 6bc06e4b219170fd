/*
 * Loads the game's data bundles from GameSettings.BundlesUrl. A downloaded bundle is kept in a
 * cache folder and in memory; an asset is found by name in the loaded bundles, else the bundle of
 * that name is fetched. Callbacks run at once for what is already loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public static class BundlesManager
{
    static readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
    static readonly HashSet<string> loading = new HashSet<string>();

    static string CacheFolder { get { return Path.Combine(Application.temporaryCachePath, "bundles"); } }

    static string CachePath(string name)
    {
        return Path.Combine(CacheFolder, name);
    }

    static AssetBundle Find(string assetName)
    {
        foreach (AssetBundle bundle in bundles.Values)
        {
            if (bundle && bundle.Contains(assetName)) return bundle;
        }
        return null;
    }

    /// <summary>
    /// The bundle from memory, else from the cache folder; null when it was never downloaded.
    /// </summary>
    static AssetBundle FromCache(string name)
    {
        AssetBundle bundle;
        if (bundles.TryGetValue(name, out bundle) && bundle) return bundle;
        if (!File.Exists(CachePath(name))) return null;
        try
        {
            bundle = AssetBundle.LoadFromFile(CachePath(name));
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            File.Delete(CachePath(name));
            return null;
        }
        bundles[name] = bundle;
        return bundle;
    }

    /// <summary>
    /// Makes sure the bundle is loaded, downloading it when it is not cached.
    /// </summary>
    static IEnumerator Fetch(string name)
    {
        while (loading.Contains(name)) yield return null;
        if (FromCache(name)) yield break;
        loading.Add(name);
        UnityWebRequest www = UnityWebRequest.Get(GameSettings.BundlesUrl + name);
        yield return www.Send();
        loading.Remove(name);
        if (www.isError || www.responseCode != 200)
        {
            Debug.LogError("Bundle " + name + " not loaded: " + (www.error ?? www.responseCode.ToString()));
            yield break;
        }
        Directory.CreateDirectory(CacheFolder);
        File.WriteAllBytes(CachePath(name), www.downloadHandler.data);
        FromCache(name);
    }

    public static IEnumerator Preload(List<string> bundleNames, Action<int> progress)
    {
        for (int i = 0; i < bundleNames.Count; i++)
        {
            if (!Find(bundleNames[i]))
            {
                yield return Fetch(bundleNames[i]);
            }
            if (progress != null) progress(i + 1);
        }
    }

    public static IEnumerator Preload(List<string> bundleNames, Action onComplete)
    {
        yield return Preload(bundleNames, (Action<int>)null);
        if (onComplete != null) onComplete();
    }

    /// <summary>
    /// An asset of a loaded bundle; with fromCache a bundle downloaded earlier is read from the cache folder.
    /// </summary>
    public static T Get<T>(string name, bool fromCache = false) where T : Object
    {
        AssetBundle bundle = Find(name);
        if (!bundle && fromCache) bundle = FromCache(name);
        return bundle ? bundle.LoadAsset<T>(name) : null;
    }

    public static void Load<T>(string name, Action<T> callback) where T : Object
    {
        T asset = Get<T>(name);
        if (asset)
        {
            callback(asset);
            return;
        }
        Core.Coroutine(LoadRoutine(name, callback));
    }

    static IEnumerator LoadRoutine<T>(string name, Action<T> callback) where T : Object
    {
        yield return Fetch(name);
        callback(Get<T>(name));
    }

    public static void Load<T>(List<string> names, Action<Dictionary<string, T>> callback) where T : Object
    {
        Core.Coroutine(LoadListRoutine(names, callback));
    }

    static IEnumerator LoadListRoutine<T>(List<string> names, Action<Dictionary<string, T>> callback) where T : Object
    {
        var result = new Dictionary<string, T>();
        foreach (string name in names)
        {
            if (!Find(name)) yield return Fetch(name);
            result[name] = Get<T>(name);
        }
        callback(result);
    }

    public static void TryLoadAvatar(string userId, Action<UnityWebRequest> callback)
    {
        Core.Coroutine(AvatarRoutine(userId, callback));
    }

    static IEnumerator AvatarRoutine(string userId, Action<UnityWebRequest> callback)
    {
        UnityWebRequest www = UnityWebRequest.Get(PHP.MakeURL(PHPAction.GetAvatar) + userId);
        yield return www.Send();
        callback(www);
    }

    /// <summary>
    /// Deletes the downloaded bundles on disk; those loaded in memory stay.
    /// </summary>
    public static void CleanCache()
    {
        if (Directory.Exists(CacheFolder)) Directory.Delete(CacheFolder, true);
    }
}
