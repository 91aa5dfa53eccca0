// Stands in for TextMeshPro (TMPro): TMP_FontAsset, a font asset that is only ever loaded by name
// through Resources and handed to texts; it holds no glyphs.
namespace TMPro {
	public class TMP_FontAsset : UnityEngine.Object {
	}
}
