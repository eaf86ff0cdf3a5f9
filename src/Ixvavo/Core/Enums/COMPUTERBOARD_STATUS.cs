/*
 * Two-valued status enum: OFF has the underlying value 0, ON has 1.
 */
namespace Ixvavo.Core.Enums
{
    public enum COMPUTERBOARD_STATUS
    {
        OFF,
        ON
    }
}
