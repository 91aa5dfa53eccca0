/// <summary>
/// The name the windows, rows and dividing lines use for a Panel: an image coloured by the open
/// style's background colour.
/// </summary>
public class BackgroundImage : Panel {
}
