/*
 * Node for an expandable tree: Add creates the children list on first use, and the explicit
 * IExpandableData members expose the public fields read-only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScenarioTreeData : IExpandableData
{
    public string id;
    public string text;
    public ICollection<IExpandableData> children;
    public Action<IExpandableData> doOnClick;

    /// <summary>
    /// Nodes can be taken from GenericPool here and handed back through ReturnData.
    /// </summary>
    private static ScenarioTreeData GetData()
    {
        return GenericPool<ScenarioTreeData>.GetInstance();
    }

    private static void ReturnData(ScenarioTreeData data)
    {
        GenericPool<ScenarioTreeData>.Return(data);
    }

    public void Add(IExpandableData child)
    {
        if (children == null)
        {
            children = new List<IExpandableData>();
        }
        children.Add(child);
    }

    string IExpandableData.id { get { return id; } }
    string IExpandableData.text { get { return text; } }
    ICollection<IExpandableData> IExpandableData.children { get { return children; } }
    Action<IExpandableData> IExpandableData.doOnClick { get { return doOnClick; } }
}
