/*
 * Positions a six-vertex textured quad for a background layer each frame, following the flags in
 * BackType. Load must run first, because it caches the scaled half extents that the positioning
 * branches read. Update either follows the camera by a parallax factor, optionally cutting the
 * texture into a wrapping horizontal strip, or drifts by Velocity and wraps across the world
 * bounds. All positions and texture coordinates are written by index into the vertices list
 * through ModifyVertex and ModifyUV, so the list must hold at least six entries.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace ProjectX.Graphics
{
    public class BackgroundLayer2
    {
        public Texture2D Texture;
        public VertexBuffer Buffer;
        /// <summary>
        /// Two triangles, indices 0 to 2 and 3 to 5, which together cover one rectangle.
        /// </summary>
        List<VertexPositionNormal> vertices;

        public Vector2 Position;
        public int NumTriangles;

        public bool MirrorX;
        public bool MirrorY;

        public BackLayerType BackType;
        public float layer;
        public Vector2 Velocity;
        public Vector2 Offset;
        public Microsoft.Xna.Framework.Rectangle SourceRectangle;

        /// <summary>
        /// Source pixels already scrolled. It grows by Velocity.X on each parallax Update and is
        /// reset to 0 once it exceeds SourceRectangle.Width.
        /// </summary>
        public float ScrollerOffsetX = 0;
        /// <summary>
        /// At 1 the layer stays locked to the camera; other values make diff grow with the camera
        /// position.
        /// </summary>
        public float ParrallaxValue = 1f;
        public Vector2 Scale;
        float halfWidth;
        float halfHeight;
        /// <summary>
        /// Call after SourceRectangle and Scale are set, and again if either changes; width 200
        /// with Scale.X 1.5 gives halfWidth 150.
        /// </summary>
        public void Load()
        {
            halfWidth = (SourceRectangle.Width / 2f) * Scale.X;
            halfHeight = (SourceRectangle.Height / 2f) * Scale.Y;
        }

        public void Update(ref Vector2 CameraThreadSafePosition, ref Microsoft.Xna.Framework.Rectangle worldBounds ,float elapsed)
        {
            if ((BackType & BackLayerType.Parallax) != 0)
            {
                Vector2 ParalaxDelta = CameraThreadSafePosition * ParrallaxValue;
                // diff is camera times (1 - ParrallaxValue): camera X 100 with factor 0.5 gives
                // diff.X 50, so Position.X becomes 150 + Offset.X; with factor 1, diff is zero.
                Vector2 diff = CameraThreadSafePosition - ParalaxDelta;
                Position.X = CameraThreadSafePosition.X + diff.X + Offset.X;
                // Vertical movement is damped: diff.Y is divided by 5 and scaled again by the
                // factor, and the camera Y itself is not added.
                Position.Y = Offset.Y + (diff.Y / 5) * ParrallaxValue;
                if ((BackType & BackLayerType.Scroller) != 0 || (BackType & BackLayerType.ScrollerB) != 0)
                {
                    ScrollerOffsetX += Velocity.X;
                    if (ScrollerOffsetX > SourceRectangle.Width)
                    {
                        ScrollerOffsetX = 0;
                    }

                    // Splits the strip at the whole-pixel offset: width 256 and offset 100.7 give
                    // w1 100 and w2 156, which together make the full width.
                    int wt = SourceRectangle.Width;
                    int w1 = (int)ScrollerOffsetX;
                    int w2 = wt - w1;

                    float x = this.Position.X - halfWidth;
                    float y = this.Position.Y - halfHeight;

                    // Scaled length of the scrolled part, used to shift the back piece to the
                    // right.
                    float width1 = ScrollerOffsetX * Scale.X;

                    if ((BackType & BackLayerType.Scroller) != 0)
                    {// front scroller grows
                        // Takes the last w1 source pixels. The half extents come from this
                        // unscaled rectangle, and the quad is centred at (x + 1, y).
                        var frect = new Discord.RectangleF(SourceRectangle.X + w2, SourceRectangle.Y, w1, SourceRectangle.Height);
                        var dstrect = new Vector2
                        {
                            X = (float)x + 1,
                            Y = y,
                        };

                        float hw1 = (float)(frect.Width / 2f);
                        float hh1 = (float)(frect.Height / 2f);


                        ModifyVertex(0, -hw1 + dstrect.X, -hh1 + dstrect.Y);
                        ModifyVertex(1, hw1 + dstrect.X, hh1 + dstrect.Y);
                        ModifyVertex(2, -hw1 + dstrect.X, hh1 + dstrect.Y);
                        ModifyVertex(3, -hw1 + dstrect.X, -hh1 + dstrect.Y);
                        ModifyVertex(4, hw1 + dstrect.X, -hh1 + dstrect.Y);
                        ModifyVertex(5, hw1 + dstrect.X, hh1 + dstrect.Y);

                        this.MapUVCORDs(frect);
                    }
                    else
                    {// back scroller pulled back
                        // Takes the first w2 source pixels, centred at x plus the scaled offset,
                        // less 1.5.
                        var srect = new Discord.RectangleF(SourceRectangle.X, SourceRectangle.Y, w2, SourceRectangle.Height);
                        float hw2 = (float)(srect.Width / 2f);
                        float hh2 = (float)(srect.Height / 2f);
                        var dstrect2 = new Vector2(x + width1 - 1.5f, y);

                        ModifyVertex(0, -hw2 + dstrect2.X, -hh2 + dstrect2.Y);
                        ModifyVertex(1, hw2 + dstrect2.X, hh2 + dstrect2.Y);
                        ModifyVertex(2, -hw2 + dstrect2.X, hh2 + dstrect2.Y);
                        ModifyVertex(3, -hw2 + dstrect2.X, -hh2 + dstrect2.Y);
                        ModifyVertex(4, hw2 + dstrect2.X, -hh2 + dstrect2.Y);
                        ModifyVertex(5, hw2 + dstrect2.X, hh2 + dstrect2.Y);

                        this.MapUVCORDs(srect);
                    }
                }
                else
                {
                    // Plain parallax builds the full quad around Position; the UVs are left
                    // unchanged.
                    ModifyVertex(0, -halfWidth + Position.X, -halfHeight + Position.Y);
                    ModifyVertex(1, halfWidth + Position.X, halfHeight + Position.Y);
                    ModifyVertex(2, -halfWidth + Position.X, halfHeight + Position.Y);
                    ModifyVertex(3, -halfWidth + Position.X, -halfHeight + Position.Y);
                    ModifyVertex(4, halfWidth + Position.X, -halfHeight + Position.Y);
                    ModifyVertex(5, halfWidth + Position.X, halfHeight + Position.Y);
                }
            }
            else if ((BackType & BackLayerType.Scroller) != 0)
            {
                // Moves by Velocity once per call; elapsed is not applied.
                Position += Velocity;

                // Wraps only once the quad is fully outside. With halfWidth 50 and bounds 0 to
                // 800, X -60 has right edge -10, so X becomes 850, just past the right bound.
                if ((Position.X + halfWidth) < worldBounds.Left)
                {
                    Position.X = worldBounds.Right + halfWidth;
                }
                else if ((Position.X - halfWidth) > worldBounds.Right)
                {
                    Position.X = worldBounds.Left - halfWidth;
                }

                {
                    ModifyVertex(0, -halfWidth + Position.X, -halfHeight + Position.Y);
                    ModifyVertex(1, halfWidth + Position.X, halfHeight + Position.Y);
                    ModifyVertex(2, -halfWidth + Position.X, halfHeight + Position.Y);
                    ModifyVertex(3, -halfWidth + Position.X, -halfHeight + Position.Y);
                    ModifyVertex(4, halfWidth + Position.X, -halfHeight + Position.Y);
                    ModifyVertex(5, halfWidth + Position.X, halfHeight + Position.Y);
                }
            }
        }

        // Wenn auf die verschiebbare Ebene angewendet wird
        void MapUVCORDs(Discord.RectangleF Srcrect)
        {
            // Rectangle corners are used directly as texture coordinates, in the rectangle's own
            // units.
            var uvstart = new Vector2(Srcrect._X, Srcrect._Y);
            var uvend = new Vector2(Srcrect._Right, Srcrect._Y);
            var uvmid = new Vector2(Srcrect._Right, Srcrect._Bottom);
            var uvmid2 = new Vector2(Srcrect._X, Srcrect._Bottom);
            //set UV-Map
            var startx = uvstart.X;
            var endx = uvend.X;
            var starty = uvstart.Y;
            var endy = uvmid2.Y;

            // MirrorX swaps the left and right U values and MirrorY swaps the top and bottom V
            // values, so the same vertex order shows a flipped image.
            if (this.MirrorX)
            {
                uvstart.X = endx;
                uvend.X = startx;
                uvmid.X = startx;
                uvmid2.X = endx;
            }

            if (this.MirrorY)
            {
                uvstart.Y = endy;
                uvend.Y = endy;
                uvmid.Y = starty;
                uvmid2.Y = starty;
            }

            // This order matches the corners written by ModifyVertex, so each position gets its
            // matching texture corner.
            ModifyUV(0, ref uvstart);
            ModifyUV(1, ref uvmid);
            ModifyUV(2, ref uvmid2);
            ModifyUV(3, ref uvstart);
            ModifyUV(4, ref uvend);
            ModifyUV(5, ref uvmid);
        }

        void ModifyVertex(int i, float x, float y)
        {
            // Only the position's X and Y change. The element is read, edited and stored back, and
            // i must be a valid index.
            var v = vertices[i];
            v.Position.X = x;
            v.Position.Y = y;
            vertices[i] = v;
        }
        /// <summary>
        /// Replaces only the UV of vertex i, with the same read, edit and store steps.
        /// </summary>
        void ModifyUV(int i, ref Vector2 UV)
        {
            var v = vertices[i];
            v.UV = UV;
            vertices[i] = v;
        }
    }
}
