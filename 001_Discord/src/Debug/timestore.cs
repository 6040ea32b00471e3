using System.Text;

namespace Discord.Debug
{
    /// <summary>
    /// A class that records a start/end time. Used for tracking how long code takes to run.
    /// </summary>
    public sealed class timestore
    {
        public StringBuilder Display;
        public long end;
        private int nameLength;
        public long start;

        public timestore(string item)
        {
            Display = new StringBuilder(item);
            Display.Append(item);
            // Taken before any number is appended, so it marks where the label text ends.
            nameLength = Display.Length;
            // The number part starts at 0.
            Utility.AppendWithoutGarbage(Display, 0);
        }

    }
}
