/*
 * Draws editor and debug overlays for a Skeleton. Each bone gets a circle at its world position
 * and a line to its parent, placed through the given transform, and Id labels are drawn with a
 * SpriteFont. DrawBoneDebug walks the tree recursively, and DrawDebug can repeat it for each
 * attachment's skeleton.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Discord.SkeletalAnimation
{
    public class DebugView
    {
        private readonly CircleBrush _cb;
        private readonly SpriteFont _font;
        private readonly LineBrush _lb;
        private Skeleton _skeleton;
        private readonly Color lightblue = new Color(109, 187, 249);

        public DebugView(Skeleton skeleton, SpriteFont font, CircleBrush cb, LineBrush lb)
        {
            _skeleton = skeleton;
            _cb = cb;
            _lb = lb;
            _font = font;
            ShowWeapons = false;
        }

        public Skeleton Skeleton1
        {
            get { return _skeleton; }
            set { _skeleton = value; }
        }

        public bool ShowWeapons { get; set; }

        //Editor Only
        public void DrawDebugText(SpriteBatch sb)
        {
            // Labels only the root's direct children and the root, so deeper bones get no text.
            // Text positions are not passed through a transform, unlike the circles.
            for (int i = 0; i < _skeleton.RootBone.Children.Count; i++)
            {
                Bone b = _skeleton.RootBone.Children[i];
                DrawText(b, sb);
            }
            DrawText(_skeleton.RootBone, sb);
        }

        //Draw Debugging
        public void DrawDebug(SpriteBatch sb, Matrix transform)
        {
            DrawDebug(sb, transform, ShowWeapons);
        }

        /// <summary>
        /// The ShowWeapons argument takes the place of the property; the other overload passes the
        /// property in. Attachment trees are drawn in light yellow, the main tree in light blue.
        /// </summary>
        public void DrawDebug(SpriteBatch sb, Matrix transform, bool ShowWeapons)
        {
            DrawBoneDebug(_skeleton.RootBone, sb, transform, lightblue);
            if (ShowWeapons)
            {
                for (int i = 0; i < _skeleton.Attachments.Count; i++)
                {
                    Attachment a = _skeleton.Attachments[i];
                    DrawBoneDebug(a.Skeleton1.RootBone, sb, transform, Color.LightYellow);
                }
            }
        }

        public void DrawSelectedBone(Bone b, SpriteBatch sb, Matrix transform, Color color)
        {
            Vector2 pos = Vector2.Transform(b.WorldPosition, transform);

            _cb.Draw(sb, pos, color, 1, 0.01f);
            // The line brush may be null and is checked; the circle brush is used without a check.
            if (b.Parent != null && _lb != null)
            {
                _lb.Draw(sb, pos, Vector2.Transform(b.Parent.WorldPosition, transform), 0.012f, color);
            }
        }

        //Draw Debug function
        private void DrawBoneDebug(Bone x, SpriteBatch sb, Matrix transform, Color c)
        {
            foreach (Bone child in x.Children)
            {
                DrawBoneDebug(child, sb, transform, c);
            }

            if (x.Parent != null)
            {
                Vector2 pos = Vector2.Transform(x.WorldPosition, transform);

                // A bone whose rotation differs from its default is drawn in the tree colour and
                // an unchanged one in white, which shows which joints an animation has moved.
                if (x.Rotation != x.DefaultRotation)
                {
                    _cb.Draw(sb, pos, c, 1, 0.015f);
                }
                else
                {
                    _cb.Draw(sb, pos, Color.White, 1, 0.015f);
                }

                if (_lb != null)
                {
                    _lb.Draw(sb, pos, Vector2.Transform(x.Parent.WorldPosition, transform), 0.02f, Color.White);
                }
            }
            else
            {
                // A bone with no Parent is marked red at its own Position, not WorldPosition.
                _cb.Draw(sb, Vector2.Transform(x.Position, transform), Color.Red, 1, 0.02f);
            }
        }

        //Draw text functions
        private void DrawText(Bone b, SpriteBatch sb)
        {
            if (_skeleton.RootBone != b)
            {
                sb.DrawString(_font, //Bone 0 is at 0,0 (currently)
                                  b.Id.ToString(), b.WorldPosition + new Vector2(10, 0), Color.Black);
            }
            else
            {
                sb.DrawString(_font, //Bone 0 is at 0,0 (currently)
                                  b.Id.ToString(), b.Position + new Vector2(10, 0), Color.Black);
            }
        }
    }
}
