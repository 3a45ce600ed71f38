using System.Collections.Generic;
using System.Globalization;

namespace PeldeBex.BigHeads
{
    /// <summary>One player in the ranking, biggest head first.</summary>
    internal sealed class LeaderboardRow
    {
        public string Name = "";
        public float Scale = 1f;
        public int Deaths;
    }

    /// <summary>
    /// The ranking.
    /// Sorted by scale because that is what the head shows. Deaths break ties, then the name,
    /// so the order is the same on every screen and in every run.
    /// </summary>
    internal static class Leaderboard
    {
        public static List<LeaderboardRow> Sort(IEnumerable<LeaderboardRow> rows)
        {
            List<LeaderboardRow> list = new List<LeaderboardRow>();
            if (rows == null)
            {
                return list;
            }
            foreach (LeaderboardRow row in rows)
            {
                if (row != null)
                {
                    list.Add(row);
                }
            }
            // List.Sort is not stable, so every tie must be broken in the comparer. Rows equal in
            // scale, deaths and name may still come out in either order.
            list.Sort(delegate (LeaderboardRow a, LeaderboardRow b)
            {
                // b against a, so the order is descending: the biggest head first, then the most
                // deaths.
                int byScale = b.Scale.CompareTo(a.Scale);
                if (byScale != 0)
                {
                    return byScale;
                }
                int byDeaths = b.Deaths.CompareTo(a.Deaths);
                if (byDeaths != 0)
                {
                    return byDeaths;
                }
                // Ordinal, so the culture does not change the order. A null name sorts as empty.
                return string.CompareOrdinal(a.Name ?? "", b.Name ?? "");
            });
            return list;
        }

        /// <summary>"1. Bjorn  240% (6 deaths)". The name is sanitized again here because rows can come from anywhere.</summary>
        public static string FormatRow(int rank, LeaderboardRow row)
        {
            string name = RoastBook.Sanitize(row.Name, RoastBook.MaxNameLength);
            if (name.Length == 0)
            {
                // A name that sanitizes to nothing still gets a visible label.
                name = RoastBook.FallbackName;
            }
            return rank.ToString(CultureInfo.InvariantCulture) + ". " + name + "  " + HeadMath.FormatPercent(row.Scale) + " (" + HeadMath.FormatDeaths(row.Deaths) + ")";
        }
    }
}
