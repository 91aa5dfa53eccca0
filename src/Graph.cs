/*
 * Plots labelled series as Vectrosity lines inside this UI object's RectTransform. AddPoint
 * appends to the label's series and trims it to pointCount, then UpdateLine recomputes screen
 * positions for every series. A value is divided by its axis range, scaled by the rect size and
 * offset by the rect position. With an x range of 0 to 60 and a width of 300, x = 30 lands 150
 * units right of that position. SetAxes should be called first, since zero ranges make those
 * divisions non-finite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;

public class Graph : UIObject {

    /// <summary>
    /// Maximum number of points per series, and also the number of steps the per-call x shift
    /// divides the range into.
    /// </summary>
    private int pointCount = 600;

    private float minX;
    private float maxX;
    private float minY;
    private float maxY;
    private AutoDictionary<string, List<Vector2>> points = new AutoDictionary<string, List<Vector2>>();
    private Dictionary<string, VectorLine> lines = new Dictionary<string, VectorLine>();
    private string updatedLabel;

    public override void CreateUI()
    {
    }

    public override void Style()
    {

    }

    public void SetAxes(float minX, float maxX, float minY, float maxY)
    {
        this.minX = minX;
        this.minY = minY;
        this.maxX = maxX;
        this.maxY = maxY;
    }

    public void AddPoint(String label, float x, float y)
    {
        points[label].Add(new Vector2(x, y));
        // Keeps each series at pointCount points; adding the 601st point removes the oldest.
        if(points[label].Count > pointCount)
        {
            points[label].RemoveAt(0);
        }
        // Marks which series has its x values shifted in UpdateLine.
        updatedLabel = label;
        UpdateLine();
    }

    public void AddPoint(String label, double x, double y)
    {
        AddPoint(label, (float)x, (float)y);
    }

    private void UpdateLine()
    {
        Vector2 pos = rectTransform.position;
        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;

        float graphWidth = (maxX - minX);
        float graphHeight = (maxY - minY);
        foreach(string l in points.Keys)
        {
            List<Vector2> nextFrame = new List<Vector2>();
            for(int i = 0; i < points[l].Count; i++)
            {
                // Every call moves the updated label's stored points one slot right. With an x range of 0 to 60
                // and 600 points, each call adds 0.1 to each of those x.
                if(l == updatedLabel)
                    points[l][i] = new Vector2(points[l][i].x + graphWidth / pointCount, points[l][i].y);
                nextFrame.Add(new Vector2(points[l][i].x / graphWidth * width, points[l][i].y / graphHeight * height) + pos);
            }
            
            // The first time a label appears, a line is constructed from its points; Draw is
            // called only on later updates.
            if(!lines.ContainsKey(l))
                lines[l] = new VectorLine(l, nextFrame, 1.0f);
            else
            {
                lines[l].points2 = nextFrame;
                lines[l].Draw();
            }
            
        }
    }
}
