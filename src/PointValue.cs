/*
 * Pairs one point type with a float amount set through the constructor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PointValue
{
    public PointType type;
    public float value;
    public PointValue(PointType type, float value) {
        this.type = type;
        this.value = value;
    }
}
