/*
 * Plays a horizontal strip animation. The texture is cut into frameCount equal-width cells, and
 * Update adds up elapsed time and moves a source rectangle one cell to the right every frameLength
 * seconds. Draw renders the current cell rotated about its centre. Update returns false on the
 * step that wraps from the last cell back to the first, which lets a caller detect one full pass.
 * Reset restarts at the first cell.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.Graphics
{
    public class AnimatedSprite
    {
        private readonly int frameCount;

        private readonly float frameLength;

        private readonly Vector2 origin;

        private readonly float scale;

        private readonly Texture2D texture;

        private int currentFrame;

        private float elapsedFrameTime;

        private int framesPerSecond;

        private Rectangle sourceRectangle;

        public AnimatedSprite(Texture2D texture, int frameCount, int framesPerSecond, float scale)
        {
            this.texture = texture;
            this.frameCount = frameCount;
            this.framesPerSecond = framesPerSecond;
            this.scale = scale;
            // Seconds between frame steps, 1 / framesPerSecond. For example, 16 fps gives
            // 0.0625. A framesPerSecond of 0 gives infinity, so the frame never
            // advances.
            frameLength = 1f/framesPerSecond;
            // Cell width uses integer division, so a 256-pixel texture with 4 frames gives
            // 64-pixel cells, and any leftover columns are never shown.
            sourceRectangle = new Rectangle(0, 0, texture.Width/frameCount, texture.Height);
            // Frames count from 1, so currentFrame equals frameCount while the last cell is shown.
            currentFrame = 1;
            // The origin is the cell's centre, so both rotation and position in Draw are about the
            // middle of the frame.
            origin = new Vector2(sourceRectangle.Width/2f, sourceRectangle.Height/2f);
        }

        public void Reset()
        {
            elapsedFrameTime = 0;
            currentFrame = 1;
            sourceRectangle.X = 0;
        }

        public bool Update(float elapsedTime)
        {
            elapsedFrameTime += elapsedTime;
            if (elapsedFrameTime >= frameLength)
            {
                // The time is reset to zero rather than reduced by frameLength, so leftover time
                // is dropped and at most one frame advances per call, however large elapsedTime
                // is.
                elapsedFrameTime = 0;
                // With 4 frames, the fourth step after the last advance wraps to cell 1 and
                // returns false instead of moving on.
                if (currentFrame == frameCount)
                {
                    currentFrame = 1;
                    sourceRectangle.X = 0;
                    return false;
                }
                else
                {
                    currentFrame++;
                    sourceRectangle.X += sourceRectangle.Width;
                }
            }
            return true;
        }

        public void Draw(SpriteBatch sb, Vector2 position, float angle, SpriteEffects se)
        {
            sb.Draw(texture, position, sourceRectangle, Color.White, angle, origin, scale, se, 1);
        }
    }
}
