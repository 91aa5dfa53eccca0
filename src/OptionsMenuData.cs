using System.Linq;

/// <summary>
/// Plain data for one options menu entry; it has no behaviour.
/// </summary>
public class OptionsMenuData
{
    /// <summary>
    /// The string from the string file.
    /// </summary>
    public string label;
    /// <summary>
    /// Reference to the image.
    /// </summary>
    public string image;
}
