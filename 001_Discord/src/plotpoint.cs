/*
 * Holds one graph sample: its value, its last drawn position, whether its labels show, and its
 * named labels.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Text;

namespace Discord
{ 
    public sealed class plotpoint
    {
        public Vector2 Position;

        public bool visible;
        public float value;
        public float MyHeight;
        public Vector2 Origin = new Vector2(40, 14);

        public Vector2 TrailSpeed = new Vector2(Utility.RandomBetween(-0.1f, 0.1f), Utility.RandomBetween(-0.2f, -0.1f));

        public bool needsCleared = true;


        public Dictionary<StringBuilder, plotdata> plotData = new Dictionary<StringBuilder, plotdata>();

        /// <summary>
        /// Shared by all instances, so each Add anywhere takes the next label height: 20, 40, …
        /// 500, then back to 20.
        /// </summary>
        static float Height = 20;
        int offset;

        public void Add(StringBuilder name, float value)
        {

            MyHeight = Height;
            
            Height += 20;

            if (Height > 500)
                Height = 20;
            offset += 20;
            plotData.Add(name, new plotdata(value));
        }

        public void Clear()
        {
            plotData.Clear();
            offset = 0;

            // Hiding on clear means a reused slot starts with its labels collapsed.
            visible = false;
        }

    }
}
