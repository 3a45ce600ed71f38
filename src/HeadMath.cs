using System;
using System.Globalization;

namespace PeldeBex.BigHeads
{
    /// <summary>
    /// The pure rules for head size, with no Unity reference, so they run and
    /// test without the game.
    /// </summary>
    internal static class HeadMath
    {
        public const float NormalScale = 1f;
        public const float HardMaxScale = 6f;
        public const float DefaultGrowthPerDeath = 0.2f;
        public const float DefaultMaxScale = 3f;
        public const float DefaultShrinkPerMinute = 0.02f;
        public const float DefaultBossKillRelief = 0.5f;
        public const float MaxGrowthPerDeath = 2f;
        public const float MaxShrinkPerMinute = 10f;
        public const float MaxBossKillRelief = 5f;
        public const int MaxDeaths = 1000000;

        private static bool Finite(float value) { return !float.IsNaN(value) && !float.IsInfinity(value); }

        /// <summary>
        /// Non-finite input takes the fallback before clamping, because a NaN would pass through
        /// Math.Min and Math.Max unchanged. Clamp(NaN, 0, 2, 0.2) gives 0.2, and Clamp(5, 0, 2,
        /// 0.2) gives 2.
        /// </summary>
        public static float Clamp(float value, float min, float max, float fallback)
        {
            if (!Finite(value)) value = fallback;
            return Math.Max(min, Math.Min(max, value));
        }

        public static float ClampMax(float max) { return Clamp(max, NormalScale, HardMaxScale, DefaultMaxScale); }
        public static float ClampGrowth(float growth) { return Clamp(growth, 0f, MaxGrowthPerDeath, DefaultGrowthPerDeath); }
        public static float ClampShrink(float perMinute) { return Clamp(perMinute, 0f, MaxShrinkPerMinute, DefaultShrinkPerMinute); }
        public static float ClampRelief(float relief) { return Clamp(relief, 0f, MaxBossKillRelief, DefaultBossKillRelief); }

        /// <summary>A head is never smaller than normal and never bigger than the cap.</summary>
        public static float ClampScale(float scale, float max)
        {
            // A non-finite scale falls back to normal, not to the cap. The cap is clamped first,
            // so a stored max of 10 still stops at 6.
            if (!Finite(scale)) scale = NormalScale;
            return Math.Max(NormalScale, Math.Min(ClampMax(max), scale));
        }

        public static int ClampDeaths(int deaths) { return Math.Max(0, Math.Min(MaxDeaths, deaths)); }

        /// <summary>One death on this server makes the head bigger. It is capped, so a bad one cannot grow forever.</summary>
        public static float Grow(float scale, float growth, float max)
        {
            // Clamping before adding keeps an out-of-range input out of the sum. 2.9 plus 0.2
            // under a cap of 3 gives 3.
            return ClampScale(ClampScale(scale, max) + ClampGrowth(growth), max);
        }

        /// <summary>Time without dying makes a grown head smaller again, slowly, down to normal and no further.</summary>
        public static float Shrink(float scale, double elapsedSeconds, float perMinute, float max)
        {
            float start = ClampScale(scale, max);
            // Zero, negative or non-finite elapsed time returns the start unchanged, so a clock
            // that runs backwards never grows a head.
            if (Double.IsNaN(elapsedSeconds) || Double.IsInfinity(elapsedSeconds) || elapsedSeconds <= 0d) return start;
            // At 0.02 per minute, 300 seconds take off 0.1, so 2.0 becomes 1.9.
            double lost = ClampShrink(perMinute) * (elapsedSeconds / 60d);
            return ClampScale((float)(start - lost), max);
        }

        /// <summary>Beating a boss takes some of your head back, so the joke cannot run away with your time.</summary>
        public static float Relieve(float scale, float relief, float max)
        {
            return ClampScale(ClampScale(scale, max) - ClampRelief(relief), max);
        }

        /// <summary>The whole percentage a head is at, for the log and the hover line.</summary>
        public static int Percent(float scale)
        {
            if (!Finite(scale)) return 100;
            // This is bounded by the hard cap, not the configured one. 2.5 shows as 250%, and
            // anything above 6 shows as 600%.
            return (int)Math.Round(Math.Max(NormalScale, Math.Min(HardMaxScale, scale)) * 100d, MidpointRounding.AwayFromZero);
        }

        public static string FormatPercent(float scale)
        {
            return Percent(scale).ToString(CultureInfo.InvariantCulture) + "%";
        }

        public static string FormatDeaths(int deaths)
        {
            int n = ClampDeaths(deaths);
            return n.ToString(CultureInfo.InvariantCulture) + (n == 1 ? " death" : " deaths");
        }

        /// <summary>The hover text: one player's head and deaths, for everyone standing near them.</summary>
        public static string HoverLine(float scale, int deaths)
        {
            return "Head: " + FormatPercent(scale) + " (" + FormatDeaths(deaths) + ")";
        }

        /// <summary>What is plausible on the wire. The sender still clamps before it writes anything.</summary>
        public static bool IsValidWireScale(float scale)
        {
            // This checks against the hard cap, because the reading side clamps to its own cap
            // afterwards.
            return Finite(scale) && scale >= NormalScale && scale <= HardMaxScale;
        }

        public static string ScaleToText(float scale)
        {
            // The "R" format and the invariant culture make the text parse back to the same float
            // on any locale.
            return ClampScale(scale, HardMaxScale).ToString("R", CultureInfo.InvariantCulture);
        }

        public static bool TryParseScale(string text, out float scale)
        {
            scale = NormalScale;
            if (string.IsNullOrEmpty(text) || text.Length > 24) return false;
            float value;
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return false;
            // Out-of-range values are rejected, not clamped, and the scale stays at normal.
            if (!IsValidWireScale(value)) return false;
            scale = value;
            return true;
        }

        public static bool TryParseDeaths(string text, out int deaths)
        {
            deaths = 0;
            if (string.IsNullOrEmpty(text) || text.Length > 12) return false;
            int value;
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) return false;
            // Negative counts and counts above MaxDeaths are rejected, and deaths stays at zero.
            if (value < 0 || value > MaxDeaths) return false;
            deaths = value;
            return true;
        }
    }
}
