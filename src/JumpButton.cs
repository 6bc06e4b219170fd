/*
 * Mirrors a jumper's reload on a fill image each frame and forwards the button press to it; the
 * button hides itself once the jumper is gone or no longer alive.
 */
using UnityEngine;
using UnityEngine.UI;

public class JumpButton : MonoBehaviour
{
	[HideInInspector]
	public Jumper jumper;
	public Image reload;

	void Update()
	{
		if (jumper && jumper.isAlive)
		{
			reload.fillAmount = jumper.GetReloadingTime();
		}
		else
		{
			// Once inactive, Update stops running, so something else must activate the button
			// again.
			gameObject.SetActive(false);
		}
	}

	public void Action()
	{
		if (jumper && jumper.isAlive)
		{
			jumper.Action();
		}
	}
}
