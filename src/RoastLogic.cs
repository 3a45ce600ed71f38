/*
 * Turns a player's death into one line of roast text. HitKind maps hit-type names to their
 * numbers, RoastInput holds a death's values, and RoastBook.Build sanitizes the name and killer
 * text, chooses a pool through Categorize, chooses a line in it through Pick and fills its
 * placeholders through Fill. Both choices come only from integer hashing of the seed, so any
 * client given the same input builds the same line. Sanitize, the fallback name and the name
 * length limit are also used by Leaderboard.FormatRow.
 */
using System.Collections.Generic;

namespace PeldeBex.BigHeads
{
    /// <summary>
    /// What killed a player, as the numeric values of <see cref="HitData.HitType"/>.
    /// </summary>
    internal static class HitKind
    {
        /// <summary>
        /// The values run 0 to 24 with no gaps, and TryParse returns a name's position in its own
        /// array as the value, so both lists must keep the same order.
        /// </summary>
        public const int Undefined = 0;
        public const int EnemyHit = 1;
        public const int PlayerHit = 2;
        public const int Fall = 3;
        public const int Drowning = 4;
        public const int Burning = 5;
        public const int Freezing = 6;
        public const int Poisoned = 7;
        public const int Water = 8;
        public const int Smoke = 9;
        public const int EdgeOfWorld = 10;
        public const int Impact = 11;
        public const int Cart = 12;
        public const int Tree = 13;
        public const int Self = 14;
        public const int Structural = 15;
        public const int Turret = 16;
        public const int Boat = 17;
        public const int Stalagtite = 18;
        public const int Catapult = 19;
        public const int CinderFire = 20;
        public const int AshlandsOcean = 21;
        public const int AshlandsLava = 22;
        public const int Incinerator = 23;
        public const int DrawBridge = 24;

        /// <summary>Resolve a hit type from its name, ignoring case and surrounding whitespace.</summary>
        public static bool TryParse(string name, out int hit)
        {
            // Undefined is set first, so a failed parse leaves hit at 0.
            hit = Undefined;
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }
            // Index i of this array is the hit-type value i; for example " fall " trims to "fall",
            // matches index 3 and gives Fall.
            string[] all =
            {
                "Undefined", "EnemyHit", "PlayerHit", "Fall", "Drowning", "Burning", "Freezing",
                "Poisoned", "Water", "Smoke", "EdgeOfWorld", "Impact", "Cart", "Tree", "Self",
                "Structural", "Turret", "Boat", "Stalagtite", "Catapult", "CinderFire",
                "AshlandsOcean", "AshlandsLava", "Incinerator", "DrawBridge"
            };
            for (int i = 0; i < all.Length; i++)
            {
                // Compared ordinal ignoring case, so the match does not depend on the current
                // culture.
                if (string.Equals(all[i], name.Trim(), System.StringComparison.OrdinalIgnoreCase))
                {
                    hit = i;
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>What we know about a death, already turned into plain values.</summary>
    internal sealed class RoastInput
    {
        /// <summary>
        /// Build sanitizes every text field, so raw names and killer strings can be stored here as
        /// received.
        /// </summary>
        public string Name = "";
        public int HitType;
        /// <summary>
        /// Build uses the first of KillerText, the marker-stripped KillerToken and Prefab that is
        /// not empty after sanitizing.
        /// </summary>
        public string KillerToken = "";
        public string Prefab = "";
        public string KillerText = "";
        public float Scale = 1f;
        public bool AtMax;
        /// <summary>
        /// The one source of variation: it drives the max-head coin flip in Categorize and the
        /// template index in Pick.
        /// </summary>
        public int Seed;
    }

    /// <summary>The fixed roast pool and everything that turns a death into one line of it.</summary>
    internal static class RoastBook
    {
        /// <summary>
        /// Names longer than this are cut by Sanitize; the same limit is used when a ranking row is
        /// printed.
        /// </summary>
        public const int MaxNameLength = 24;
        public const int MaxKillerLength = 32;
        public const string FallbackName = "Someone";
        /// <summary>
        /// Only reaches a line when the killer text, token and prefab all sanitize to nothing and
        /// the category is not Hazard.
        /// </summary>
        public const string FallbackKiller = "something rude";

        /// <summary>
        /// Pick a roast for a death and fill its placeholders.
        ///
        /// At a capped head half of the deaths use the <see cref="RoastCategory.MaxHead"/> pool. The other half
        /// follow the hit type. <c>Seed</c> decides both picks, so the same input always gives the same line.
        /// </summary>
        public static string Build(RoastInput input)
        {
            // A null input is replaced by an empty one: hit type 0 with no killer falls to the
            // Unknown pool and the name becomes the fallback.
            if (input == null)
            {
                input = new RoastInput();
            }

            string name = Sanitize(input.Name, MaxNameLength);
            if (name.Length == 0)
            {
                name = FallbackName;
            }

            // Example: empty KillerText and token "$enemy_greyling" give "greyling"; if both are
            // empty the prefab name is used.
            string killer = Sanitize(input.KillerText, MaxKillerLength);
            if (killer.Length == 0)
            {
                killer = Sanitize(StripTokenMarker(input.KillerToken), MaxKillerLength);
            }
            if (killer.Length == 0)
            {
                killer = Sanitize(input.Prefab, MaxKillerLength);
            }

            // Categorize gets the raw token and prefab plus the killer text chosen above, so any
            // one of them being non-blank makes the killer known.
            RoastCategory category = Categorize(input.HitType, input.KillerToken, input.Prefab, killer, input.AtMax, input.Seed);
            string thing = killer;
            // Hazard deaths have no creature to name, so {killer} is filled with a phrase for the
            // hit type instead, such as "the water" for hit type 8.
            if (category == RoastCategory.Hazard)
            {
                thing = HitPhrase(input.HitType);
            }
            if (thing.Length == 0)
            {
                thing = FallbackKiller;
            }

            IReadOnlyList<string> templates = Templates(category);
            // Pick returns an index below the pool's Count, so the lookup stays inside the array;
            // every pool has at least one line.
            string template = templates[Pick(input.Seed, templates.Count)];
            return Fill(template, name, thing, HeadMath.FormatPercent(input.Scale));
        }

        /// <summary>
        /// Which pool a death reads from. A player kill with a known killer uses the player pool;
        /// an enemy or undefined hit with a small creature as killer uses the tiny pool.
        /// </summary>
        public static RoastCategory Categorize(int hitType, string killerToken, string prefab, string killerText, bool atMax, int seed)
        {
            // Checked before the hit type, so at the cap about half of all deaths, falls and
            // drownings included, read from the MaxHead pool; the low bit of the mixed seed
            // decides.
            if (atMax && (Mix(seed) & 1u) == 0u)
            {
                return RoastCategory.MaxHead;
            }

            // A killer counts as known when any of the three strings has a non-whitespace
            // character.
            bool knownKiller = !string.IsNullOrWhiteSpace(killerToken)
                || !string.IsNullOrWhiteSpace(killerText)
                || !string.IsNullOrWhiteSpace(prefab);

            switch (hitType)
            {
                case HitKind.Fall: return RoastCategory.Fall;
                case HitKind.Drowning: return RoastCategory.Drowning;
                case HitKind.Tree: return RoastCategory.Tree;
                case HitKind.Burning: return RoastCategory.Burning;
                case HitKind.Freezing: return RoastCategory.Freezing;
                case HitKind.Poisoned: return RoastCategory.Poison;
                case HitKind.Self: return RoastCategory.Self;
                case HitKind.PlayerHit:
                    return knownKiller ? RoastCategory.Player : RoastCategory.Unknown;
                case HitKind.Undefined:
                case HitKind.EnemyHit:
                    if (!knownKiller)
                    {
                        return RoastCategory.Unknown;
                    }
                    return IsTiny(killerToken, prefab, killerText) ? RoastCategory.Tiny : RoastCategory.Generic;
                // Every other value, Water through DrawBridge apart from Tree and Self, and any
                // number outside the list, lands in Hazard.
                default:
                    return RoastCategory.Hazard;
            }
        }

        /// <summary>
        /// A death to a small creature: a Greyling, a Neck, a Deathsquito, a Tick or a Leech.
        /// Matched per word so "ticket" does not count, and on the damage token, the prefab and the killer text.
        /// </summary>
        public static bool IsTiny(string killerToken, string prefab, string killerText)
        {
            // Example: token "$enemy_greyling" splits into "enemy" and "greyling", and the second
            // matches; prefab and text are checked the same way, and the first hit returns.
            foreach (string text in new[] { killerToken, prefab, killerText })
            {
                foreach (string word in Words(text))
                {
                    foreach (string creature in TinyCreatures)
                    {
                        // Plurals are matched only by a trailing "s", so "Greylings" counts as a
                        // greyling.
                        if (word == creature || word == creature + "s")
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static readonly string[] TinyCreatures = { "greyling", "neck", "deathsquito", "tick", "leech" };

        /// <summary>
        /// Splits on every non-letter, digits and underscores included, and lowercases invariantly;
        /// "Tick_02" yields the single word "tick".
        /// </summary>
        private static IEnumerable<string> Words(string text)
        {
            if (string.IsNullOrEmpty(text)) yield break;
            var current = new System.Text.StringBuilder();
            foreach (char c in text)
            {
                if (char.IsLetter(c))
                {
                    current.Append(char.ToLowerInvariant(c));
                }
                else if (current.Length > 0)
                {
                    yield return current.ToString();
                    // Resetting Length reuses the builder for the next word.
                    current.Length = 0;
                }
            }
            if (current.Length > 0)
            {
                yield return current.ToString();
            }
        }

        public static IReadOnlyList<string> Templates(RoastCategory category)
        {
            switch (category)
            {
                case RoastCategory.Generic: return Generic;
                case RoastCategory.Unknown: return Unknown;
                case RoastCategory.Fall: return Fall;
                case RoastCategory.Drowning: return Drowning;
                case RoastCategory.Tree: return Tree;
                case RoastCategory.Burning: return Burning;
                case RoastCategory.Freezing: return Freezing;
                case RoastCategory.Poison: return Poison;
                case RoastCategory.Self: return Self;
                case RoastCategory.Player: return Player;
                case RoastCategory.Tiny: return Tiny;
                case RoastCategory.MaxHead: return MaxHead;
                // Any category without its own case reads from the Hazard pool.
                default: return Hazard;
            }
        }

        /// <summary>Every category, in a fixed order.</summary>
        public static IEnumerable<RoastCategory> Categories()
        {
            // Enum.GetValues gives the values sorted by their underlying number, which is what
            // keeps this order fixed.
            foreach (RoastCategory value in System.Enum.GetValues(typeof(RoastCategory)))
            {
                yield return value;
            }
        }

        /// <summary>
        /// Sums the pool sizes over all categories; a category with no case in Templates adds the
        /// Hazard count again.
        /// </summary>
        public static int TotalTemplates()
        {
            int total = 0;
            foreach (RoastCategory category in Categories())
            {
                total += Templates(category).Count;
            }
            return total;
        }

        /// <summary>What happened, when the killer is nothing we can name. Used in the hazard roasts.</summary>
        public static string HitPhrase(int hitType)
        {
            switch (hitType)
            {
                case HitKind.Water: return "the water";
                case HitKind.Smoke: return "smoke";
                case HitKind.EdgeOfWorld: return "the edge of the world";
                case HitKind.Impact: return "a nasty impact";
                case HitKind.Cart: return "a cart";
                case HitKind.Structural: return "a collapsing building";
                case HitKind.Turret: return "a turret";
                case HitKind.Boat: return "a boat";
                case HitKind.Stalagtite: return "a falling stalactite";
                case HitKind.Catapult: return "a catapult";
                case HitKind.CinderFire: return "cinder fire";
                case HitKind.AshlandsOcean: return "the Ashlands ocean";
                case HitKind.AshlandsLava: return "lava";
                case HitKind.Incinerator: return "an incinerator";
                case HitKind.DrawBridge: return "a drawbridge";
                // Hit types outside the list, such as 99, reach Hazard in Categorize and read
                // "something strange" here.
                default: return "something strange";
            }
        }

        /// <summary>Which of <paramref name="count"/> templates to use. Same seed, same roast, on every client.</summary>
        public static int Pick(int seed, int count)
        {
            // A count of zero or less returns 0 instead of dividing by zero.
            if (count <= 0)
            {
                return 0;
            }
            // The seed is XORed with a constant before mixing, so this pick and the low-bit test
            // in Categorize do not read the same mixed value; the unsigned remainder is always 0
            // to count minus 1, even for a negative seed.
            return (int)(Mix(seed ^ unchecked((int)0x2545F491u)) % (uint)count);
        }

        /// <summary>An integer hash mixer. Integer only, so every client computes the same value and there is no culture.</summary>
        private static uint Mix(int seed)
        {
            // Shifts and unchecked multiplies on 32-bit integers wrap the same way on every
            // machine; the logical shifts come from casting to uint first.
            int h = seed ^ (int)((uint)seed >> 16);
            h = unchecked(h * 0x7feb352d);
            h = unchecked(h ^ (int)((uint)h >> 15));
            h = unchecked(h * (int)0x846ca68b);
            return unchecked((uint)h ^ ((uint)h >> 16));
        }

        /// <summary>Seed from the victim's name, their death count and a tick, so two deaths of the same person do not read the same.</summary>
        public static int MakeSeed(string name, int deaths, int tick)
        {
            uint hash = 2166136261u; // FNV-1a 32 bit. Not string.GetHashCode, which is salted per process.
            // A null name hashes like an empty string.
            string text = name ?? "";
            for (int i = 0; i < text.Length; i++)
            {
                // Each UTF-16 code unit is XORed in and multiplied, the multiply wrapping in uint.
                hash ^= text[i];
                hash *= 16777619u;
            }
            // Death count and tick are folded in after the name with wrapping multiplies; the
            // result may be negative, which Pick and Mix accept.
            hash ^= (uint)unchecked(deaths * (int)0x9E3779B1u);
            hash ^= (uint)unchecked(tick * 0x9E37);
            return unchecked((int)hash);
        }

        public static string Fill(string template, string name, string killer, string percent)
        {
            if (template == null)
            {
                return "";
            }
            var builder = new System.Text.StringBuilder(template.Length + 32);
            int i = 0;
            // A single left-to-right pass: replaced text is never rescanned, so a placeholder
            // inside a name would stay literal, and unknown brace text such as "{foo}" is copied
            // as is.
            while (i < template.Length)
            {
                if (template[i] == '{')
                {
                    if (Matches(template, i, "{name}"))
                    {
                        builder.Append(name);
                        i += 6;
                        continue;
                    }
                    if (Matches(template, i, "{killer}"))
                    {
                        builder.Append(killer);
                        i += 8;
                        continue;
                    }
                    if (Matches(template, i, "{percent}"))
                    {
                        builder.Append(percent);
                        i += 9;
                        continue;
                    }
                }
                builder.Append(template[i]);
                i++;
            }
            return builder.ToString();
        }

        private static bool Matches(string text, int index, string token)
        {
            // Compares at most token.Length characters from index; a brace too close to the end to
            // hold the whole token compares unequal and is copied as a plain character.
            return string.CompareOrdinal(text, index, token, 0, token.Length) == 0;
        }

        /// <summary>
        /// Make any player- or killer-supplied text safe to show and to send.
        /// Strips rich text tags, markup characters, control characters, unpaired surrogates and line breaks;
        /// collapses whitespace; cuts to <paramref name="maxLength"/>.
        /// </summary>
        public static string Sanitize(string text, int maxLength)
        {
            // Empty text or a non-positive limit gives the empty string, which callers replace
            // with a fallback.
            if (string.IsNullOrEmpty(text) || maxLength <= 0)
            {
                return "";
            }
            var builder = new System.Text.StringBuilder(text.Length < maxLength + 8 ? text.Length : maxLength + 8);
            // Starting as pending drops leading whitespace; afterwards each whitespace run becomes
            // a single space.
            bool pendingSpace = true;
            // Collecting stops one character past the limit, enough to know the result must be cut
            // after trimming.
            for (int i = 0; i < text.Length && builder.Length < maxLength + 1; i++)
            {
                char c = text[i];
                if (c == '<')
                {
                    // Skip a tag-shaped run so "<color=red>Bob" cannot slip past as broken markup.
                    int close = text.IndexOf('>', i + 1, System.Math.Min(text.Length - i - 1, 96));
                    // The '>' is searched within the next 96 characters; if found the whole tag is
                    // skipped, otherwise only the '<' is dropped and the rest is read as text.
                    if (close > 0)
                    {
                        i = close;
                    }
                    continue;
                }
                if (char.IsHighSurrogate(c))
                {
                    // A high surrogate is kept only with the low surrogate right after it, and the
                    // pair is copied together; lone halves of either kind are dropped.
                    if (i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                    {
                        builder.Append(c);
                        builder.Append(text[i + 1]);
                        pendingSpace = false;
                        i++;
                    }
                    continue;
                }
                if (char.IsLowSurrogate(c))
                {
                    continue;
                }
                if (c == '>' || c == '{' || c == '}' || c == '|' || c == '$')
                {
                    continue; // the characters the templates and the token format treat specially
                }
                // Tab, carriage return, newline and no-break space are all treated as a space.
                if (c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\u00a0')
                {
                    if (!pendingSpace)
                    {
                        builder.Append(' ');
                        pendingSpace = true;
                    }
                    continue;
                }
                System.Globalization.UnicodeCategory category = char.GetUnicodeCategory(c);
                // Drops control, format, separator, private-use and unassigned characters,
                // zero-width and bidirectional marks among them since they are Format.
                if (category == System.Globalization.UnicodeCategory.Control
                    || category == System.Globalization.UnicodeCategory.Format
                    || category == System.Globalization.UnicodeCategory.LineSeparator
                    || category == System.Globalization.UnicodeCategory.ParagraphSeparator
                    || category == System.Globalization.UnicodeCategory.PrivateUse
                    || category == System.Globalization.UnicodeCategory.OtherNotAssigned)
                {
                    continue;
                }
                builder.Append(c);
                pendingSpace = false;
            }

            // Trim drops the single trailing space a run of whitespace could leave.
            string result = builder.ToString().Trim();
            if (result.Length > maxLength)
            {
                int cut = maxLength;
                // Cutting before a high surrogate keeps a pair whole, so the result can be one
                // shorter than maxLength: with maxLength 24 and a pair at 23 and 24, the cut is at
                // 23.
                if (cut > 0 && char.IsHighSurrogate(result[cut - 1]))
                {
                    cut--;
                }
                result = result.Substring(0, cut).TrimEnd();
            }
            else if (result.Length > 0 && char.IsHighSurrogate(result[result.Length - 1]))
            {
                // Keeps a short result from ending in a high surrogate with no partner.
                result = result.Substring(0, result.Length - 1).TrimEnd();
            }
            return result;
        }

        /// <summary>A damage token: "$enemy_greyling", "$animal_boar". Letters, digits, underscore, no whitespace, length bounded.</summary>
        public static bool IsToken(string text)
        {
            // Accepts 2 to 49 characters: a '$' then ASCII letters, digits or underscores; "$"
            // alone or "$enemy greyling" with a space fail.
            if (string.IsNullOrEmpty(text) || text.Length < 2 || text.Length > 49 || text[0] != '$')
            {
                return false;
            }
            for (int i = 1; i < text.Length; i++)
            {
                char c = text[i];
                bool ok = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_';
                if (!ok)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Sanitize a killer string. A damage token is kept as-is, provided it fits.</summary>
        public static string SanitizeKiller(string text, int maxLength)
        {
            // A token that fits passes unchanged with its '$'; one that is too long goes through
            // Sanitize, which drops the '$' along with the other special characters.
            if (IsToken(text) && text.Length <= maxLength)
            {
                return text;
            }
            return Sanitize(text, maxLength);
        }

        /// <summary>"$enemy_greyling" becomes "greyling". Anything that is not a token is returned unchanged.</summary>
        public static string StripTokenMarker(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return "";
            }
            // Text that fails IsToken, such as a plain player name, comes back untouched.
            if (!IsToken(token))
            {
                return token;
            }
            // Underscores become spaces before the prefix test, which is ordinal and case
            // sensitive: "$animal_boar" gives "boar", "$Enemy_troll" gives "Enemy troll".
            string rest = token.Substring(1).Replace('_', ' ');
            if (rest.StartsWith("enemy ", System.StringComparison.Ordinal))
            {
                rest = rest.Substring(6);
            }
            else if (rest.StartsWith("animal ", System.StringComparison.Ordinal))
            {
                rest = rest.Substring(7);
            }
            return rest;
        }

        /// <summary>
        /// Lines may use {name}, {killer} and {percent}; Fill copies anything else literally, and
        /// Sanitize strips braces from supplied text so names cannot add placeholders.
        /// </summary>
        private static readonly string[] Generic =
        {
            "{name} lost to {killer}. Head size: {percent}. The brain stayed the same.",
            "{killer} sends its regards. {name}'s head is now {percent}.",
            "{name} died to {killer} and gained a head. {percent} and climbing.",
            "{killer} 1, {name} 0. The head just hit {percent} out of spite.",
            "{name} has been humbled by {killer}, and inflated to {percent}.",
            "Another one for {killer}. {name} is now {percent} head.",
            "{name} met {killer}. The meeting went poorly. Head: {percent}.",
            "{killer} took {name}'s lunch and left a bigger hat size. {percent}.",
            "{name} fell to {killer}. The head did not fall. It grew to {percent}.",
            "Say it with me: {killer} is not a friend. {name}'s head is {percent}.",
            "{name} was defeated by {killer}. The helmet is begging for mercy at {percent}.",
            "{killer} would like {name} to know that heads are a renewable resource. {percent}.",
            "{name} died to {killer}. The good news is the head is {percent} now. There is no other good news.",
            "{killer} has been awarded one {name}. Head size: {percent}."
        };

        /// <summary>
        /// Chosen when no killer is known, so none of these lines uses {killer}.
        /// </summary>
        private static readonly string[] Unknown =
        {
            "{name} died of mystery causes. Head: {percent}.",
            "Nobody saw what got {name}. Everybody can see the head. {percent}.",
            "{name} has perished, cause unknown, head {percent}.",
            "{name} is dead and refuses to say why. The head says {percent}.",
            "Something got {name}. The head got {percent}.",
            "{name} died. Details were not provided. Head size was provided: {percent}."
        };

        /// <summary>
        /// The Fall, Drowning, Tree, Burning, Freezing and Poison pools use only {name} and
        /// {percent}; the killer text is ignored for these deaths.
        /// </summary>
        private static readonly string[] Fall =
        {
            "{name} tested gravity and gravity won. Head: {percent}.",
            "{name} fell. The head, now {percent}, did not help with the landing.",
            "The ground won. {name} is {percent} head.",
            "{name} took the quick way down. Head now {percent}.",
            "That was a long way down for a {percent} head, {name}.",
            "{name} became one with the floor. The head is {percent} and easier to spot from above."
        };

        private static readonly string[] Drowning =
        {
            "{name} drowned. The head is {percent} and was not buoyant enough.",
            "{name} forgot that swimming needs breathing. Head: {percent}.",
            "{name} breathed water. Not recommended. {percent}.",
            "A {percent} head is heavy. {name} sank like a reasonable stone.",
            "{name} went for a swim and left the surface behind. Head: {percent}."
        };

        private static readonly string[] Tree =
        {
            "{name} was flattened by a tree. Probably one they cut down themselves. {percent}.",
            "{name} lost an argument with lumber. Head: {percent}.",
            "{name} stood under a falling tree for the shade. {percent}.",
            "Timber! Too late, {name}. Head size {percent}."
        };

        private static readonly string[] Burning =
        {
            "{name} caught fire. The head is {percent} and makes an excellent torch.",
            "{name} burned. Head: {percent}. Extra surface area for the flames.",
            "{name} stood in the fire. Now {percent}, with extra char."
        };

        private static readonly string[] Freezing =
        {
            "{name} froze solid. A {percent} head holds the cold very well.",
            "{name} died of cold. The head is now {percent} and just as chilly.",
            "{name} forgot the frost resistance. Head: {percent}."
        };

        private static readonly string[] Poison =
        {
            "{name} was poisoned and felt it in the head. {percent}.",
            "{name} ate, drank, or stepped in something wrong. Head: {percent}.",
            "Poison got {name}. The head is {percent} of pure regret."
        };

        /// <summary>
        /// Uses {name} twice in one line and no {killer}.
        /// </summary>
        private static readonly string[] Self =
        {
            "{name} did this to themselves. Head: {percent}.",
            "{name} lost to {name}. A fair fight. {percent}.",
            "No enemy needed. {name} managed it alone. Head: {percent}."
        };

        private static readonly string[] Player =
        {
            "{name} was taken out by {killer}. Friendly fire is still fire. Head: {percent}.",
            "{killer} has opinions about {name}. Head: {percent}.",
            "{name} lost a fight to {killer}. The head took it personally. {percent}."
        };

        /// <summary>
        /// These lines read "a {killer}", which suits a bare creature name such as "greyling" from
        /// StripTokenMarker.
        /// </summary>
        private static readonly string[] Tiny =
        {
            "{name} was killed by {killer}. A {killer}. Head: {percent}.",
            "{killer}. Really? {name} is now a {percent} head with no excuses.",
            "{name} lost to a {killer}. The head grew to {percent}. The ego did the rest.",
            "A {killer} got {name}. It is smaller than the head. Head: {percent}.",
            "{name} was outfought by a {killer}. Head: {percent}.",
            "Please be kind to {name}. A {killer} did this. Head: {percent}."
        };

        /// <summary>
        /// Reached only through the coin flip in Categorize, so the hit type plays no part in these
        /// lines.
        /// </summary>
        private static readonly string[] MaxHead =
        {
            "{name} has reached maximum head. {percent}. The planet is concerned.",
            "{percent}. {name} cannot grow any more. Please stop dying, or do not.",
            "{name} hit the head limit at {percent}. The limit has opinions.",
            "{name} died again and nothing changed. Head: {percent}. Peak head.",
            "{name} is at {percent}, the largest head allowed. A moment of silence for the neck.",
            "Head cap reached, {name}. {percent}. The hats are not going to fit."
        };

        /// <summary>
        /// Here {killer} holds the HitPhrase text, as in "a turret got Bob."
        /// </summary>
        private static readonly string[] Hazard =
        {
            "{name} was done in by {killer}. Head: {percent}.",
            "{killer} got {name}. The head is {percent} and still wrong about it.",
            "{name} lost to {killer}. Head: {percent}.",
            "{name}: cause of death, {killer}. Cause of head: also that. {percent}.",
            "{killer} claimed {name}. Head: {percent}. Hat size not specified."
        };
    }
}
