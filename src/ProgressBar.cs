/*
 * A bar filled by where Value stands between Min and Max, from the left or from the right, with an
 * optional label of the value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    public enum ProgressBarDirection
    {
        LeftToRight,
        RightToLeft
    }

    public Image fill;
    public Text label;

    float min;
    float max = 1;
    float value;

    public float Min { get { return min; } set { min = value; Recount(); } }
    public float Max { get { return max; } set { max = value; Recount(); } }
    public float Value { get { return value; } set { this.value = value; Recount(); } }

    public ProgressBarDirection Direction
    {
        set { fill.rectTransform.localScale = new Vector3(value == ProgressBarDirection.LeftToRight ? 1 : -1, 1, 1); }
    }

    public void SetValues(float min, float max, float value)
    {
        this.min = min;
        this.max = max;
        Value = value;
    }

    public void DelayedRecount(float delay)
    {
        Invoke("Recount", delay);
    }

    void Recount()
    {
        if (fill)
        {
            fill.fillAmount = max > min ? Mathf.Clamp01((value - min) / (max - min)) : 0;
        }
        if (label)
        {
            label.text = Mathf.CeilToInt(value).ToString();
        }
    }
}
