/*
 * A text widget that shows a sprite icon above a formatted value, centered with 45 line spacing in
 * an 83-high box. The static GetText overloads build the same strings without a widget. The
 * overloads taking sizeOutOf100 wrap the icon line in a size tag of that percent.
 */
using UnityEngine;

public class StatColumn : TextWrapper
{
    private Color headingColor;

    public override void CreateUI()
    {
        base.CreateUI();
        Alignment(TMPro.TextAlignmentOptions.Midline).LineSpacing(45).Height(83);
    }

    public override void Style()
    {
        base.Style();
        // Headings reuse the style's background color as their text color, so Style must run
        // before the five-argument SetValue.
        headingColor = style.backgroundColor;
    }

    public StatColumn SetValue(string icon, double value, string format)
    {
        Text("{0}\n{1}".Insert(Utility.TextSprite(icon), value.ToString(format)));
        return this;
    }

    public StatColumn SetText(string icon, string text)
    {
        Text("{0}\n{1}".Insert(Utility.TextSprite(icon), text));
        return this;
    }

    public StatColumn SetValue(string icon, int value, string format, int sizeOutOf100, string heading)
    {
        // Example: sizeOutOf100 of 60 shows the icon at 60% size, the value below it, then the
        // heading at 80% size in headingColor.
        Text("<size={0}%>{1}</size>\n{2}\n<size=80%><#{3}>{4}".Insert(sizeOutOf100, Utility.TextSprite(icon), value.ToString(format), headingColor.ToHex(), heading));
        return this;
    }

    public static string GetText(string icon, double value, string format)
    {
        return "{0}\n{1}".Insert(Utility.TextSprite(icon), value.ToString(format));
    }

    public static string GetText(string icon, string textValue)
    {
        return "{0}\n{1}".Insert(Utility.TextSprite(icon), textValue);
    }

    public static string GetText(string icon, string textValue, int sizeOutOf100)
    {
        return "<size={0}%>{1}</size>\n{2}".Insert(sizeOutOf100, Utility.TextSprite(icon), textValue);
    }

    public static string GetText(string icon, double value, string format, int sizeOutOf100)
    {
        // Unlike the other overloads, this string ends with a newline after the value.
        return "<size={0}%>{1}</size>\n{2}\n".Insert(sizeOutOf100, Utility.TextSprite(icon), value.ToString(format));
    }
}
