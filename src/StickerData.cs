/*
 * A value describing one sticker: an image or a model name, an optional label, a tooltip, a tint,
 * a sort order and a skill requirement. Constructors cover string or number labels and an optional
 * colour, and equality and hashing compare all seven fields so equal stickers match in sets and
 * dictionaries.
 */
using UnityEngine;

public class StickerData : System.IEquatable<object> {

    public string image;
    public string model;
    public string label;
    public string tooltip;
    public Color color;

    public float order;

    /// <summary>
    /// Left at 0 by every constructor that takes no skillReq.
    /// </summary>
    public int skillReq;

    public enum MaterialType { TransparentIcon }
    /// <summary>
    /// Used only by Model, which sets the fields itself; image stays null for model stickers.
    /// </summary>
    StickerData() { }

    public StickerData(string image, string number, string tooltip, float order = 0, int skillReq = 0) {
        this.image = image;
        label = number;
        this.tooltip = tooltip;
        color = Color.white;
        this.order = order;
        this.skillReq = skillReq;
    }
    // StickerData keeps no material, so the material type changes nothing.
    public StickerData(string image, string number, string tooltip, float order, MaterialType materialType) : this(image, number, tooltip, order) { }
    public StickerData(string image, int number, string tooltip, float order = 0) {
        this.image = image;
        // A number of -1 leaves label null instead of turning it into "-1".
        if (number != -1)
            label = number.ToString();
        this.tooltip = tooltip;
        color = Color.white;
        this.order = order;
    }
    public static StickerData Model(string number, string tooltip, string model, float order = 0, int skillReq = 0) {
        return new StickerData {
            model = model,
            label = number,
            tooltip = tooltip,
            color = Color.white,
            order = order,
            skillReq = skillReq
        };
    }

    public StickerData(int number, string tooltip, string model, float order, int skillReq = 0) {
        this.model = model;
        if (number != -1)
            label = number.ToString();
        this.tooltip = tooltip;
        color = Color.white;
        this.order = order;
        this.skillReq = skillReq;
    }
    public StickerData(string image, int number, string tooltip, Color color, float order) {
        this.image = image;
        if (number != -1)
            label = number.ToString();
        this.tooltip = tooltip;
        this.color = color;
        this.order = order;
    }
    public StickerData(string image, string number, string tooltip, Color color, float order) {
        this.image = image;
        label = number;
        this.tooltip = tooltip;
        this.color = color;
        this.order = order;
    }

    public override bool Equals(object other) {
        StickerData o = other as StickerData;
        if (o == null)
            return false;
        // Colour and order take part too, so two stickers that differ only in order are not equal.
        return image == o.image && model == o.model && label == o.label && tooltip == o.tooltip && color == o.color && order == o.order && skillReq == o.skillReq;
    }

    public override int GetHashCode() {
        // Combines the same seven fields as Equals with the 17/23 multiply-add pattern; null
        // strings count as 0.
        return ((((((17 * 23 + (image?.GetHashCode() ?? 0)) * 23 +
            (model?.GetHashCode() ?? 0)) * 23 +
            (label?.GetHashCode() ?? 0)) * 23 +
            (tooltip?.GetHashCode() ?? 0)) * 23 + color.GetHashCode()) * 23 + order.GetHashCode()) * 23 + skillReq.GetHashCode();
    }

    /// <summary>
    /// Order feeds the hash, so set it before the sticker is stored in a hash set or used as a key.
    /// </summary>
    internal StickerData SetOrder(float o) {
        order = o;
        return this;
    }
}
