/// <summary>
/// Names four resource kinds: nectar, meat, wood and stone.
/// </summary>
public enum ResourceType { Nectar, Meat, Wood, Stone }
