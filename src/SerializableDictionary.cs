/*
 * Dictionary that Unity can save: OnBeforeSerialize copies its pairs into two parallel lists, and
 * OnAfterDeserialize rebuilds the dictionary from them, pairing keys and values by index.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [HideInInspector, SerializeField]
    List<TKey> keys = new List<TKey>();

    [SerializeField, HideInInspector]
    List<TValue> values = new List<TValue>();

    public SerializableDictionary() { }

    public SerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }

    /// <summary>
    /// Returns default(TValue), such as null or 0, for a missing key instead of throwing.
    /// </summary>
    public virtual TValue GetValue(TKey key)
    {
        TValue v;
        TryGetValue(key, out v);
        return v;
    }

    public void OnBeforeSerialize()
    {
        keys = new List<TKey>(Keys);
        values = new List<TValue>(Values);
    }

    public void OnAfterDeserialize()
    {
        Clear();

        // Unequal counts throw after Clear has run, leaving the dictionary empty; a repeated key
        // in the lists makes Add throw as well.
        if (keys.Count != values.Count)
        {
            throw new Exception(string.Format("there are {0} keys and {1} values after deserialization. Make sure that both key and value types are serializable.", keys.Count, values.Count));
        }

        for (int i = 0; i < keys.Count; i++)
        {
            Add(keys[i], values[i]);
        }
    }
}
