/// <summary>
/// Supplies the text that a tooltip shows for this object.
/// </summary>
public interface ITooltipProvider
{
    string GetTooltipText();
}
