/*
 * Scrolls a fixed credits list upward over a black 1280x720 background and closes the screen when
 * the player clicks or when the base menu reports a cancel or a selection. Update lowers one
 * shared vertical offset on each call and wraps it, and Draw adds that offset to every hard-coded
 * y position, so all text and divider lines move together. LoadContent has to run before Draw,
 * since Draw measures and renders every string with the font it loads. While the screen is focused
 * and uncovered, each Update also reports a watching-credits presence.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace ProjectX.ScreenManagment.Screens
{
    public class CreditsScreen : MenuScreen
    {
        /// <summary>
        /// Scroll offset added to each item's base y in Draw. It starts at 30, so the title (base
        /// 280) first appears at y=310, and it shrinks over time so the content rises.
        /// </summary>
        float yMod;
        SpriteFont font;

        private const string title = "TAKE ARMS";
        private const string createdBy = "Designed and Developed By";

        private const string discordGames = "Pixel Forge";

        private const string jamesName = "Alex Morgan";
        private const string jamesJob = "Producer/Programming";

        private const string timName = "Sam Carter";
        private const string timJob = "Lead Programmer/Animation";

        private const string creativeIG = "Studio Lumen";

        private const string jayName = "Lee Harper";
        private const string jayJob = "Graphics/Illustration";

        private const string crew = "Crew";

        private const string jimiName = "Chris Walden";
        private const string jimiJob = "Music";

        private const string eliName = "Pat Ellison";
        private const string eliJob = "Additional Design/Testing";

        private const string glitchName = "Bright QA";
        private const string glitchJob = "Testing";

        private const string solbenexName = "Vantage Art";
        private const string solbenexJob = "Concept Art/Game Logo";

        /// <summary>
        /// Draw shows the special-thanks names in a different order from these declarations
        /// (jonStJohn, neildo, casey, gudavich, mflux), so reordering them means editing Draw, not
        /// this list.
        /// </summary>
        private const string specialThanks = "Special Thanks";
        private const string jonStJohn = "Dana Fields";
        private const string casey = "Georgia Tech & Robin Hale";
        private const string mflux = "kestrel";
        private const string gudavich = "Jordan Blake";
        private const string neildo = "Taylor Reed";
        private const string thanks = "Thanks for playing!";
        private const string copyright = "(C) 2011 Pixel Forge, Inc. All rights reserved.";

        public CreditsScreen()
            : base(Vector2.Zero)
        {
            // One-second transition on and zero transition off.
            TransitionOnTime = System.TimeSpan.FromSeconds(1.0);
            TransitionOffTime = System.TimeSpan.FromSeconds(0);

            yMod = 30f;
        }

        public override void LoadContent()
        {
            // Every string comes from this one large font, scaled down in Draw by 0.2 to 0.75.
            font = GlobalShare.SharedContent.Load<SpriteFont>(@"Fonts/MenuFont72");

            base.LoadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            yMod -= 0.75f;
            if (yMod < -1909)
                yMod = 440;

            // The click counts only on the frame the left button changes from released to pressed,
            // so holding the button closes the screen once and plays the cue once.
            if (GlobalShare.InputState.CurrentMouseState.LeftButton == ButtonState.Pressed && GlobalShare.InputState.LastMouseState.LeftButton == ButtonState.Released)
            {
                this.ExitScreen();
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Cancel);
            }

            // Presence is set only while this screen is the active, visible one.
            if (!otherScreenHasFocus && !coveredByOtherScreen)
                PresenceHelper.UpdatePresence(GamerPresenceMode.WatchingCredits);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        protected override void OnCancel()
        {
            // Unlike the mouse path in Update, this path plays no cancel cue.
            ExitScreen();
        }

        protected override void OnSelectEntry(int entryIndex)
        {
            // Any selected entry closes the screen; entryIndex is not read.
            ExitScreen();
        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            // Two-column layout around the centre x=640. Job labels are right-aligned so they end
            // at 625 (x = 625 - width*small). Names start at 655, which leaves a 30-pixel gutter.
            float jobName = 655;
            float jobTitle = 625;

            float big = 0.25f;
            float small = 0.2f;

            // The black background is drawn first so all credits text lands on top of it. Centred
            // lines use x = 640 - measuredWidth*scale/2.
            GraphicUtil.DrawRectangle(spritebatch, new Rectangle(0, 0, 1280, 720), Color.Black);

            //gameName
            spritebatch.DrawString(font, title, new Vector2(640 - font.MeasureString(title).X * 0.75f / 2, 280 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, 0.75f, SpriteEffects.None, 1f);
            //createdByText
            spritebatch.DrawString(font, createdBy, new Vector2(640 - font.MeasureString(createdBy).X * 0.22f / 2, 460 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, 0.22f, SpriteEffects.None, 1f);
            //discordLarge
            spritebatch.DrawString(font, discordGames, new Vector2(640 - font.MeasureString(discordGames).X * 0.32f / 2, 490 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, 0.32f, SpriteEffects.None, 1f);
            //discord
            spritebatch.DrawString(font, discordGames, new Vector2(640 - font.MeasureString(discordGames).X * big / 2, 720 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            // Divider under the studio heading (heading at 720, divider 30 below). It spans x 520
            // to 760, centred on 640.
            GraphicUtil.RectangleDrawer.Draw(spritebatch, new Discord.RectangleF(new Vector2(520, 750 + yMod), new Vector2(240, 1)), Color.White);

            // Each job label sits 4 pixels below its name (769 vs 765) because of its smaller
            // scale. Rows in this block are 35 pixels apart.
            spritebatch.DrawString(font, jamesJob, new Vector2(jobTitle - font.MeasureString(jamesJob).X * small, 769 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, small, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, jamesName, new Vector2(jobName, 765 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, timJob, new Vector2(jobTitle - font.MeasureString(timJob).X * small, 804 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, small, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, timName, new Vector2(jobName, 800 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, creativeIG, new Vector2(640 - font.MeasureString(creativeIG).X * big / 2, 920 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            // The 180-wide divider from x=550 is centred on 640 (550 + 90). Like the other
            // dividers, it sits 30 below its heading.
            GraphicUtil.RectangleDrawer.Draw(spritebatch, new Discord.RectangleF(new Vector2(550, 950 + yMod), new Vector2(180, 1)), Color.White);
            spritebatch.DrawString(font, jayJob, new Vector2(jobTitle - font.MeasureString(jayJob).X * small, 969 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, small, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, jayName, new Vector2(jobName, 965 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            //crew
            spritebatch.DrawString(font, crew, new Vector2(640 - font.MeasureString(crew).X * big / 2, 1070 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            // The 90-wide divider from x=595 is also centred on 640 (595 + 45).
            GraphicUtil.RectangleDrawer.Draw(spritebatch, new Discord.RectangleF(new Vector2(595, 1100 + yMod), new Vector2(90, 1)), Color.White);
            spritebatch.DrawString(font, jimiJob, new Vector2(jobTitle - font.MeasureString(jimiJob).X * small, 1119 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, small, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, jimiName, new Vector2(jobName, 1115 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, eliJob, new Vector2(jobTitle - font.MeasureString(eliJob).X * small, 1154 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, small, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, eliName, new Vector2(jobName, 1150 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, glitchJob, new Vector2(jobTitle - font.MeasureString(glitchJob).X * small, 1189 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, small, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, glitchName, new Vector2(jobName, 1185 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            // This row follows the previous one by 39 pixels instead of 35. Its label again sits 4
            // pixels below its name.
            spritebatch.DrawString(font, solbenexJob, new Vector2(jobTitle - font.MeasureString(solbenexJob).X * small, 1228 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, small, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, solbenexName, new Vector2(jobName, 1224 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            //specialthanks
            spritebatch.DrawString(font, specialThanks, new Vector2(640 - font.MeasureString(specialThanks).X * big / 2, 1329 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            // Divider from x=519, 240 wide, 30 below the special-thanks heading.
            GraphicUtil.RectangleDrawer.Draw(spritebatch, new Discord.RectangleF(new Vector2(519, 1359 + yMod), new Vector2(240, 1)), Color.White);
            // Special-thanks names are each centred and spaced 39 pixels apart, from base y 1378
            // to 1534.
            spritebatch.DrawString(font, jonStJohn, new Vector2(640 - font.MeasureString(jonStJohn).X * big / 2, 1378 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, neildo, new Vector2(640 - font.MeasureString(neildo).X * big / 2, 1417 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, casey, new Vector2(640 - font.MeasureString(casey).X * big / 2, 1456 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, gudavich, new Vector2(640 - font.MeasureString(gudavich).X * big / 2, 1495 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            spritebatch.DrawString(font, mflux, new Vector2(640 - font.MeasureString(mflux).X * big / 2, 1534 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            //playing
            spritebatch.DrawString(font, thanks, new Vector2(640 - font.MeasureString(thanks).X * big / 2, 1739 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, big, SpriteEffects.None, 1f);
            //copyright
            spritebatch.DrawString(font, copyright, new Vector2(640 - font.MeasureString(copyright).X * small / 2, 1889 + yMod), new Color(217, 217, 217), 0f, Vector2.Zero, small, SpriteEffects.None, 1f);

            // The base draw runs last, so anything it renders appears over the credits.
            base.Draw(spritebatch, gameTime);
        }
    }
}
