/// <summary>
/// Something that is told when it becomes selected or deselected.
/// </summary>
public interface ISelectable
{
    void OnSelect();
    void OnDeselect();
}
