/*
 * Keeps an input field's integer within min..max: Up and Down step by one and then clamp, OnChange
 * clamps typed values, and Value just parses the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class NumInput : MonoBehaviour
{
    public int min, max;
    public InputField input;
    public Button up, down;

    public int Value
    {
        get
        {
            int v = 0;
            // Empty or non-numeric text reads as 0, even when 0 is outside min..max.
            int.TryParse(input.text, out v);
            return v;
        }
    }

    public void Up()
    {
        int value = 0;
        int.TryParse(input.text, out value);
        value = Mathf.Clamp(value + 1, min, max);
        input.text = value + "";
    }

    public void Down()
    {
        int value = 0;
        int.TryParse(input.text, out value);
        value = Mathf.Clamp(value - 1, min, max);
        input.text = value + "";
    }

    public void OnChange()
    {
        int value = 0;
        int.TryParse(input.text, out value);
        // Text is rewritten only when clamping changed it; e.g. with min 1, empty text parses as 0
        // and becomes "1", while an in-range entry is left as typed.
        int newValue = Mathf.Clamp(value, min, max);
        if(newValue != value)
        {
            input.text = newValue + "";
        }
    }
}
