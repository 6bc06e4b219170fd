/*
 * Closes SerializableDictionary over three concrete key and value types so each can carry the
 * Serializable attribute; each adds only an empty constructor and one that copies an existing
 * dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class VehicleAttributes : SerializableDictionary<VehicleAttribute, float>
{
    /// <summary>
    /// Shared static list of three attributes; any change to it is seen by every user.
    /// </summary>
    public static List<VehicleAttribute> commonAttributes = new List<VehicleAttribute>()
    {
        {VehicleAttribute.MoveSpeed},
        {VehicleAttribute.Weight},
        {VehicleAttribute.ReverseSpeedMultiplier},
    };

    public VehicleAttributes()
    {

    }

    public VehicleAttributes(SerializableDictionary<VehicleAttribute, float> obj)
        : base(obj)
    {

    }
}
#region Renderers dictionary
[System.Serializable]
public class StringListString : SerializableDictionary<string, List<string>>
{
    public StringListString()
    {

    }

    /// <summary>
    /// The copy holds the same List instances as the source, so editing a list through either
    /// dictionary affects both.
    /// </summary>
    public StringListString(SerializableDictionary<string, List<string>> obj)
        : base(obj)
    {

    }
}
#endregion

#region Driver phrases dictionary
[System.Serializable]
public class DriverPhrases : SerializableDictionary<Driver.Emotion, List<Driver.Phrase>>
{
    public DriverPhrases()
    {

    }

    public DriverPhrases(SerializableDictionary<Driver.Emotion, List<Driver.Phrase>> obj)
        : base(obj)
    {

    }
}
#endregion
