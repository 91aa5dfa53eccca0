/*
 * Owns all zones, keyed by uid, including one non-editable default zone named everywhere that has
 * no squares. Init must run after construction or loading, before other calls, to create or rename
 * that zone and to hand out zone numbers and colors. Adding and removing squares through this
 * class keeps a running total across zones below MaxZonesSquares. The Except helpers build
 * highlight diffs for every zone except the one being edited.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

public class ZoneManager
{
    public Dictionary<int, Zone> zones = new Dictionary<int, Zone>();
	/// <summary>
	/// Cap on the squares summed over all zones, enforced in AddCoordsToZone.
	/// </summary>
	private const int MaxZonesSquares = 16383;

	public int defaultZoneUID;
	public int zoneNumber;
	/// <summary>
	/// Running count kept by Init, AddCoordsToZone and the remove methods. GetTotalSquares recounts
	/// from the sets instead.
	/// </summary>
	private int totalZoneSquares;
	private Model model;
    public void Init(Model m)
	{
		model = m;
		// An empty dictionary means a new game. Otherwise the zones were loaded, and the default
		// zone's name is looked up again through SS.Get.
		if (zones.Count == 0)
		{
			defaultZoneUID = model.GetNextUID();
			Zone z = new Zone(defaultZoneUID);
			zones[z.uid] = z;
			z.name = SS.Get( "everywhere" );
			z.isEditable = false;
        }
		else
		{
			foreach(Zone z in zones.Values)
			{
				if (!z.isEditable)
				{
					z.name = SS.Get( "everywhere" );
				}
				else
				{
					totalZoneSquares += z.coords.Count;
				}
			}
		}

		// Loaded/new zones don't have a color assigned
		foreach (Zone z in zones.Values)
		{
			// Zones with number 0 get the next counter value, and their color is then derived from
			// that number.
			if (z.zoneNumber == 0)
			{
				z.zoneNumber = ++zoneNumber;
			}
			z.CalculateColor();
		}
    }

	// Make a new zone.
	public Zone CreateZone()
	{
	    Zone z = new Zone( model.GetNextUID() );
		z.name = model.playerData.GetNewName("zone");
		z.zoneNumber = ++zoneNumber;
		z.CalculateColor();
		zones[ z.uid ] = z;
		return z;
	}
		

	// Return a sorted list of all the zones.
	public List<Zone> GetZones()
	{
		return zones.Values.OrderBy(z => z.uid).ToList();
    }

	public Zone GetZone(int currentZoneUID)
	{
		// A missing uid raises KeyNotFoundException, which is caught, so callers get null.
		try
		{
			return zones[currentZoneUID];
		}
		catch(System.Exception)
		{
			return null;
		}

	}

	public Zone GetDefaultZone()
	{
		return zones[defaultZoneUID];
	}

	// Helper method useful for Map
	internal ICollection<Coord> GetAllZoneCoordsExcept(Zone currentZone)
	{
		HashSet<Coord> allCoords = new HashSet<Coord>();
		foreach (Zone zone in zones.Values)
		{
			if(zone != currentZone)
		        allCoords.UnionWithNoAlloc(zone.coords);
		}
		
		return allCoords;
	}

	internal void RemoveZone(int zoneId)
    {
        // Staff assigned to the zone are moved back to the default zone before it is removed.
        foreach (ObjectData o in model.CycleObjectsByHasSpec("staff"))
        {
            if (o.staff.currentZone == zoneId)
                o.staff.SetZoneToDefault();
        }

        // Throws if zoneId is unknown.
        Zone z = zones[zoneId];
        totalZoneSquares -= z.coords.Count;
        zones.Remove(zoneId);
    }
    
    internal Dictionary<int, Zone> GetAllZonesExcept(Zone currentZone)
    {
        Dictionary<int, Zone> allZones = zones.CloneDictionary();
        allZones.Remove(currentZone.uid);
        return allZones;
    }

    internal List<ObjectData> GetStaffAssignedToZone(int zoneId)
    {
        List<ObjectData> os = new List<ObjectData>();
        foreach(ObjectData o in model.playerData.staffManager.GetStaffCopyOrderedByHireTick())
        {
            if(o.staff.currentZone == zoneId)
            {
                os.Add(o);
            }
        }
        return os;
    }	

	internal HashSet<Coord> GetNewCoordsExcept(ICollection<Coord> otherZoneHighlightCoords, Zone currentZone)
	{
		HashSet<Coord> newCoords = new HashSet<Coord>();
		
		// Collects squares of other zones that are not yet highlighted. GetRemovedCoordsExcept
		// gives highlighted squares that are no longer in any other zone.
		ICollection<Coord> allCoordsExceptCurrentZone = GetAllZoneCoordsExcept(currentZone);
		foreach (Coord c in allCoordsExceptCurrentZone)
		{
			if (!otherZoneHighlightCoords.Contains(c))
			{
			    newCoords.Add(c);
            }			   		    
		}

		return newCoords;

	}

	internal HashSet<Coord> GetRemovedCoordsExcept(ICollection<Coord> otherZoneHighlightCoords, Zone currentZone)
	{
		HashSet<Coord> removedCoords = new HashSet<Coord>();

		ICollection<Coord> allCoordsExceptCurrentZone = GetAllZoneCoordsExcept(currentZone);
		foreach (Coord c in otherZoneHighlightCoords)
		{
			if (!allCoordsExceptCurrentZone.Contains(c))
			{
				removedCoords.Add(c);
			}
		}

		return removedCoords;
	}		

	internal void RemoveCoordsFromAllZones(ICollection<Coord> removeCoords)
	{
		foreach (Zone zone in zones.Values)
		{
		    totalZoneSquares -= zone.RemoveCoords(removeCoords);
		}
	}

	internal int GetNumbersOfZones()
	{
        return zones.Count;	
	}

	internal int GetTotalSquares()
	{
		int totalSquares = 0;
		foreach (Zone z in zones.Values)
		{
			totalSquares += z.coords.Count;
		}
        return totalSquares;
	}

	internal string[] GetZoneNames()
	{
		// Uses the same uid order as GetZones, so indexes in the two results line up.
		return zones.Values.OrderBy(z => z.uid).Select(z => z.name).ToArray();
	}

	internal void AddCoordsToZone(Zone currentZone, ICollection<Coord> addCoords)
	{
		// This is the remaining allowance: with 16,380 squares already used, at most 3 new squares
		// are added. At or over the cap, max is zero or below and nothing is added.
		int max = MaxZonesSquares - totalZoneSquares;
		totalZoneSquares += currentZone.AddCoords(addCoords, max);
	}

	internal void RemoveCoordsFromZone(Zone currentZone, ICollection<Coord> removeCoords)
	{
		totalZoneSquares -= currentZone.RemoveCoords(removeCoords);
	}
}
