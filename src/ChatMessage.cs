/*
 * Fills one chat bubble with its text and formatted time; for messages from the other side it
 * mirrors the background, swaps the left and right padding and tints the background with color.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatMessage : MonoBehaviour
{
    public Color color;
    public Text text;
    public Text time;
    public Image backgound;
    public VerticalLayoutGroup layoutGroup;

    public void Init(string message, bool mine, int time)
    {
        text.text = message;
        backgound.rectTransform.localScale = new Vector3(mine ? 1 : -1, 1, 1);
        // Own messages keep the prefab padding, while the other side's swap left and right so the
        // inset matches the mirrored background.
        layoutGroup.padding = new RectOffset(
            mine ? layoutGroup.padding.left : layoutGroup.padding.right,
            mine ? layoutGroup.padding.right : layoutGroup.padding.left,
            layoutGroup.padding.top,
            layoutGroup.padding.bottom);
        this.time.text = Utils.FormatDateTime(Utils.DateTimeFromTimestamp(time));

        if (!mine)
        {
            backgound.color = color;
        }
    }
}
