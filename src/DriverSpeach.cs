/*
 * Holds the Text component that shows a driver's speech line.
 */
using UnityEngine;
using UnityEngine.UI;

public class DriverSpeach : MonoBehaviour
{
	public Text text;
}
