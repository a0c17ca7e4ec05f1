/*
 * UI Toolkit element that draws a cols×rows cell grid with faint lines and a brighter border. It
 * is sized exactly to the grid and ignores pointer input. The constructor hooks the mesh callback
 * and applies metrics. SetMetrics clamps the values, resizes the element and requests a repaint,
 * after which OnGenerate strokes the lines and then the frame.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

public class InventoryGridCanvas : VisualElement
{
    [SerializeField] private int cols;
    [SerializeField] private int rows;
    [SerializeField, Min(8)] private int cellPx = 40;
    [SerializeField] private float lineWidth = 1f;
    [SerializeField] private Color lineColor = new Color(1, 1, 1, 0.08f);
    [SerializeField] private Color borderColor = new Color(1, 1, 1, 0.18f);
    /// <summary>
    /// A half-pixel offset centres a 1px stroke on one pixel row instead of blurring it across two.
    /// </summary>
    private const float pixelSnap = 0.5f; // Feinlinien sauber rendern

    public InventoryGridCanvas(int cols, int rows, int cellPx)
    {
        // Picking is ignored so clicks reach the elements beneath the grid.
        pickingMode = PickingMode.Ignore;
        generateVisualContent += OnGenerate;
        SetMetrics(cols, rows, cellPx);
    }

    public void SetMetrics(int cols, int rows, int cellPx)
    {
        this.cols = Mathf.Max(0, cols);
        this.rows = Mathf.Max(0, rows);
        // Counts below 0 become 0, yielding a zero-sized element; cells are at least 8px.
        this.cellPx = Mathf.Max(8, cellPx);

        // Canvas-Groesse = exakt Gitter-Groesse
        style.position = Position.Absolute;
        style.width = this.cols * this.cellPx;
        style.height = this.rows * this.cellPx;
        MarkDirtyRepaint();
    }

    private void OnGenerate(MeshGenerationContext mgc)
    {
        var p = mgc.painter2D;
        p.lineWidth = lineWidth;

        float w = cols * cellPx;
        float h = rows * cellPx;

        // Gitter-Linien
        p.strokeColor = lineColor;
        // The inclusive bound draws cols+1 lines, e.g. 3 columns at 40px put lines at 0.5, 40.5,
        // 80.5 and 120.5.
        for (int x = 0; x <= cols; x++)
        {
            float px = x * cellPx + pixelSnap;
            p.BeginPath();
            p.MoveTo(new Vector2(px, 0));
            p.LineTo(new Vector2(px, h));
            p.Stroke();
        }
        for (int y = 0; y <= rows; y++)
        {
            float py = y * cellPx + pixelSnap;
            p.BeginPath();
            p.MoveTo(new Vector2(0, py));
            p.LineTo(new Vector2(w, py));
            p.Stroke();
        }

        // Rahmen
        p.strokeColor = borderColor;
        p.BeginPath();
        p.MoveTo(new Vector2(0.5f, 0.5f));
        p.LineTo(new Vector2(w - 0.5f, 0.5f));
        p.LineTo(new Vector2(w - 0.5f, h - 0.5f));
        p.LineTo(new Vector2(0.5f, h - 0.5f));
        p.ClosePath();
        p.Stroke();
    }
}
