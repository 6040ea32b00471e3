using System.Collections.Generic;

namespace ProjectX.ScreenManagment.Screens
{
    /// <summary>
    /// Helper class to turn ints into rank strings
    /// </summary>
    public static class RankHelper
    {
        /// <summary>
        /// Built on first use by Rank.
        /// </summary>
        static Dictionary<int, string> ranks;

        /// <summary>
        /// Returns the string for an int.
        /// </summary>
        /// <param name="rank">The rank for which we need the string.</param>
        public static string Rank(int rank)
        {
            // Lazy creation is not locked, so only callers on a single thread are covered.
            if (ranks == null)
                GenerateRanks();

            // Anything above 8 shows "8th ". Zero or negative ranks are not keys and throw
            // KeyNotFoundException.
            if (rank > 8)
                return ranks[8];

            return ranks[rank];
        }

        private static void GenerateRanks()
        {
            ranks = new Dictionary<int, string>(8);
            // Each label ends in a space so that the name can follow directly.
            ranks.Add(1, "1st ");
            ranks.Add(2, "2nd ");
            ranks.Add(3, "3rd ");
            ranks.Add(4, "4th ");
            ranks.Add(5, "5th ");
            ranks.Add(6, "6th ");
            ranks.Add(7, "7th ");
            ranks.Add(8, "8th ");
        }
    }
}
