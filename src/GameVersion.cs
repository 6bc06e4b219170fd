/*
 * Shows the client version as "v0.N" and, once SetVersion has stored a different non-zero version,
 * appends that one in green.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameVersion : MonoBehaviour
{
    private static int gameVersion;

	void Start ()
	{
        Text text = GetComponent<Text>();
        if (text)
        {
            // Example: client 12 and stored 13 shows "v0.12 / v0.13" with the second part green; a
            // stored 0 or equal version shows only "v0.12". The label is built once in Start.
            text.text = "v0." + GameSettings.GameVersion + (gameVersion != 0 && GameSettings.GameVersion != gameVersion ? " / <color=" + Color.green.ToHex() + ">v0." + gameVersion + "</color>" : Core.emptyString);
        }
	}

    public static void SetVersion(int version)
    {
        gameVersion = version;
    }
}
