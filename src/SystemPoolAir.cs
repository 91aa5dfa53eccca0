using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// SystemPoolAir represents a set of SystemNodeAir that have all opened connections with each other.
/// </summary>
public class SystemPoolAir
{
    // Important variables.
    public int uid;
    private Model model;

    // Aggregated values.
    [JsonIgnore]
    public int airVolume;
    [JsonIgnore]
    public int airHeatChill;

    // Serialized structures.

    public HashSet<int> nodes = new HashSet<int>();

    // Non-serialized structures.
    [JsonIgnore]
    public HashSet<SystemNodeAir> nodeObjects = new HashSet<SystemNodeAir>();


    public SystemPoolAir()
    {
        // Note: constructor must not create any sub-objects or any other objects that have any
        // references because this constructor is used during deserialization & will create duplicate,
        // unconnected objects. Use the Init method for creating object references, even those created
        // by this object.
    }

    public SystemPoolAir(int uid) : this()
    {
        this.uid = uid;
    }


    /// <summary>
    /// Must run after systemManagerAir.nodeFromId holds every id in nodes, because the serialized
    /// ids are resolved into node objects here.
    /// </summary>
    public void Init(Model m)
    {
        this.model = m;

        foreach (int id in nodes)
        {
            SystemNodeAir node = m.systemManagerAir.nodeFromId[id];
            nodeObjects.Add(node);
        }
    }

    public void AddNode(SystemNodeAir node)
    {
        nodes.Add(node.uid);
        nodeObjects.Add(node);

        NodeUpdated();
    }

    public void RemoveNode(SystemNodeAir node)
    {
        nodes.Remove(node.uid);
        nodeObjects.Remove(node);

        // An emptied pool removes itself and skips NodeUpdated, so no update events go out and the
        // aggregates keep their last values.
        if (nodes.Count == 0)
        {
            model.systemManagerAir.RemoveSystemPoolAir(this);
        }
        else
        {
            NodeUpdated();
        }
    }

    internal void NodeUpdated()
    {
        // Totals are rebuilt from scratch on each change, so adding or removing a node needs no
        // subtraction. Nodes with airVolume 3 and 5 give 8.
        airVolume = 0;
        airHeatChill = 0;
        foreach (SystemNodeAir node in nodeObjects)
        {
            airVolume += node.airVolume;
            airHeatChill += node.airHeatChill;
        }

        // Do pre updated messages first.
        foreach (SystemNodeAir node in nodeObjects)
        {
            node.mainObject.Do(Events.PreSystemUpdated);
        }

        // Do actual updated message second so that dependent systems can rely on pre updated message to have been sent out by all systems.
        foreach (SystemNodeAir node in nodeObjects)
        {
            node.mainObject.Do(Events.SystemUpdated);
        }
    }
}
