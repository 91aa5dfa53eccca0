/*
 * Configures point consumption per object type and derives the runtime values ConsumesPointsData
 * uses. Load caches the point type names and registers handlers. The daily totals, spend period
 * and point set are computed in AfterAllLoad, because they depend on volume values from other
 * specs.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.Text;

[RequiredByChild(typeof(ConsumesPointsData))]
public class ConsumesPointsSpec : AbstractObjectSpec
{
	public PointType pointType;
	public int consumesPoints;
	public float consumesPointsPerVolume;
	public char codeOfPointConsumptionPosition;
	public float pointConsumptionHeightAddOn;

	[JsonIgnore]
	public string pointTypeString;
	[JsonIgnore]
	public string pointTypeStringLower;

	[JsonIgnore]
	public int totalConsumePerDay;
	[JsonIgnore]
	public int totalConsumePerDayMax;

	[JsonIgnore]
	public int periodBetweenPointConsumption;

	private ObjectSpec spec;

	[JsonIgnore]
	public PointValueSet pvs;
	

	public override void Load(ObjectSpec spec)
	{
		spec.RegisterDo(this, EventsSpec.AfterAllLoad, AfterAllLoad);

		spec.RegisterDo<StringBuilder>(this, EventsSpec.AddContext, AddContext);

		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
		
        pointTypeString = pointType.ToString();
        pointTypeStringLower = pointTypeString.ToLowerInvariant();
        this.spec = spec;
	}
	
	
	public void AfterAllLoad()
	{
		// For example, consumesPoints 100, consumesPointsPerVolume 0.5 and volume 200 give 100 +
		// 100 = 200 per day.
		totalConsumePerDay = consumesPoints + Mathf.RoundToInt(consumesPointsPerVolume * this.spec.Get<int>(EventsSpec.GetVolume));

		totalConsumePerDayMax = consumesPoints + Mathf.RoundToInt(consumesPointsPerVolume * this.spec.Get<int>(EventsSpec.GetMaxVolume));

		// Integer division spreads the daily total evenly over a day of ticks; any remainder is
		// dropped.
		periodBetweenPointConsumption =  DateAndTimeData.TicksInDay / totalConsumePerDay;
		
		pvs = new PointValueSet();
		// Each spend moves one point on the negative counterpart of the point type.
		pvs[ResourceData.negPointTypeByPointType[pointType]] = 1;
        // Above 560 per day, spends happen half as often and move 2 points each. For example, 600
        // per day gives period (TicksInDay / 600) * 2.
        if(totalConsumePerDay > 560)
        {
            periodBetweenPointConsumption *= 2;
            pvs[ResourceData.negPointTypeByPointType[pointType]] = 2;
        }
    }

	
	public override void CreateData(ObjectData o)
	{
		if (o.consumesPoints == null) { o.consumesPoints = new ConsumesPointsData(); }
	}
	
	
	
	
	private List<StickerData> GetStickers(Model m)
	{
        List<StickerData> list = new List<StickerData>();
	    if (!ChemistrySpec.IsEquipmentBreakdownDisabled())
	    {
	        // Shows a range from the current-volume total to the max-volume total.
	        list.Add(new StickerData("consumes" + pointTypeString, ExtensionMethods.Insert("{0}-{1}", totalConsumePerDay, totalConsumePerDayMax).SetColor("FF614CFF"), SS.Get("consumes" + pointTypeString + "PointsSticker"), 100, 0));
	    }

		return list;
	}

	private void AddContext(StringBuilder sb)
	{
		// The first placeholder is the daily amount, and the second is the lower-case point type
		// used as the sprite name.
		sb.Append(ExtensionMethods.Insert("  - <sprite name=\"{1}\"> <color=#D3644E>{0}</color>",  totalConsumePerDay.ToString(), pointType.ToString().ToLowerInvariant()));
	}
}
