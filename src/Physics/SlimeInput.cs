/*
 * One tick of player input: the horizontal axis, which is scaled by slimeMoveSpeed into a speed,
 * and whether jump was pressed since the previous tick.
 */
namespace Volleyball.Physics
{
    public readonly struct SlimeInput
    {
        public readonly float HorizontalAxis;
        public readonly bool JumpPressed;

        public SlimeInput(float horizontalAxis, bool jumpPressed)
        {
            HorizontalAxis = horizontalAxis;
            JumpPressed = jumpPressed;
        }

        public static SlimeInput Zero => new SlimeInput(0f, false);
    }
}
