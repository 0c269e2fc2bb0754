using UnityEngine;

namespace Volleyball.Game
{
    /// <summary>Сторона отображения для эффектов симуляции: звук через SfxPlayer,
    /// частицы и тряска — на объектах рендера.</summary>
    public sealed class SimHooks : ISimHooks
    {
        private readonly ParticleField _particles;
        private readonly ScreenShake _shake;

        /// <summary>
        /// Both dependencies are stored as given; the director passes a particle field that may be
        /// null, and then no particles are emitted.
        /// </summary>
        public SimHooks(ParticleField particles, ScreenShake shake)
        {
            _particles = particles;
            _shake = shake;
        }

        /// <summary>
        /// Sound goes straight to the static SfxPlayer and does not depend on either stored object.
        /// </summary>
        public void Sfx(string name, float volume) => SfxPlayer.Play(name, volume);

        public void EmitDust(float x, float y, float strength) => _particles?.EmitDust(x, y, strength);

        public void EmitRunDust(float x, float y, float vx) => _particles?.EmitRunDust(x, y, vx);

        public void EmitHitSparks(float x, float y, float nx, float ny, Color color, float impact) =>
            _particles?.EmitHitSparks(x, y, nx, ny, color, impact);

        /// <summary>
        /// The shake is scaled and capped by the preset inside ScreenShake, not here.
        /// </summary>
        public void AddShake(float amount) => _shake.AddShake(amount);
    }
}
