/*
 * Draws short-lived, camera-facing squares that rise from points added during play, and can play a
 * sound at each new point. AddPoint queues a position stamped with the current point clock. Update
 * advances that clock by scaled game time, drops points older than duration, and rebuilds the
 * whole quad mesh from the remaining points every frame. Setup must run before Update or AddPoint,
 * because it creates the point queue and mesh buffers. SetVisible(false) empties the queue, and
 * while hidden, AddPoint ignores new points.
 */
using System.Collections.Generic;
using UnityEngine;

public class PointMesh : ManualMesh
{
    const int EstimatedMaxPointsOnScreen = 200;

    private Queue<PositionTime> points;
    private List<Vector3> vertices;
    private List<Vector2> uvs;

    private Vector2 uv0 = new Vector2(0, 0);
    private Vector2 uv1 = new Vector2(0, 1);
    private Vector2 uv2 = new Vector2(1, 1);
    private Vector2 uv3 = new Vector2(1, 0);

    List<int> triangles;
    private float speed;
    private float duration;
    private string soundId;
    private float width;
    float squareMaxSoundDistance;
    private Vector3 startHeightVector;
    private float pointTime;
    private bool visible = true;
    /// <summary>
    /// Shared by all PointMesh instances, so two meshes that add a point at the same position use
    /// one audio source while it is still active.
    /// </summary>
    static Dictionary<Vector3, TempAudioSource> tempAudioSourcesByPosition = new Dictionary<Vector3, TempAudioSource>();

    void Start()
    {
        // Stored squared so that AddPoint can compare against sqrMagnitude without a square root;
        // a maximum distance of 30 gives 900.
        squareMaxSoundDistance = SingletonPrefab<Backbone>.instance.store.parameters.defaultMaxDistance * SingletonPrefab<Backbone>.instance.store.parameters.defaultMaxDistance;
    }

    public void Setup(string materialName, float speed, float duration, string soundId, float startHeight, float width)
    {
        this.speed = speed;
        this.duration = duration;
        this.soundId = soundId;
        startHeightVector = new Vector3(0, startHeight, 0);
        this.width = width;
        SetMaterial(SingletonPrefab<Backbone>.instance.resourceManager.materialByName[materialName]);
        points = new Queue<PositionTime>();
        vertices = GetVertexBuffer(200*4);
        uvs = GetUVBuffer(200*4);
        triangles = GetTriangleBuffer(200*6, 0);

    }

    void Update()
    {
        // The clock advances even when no points are queued, so a point's age is game-scaled time
        // since it was added.
        pointTime += Time.deltaTime * ModelThread.GetActualGameSpeed();
        if(points.Count == 0)
        {
            return;
        }

        if (visible)
        {
            vertices.Clear();
            uvs.Clear();
            triangles.Clear();
        }
        Quaternion q = Quaternion.Euler(SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.eulerAngles);
        // Points are queued in time order, so expired ones are always at the front. With duration
        // 2, a point added at clock 5 is dropped once the clock reaches 7.
        while (points.Count > 0 && pointTime - points.Peek().time >= duration)
        {
            points.Dequeue();
        }

        foreach (PositionTime pt in points)
        {
            if(visible)
            {
                // Each point rises linearly with its age: with speed 2, a point of age 0.5 is
                // drawn 1 unit above where it was added.
                AddPointToMesh(pt.position + new Vector3(0, speed * (pointTime - pt.time), 0), q);
            }
        }

        if(visible)
        {
            UpdateMeshWithBuffers();
        }
        else
        {
            base.Clear();
        }
    }

    public void AddPoint(Vector3 where)
    {
        if(! visible)
        {
            return;
        }

        // The start height offset is stored in the position itself, so the rise in Update starts
        // from that height.
        points.Enqueue(new PositionTime() { position = where + startHeightVector, time=pointTime});

        if(soundId != null)
        {
            if((where - SingletonPrefab<Backbone>.instance.worldCamera.cameraListener.transform.position).sqrMagnitude <= squareMaxSoundDistance)
            {
                TempAudioSource tempAudioSource;
                if (PointMesh.tempAudioSourcesByPosition.TryGetValue(where, out tempAudioSource)) //If another PointMesh has already generated a sound nearby, don't make a new one
                {
                    // An inactive cached source is replaced with a freshly fetched one; an active
                    // one is kept and plays the new sound as well.
                    if(! tempAudioSource.gameObject.activeInHierarchy)
                    {
                        PointMesh.tempAudioSourcesByPosition.Remove(where);
                        tempAudioSource = TempAudioSource.GetTempAudioSource();
                        tempAudioSource.transform.position = where;
                    }
                }
                else
                {
                    tempAudioSource = TempAudioSource.GetTempAudioSource();
                    tempAudioSource.transform.position = where;
                }
                tempAudioSource.PlaySound(SoundData.Create(soundId), 0.33f);

                tempAudioSourcesByPosition[where] = tempAudioSource;
            }
        }
    }

    internal void SetVisible(bool b)
    {
        visible = b;
        this.GetMeshRenderer().enabled = b;
        if(! b)
        {
            this.Clear();
        }
    }

    private void AddPointToMesh(Vector3 where, Quaternion q)
    {
        int i = vertices.Count;

        // Corners 0 to 3 run bottom-left, top-left, top-right, bottom-right around the point. They
        // are rotated by the camera rotation so the square faces the camera. Width 1 puts each
        // corner 0.5 from the centre on both axes.
        vertices.Add(q * new Vector3(-width / 2, -width / 2, 0) + where);
        vertices.Add(q * new Vector3(-width / 2, width / 2, 0) + where);
        vertices.Add(q * new Vector3(width / 2, width / 2, 0) + where);
        vertices.Add(q * new Vector3(width / 2, -width / 2, 0) + where);
        
        uvs.Add(uv0);
        uvs.Add(uv1);
        uvs.Add(uv2);
        uvs.Add(uv3);


        // The triangles 0-3-2 and 0-2-1 together cover the square, with each index offset by the
        // vertex count before this point was added.
        triangles.Add(i);
        triangles.Add(i+3);
        triangles.Add(i+2);


        triangles.Add(i);
        triangles.Add(i + 2);
        triangles.Add(i + 1);
    }

    public override void Clear()
    {
        points.Clear();
        base.Clear();
    }

    struct PositionTime
    {
        public Vector3 position;
        public float time;
    }

}
