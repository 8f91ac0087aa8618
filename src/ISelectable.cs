/// <summary>
/// This an interface for "Selectable" objects, that is objects that can potentially be interacted with/selected
/// </summary>
public interface ISelectable
{
    /// <summary>
    /// This is called when the selectable is either selected or deselected
    /// </summary>
    /// <param name="selected">
    /// The selection status
    /// </param>
    public void Select(bool selected);
}
