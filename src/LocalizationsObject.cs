/*
 * The localization table: the first column holds the keys, each other column one language (its
 * code as key); the first entry of every column is its header.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalizationsObject : ScriptableObject
{
    [Serializable]
    public class Column
    {
        public string key;
        public List<string> list = new List<string>();
    }

    public List<Column> list = new List<Column>();
}
