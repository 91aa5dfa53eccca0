using System.Collections.Generic;

// Responsible for attracting guests towards it.
public class AttractionSpec : AbstractObjectSpec {
	// range is the distance away from the attraction point that the guest can observe it.
	public int range = 1;
	public bool limit1Visit;
	public bool manualReservation;
	// Specifies whether the attraction is on the ground, regardless of height (e.g. bubbles, balloongame) 
	public bool isFlat;
	public int attractionStrength;
	public bool canBePlacedWhenUnviewable;
	public char attractionChar = 'v';
	public char attractFromChar = 'x';

	private ObjectSpec spec;
	
	public override void Load(ObjectSpec spec) {
		spec.RegisterGet<Coord, int, Model, IEnumerable<CoordHeight>>(this, Events.GetHighlightCoords, GetHighlightCoords);
		this.spec = spec;
	}
	public override void CreateData(ObjectData o) { if(o.attraction == null) o.attraction = new AttractionData(); }
	
	/// <summary>
	/// Returns the cells from which guests can see this attraction: range is flooded out from the
	/// attractFromChar cells, and non-flat attractions are also limited to accessible cells. Both
	/// pooled sets go back to the pool here, so neither may be used after this call.
	/// </summary>
	internal IEnumerable<CoordHeight> GetAttractionCoordsInternal(Coord pos, int angle, Model m, char code, ObjectData self = null) {
		HashSet<Coord> highlightCoords = spec.map.GetCoords(angle, attractFromChar, pos);
		HashSet<CoordAccess> accessible = spec.map.GetAccessibleCoords(m, code, angle, pos, code != 'v', spec.Get<int>(Events.GetAccessHeight), self);
		var result = isFlat ? Coord.GetCoordsWithinRangeFlood(m, highlightCoords, range) : Coord.GetCoordsWithinRangeFlood(m, highlightCoords, accessible, range, self, code);
		highlightCoords.ReturnToHashSetPool();
		accessible.ReturnToHashSetPool();
		return result;
	}

	private IEnumerable<CoordHeight> GetHighlightCoords(Coord pos, int angle, Model m) { 
		// Objects with uglyEquipment or guestSteal show no attraction highlight.
		if (spec.uglyEquipment != null || spec.guestSteal != null)
			return null;
		return GetAttractionCoordsInternal(pos, angle, m, this.attractionChar);
	} 

}
