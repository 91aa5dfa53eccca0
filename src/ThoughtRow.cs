/*
 * One table row: a background image with a single left-aligned text, refreshed through SetData;
 * Data pairs that text with a sort order.
 */
using UnityEngine;

public class ThoughtRow : BackgroundImage {

    TextWrapper eventText;

    public override void CreateUI() {
        base.CreateUI();

        Anchor(UIAnchor.TopStretch);
        // A fixed 58-unit height, stretched across the top of the table.
        Height(58);

        OpenStyle(StyleSheet.FoodChart)
            .Add(out eventText).Alignment(TMPro.TextAlignmentOptions.MidlineLeft).Margin(30, 30, 0, 0).Anchor(UIAnchor.Fill).Finish()
            .CloseStyle();
    }

    public override void Style() {
        base.Style();
    }

    public void SetData(Data d) {
        eventText.Text(d.text);
    }

    public void PostDismiss() {
    }

    public class Data : System.IComparable<Data>, System.IEquatable<Data> {
        public int order;
        public string text;

        Data() { }

        public Data(string text, int order) {
            this.text = text;
            this.order = order;
        }


        /// <summary>
        /// Compares by order only, so rows with equal order compare equal whatever their text.
        /// </summary>
        public int CompareTo(Data other) {
            if (order > other.order)
                return 1;
            if (order < other.order)
                return -1;
            return 0;
        }

        /// <summary>
        /// Equality needs both order and text, unlike CompareTo; GetHashCode combines the same two
        /// fields.
        /// </summary>
        public bool Equals(Data other) {
            if (other == null)
                return false;
            return order == other.order && text == other.text;
        }

        public override int GetHashCode() {
            return (17 * 23 +
                order) * 23 +
                text.GetHashCode();
        }
    }
}
