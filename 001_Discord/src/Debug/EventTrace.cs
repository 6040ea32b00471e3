using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Discord.Debug
{
    /// <summary>
    /// Something that hands out ids for named, coloured trace events.
    /// </summary>
    public interface IEventTrace
    {
        int Register(string name, Color color);
    }

    /// <summary>
    /// Keeps the registered event names and colours; the id is the registration order.
    /// </summary>
    public class EventTrace : IEventTrace
    {
        public readonly List<string> Names = new List<string>();
        public readonly List<Color> Colors = new List<Color>();

        public int Register(string name, Color color)
        {
            Names.Add(name);
            Colors.Add(color);
            return Names.Count - 1;
        }
    }
}
