/*
 * Floating damage number: Init places it at the hit point, sets the text and colour, and schedules
 * its own destruction after lifeSpan seconds, while Update moves it by speed units per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlyDamage : MonoBehaviour
{
    public Vector2 speed;
    public float lifeSpan;

    public Color critColor;
    public Color armorColor;

    public Text text;

    public void Init(Vector3 hitPosition, float damage, bool isCrit, bool hasArmor)
    {
        transform.position = hitPosition;
        // Positive damage below 1 still shows "1" (0.3 becomes 1, 12.6 becomes 13); zero or
        // negative damage shows the localized miss text.
        text.text = damage > 0 ? Mathf.Round(damage < 1 ? 1 : damage).ToString() : Localization.Get("miss");
        if (damage > 0)
        {
            // A critical hit takes the crit colour even if armour was hit; a miss keeps the
            // prefab's colour.
            text.color = isCrit ? critColor : hasArmor ? armorColor : text.color;
        }

        Destroy(gameObject, lifeSpan);
    }

    void Update()
    {
        transform.position = new Vector3(transform.position.x + speed.x * Time.deltaTime, transform.position.y + speed.y * Time.deltaTime, transform.position.z);
    }
}
