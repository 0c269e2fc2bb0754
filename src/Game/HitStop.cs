/*
 * Counts frames for short freezes. Request keeps the larger of the current and requested counts,
 * and Consume removes one frame and returns whether any remain, so Request(4) then Consume gives
 * true, true, true, false.
 */
using System;

namespace Volleyball.Game
{
    public sealed class HitStop
    {
        public const int DefaultFrames = 4;

        private int _frames;

        public int Frames => _frames;

        public bool IsActive => _frames > 0;

        public void Request(int frames = DefaultFrames)
        {
            _frames = Math.Max(_frames, frames);
        }

        public bool Consume()
        {
            if (_frames > 0) _frames--;
            return _frames > 0;
        }

        public void Clear() => _frames = 0;
    }
}
