/// <summary>
/// The two sides of the game: the ants and the humans.
/// </summary>
public enum FactionType { Ants, Humans }
