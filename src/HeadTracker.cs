using System;

namespace PeldeBex.BigHeads
{
    /// <summary>
    /// The scale maths for one local player.
    /// Drain is time based, measured in game seconds, so it does not depend on frame rate.
    /// </summary>
    internal sealed class HeadTracker
    {
        public float Scale { get; private set; } = 1f;
        public int Deaths { get; private set; }
        private double _last;
        private bool _anchored;

        /// <summary>Start counting from this moment.</summary>
        public void Anchor(double now)
        {
            _last = now;
            // A NaN or infinite time leaves the tracker unanchored, so the next Update anchors
            // again instead of subtracting from a bad stamp.
            _anchored = !double.IsNaN(now) && !double.IsInfinity(now);
        }

        /// <summary>
        /// Drain for the time since the last call.
        /// An unanchored tracker, a dead player, or a clock that stepped back all cost nothing.
        /// </summary>
        public bool Update(double now, bool alive, float perMinute, float max)
        {
            if (!_anchored || double.IsNaN(now) || double.IsInfinity(now))
            {
                Anchor(now);
                return false;
            }
            // _last moves on even when the player is dead or the clock stepped back, so that time
            // is never charged later. At 60 game seconds since the last call, the whole minute is
            // charged at once. A loss too small to count yet leaves _last where it was, so it adds
            // up over the next calls instead of being dropped every frame.
            double elapsed = now - _last;
            if (!alive || elapsed <= 0)
            {
                _last = now;
                return false;
            }
            float next = HeadMath.Shrink(Scale, elapsed, perMinute, max);
            bool changed = Set(next);
            if (changed || next <= HeadMath.NormalScale || HeadMath.ClampShrink(perMinute) <= 0f)
            {
                _last = now;
            }
            return changed;
        }

        /// <summary>Count a death and grow.</summary>
        public float RecordDeath(float growth, float max)
        {
            Deaths = HeadMath.ClampDeaths(Deaths + 1);
            Scale = HeadMath.Grow(Scale, growth, max);
            return Scale;
        }

        public bool RelieveBoss(float relief, float max)
        {
            return Set(HeadMath.Relieve(Scale, relief, max));
        }

        public bool Set(float scale, float max)
        {
            return Set(HeadMath.ClampScale(scale, max));
        }

        public bool ClampTo(float max)
        {
            return Set(HeadMath.ClampScale(Scale, max));
        }

        public void Reset()
        {
            // Leaves the anchor alone, so drain carries on from the last Update.
            Scale = 1f;
            Deaths = 0;
        }

        public void Load(float scale, int deaths, float max)
        {
            Scale = HeadMath.ClampScale(scale, max);
            Deaths = HeadMath.ClampDeaths(deaths);
        }

        /// <summary>
        /// Keep the larger death count, and take its scale with it.
        /// </summary>
        public void MergeSaved(float savedScale, int savedDeaths, float max)
        {
            // Only a strictly larger saved count wins. On a tie the current scale stays, clamped
            // to the current max.
            if (savedDeaths > Deaths)
            {
                Load(savedScale, savedDeaths, max);
                return;
            }
            ClampTo(max);
        }

        private bool Set(float value)
        {
            // A change under 1e-6 reports false and leaves Scale alone, so float noise never
            // counts as a change.
            if (Math.Abs(value - Scale) < 1e-06f)
            {
                return false;
            }
            Scale = value;
            return true;
        }
    }
}
