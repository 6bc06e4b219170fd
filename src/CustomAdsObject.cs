/*
 * Asset holding a list of custom ads and how long each is shown.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu]
public class CustomAdsObject : ScriptableObject 
{
    public float adDuration;
    [HideInInspector]
    [SerializeField] 
    public List<CustomAd> list = new List<CustomAd>();
}
