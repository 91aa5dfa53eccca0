/*
 * Stores a camera's position, pan and zoom. localRotation faces the origin from localPosition, and
 * IsValid accepts distances strictly between 95 and 105.
 */
using Newtonsoft.Json;
using UnityEngine;

public class CameraData
{
    public SerializableVector3 localPosition;
    public SerializableVector3 pan;
    public float zoomLevel;

    [JsonIgnore]
    public SerializableVector3 localRotation
    {
        get { return (SerializableVector3)Quaternion.LookRotation(-(Vector3)localPosition).eulerAngles; }
    }

    internal bool IsValid()
    {
        var v = (Vector3)localPosition;
        float c = v.magnitude;
        return c > 95f && c < 105f;

    }
}
