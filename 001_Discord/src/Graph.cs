/*
 * Records a rolling history of per-frame values and draws it as a line graph with clickable text
 * labels. Plot writes one value into a fixed ring of plotpoint slots and advances the write index,
 * wrapping at the end. AddDataToPlot attaches named labels to the slot that Plot will write next.
 * Draw walks the ring from the oldest slot to the newest and stores where each labelled point
 * landed, and Update uses those stored positions to toggle a label group when it is clicked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Text;
using System.Xml.Serialization;

namespace Discord
{
    public sealed class Graph
    {
        /// <summary>
        /// Horizontal pixel gap between consecutive samples, so a graph of max_seconds samples is
        /// X_spacing * max_seconds wide.
        /// </summary>
        const float X_spacing = 30;

        readonly SpriteFont Font;
        CircleBrush PlotDot;
        readonly LineBrush line;
        readonly float maxOffset;
        readonly int max_index;
        readonly LineBrush maxmin;
        /// <summary>
        /// Ring buffer of samples; current_index is both the next slot to write and the oldest
        /// sample when drawing.
        /// </summary>
        plotpoint[] plots;

        RectangleF PlotRect = new RectangleF(new Vector2(0, 0), new Vector2(10, 10));
        RectangleF mouseRect = new RectangleF(new Vector2(0, 0), new Vector2(10, 10));



        Vector2 Position;
        int current_index;

        /// <summary>
        /// This state and the previous one are compared so a click reacts only on the frame the
        /// button goes down.
        /// </summary>
        MouseState newMouse;
        MouseState oldMouse;

        /// <summary>
        /// Draw does nothing unless this is set from outside.
        /// </summary>
        public bool show;
        /// <summary>
        /// Refreshed each Update while H is held, and shows every slot's labels whatever its
        /// visible flag.
        /// </summary>
        bool showall;
        Vector2 tmp_position;

        public Graph(int max_seconds, Vector2 position, Game game, SpriteFont small)
        {
            max_index = max_seconds;
            Position = position;
            maxOffset = X_spacing * max_index;
            line = new LineBrush(1, new Color(Color.Red.ToVector4()));
            maxmin = new LineBrush(1, new Color(Color.Black.ToVector4()));

            plots = new plotpoint[max_index];
            PlotDot = new CircleBrush(4, new Color(Color.White.ToVector4()), new Color(Color.Black.ToVector4()));
            PlotDot.Load(game.GraphicsDevice);

            // Every slot gets an instance up front, so the rest of the class indexes plots without
            // null checks.
            for (int i = 0; i < max_index; i++)
            {
                plots[i] = new plotpoint();
            }

            line.Load(game.GraphicsDevice);
            maxmin.Load(game.GraphicsDevice);

            // Shifts the origin left by the full width so the newest sample ends just before the
            // given x; e.g. position.X 400 with 10 seconds places points at 100, 130, … 370.
            Position.X = Position.X - maxOffset;
            Font = small;

        }

        /// <summary>
        /// Add data to be plotted
        /// </summary>
        public void AddDataToPlot(StringBuilder name, float value)
        {
            // For a StringBuilder key, an existing entry is found only through the same instance,
            // and its value is updated in place.
            if (plots[current_index].plotData.ContainsKey(name))
            {
                plots[current_index].plotData[name].Value = value;
            }
            else
            {
                plots[current_index].Add(name, value);
            }

            // Marks the slot as freshly labelled so the next Plot on it keeps the labels instead
            // of clearing them.
            plots[current_index].needsCleared = false;
        }

        public void Update()
        {
            newMouse = Mouse.GetState();
            showall = Keyboard.GetState().IsKeyDown(Keys.H);

            if (newMouse.LeftButton == ButtonState.Pressed && oldMouse.LeftButton == ButtonState.Released)
            {

                // The click box is 10x10 with its top-left corner at the cursor.
                mouseRect._X = newMouse.X;
                mouseRect._Y = newMouse.Y;
                
                // Only labelled slots can be hit, using the Position stored by the last Draw; the
                // break means overlapping points toggle at most one group.
                for (int i = 0; i < plots.GetLength(0); i++)
                {
                    if(plots[i].plotData.Count > 0)
                    {
                        PlotRect._X = plots[i].Position.X;
                        PlotRect._Y = plots[i].Position.Y;
                        if (RectangleF.RectangleIntersects(mouseRect, PlotRect))
                        {
                            if (plots[i].visible)
                            {
                                plots[i].visible = false;
                            }
                            else
                            {
                                plots[i].visible = true;
                            }
                            break;
                        }
                    }

                }
            }
            oldMouse = newMouse;
        }
        /// <summary>
        /// A slot labelled since its last Plot keeps its labels for one more lap; otherwise its old
        /// labels are cleared. E.g. labels added to slot 3 survive until Plot reaches slot 3 again,
        /// max_index calls later, with no new AddDataToPlot.
        /// </summary>
        public void Plot(float plot)
        {
            plots[current_index].value = plot;

            if (!plots[current_index].needsCleared)
            {
                plots[current_index].needsCleared = true;
            }
            else
            {
                if(plots[current_index].plotData.Count > 0)
                plots[current_index].Clear();
            }

            ++current_index;

            if (current_index >= max_index)
            {
                current_index = 0;
            }
        }

        public void Draw(SpriteBatch sb)
        {

            if (!show)
                return;

            float Height = 0;
            int length = 0;
            Vector2 previous_position = new Vector2(0, 0);
            // Starting at current_index draws the oldest sample first; e.g. max_index 5 and
            // current_index 2 draw slots 2, 3, 4, 0, 1 from left to right.
            int plot_index = current_index;

            bool draw = true;

            previous_position.X = Position.X;
            // Reference lines sit at the baseline and 30 and 60 pixels above it; values are
            // subtracted from Y because screen Y grows downward, so a value of 30 lands on the
            // middle line.
            previous_position.Y = Position.Y - 60;
            Vector2 position = new Vector2(Position.X, Position.Y - X_spacing);
            maxmin.Draw(sb, previous_position, new Vector2(Position.X + maxOffset, previous_position.Y));
            maxmin.Draw(sb, Position, new Vector2(Position.X + maxOffset, Position.Y));
            maxmin.Draw(sb, position, new Vector2(Position.X + maxOffset, position.Y));

            while (draw)
            {

                tmp_position.X = Height + Position.X;
                tmp_position.Y = Position.Y - plots[plot_index].value;

                // The first point has no earlier sample to connect from, so no segment is drawn
                // for it.
                if (Height != 0 && Height != maxOffset - 1)
                {
                    line.Draw(sb, previous_position, tmp_position);
                }

                previous_position = tmp_position;
                if (plots[plot_index].plotData.Count > 0)
                {
                    // Stored for the click test in Update.
                    plots[plot_index].Position = tmp_position;
                }



                if ((plots[plot_index].plotData.Count > 0 && plots[plot_index].visible) || showall)
                {
                    length++;

                    bool FirstTime = true;
                    // MyHeight sets how far above the point the label stack starts; one connector
                    // line is drawn to it, then each key is placed 20 pixels higher than the last.
                    Vector2 DrawPosition = new Vector2(0, plots[plot_index].MyHeight);

                    foreach (StringBuilder key in plots[plot_index].plotData.Keys)
                    {
                        if (FirstTime)
                        {
                            maxmin.Draw(sb, tmp_position, plots[plot_index].Position - DrawPosition);
                            DrawPosition.Y += 10;
                            FirstTime = false;
                        }

                        sb.DrawString(Font, key, plots[plot_index].Position - DrawPosition, Color.DarkGray, 0, plots[plot_index].Origin, 1.0f, SpriteEffects.None, 1);
                        DrawPosition.Y += 20;
                    }
                }

                Height += X_spacing;
                plot_index++;


                if (plot_index >= max_index)
                {
                    plot_index = 0;
                }


                // Stops after one full lap, so each slot is visited exactly once.
                if (plot_index == current_index)
                {
                    draw = false;
                }
            }

        }

    }
}
