namespace RandomMoons.Draw;

/// <summary>
/// What the ship does after a draw.
/// </summary>
public enum ShipMove {
    Stay,
    MoveToOfferedMoon,
    MoveToCompanyBuilding
}
