/*
 * Positions an ellipsis can take: left, center or right.
 */
namespace EllipsePathControl
{
    public enum EllipsisPlacement
    {
        Left,
        Center,
        Right
    };
}
