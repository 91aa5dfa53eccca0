using UnityEngine;

/// <summary>
/// Sits on the world camera's root beside CameraControl, which hands it out as lineManager.
/// </summary>
public class LineManager : MonoBehaviour
{
}
