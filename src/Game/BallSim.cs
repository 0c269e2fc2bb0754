using System.Collections.Generic;
using UnityEngine;

namespace Volleyball.Game
{
    /// <summary>
    /// Симуляция мяча: гравитация, ограничение скорости, вращение, след
    /// и затухающая деформация.
    /// </summary>
    public class BallSim
    {
        /// <summary>Gravity, px/s².</summary>
        public const float Gravity = 2362.5f;

        public float Vx;
        public float Vy;
        public float Spin;    // угол для отрисовки
        public float Deform;  // деформация (> 0 — растянут)
        public float DeformV; // скорость изменения деформации
        public float X = 480f;
        public float Y = 120f;
        public bool Frozen = true;
        public float PrevX = 480f;

        /// <summary>Последние позиции быстрого мяча, не больше 8.</summary>
        public readonly List<Vector2> Trail = new List<Vector2>();

        public void Update(float dt)
        {
            // PrevX is updated even when the ball is frozen, so it always holds the position from
            // the start of the step.
            PrevX = X;

            // Замороженный мяч (подача) не движется, след и деформация сбрасываются.
            if (Frozen)
            {
                Trail.Clear();
                Deform = 0f;
                DeformV = 0f;
                return;
            }

            // Gravity is added before the speed limit, so the limited speed already includes this
            // step's fall.
            Vy += Gravity * dt;

            // Ограничение модуля скорости, направление сохраняется.
            float speed = Mathf.Sqrt(Vx * Vx + Vy * Vy);
            float vMax = 1856.25f;
            // For example, a speed of 2000 is scaled by 0.928, bringing it down to 1856.25 with
            // the same direction.
            if (speed > vMax)
            {
                Vx *= vMax / speed;
                Vy *= vMax / speed;
            }

            X += Vx * dt;
            Y += Vy * dt;
            // Spin follows only the horizontal speed, which is why a ball dropping straight down
            // does not turn.
            Spin += Vx * dt * 0.01f;

            // Затухающая пружина деформации с ограничением амплитуды.
            DeformV += (-620f * Deform - 22f * DeformV) * dt;
            Deform += DeformV * dt;
            // At the ±0.28 limit the rate is cleared so the shape does not press against the
            // limit.
            if (Deform > 0.28f)
            {
                Deform = 0.28f;
                DeformV = 0f;
            }
            if (Deform < -0.28f)
            {
                Deform = -0.28f;
                DeformV = 0f;
            }

            // След только у быстрого мяча; у медленного он постепенно исчезает.
            if (speed > 200f)
            {
                Trail.Add(new Vector2(X, Y));
                if (Trail.Count > 8)
                {
                    Trail.RemoveAt(0);
                }
            }
            else if (Trail.Count > 0)
            {
                Trail.RemoveAt(0);
            }
        }
    }
}
