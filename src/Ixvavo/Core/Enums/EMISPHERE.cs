namespace Ixvavo.Core.Enums
{
    /// <summary>
    /// Hemisphere of a UTM coordinate. UNKNOW marks that no position was given.
    /// </summary>
    public enum EMISPHERE
    {
        UNKNOW,
        NORTH,
        SOUTH
    }
}
