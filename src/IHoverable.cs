/// <summary>
/// A tooltip provider that is also told when the pointer enters or leaves.
/// </summary>
public interface IHoverable : ITooltipProvider
{
    void OnHoverEnter();
    void OnHoverExit();
}
