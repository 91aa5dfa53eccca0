namespace ChangeHoverComponents
{
    /// <summary>
    /// A section of the hover panel that previews what placing the held object or spec on the
    /// hovered object would change.
    /// </summary>
    public interface IChangeHoverComponent
    {
        void UpdateValues(ObjectData hoverObject, ObjectData objectInHand, ObjectSpec specInHand);
    }
}
