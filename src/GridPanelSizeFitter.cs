using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// This class is used to adjust the size of grid panels.
/// </summary>
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(GridLayoutGroup))]
public class GridPanelSizeFitter : UIBehaviour
{
    /// <summary>
    /// Runs whenever the panel's rect changes size, so cells are recomputed on every resize;
    /// children added without a resize do not trigger it.
    /// </summary>
    protected override void OnRectTransformDimensionsChange()
    {
        GridLayoutGroup gridLayout = GetComponent<GridLayoutGroup>();

        RectTransform rt = GetComponent<RectTransform>();
        int numItems = transform.childCount;
        if (numItems == 0)
        {
            // Zero children is treated as one cell so the row and column counts below never become
            // zero and the divisions stay finite.
            numItems = 1; // not allow data error
        }

        if (gridLayout != null && rt != null)
        {
            // Calculate width and height
            float width = rt.rect.width;
            float height = rt.rect.height;

            // Without a constraint the grid is made square, e.g. 5 items give ceil(sqrt(5)) = 3
            // rows and 3 columns.
            int numRows = Mathf.CeilToInt(Mathf.Sqrt((float)numItems));
            int numCols = numRows;

            // Major layouts are Horizontal and Verticals
            if (gridLayout.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                // A constraint count below 1 is clamped to 1 so the division below cannot be by
                // zero.
                numCols = Mathf.Max(1, gridLayout.constraintCount);
                // Rows are rounded up, e.g. 7 items in 3 columns give 2 full rows plus 1 partial,
                // so 3 rows.
                numRows = numItems / numCols;
                if (numItems % numCols > 0) numRows++;
            }
            else if (gridLayout.constraint == GridLayoutGroup.Constraint.FixedRowCount)
            {
                numRows = Mathf.Max(1, gridLayout.constraintCount);
                numCols = numItems / numRows;
                if (numItems % numRows > 0) numCols++;
            }

            float cellsWidth = width / numCols;
            float cellsHeight = height / numRows;

            // got to take the ratio into account and apply it
            float cellSize = Mathf.Min(cellsWidth, cellsHeight);
            // Cells stay square, sized by the tighter axis so every cell fits both width and
            // height.
            gridLayout.cellSize = new Vector2(cellSize, cellSize);
        }
    }
}
