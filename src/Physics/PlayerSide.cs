/*
 * Names the two court halves; Opposite maps each one to the other.
 */
namespace Volleyball.Physics
{
    public enum PlayerSide
    {
        Left,
        Right
    }

    public static class PlayerSideExtensions
    {
        public static PlayerSide Opposite(this PlayerSide side)
            => side == PlayerSide.Left ? PlayerSide.Right : PlayerSide.Left;
    }
}
