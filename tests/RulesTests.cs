/*
 * Tests the game-free rules with edge inputs such as NaN, infinities, out-of-range text and nulls,
 * and pins the fallback each must give. Covered are HeadMath's clamps and arithmetic,
 * HeadTracker's time-based drain and merge, and RateLimiter's per-key window. Also covered are the
 * leaderboard order, RoastBook's cleaning, tokens, categories and templates, HitKind parsing and
 * RoastSender's acceptance.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xunit;

namespace PeldeBex.BigHeads.Tests
{
    /// <summary>
    /// The pure rules of head size, rate limiting, ranking and roasts, with no game needed.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void Clamps_NonFiniteTakesFallback()
        {
            // An infinity would otherwise clamp to the top of the range.
            Assert.Equal(0.2f, HeadMath.ClampGrowth(float.PositiveInfinity));
            // Each clamp has its own fallback for a non-finite value: 0.2 for growth, 3 for max
            // and 0.02 for shrink per minute.
            Assert.Equal(3f, HeadMath.ClampMax(float.NaN));
            Assert.Equal(0.02f, HeadMath.ClampShrink(float.NegativeInfinity));
        }

        /// <summary>
        /// The scale never drops below 1 and never rises above 6, even when max is 10. A NaN max
        /// falls back to 3, so 5 becomes 3.
        /// </summary>
        [Theory]
        [InlineData(float.NaN, 3f, 1f)]
        [InlineData(float.PositiveInfinity, 3f, 1f)]
        [InlineData(0.5f, 3f, 1f)]
        [InlineData(10f, 10f, 6f)]
        [InlineData(5f, float.NaN, 3f)]
        public void ClampScale_FloorAndHardCap(float scale, float max, float expected)
        {
            Assert.Equal(expected, HeadMath.ClampScale(scale, max));
        }

        /// <summary>
        /// 2.9 + 0.2 stops at the max of 3. 1 + 5 gives 3 rather than 6, so the growth is held to
        /// its own range before it is added. A NaN scale counts as 1.
        /// </summary>
        [Theory]
        [InlineData(2.9f, 0.2f, 3f, 3f)]
        [InlineData(1f, 5f, 6f, 3f)]
        [InlineData(float.NaN, 0.2f, 3f, 1.2f)]
        public void Grow_StopsAtCap(float scale, float growth, float max, float expected)
        {
            Assert.Equal(expected, HeadMath.Grow(scale, growth, max), 5);
        }

        /// <summary>
        /// Shrink removes perMinute × elapsed / 60, so 600 s at 0.02 is 0.2 and 1.05 floors at 1.
        /// At 100 per minute only 1 comes off, so the loss is bounded. Negative, NaN or infinite
        /// elapsed times change nothing.
        /// </summary>
        [Theory]
        [InlineData(1.05f, 600d, 0.02f, 1f)]
        [InlineData(6f, 6d, 100f, 5f)]
        [InlineData(2f, -60d, 0.02f, 2f)]
        [InlineData(2f, double.NaN, 0.02f, 2f)]
        [InlineData(2f, double.PositiveInfinity, 0.02f, 2f)]
        public void Shrink_ByElapsed_NotForBadElapsed(float scale, double elapsed, float perMinute, float expected)
        {
            Assert.Equal(expected, HeadMath.Shrink(scale, elapsed, perMinute, 6f), 5);
        }

        /// <summary>
        /// The scale is clamped to max before the relief is subtracted, so 5 becomes 3 and then
        /// 2.5. 1.2 − 0.5 floors at 1, and a NaN relief falls back to 0.5.
        /// </summary>
        [Theory]
        [InlineData(1.2f, 0.5f, 1f)]
        [InlineData(5f, 0.5f, 2.5f)]
        [InlineData(2f, float.NaN, 1.5f)]
        public void Relieve_ClampsFirst(float scale, float relief, float expected)
        {
            Assert.Equal(expected, HeadMath.Relieve(scale, relief, 3f), 5);
        }

        /// <summary>
        /// 1.125 × 100 is exactly 112.5, which rounds up to 113. A scale of 7 is capped at 600, and
        /// values below 1 or not finite read as 100.
        /// </summary>
        [Theory]
        [InlineData(1.125f, 113)]
        [InlineData(7f, 600)]
        [InlineData(0.5f, 100)]
        [InlineData(float.NaN, 100)]
        [InlineData(float.PositiveInfinity, 100)]
        public void Percent_RoundsAwayFromZero(float scale, int expected)
        {
            Assert.Equal(expected, HeadMath.Percent(scale));
        }

        /// <summary>
        /// Only text from 1 to 6 inclusive is accepted, and a refusal sets the value to 1. The long
        /// "1.000…" is in range yet refused, so its length alone fails it.
        /// </summary>
        [Theory]
        [InlineData("1", true, 1f)]
        [InlineData("6", true, 6f)]
        [InlineData("0.99", false, 1f)]
        [InlineData("6.01", false, 1f)]
        [InlineData("big", false, 1f)]
        [InlineData("1.00000000000000000000000", false, 1f)]
        public void TryParseScale_Refuses(string text, bool ok, float expected)
        {
            float scale;
            Assert.Equal(ok, HeadMath.TryParseScale(text, out scale));
            Assert.Equal(expected, scale);
        }

        /// <summary>
        /// The limit is 1,000,000. Negative, fractional and zero-padded text is refused, and a
        /// refusal leaves 0.
        /// </summary>
        [Theory]
        [InlineData("1000000", true, 1000000)]
        [InlineData("1000001", false, 0)]
        [InlineData("-1", false, 0)]
        [InlineData("1.5", false, 0)]
        [InlineData("0000000000007", false, 0)]
        public void TryParseDeaths_Refuses(string text, bool ok, int expected)
        {
            int deaths;
            Assert.Equal(ok, HeadMath.TryParseDeaths(text, out deaths));
            Assert.Equal(expected, deaths);
        }

        /// <summary>
        /// Under a culture that uses a comma as its decimal separator, the text must still read
        /// back to the same float bits, so it cannot follow the current culture. 10 is written
        /// capped at 6.
        /// </summary>
        [Fact]
        public void ScaleToText_RoundTrips()
        {
            CultureInfo old = CultureInfo.CurrentCulture;
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            try
            {
                CultureInfo.CurrentCulture = comma;
                // 1/3 + 1 has no short decimal form, so the text needs enough digits to give back
                // the exact bits.
                foreach (float value in new[] { 1.1f, 2.9f, 1f / 3f + 1f })
                {
                    float back;
                    Assert.True(HeadMath.TryParseScale(HeadMath.ScaleToText(value), out back));
                    Assert.Equal(BitConverter.SingleToInt32Bits(value), BitConverter.SingleToInt32Bits(back));
                }
                Assert.Equal("6", HeadMath.ScaleToText(10f));
            }
            finally
            {
                // The original culture is restored even when an assertion throws, so later tests
                // are not affected.
                CultureInfo.CurrentCulture = old;
            }
        }

        [Fact]
        public void Update_DrainsOnlyAliveAndAnchored_ClampTo()
        {
            var t = new HeadTracker();
            t.Load(3f, 5, 6f);
            // The first Update only stamps the time of 100, so nothing changes.
            Assert.False(t.Update(100, true, 0.5f, 6f));
            Assert.True(t.Update(160, true, 0.5f, 6f));
            // Sixty seconds later at 0.5 per minute, 0.5 comes off: 3 becomes 2.5.
            Assert.Equal(2.5f, t.Scale);
            // The dead minute and the step back move the stamp on, so neither is charged later.
            Assert.False(t.Update(220, false, 0.5f, 6f));
            Assert.False(t.Update(200, true, 0.5f, 6f));
            Assert.Equal(2.5f, t.Scale);
            // Counting from the stamp at 200, sixty more seconds alive take 2.5 down to 2.
            Assert.True(t.Update(260, true, 0.5f, 6f));
            Assert.Equal(2f, t.Scale);
            // ClampTo lowers the scale to the ceiling and reports whether it changed, so the
            // repeat call returns false.
            Assert.True(t.ClampTo(1.5f));
            Assert.Equal(1.5f, t.Scale);
            Assert.False(t.ClampTo(1.5f));
            // Time spent at normal size is not held back for the next grown head.
            t.Load(1f, 5, 6f);
            Assert.False(t.Update(1000, true, 0.5f, 6f));
            t.Load(2f, 5, 6f);
            // The update at 1000 moved the stamp, so only the 60 s to 1060 count, and 2 becomes
            // 1.5.
            Assert.True(t.Update(1060, true, 0.5f, 6f));
            Assert.Equal(1.5f, t.Scale);
        }

        /// <summary>
        /// The side with more deaths wins. Saved 6 beats 5 and brings scale 3. At a tie of 5 the
        /// current 2 stays. In the last row the current side keeps its 5 deaths, but its 2 is
        /// clamped to the new max of 1.5.
        /// </summary>
        [Theory]
        [InlineData(3f, 6, 6f, 3f, 6)]
        [InlineData(4f, 5, 6f, 2f, 5)]
        [InlineData(4f, 1, 1.5f, 1.5f, 5)]
        public void MergeSaved_LargerCountWins(float savedScale, int savedDeaths, float max, float scale, int deaths)
        {
            var t = new HeadTracker();
            t.Load(2f, 5, 6f);
            t.MergeSaved(savedScale, savedDeaths, max);
            Assert.Equal(scale, t.Scale);
            Assert.Equal(deaths, t.Deaths);
        }

        /// <summary>
        /// Three hits per key fit in ten seconds, and refused calls are not recorded. At 10 the hit
        /// from 0 has left the window, so a hit exactly one window old no longer counts. At 10.5
        /// the hits at 1, 2 and 10 fill it again.
        /// </summary>
        [Fact]
        public void TryAcquire_WindowEdge()
        {
            var r = new RateLimiter(3, 10d);
            Assert.True(r.TryAcquire(1, 0));
            Assert.True(r.TryAcquire(1, 1));
            Assert.True(r.TryAcquire(1, 2));
            Assert.False(r.TryAcquire(1, 5));
            Assert.False(r.TryAcquire(1, 9.9));
            Assert.True(r.TryAcquire(2, 9.9));
            Assert.True(r.TryAcquire(1, 10));
            Assert.False(r.TryAcquire(1, 10.5));
        }

        /// <summary>
        /// After hits at 100 and 101, a call at 50 is accepted, so hits stamped later than now are
        /// not counted. Then 50 and 51 fill the limit of two. NaN and infinite times are refused
        /// even for a new key.
        /// </summary>
        [Fact]
        public void TryAcquire_ClockBack()
        {
            var r = new RateLimiter(2, 10d);
            Assert.True(r.TryAcquire(1, 100));
            Assert.True(r.TryAcquire(1, 101));
            Assert.True(r.TryAcquire(1, 50));
            Assert.True(r.TryAcquire(1, 51));
            Assert.False(r.TryAcquire(1, 52));
            Assert.False(r.TryAcquire(3, double.NaN));
            Assert.False(r.TryAcquire(3, double.PositiveInfinity));
        }

        [Fact]
        public void TryAcquire_PrunesAtMaxKeys()
        {
            // The table holds two keys, and a new key gets in only when a key whose hits are all
            // older than the window can be dropped.
            var r = new RateLimiter(2, 10d, 2);
            Assert.True(r.TryAcquire(1, 0));
            Assert.True(r.TryAcquire(2, 5));
            Assert.False(r.TryAcquire(3, 9));
            Assert.True(r.TryAcquire(1, 9));
            // Key 1's oldest hit is stale at 12, its newest is not.
            Assert.False(r.TryAcquire(3, 12));
            // At 15 key 2's only hit, from 5, is ten seconds old, so key 2 is dropped and key 3
            // takes its place.
            Assert.True(r.TryAcquire(3, 15));
            // Key 2 was dropped, so it is a new key again and the table is full.
            Assert.False(r.TryAcquire(2, 15));
        }

        private static LeaderboardRow Row(string name, float scale, int deaths)
        {
            return new LeaderboardRow { Name = name, Scale = scale, Deaths = deaths };
        }

        /// <summary>
        /// Rows are ordered by scale descending, then deaths descending, then name in ordinal
        /// order, so a null name comes first and "B" precedes "a". Null rows are skipped, and a
        /// null list gives an empty result.
        /// </summary>
        [Fact]
        public void Sort_ScaleDeathsName()
        {
            var rows = new[]
            {
                Row("z", 3f, 0),
                null,
                Row("a", 2f, 1),
                Row("c", 2f, 5),
                Row(null, 2f, 1),
                Row("B", 2f, 1)
            };
            Assert.Equal(new[] { "z", "c", null, "B", "a" }, Leaderboard.Sort(rows).Select(r => r.Name));
            Assert.Empty(Leaderboard.Sort(null));
        }

        /// <summary>
        /// A name that cleans to nothing uses FallbackName. A scale of 2.4 prints as 240%, and tags
        /// and outer spaces are removed from the name.
        /// </summary>
        [Fact]
        public void FormatRow_EmptyNameFallback()
        {
            var row = Row("<b></b>${|}", 2.4f, 6);
            Assert.Equal("1. " + RoastBook.FallbackName + "  240% (6 deaths)", Leaderboard.FormatRow(1, row));
            row = Row(" Bj<i>o</i>rn ", 1f, 1);
            Assert.Equal("2. Bjorn  100% (1 death)", Leaderboard.FormatRow(2, row));
        }

        /// <summary>
        /// Tags are removed whole, while stray &lt;, &gt;, {, }, $ and | characters are removed one
        /// by one. Whitespace runs become a single space and the ends are trimmed. The text is cut
        /// to at most max characters, and null gives an empty string.
        /// </summary>
        [Theory]
        [InlineData("<color=red>Bob</color>", 24, "Bob")]
        [InlineData("a<b", 24, "ab")]
        [InlineData("x{name}$|>y", 24, "xnamey")]
        [InlineData("  a \u00a0\t\r\n b  ", 24, "a b")]
        [InlineData("ab cdef", 3, "ab")]
        [InlineData(null, 24, "")]
        public void Sanitize_StripsAndCuts(string text, int max, string expected)
        {
            Assert.Equal(expected, RoastBook.Sanitize(text, max));
        }

        [Fact]
        public void Sanitize_Surrogates()
        {
            // Lone surrogates cannot live in attribute strings, so these are not InlineData.
            const string smile = "\uD83D\uDE00";
            Assert.Equal("a" + smile + "b", RoastBook.Sanitize("a" + smile + "b", 24));
            // A lone high or low surrogate is removed, while a complete pair is kept.
            Assert.Equal("ab", RoastBook.Sanitize("a\uD83Db\uDE00", 24));
            // A limit of 4 would split the pair after "abc", so the whole pair is dropped.
            Assert.Equal("abc", RoastBook.Sanitize("abc" + smile, 4));
            // NUL, zero-width space and private-use characters are removed as well.
            Assert.Equal("ab", RoastBook.Sanitize("a\u0000\u200B\uE000b", 24));
        }

        /// <summary>
        /// A token is "$" followed by at least one character. Letters, digits and underscores pass,
        /// while a space or é fails. Stripping removes a lowercase enemy_ or animal_ prefix and
        /// turns other underscores into spaces. Non-tokens come back unchanged, and null becomes
        /// empty.
        /// </summary>
        [Theory]
        [InlineData("$enemy_greyling", true, "greyling")]
        [InlineData("$animal_boar", true, "boar")]
        [InlineData("$Enemy_x", true, "Enemy x")]
        [InlineData("$enemy_", true, "")]
        [InlineData("$Troll2", true, "Troll2")]
        [InlineData("$", false, "$")]
        [InlineData("enemy_x", false, "enemy_x")]
        [InlineData("$a b", false, "$a b")]
        [InlineData("$\u00e9", false, "$\u00e9")]
        [InlineData(null, false, "")]
        public void IsToken_StripTokenMarker(string text, bool isToken, string stripped)
        {
            Assert.Equal(isToken, RoastBook.IsToken(text));
            Assert.Equal(stripped, RoastBook.StripTokenMarker(text));
        }

        [Fact]
        public void IsToken_LengthUpTo49()
        {
            Assert.True(RoastBook.IsToken("$" + new string('a', 48)));
            Assert.False(RoastBook.IsToken("$" + new string('a', 49)));
        }

        /// <summary>
        /// Poisoned and Self map straight to their categories. A player hit stays Player even when
        /// given an enemy token, but becomes Unknown when its names are blank. Greyling, Tick2 and
        /// Two Necks give Tiny, while "ticket" gives Generic. Water ignores its killer and gives
        /// Hazard, and so does the unknown hit 99.
        /// </summary>
        [Theory]
        [InlineData(HitKind.Poisoned, "", "", "", "Poison")]
        [InlineData(HitKind.Self, "", "", "", "Self")]
        [InlineData(HitKind.PlayerHit, "$enemy_greyling", "", "", "Player")]
        [InlineData(HitKind.PlayerHit, " ", "\t", "", "Unknown")]
        [InlineData(HitKind.EnemyHit, "", "", "", "Unknown")]
        [InlineData(HitKind.EnemyHit, "$enemy_greyling", "", "", "Tiny")]
        [InlineData(HitKind.Undefined, "", "Tick2", "", "Tiny")]
        [InlineData(HitKind.EnemyHit, "", "", "Two Necks", "Tiny")]
        [InlineData(HitKind.EnemyHit, "", "", "ticket", "Generic")]
        [InlineData(HitKind.Water, "$enemy_neck", "", "", "Hazard")]
        [InlineData(99, "", "", "", "Hazard")]
        public void Categorize_Branches(int hit, string token, string prefab, string text, string expected)
        {
            Assert.Equal(expected, RoastBook.Categorize(hit, token, prefab, text, false, 7).ToString());
        }

        /// <summary>
        /// When the flag is set, each seed keeps Fall or switches to MaxHead, and across 64 seeds
        /// both outcomes must appear.
        /// </summary>
        [Fact]
        public void Categorize_AtMaxCoin()
        {
            int maxHead = 0;
            for (int seed = 0; seed < 64; seed++)
            {
                RoastCategory capped = RoastBook.Categorize(HitKind.Fall, "", "", "", true, seed);
                if (capped == RoastCategory.MaxHead) maxHead++;
                else Assert.Equal(RoastCategory.Fall, capped);
                Assert.Equal(RoastCategory.Fall, RoastBook.Categorize(HitKind.Fall, "", "", "", false, seed));
            }
            Assert.InRange(maxHead, 1, 63);
        }

        /// <summary>
        /// The replacement runs in one pass, so a killer of "{name}" stays literal and "{{name}}"
        /// becomes "{Ann}". Unknown or unclosed braces are kept as they are.
        /// </summary>
        [Theory]
        [InlineData("{name} vs {killer} at {percent}", "Ann vs {name} at 50%")]
        [InlineData("{name}{name}", "AnnAnn")]
        [InlineData("{{name}} {nam} {x} {", "{Ann} {nam} {x} {")]
        [InlineData(null, "")]
        public void Fill_OnePass(string template, string expected)
        {
            Assert.Equal(expected, RoastBook.Fill(template, "Ann", "{name}", "50%"));
        }

        /// <summary>
        /// The killer is taken from the text first, then from the stripped token, then from the
        /// prefab. Water uses its hit phrase and ignores the troll.
        /// </summary>
        [Fact]
        public void Build_Fallbacks()
        {
            string line = RoastBook.Build(new RoastInput { Name = "<b></b>", HitType = HitKind.Fall });
            Assert.Contains(RoastBook.FallbackName, line);
            Assert.Contains(RoastBook.FallbackName, RoastBook.Build(null));

            var input = new RoastInput { HitType = HitKind.EnemyHit, KillerText = "Bjorn", KillerToken = "$enemy_troll", Prefab = "Boar" };
            Assert.Contains("Bjorn", RoastBook.Build(input));
            input.KillerText = "";
            line = RoastBook.Build(input);
            Assert.Contains("troll", line);
            Assert.DoesNotContain("enemy", line);
            input.KillerToken = "";
            Assert.Contains("Boar", RoastBook.Build(input));
            // A bare marker counts as a known killer but names nobody.
            input.KillerToken = "$enemy_";
            input.Prefab = "";
            Assert.Contains(RoastBook.FallbackKiller, RoastBook.Build(input));

            input = new RoastInput { HitType = HitKind.Water, KillerToken = "$enemy_troll" };
            line = RoastBook.Build(input);
            Assert.Contains(RoastBook.HitPhrase(HitKind.Water), line);
            Assert.DoesNotContain("troll", line);
        }

        /// <summary>
        /// Matching ignores case and outer whitespace. Anything else, null included, gives false
        /// and Undefined.
        /// </summary>
        [Theory]
        [InlineData("fall", true, HitKind.Fall)]
        [InlineData(" DRAWBRIDGE\t", true, HitKind.DrawBridge)]
        [InlineData("Fall2", false, HitKind.Undefined)]
        [InlineData(null, false, HitKind.Undefined)]
        public void HitKindTryParse(string name, bool ok, int expected)
        {
            int hit;
            Assert.Equal(ok, HitKind.TryParse(name, out hit));
            Assert.Equal(expected, hit);
        }

        [Fact]
        public void HitKindTryParse_MatchesConstants()
        {
            // TryParse returns an array index, so the array order must follow the constants.
            foreach (FieldInfo field in typeof(HitKind).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                int hit;
                // The field name is the assertion message, so a failure names the constant.
                Assert.True(HitKind.TryParse(field.Name, out hit), field.Name);
                Assert.Equal((int)field.GetValue(null), hit);
            }
        }

        /// <summary>
        /// When the first argument is true, any name is accepted even without a list. Otherwise the
        /// name must equal a listed sender exactly, case and spaces included.
        /// </summary>
        [Fact]
        public void Accept_MineOrExactName()
        {
            var senders = new[] { null, "", "Bob" };
            Assert.True(RoastSender.Accept(true, "", null));
            Assert.True(RoastSender.Accept(false, "Bob", senders));
            Assert.False(RoastSender.Accept(false, "bob", senders));
            Assert.False(RoastSender.Accept(false, "Bob ", senders));
            Assert.False(RoastSender.Accept(false, "", senders));
            Assert.False(RoastSender.Accept(false, "Bob", null));
        }
    }
}
