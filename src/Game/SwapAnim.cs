using UnityEngine;
using Volleyball.Physics;

namespace Volleyball.Game
{
    /// <summary>Смена сторон после звезды: оба слайма перепрыгивают сетку на место друг друга.</summary>
    public class SwapAnim
    {
        private const float DurationSec = 0.8f;
        private static readonly float ArcHeight = -GameConfig.S(300f);

        private Vector2 _start1, _end1, _start2, _end2;
        private float _elapsed;

        /// <summary>Each slime is sent to the home spot on the ground of the other's half.</summary>
        public static SwapAnim Start(SlimeSim s1, SlimeSim s2)
        {
            return new SwapAnim
            {
                _start1 = new Vector2(s1.X, s1.Y),
                _start2 = new Vector2(s2.X, s2.Y),
                _end1 = new Vector2((s2.LeftBound + s2.RightBound) / 2f, GameConfig.GROUND_FOOT_Y),
                _end2 = new Vector2((s1.LeftBound + s1.RightBound) / 2f, GameConfig.GROUND_FOOT_Y),
            };
        }

        /// <summary>Moves both along the hop; true once both stand on their spots.</summary>
        public bool Update(float dt, SlimeSim s1, SlimeSim s2)
        {
            _elapsed += dt;
            float t = Mathf.Clamp01(_elapsed / DurationSec);
            bool done = SideSwap.ShouldSwapBoundsAt(t);
            Place(s1, SideSwap.Sample(_start1, _end1, ArcHeight, t), done);
            Place(s2, SideSwap.Sample(_start2, _end2, ArcHeight, t), done);
            return done;
        }

        private static void Place(SlimeSim s, Vector2 p, bool landed)
        {
            s.X = p.x;
            s.Y = p.y;
            s.Vx = 0f;
            s.Vy = 0f;
            s.OnGround = landed;
        }

        /// <summary>Exchanges the halves the two slimes are kept to.</summary>
        public static void SwapBounds(SlimeSim a, SlimeSim b)
        {
            (a.LeftBound, b.LeftBound) = (b.LeftBound, a.LeftBound);
            (a.RightBound, b.RightBound) = (b.RightBound, a.RightBound);
        }
    }
}
