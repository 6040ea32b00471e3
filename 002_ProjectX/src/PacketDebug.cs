/*
 * Shows an on-screen table of received packet types with their average rate and count, plus a
 * per-type graph. UpdatePacket adds one packet's count and length to its type's stats and, for the
 * selected type, to the current graph slot. Update advances the graph ring every 0.2 s, adds
 * elapsed time to every type, and handles Up, Down, Enter and Back to choose and open a type. Draw
 * shows either all rows or the selected row with its 60 s graph.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Text;

namespace ProjectX
{
    public class PacketDebug
    {
        /// <summary>
        /// Both collections hold the same PacketData objects; the list keeps first-seen order so
        /// CurrentIndex can step through types with Up and Down.
        /// </summary>
        private Dictionary<World.PacketTypes, PacketData> Data = new Dictionary<World.PacketTypes, PacketData>();
        private List<PacketData> PacketData = new List<PacketData>();
        private SpriteFont Font;
        private float sizeY = 0;
        private int CurrentIndex = -1;
        private PacketData Selected;
        private double totalTime = 0;

        /// <summary>
        /// Ring of 300 slots of 0.2 s each, 60 s in total; GraphIndex is the slot currently
        /// counting packets and moves to lower indices as time passes.
        /// </summary>
        private List<float> GraphData = new List<float>(300);
        private int GraphIndex = 299;
        private int GraphDrawIndex = 0;

        private bool showSelected = false;

        public PacketDebug(SpriteFont font)
        {
            Font = font;

            sizeY = font.MeasureString("T").Y;

            // Filled with zeros because the constructor capacity alone leaves Count at 0 and
            // indexing would throw.
            for (int i = 0; i < 300; i++)
            {
                GraphData.Add(0);
            }
        }

        public void UpdatePacket(World.PacketTypes packet, float length)
        {
            if (!Data.ContainsKey(packet))
            {
                Data.Add(packet, new PacketData());
                PacketData.Add(Data[packet]);
            }

            Data[packet].TotalRecieved++;
            Data[packet].length += length;

            // Only the selected type feeds the graph, so counts left from an earlier selection
            // stay in their slots until the ring reaches them again.
            if (Data[packet] == Selected)
            {

                GraphData[GraphIndex]++;
            }

        }

        public void Update(GameTime seconds)
        {
            totalTime += seconds.ElapsedGameTime.TotalSeconds;

            // Every 0.2 s the next lower slot is cleared for counting, wrapping from 0 to 299;
            // resetting to 0 rather than subtracting drops any time beyond 0.2 s.
            if (totalTime > 0.2)
            {
                totalTime = 0;

                GraphDrawIndex++;
                GraphIndex--;
                if (GraphIndex < 0)
                {
                    GraphIndex = 299;
                    GraphDrawIndex = 0;
                }

                GraphData[GraphIndex] = 0;
            }

            foreach (PacketData pack in Data.Values)
            {
                pack.TotalMili += seconds.ElapsedGameTime.TotalMilliseconds;
            }



            // This early return also skips the Back check below, so keys act only while the world
            // is initialized and not yet won.
            if (!GlobalShare.world.Initialized || GlobalShare.world.GameWon) return;

            if (!showSelected)
            {
                // Comparing with LastKeyboardState moves one row per key press; from the starting
                // index -1, both Up (after clamping) and Down select the first row.
                if (PacketData.Count > 0 && GlobalShare.InputState.CurrentKeyboardState.IsKeyDown(Keys.Up) && !GlobalShare.InputState.LastKeyboardState.IsKeyDown(Keys.Up))
                {
                    CurrentIndex--;
                    if (CurrentIndex < 0) CurrentIndex = 0;
                    Selected = PacketData[CurrentIndex];
                }
                if (PacketData.Count > 0 && GlobalShare.InputState.CurrentKeyboardState.IsKeyDown(Keys.Down) && !GlobalShare.InputState.LastKeyboardState.IsKeyDown(Keys.Down))
                {
                    CurrentIndex++;
                    if (CurrentIndex > PacketData.Count - 1) CurrentIndex = PacketData.Count - 1;
                    Selected = PacketData[CurrentIndex];
                }
                if (Selected != null && GlobalShare.InputState.CurrentKeyboardState.IsKeyDown(Keys.Enter))
                {
                    showSelected = true;
                }
            }
            if (GlobalShare.InputState.CurrentKeyboardState.IsKeyDown(Keys.Back))
            {
                showSelected = false;
            }
        }

        StringBuilder builder = new StringBuilder();
        public void Draw(SpriteBatch sb)
        {

            // Height is one row per type plus 20 px padding, or in the detail view one row,
            // padding and 121 px for the 100 px graph and its labels.
            float totalSize = (sizeY * Data.Keys.Count) + 20;
            float startY = 30;
            int startX = 30;

            if (Selected != null && showSelected)
            {
                totalSize = sizeY + 20 + 121;
            }



            Rectangle totalRect = new Rectangle(startX, (int)startY, 400, (int)totalSize);
            GraphicUtil.DrawRectangle(sb, totalRect, Color.LightGray);
            GraphicUtil.RectangleDrawer.Draw(sb, totalRect, Color.DarkOrange);

            startY += 10;



            if (Selected != null && showSelected)
            {
                foreach (World.PacketTypes key in Data.Keys)
                {
                    PacketData packetData = Data[key];
                    if (packetData == Selected)
                        DrawPackData(startX, startY, sb, packetData, key);
                }

                startY += sizeY + 1;


                Rectangle graphRect = new Rectangle(startX + 20, (int)startY, 300, 100);
                GraphicUtil.RectangleDrawer.Draw(sb, graphRect, Color.Gray);


                // Column x = Right - i shows slot GraphIndex - i with wraparound; with GraphIndex
                // 10, Right shows slot 10, Right - 10 shows slot 0 and Right - 11 shows slot 299.
                for (int i = 0, graphI = GraphIndex; i < 300; i++)
                {
                    // Each packet adds 10 px, so 10 packets reach the graph top; green and blue
                    // fall as the bar grows, e.g. 100 px gives 127 and 200 px gives 0, pure red.
                    float size = GraphData[graphI] * 10;

                    if (size > 0)
                    {
                        Color c = Color.White;
                        float squir = (size / 200) * 255;
                        byte squash = (byte)(255 - squir);
                        c.G = squash;
                        c.B = squash;




                        GraphicUtil.LineBrush1.Draw(sb, new Vector2(graphRect.Right - i, graphRect.Bottom - size), new Vector2(graphRect.Right - i, graphRect.Bottom), 0.0f, c);

                    }

                    graphI--;
                    if (graphI < 0) graphI = 299;
                }

                sb.DrawString(Font, "0s", new Vector2(graphRect.X, graphRect.Bottom + 1), Color.SteelBlue);
                sb.DrawString(Font, "60s", new Vector2(graphRect.Right - 10, graphRect.Bottom + 1), Color.SteelBlue);
                sb.DrawString(Font, "10 pckts", new Vector2(graphRect.Right + 2, graphRect.Top - 8), Color.SteelBlue);

            }
            else
            {
                foreach (World.PacketTypes key in Data.Keys)
                {

                    PacketData packetData = Data[key];

                    DrawPackData(startX, startY, sb, packetData, key);


                    startY += sizeY;
                }
            }

        }

        private void DrawPackData(int locationX, float locationY, SpriteBatch sb, PacketData packetData, World.PacketTypes key)
        {
            Color color = Color.Black;
            if (Selected == packetData)
                color = Color.Red;

            // Rate is total length over seconds since the type was first seen, divided by 1000;
            // e.g. 50000 over 10 s shows 5. With no time yet the float division gives infinity or
            // NaN rather than throwing.
            float seconds = (float)(packetData.TotalMili / 1000);


            float length = packetData.length / seconds;
            float kilobit = length / 1000;



            // One builder is reused for all text and cleared after each DrawString, so the columns
            // at x + 10, + 160 and + 230 each show only their own text.
            builder.Append(key);
            builder.Append(':');
            sb.DrawString(Font, builder, new Vector2(locationX + 10, locationY), color);
            builder.Clear();





            Discord.Utility.AppendWithoutGarbage(builder, kilobit, 3);
            builder.Append(" Kbps");
            sb.DrawString(Font, builder, new Vector2(locationX + 160, locationY), color);
            builder.Clear();








            builder.Append("Total: ");
            Discord.Utility.AppendWithoutGarbage(builder, packetData.TotalRecieved);
            sb.DrawString(Font, builder, new Vector2(locationX + 230, locationY), color);
            builder.Clear();
        }
    }

    /// <summary>
    /// Per-type counters: packet count, summed lengths passed to UpdatePacket, and milliseconds
    /// since the type was first seen.
    /// </summary>
    public class PacketData
    {
        public int TotalRecieved;
        public double TotalMili;
        public float length;
    }
}
