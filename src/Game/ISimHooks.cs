using UnityEngine;

namespace Volleyball.Game
{
    // Simulation effect sink. No UI/scene types on the interface.
    public interface ISimHooks
    {
        // One-shot sound cue.
        void Sfx(string name, float volume);

        // Particle bursts in pixel space.
        void EmitDust(float x, float y, float strength);
        void EmitRunDust(float x, float y, float vx);
        /// <summary>
        /// nx, ny give the spark direction; impact scales the burst.
        /// </summary>
        void EmitHitSparks(float x, float y, float nx, float ny, Color color, float impact);

        // Camera shake amount.
        void AddShake(float amount);
    }
}
