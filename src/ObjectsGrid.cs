/*
 * Lays out children in rows from the local origin, each centred in a size cell with spacing
 * between cells, x growing per item and y per row.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectsGrid : MonoBehaviour
{
    public Vector2 size, spacing;
    public GridLayoutGroup.Constraint constraint;
    public int constraintValue;

    public void Grid()
    {
        int count = transform.childCount;

        int itemInColumn = 0;
        int itemInRow = 0;

        // Items per row: constraintValue for FixedColumnCount, ceil(count/constraintValue) for
        // FixedRowCount, ceil(sqrt(count)) for Flexible; e.g. 10 children give rows of 4, 4 and 2
        // under Flexible, and also under FixedRowCount with constraintValue 3.
        int maxValue = constraint != GridLayoutGroup.Constraint.FixedRowCount ? Mathf.CeilToInt(Mathf.Sqrt(count)) : Mathf.CeilToInt((float)count / constraintValue);

        for (int i = 0; i < transform.childCount; i++)
        {
            // Half a cell is added so the first child's centre sits at (size.x/2, size.y/2); rows
            // stack toward positive y.
            Vector3 pos = new Vector3(size.x / 2 + (size.x + spacing.x) * itemInColumn, size.y / 2 + itemInRow * (size.y + spacing.y), 0);

            Transform child = transform.GetChild(i);
            child.localPosition = pos;

            itemInColumn++;

            if (constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                if (itemInColumn == constraintValue)
                {
                    itemInColumn = 0;
                    itemInRow++;
                }
            }
            else if (constraint == GridLayoutGroup.Constraint.FixedRowCount)
            {
                if (itemInColumn == maxValue)
                {
                    itemInColumn = 0;
                    itemInRow++;
                }
            }
            else if (constraint == GridLayoutGroup.Constraint.Flexible)
            {
                if (itemInColumn == maxValue)
                {
                    itemInColumn = 0;
                    itemInRow++;
                }
            }
        }
    }
}
