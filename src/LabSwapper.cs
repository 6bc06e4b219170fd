/*
 * Holds a static instance reference set in OnAwake; Show and Select have empty bodies.
 */
using UnityEngine;

public class LabSwapper : MonoBehaviour, IAwakeable
{
	public Transform grid;

	public static LabSwapper self;
	static LabItem currentItem;

	public void OnAwake()
	{
		self = this;
	}

	public void OnStart()
	{
	}

	public static void Show(LabItem parent)
	{
	}

	public static void Select(string key)
	{
	}
}
