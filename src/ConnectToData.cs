/*
 * Keeps the UIDs of the objects this object is linked to by connector lines, and answers
 * connection queries through events registered on its owner. Links are added by the ConnectTo
 * event and vetted by CanConnectTo against the spec's tag and limit plus any extra predicates.
 * Each linked object gets a RemovedFromGameWorld callback that disconnects it from here. When this
 * object leaves the world its links are parked late on the model thread. If it is then returned to
 * its previous position and re-added they are reconnected; otherwise adding it starts the pipe
 * connector tool from this object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class ConnectToData : ObjectDataChild
{
	private ConnectToSpec spec;
	/// <summary>
	/// Holds links parked on removal so a reverted move can restore them; the property below
	/// creates it on first use.
	/// </summary>
	private List<int> _tempConnectedToUID;

	private List<int> tempConnectedToUID
	{
		get
		{
			if (_tempConnectedToUID == null) { _tempConnectedToUID = new List<int>(); }
			return _tempConnectedToUID;
		}
	}
	/// <summary>
	/// Set by ReturnedToPreviousPosition and reset by the next AddedToGameWorld, so it only affects
	/// that one add.
	/// </summary>
	private bool returned = false;


	/// <summary>
	/// Extra predicates other components can attach; every delegate in the invocation list must
	/// return true for CanConnectTo to succeed.
	/// </summary>
	[JsonIgnore]
	public Func<ObjectData, bool>  OtherCanConnectChecks;


	/// <summary>
	/// Saved link targets by UID; GetConnectedTo reports only the first entry, so order matters.
	/// </summary>
	public List<int> connectedToUID = new List<int>();

	public override void RegisterCallbacks()
    {
		o.RegisterDo(this, Events.Load, Load);
    	o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo<ObjectData>(this, Events.ConnectTo,            ConnectTo);
        o.RegisterGet<ObjectData, bool>(this, Events.CanConnectTo,  CanConnectTo);
		o.RegisterGet<int>(this, Events.GetPumpRange,               GetRange);
		o.RegisterGet<int>(this, Events.GetConnectedTo,             GetConnectedTo);
		o.RegisterDo(this, Events.ReturnedToPreviousPosition, 		ReturnedToPreviousPosition);
		o.RegisterGet<List<StickerData>>(this, Events.GetStickers,  GetStickers);
		o.RegisterGet<string>(this, Events.GetLineType,             GetLineType);

	    o.RegisterGet<List<ObjectData>>(this, Events.GetConnectedObjects, GetConnectedObjects);
	    o.RegisterGet<int>(this, Events.GetConnectLimit, GetConnectLimit);
	    o.RegisterGet<string>(this, Events.GetConnectLabel, GetConnectLabel);

	    o.RegisterDo<ObjectData>(this, Events.DisconnectObjectFromConnector, DisconnectObjectFromConnector);

	    o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);

	    // Cached once here; range, limit, tag, label and stickers are all read from this spec by
	    // the handlers above.
	    spec = o.GetSpec().connectTo;
	}

	private void Create()
	{
		o.model.systemManager.CreateSystemNode(o);
	}

	/// <summary>
	/// Drops UIDs that no longer resolve to an object, and drops every link if this object is not
	/// in the game world; surviving links get their removal callback registered again.
	/// </summary>
	private void Load()
	{
	    // Delete invalid connections
	    for (int i = 0; i < connectedToUID.Count; i++)
	    {
			ObjectData other = o.model.GetObjectByUID(connectedToUID[i]);
			if (other == null || !o.inGameWorld)
			{
			    connectedToUID.RemoveAt(i);
			    // Steps back because RemoveAt shifts the next UID into index i. For example,
			    // removing index 1 of three moves the old index 2 to 1, which is then checked
			    // next.
			    i--;
			}
			else
			{
				RegisterOnRemoveCallback(other);
			}
	    }
	}
	
	
    private void ReturnedToPreviousPosition()
    {
		returned = true;
    }

	private void AddedToGameWorld()
    {
		// Only a returned move with parked links restores them. A fresh placement, or a return
		// with nothing parked, hands control to the pipe connector tool so a new line can be
		// drawn.
		if (returned && tempConnectedToUID.Count > 0)
		{
			foreach (int uid in tempConnectedToUID)
			{
				// Goes through the ConnectTo event rather than adding directly, so removal
				// callbacks are registered again; UIDs with no object are skipped.
				this.ConnectToUID(uid);
			}
			
		}else{
			RenderThread.Do(() =>
			{
				// The tool in use is handed over before the switch, and both steps run on the
				// render thread.
				PipeConnectorTool.instance.SetStartObjectAndTool(o, SingletonPrefab<Backbone>.instance.control.currentTool);
				SingletonPrefab<Backbone>.instance.control.currentTool = PipeConnectorTool.instance;
			});
		}
		// Cleared after every add, so parked links cannot be restored by a later, unrelated add.
		returned = false;
		tempConnectedToUID.Clear();
    }
	
	
	private bool CanConnectTo(ObjectData other)
	{
		if (OtherCanConnectChecks != null)
		{
			// GetInvocationList is needed because invoking a multicast Func directly yields only
			// the last delegate's result.
			foreach (Func<ObjectData, bool> c in OtherCanConnectChecks.GetInvocationList())
			{
				if (!c(other))
				{
					return false;
				}
			}
		}
		// For example, with limit 2 and one existing link, a tagged object with a different UID
		// passes, while the same UID fails on Contains; a third link fails the count check.
		return other.HasTag(spec.connectToTag) && connectedToUID.Count < spec.limit && !connectedToUID.Contains(other.uid);
	}

	private int GetRange()
    {
        return spec.range;
    }
    
    private int GetConnectedTo()
    {
	    // Returns 0 when there are no links.
	    if (connectedToUID.Count == 0)
	    {
	        return 0;
	    }
        else
        {
            return connectedToUID[0];
        }
    }

	private void ConnectToUID(int uid)
	{
		ObjectData other = this.o.model.GetObjectByUID(uid);
		if (other != null)
		{
			this.o.Do(Events.ConnectTo, other);
		}
	}
	
    /// <summary>
    /// Adds without checking tag, limit or duplicates; CanConnectTo is where those rules are
    /// applied.
    /// </summary>
    private void ConnectTo(ObjectData connectedTo)
    {
	    connectedToUID.Add(connectedTo.uid);
	    RegisterOnRemoveCallback(connectedTo);
    }

    private void RemovedFromGameWorld()
    {
        RenderThread.Do(() =>
        {
            PipeConnectorTool.instance.RemoveLineAssociatedWith(o);
        });

        // Unregister when we are removed
        foreach (int uid in connectedToUID)
        {
            // Stops linked objects from calling back into this connector after it is gone.
            UnregisterOnRemoveCallback(o.model.GetObjectByUID(uid));
        }
        
        // Deferred to late on the model thread, so the links stay in place for the rest of this
        // removal. The parked copy is what AddedToGameWorld restores.
        ModelThread.DoLate(() =>
        {
            tempConnectedToUID.AddRange(connectedToUID);
            connectedToUID.Clear();
        });
    }

    #region io

    
	
	
	private List<StickerData> GetStickers()
	{
		return spec.GetStickers(o.model);
	}

    #endregion

    internal List<ObjectData> GetConnectedObjects()
    {
        // The list comes from ListPool, and an entry is whatever GetObjectByUID returns for that
        // UID.
        var connected = ListPool<ObjectData>.GetList();
        foreach (var uid in connectedToUID)
        {
            connected.Add(o.model.GetObjectByUID(uid));
        }
        return connected;
    }

    internal int GetConnectLimit()
    {
	    return spec.limit;
    }

    internal string GetConnectLabel()
    {
	    return spec.connectLabel;
    }

    internal bool IsConnectedTo(ObjectData o)
    {
        return connectedToUID.Contains(o.uid);
    }

    private string GetLineType()
    {
        return "TankLine";
    }

    private void RegisterOnRemoveCallback(ObjectData connectedTo)
    {
        // Routes through this object's DisconnectObjectFromConnector event, so a removed target
        // drops out of connectedToUID.
        connectedTo.RegisterDo(this, Events.RemovedFromGameWorld, () =>
        {
			o.Do(Events.DisconnectObjectFromConnector, connectedTo);
		});
    }
    
    private void UnregisterOnRemoveCallback(ObjectData connectedTo)
    {
        connectedTo.UnregisterEvent(this, Events.RemovedFromGameWorld);
    }

    internal void DisconnectObjectFromConnector(ObjectData other)
    {
        if (other == null)
        {
            Debug.LogError("Error: Trying to disconnect object from connect to, but object is null");
            return;
        }
        // A null or unlinked object only logs an error, so a repeated disconnect changes nothing.
        if (!connectedToUID.Contains(other.uid))
        {
	        Debug.LogError("Error: Trying to disconnect object from connect to, but it is not connected");
            return;
        }
        connectedToUID.Remove(other.uid);

        // Removal of the handler on the other object is deferred, since this method is reached
        // from that very handler while the other object is being removed.
        ModelThread.DoLate(() =>
        {
            UnregisterOnRemoveCallback(other);
        });
    }
}
