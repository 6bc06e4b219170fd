/*
 * On click moves a ScrollRect by a fixed step in content units, horizontally or vertically, by
 * converting the step into the 0..1 normalized position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollButton : MonoBehaviour, IPointerClickHandler
{
    public ScrollRect scroll;
    public bool moveHorizontal;
    public float step;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (scroll)
        {
            if (moveHorizontal)
            {
                // The scrollable range is content size minus viewport size; e.g. content 1000,
                // viewport 600 and step 100 move by 100/400 = 0.25, and a negative step scrolls
                // the other way.
                float width = Mathf.Max(0f, scroll.content.rect.width - scroll.viewport.rect.width);
                float delta = step / width;
                scroll.horizontalNormalizedPosition = Mathf.Clamp01(scroll.horizontalNormalizedPosition + delta);
            }
            else
            {
                float height = Mathf.Max(0f, scroll.content.rect.height - scroll.viewport.rect.height);
                float delta = step / height;
                scroll.verticalNormalizedPosition = Mathf.Clamp01(scroll.verticalNormalizedPosition + delta);
            }
        }
    }
}
