using Newtonsoft.Json;
using UnityEngine;

/**
 * The UglyEquipment spec
 */
public class UglyEquipmentSpec : AbstractObjectSpec 
{
	public override void Load(ObjectSpec spec) {
	}

	/**
	 * Create the data needed by this spec
	 */
	public override void CreateData(ObjectData o) {
		// Existing data is kept, so loaded state survives.
		if (o.uglyEquipment == null) {
			o.uglyEquipment = new UglyEquipmentData();
		}
	}
}
