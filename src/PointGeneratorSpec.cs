/*
 * Holds point generator settings: noPointStickers suppresses point stickers, and CreateData
 * attaches PointGeneratorData when it is missing.
 */
using Newtonsoft.Json;

public class PointGeneratorSpec : AbstractObjectSpec {
    public bool noPointStickers;

    public override void Load(ObjectSpec spec)
    {
    }

    public override void CreateData(ObjectData o)
    {
        if(o.pointGenerator == null)
        {
            o.pointGenerator = new PointGeneratorData();
        }
    }
}
