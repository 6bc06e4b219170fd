/*
 * Declares ShowAd and Init with empty bodies, so calling them does nothing.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAds : MonoBehaviour
{
	public static void ShowAd()
	{
	}

	static void Init()
	{
	}
}
