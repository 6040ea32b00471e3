/*
 * Shows a short-lived pickup notice: an icon for health, ammo or grenades with a number beside it.
 * The notice waits Delay seconds, plays a sound, then glides from above the pickup point towards a
 * spot beside the local soldier while fading out. Update must be called once per frame and returns
 * false once two seconds have passed since Initialize, delay included. Positions are in world
 * space, and Draw converts them through the camera.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.Graphics.GUI
{
    public class PackPickupMessage
    {
        public enum PackPickupType { Health, Ammo, Grenade }
        public PackPickupType Type;
        public Vector2 Position;
        public float Delay;
        /// <summary>
        /// Vertical drift of the target point; it drops by 1.2 each Update after the delay, so the
        /// target keeps rising above the soldier.
        /// </summary>
        private float yMod;
        private float elapsed;
        private float alpha;
        /// <summary>
        /// True until Delay has passed; nothing is drawn or moved while it is set.
        /// </summary>
        private bool waiting;
        StringBuilder Message;
        SpriteFont font;
        Texture2D textureHealth;
        Rectangle srcHealth;
        Texture2D textureRound;
        Rectangle srcRound;
        Texture2D textureGrenade;
        Rectangle srcGrenade;

        public PackPickupMessage()
        {
            Message = new StringBuilder();
            font = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/MenuFont1");

            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "health", out srcHealth, out textureHealth);
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "round", out srcRound, out textureRound);
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "grenade", out srcGrenade, out textureGrenade);
        }

        /// <summary>
        /// Resets every per-message field so one instance can be reused. The start point is raised
        /// 60 units above the given position and the text is cleared before the public initializers
        /// append the number.
        /// </summary>
        private void Initialize(Vector2 position, float delay)
        {
            yMod = 0;
            alpha = 1;
            elapsed = 0;
            waiting = true;
            Delay = delay;
            Position = new Vector2(position.X, position.Y - 60);
            Message.Remove(0, Message.Length);
        }

        public void InitializeHealth(Vector2 position, int points, float delay)
        {
            Initialize(position, delay);
            Message.Append(points);
            Type = PackPickupType.Health;
        }

        public void InitializeAmmo(Vector2 position, int ammo, float delay)
        {
            Initialize(position, delay);
            Message.Append(ammo);
            Type = PackPickupType.Ammo;
        }

        public void InitializeGrenade(Vector2 position, int ammo, float delay)
        {
            Initialize(position, delay);
            Message.Append(ammo);
            Type = PackPickupType.Grenade;
        }

        /// <summary>
        /// The lifetime limit of 2 seconds counts the delay too, so with Delay 0.5 the notice moves
        /// for about 1.5 seconds. Movement and fading are per call, not scaled by elapsedTime.
        /// </summary>
        public bool Update(float elapsedTime)
        {
            bool isAlive = true;
            elapsed += elapsedTime;

            if (waiting)
            {
                if (elapsed > Delay)
                {
                    waiting = false;
                    // Grenade pickups share the ammo sound; only health has its own cue.
                    if (Type == PackPickupType.Health)
                        GlobalShare.AudioEngine.PlayCue(SoundEffects.HUD_Bonus_Health);
                    else
                        GlobalShare.AudioEngine.PlayCue(SoundEffects.HUD_Bonus_Ammo);
                }
            }
            else
            {
                yMod -= 1.2f;
                // The target is 25 units to the right of the soldier when it faces right,
                // otherwise 95 to the left, which leaves room for the icon and text drawn to the
                // right of Position.
                float xMod = (GlobalShare.LocalPlayer.Soldier.FacingDirection == Gameplay.Soldier.Facing.Right) ? 25 : -95;
                Vector2 subTarget = new Vector2(GlobalShare.LocalPlayer.Soldier.Position.X + xMod, GlobalShare.LocalPlayer.Soldier.Position.Y + yMod);

                float distance = Vector2.Distance(subTarget, Position);
                float speed = 12;
                // Each step covers up to 12 units, capped at the remaining distance so the notice
                // stops on the target instead of passing it.
                if (distance < speed)
                {
                    speed = distance;
                }

                Vector2 dir = Vector2.Normalize(subTarget - Position) * speed;
                Position += dir;
                // Opacity falls 0.01 per Update, so it would take 100 updates to reach zero, far
                // more than the frames in two seconds at typical rates.
                alpha -= .01f;
            }

            if (elapsed >= 2) isAlive = false;

            return isAlive;
        }

        public void Draw(SpriteBatch sb)
        {
            // Each type uses its own icon, tint, scale and text offset; the number is placed using
            // the icon's source width so it sits just right of the icon.
            if (!waiting)
            {
                if (Type == PackPickupType.Health)
                {                    
                    sb.Draw(textureHealth, GlobalShare.Camera.WorldToScreen(Position), srcHealth, Color.Red * alpha, 0, Vector2.Zero, .9f, SpriteEffects.None, 1);
                    sb.DrawString(font, Message, GlobalShare.Camera.WorldToScreen(new Vector2(Position.X + srcHealth.Width, Position.Y - 6)), Color.White * alpha, 0, Vector2.Zero, .5f, SpriteEffects.None, 1);
                }
                else if (Type == PackPickupType.Ammo)
                {
                    sb.Draw(textureRound, GlobalShare.Camera.WorldToScreen(new Vector2(Position.X + 4, Position.Y + 4)), srcRound, Color.Gold * alpha, 0, Vector2.Zero, .4f, SpriteEffects.None, 1);
                    sb.DrawString(font, Message, GlobalShare.Camera.WorldToScreen(new Vector2(Position.X + srcRound.Width * .5f, Position.Y - 10)), Color.White * alpha, 0, Vector2.Zero, .5f, SpriteEffects.None, 1);
                }
                else
                {
                    sb.Draw(textureGrenade, GlobalShare.Camera.WorldToScreen(Position), srcGrenade, Color.DarkGreen * alpha, 0, Vector2.Zero, .4f, SpriteEffects.None, 1);
                    sb.DrawString(font, Message, GlobalShare.Camera.WorldToScreen(new Vector2(Position.X + srcGrenade.Width * .5f, Position.Y - 10)), Color.White * alpha, 0, Vector2.Zero, .5f, SpriteEffects.None, 1);
                }
            }
        }
    }
}
