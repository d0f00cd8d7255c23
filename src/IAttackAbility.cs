/// <summary>
/// A marker interface with no members; implementing it adds no behaviour.
/// </summary>
public interface IAttackAbility
{
}
