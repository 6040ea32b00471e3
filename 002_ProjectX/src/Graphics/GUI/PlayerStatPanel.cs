/*
 * Draws a full-width stats screen for one player plus a smaller summary card. The constructor
 * loads textures and, when the controlling player's privileges allow profile viewing, the gamer
 * picture. The caller must then set Player and call Initialize, which turns Player.MatchStats into
 * display strings once. Draw lays those strings out at fixed pixel positions in two columns and
 * again on the card. Stats changed after Initialize therefore don't show, except the win, loss and
 * abandon counts, which Draw reads live.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectX.ScreenManagment;
using Microsoft.Xna.Framework.GamerServices;


namespace ProjectX.Graphics.GUI
{
    public class PlayerStatPanel
    {
        /// <summary>
        /// Must be set before Initialize or Draw, both of which read it without a null check.
        /// </summary>
        public PlayerData Player;
        Texture2D blackBar;
        private ScreenManager screenManager;

        /// <summary>
        /// Draw does nothing while false; Initialize sets it true.
        /// </summary>
        public bool Visible;

        /// <summary>
        /// Background sprite of the summary card, placed at (810, 103).
        /// </summary>
        Discord.Graphics.SpriteBox card;

        /// <summary>
        /// Stays null when profile viewing is blocked, and Draw then skips the picture.
        /// </summary>
        Texture2D profilePic;

        /// <summary>
        /// Built by Initialize so Draw need not rebuild these strings each frame.
        /// </summary>
        string level, exp, expToNextLevel, favoriteClass;
        string timePlayed, kills, deaths, kdratio, suicides;
        string shotsFired, accuracy, flagCaptures, baseDefenses, packsCollected;

        public PlayerStatPanel(ScreenManager screenManager)
        {
            this.screenManager = screenManager;
            blackBar = GlobalShare.SharedContent.Load<Texture2D>("Textures/HUD/blackBar1");

            card = new Discord.Graphics.SpriteBox(
                Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "endResultsBack"),
                new Vector2(810, 103), 300);

           // Indexes the signed-in gamers by GlobalShare.ControllingPlayer and dereferences the
           // result directly, so a gamer must be signed in on that index.
           if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[GlobalShare.ControllingPlayer].Privileges.AllowProfileViewing != GamerPrivilegeSetting.Blocked)
            {
                GamerProfile profile = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[GlobalShare.ControllingPlayer].GetProfile();
            
                //Note: Profiles are cached, and useless for the State object, so we need to create are own texture
                 profilePic = Microsoft.Xna.Framework.Graphics.Texture2D.FromStream(GlobalShare.GraphicsDevice, profile.GetGamerPicture());
            }
        }

        /// <summary>
        /// Formats each stat once into a labelled string; call again after MatchStats changes to
        /// refresh them.
        /// </summary>
        public void Initialize()
        {
            Visible = true;

            level = "Rank " + Player.MatchStats.Level.ToString();
            exp = Player.MatchStats.XP.ToString() + "XP";
            expToNextLevel = "Next Rank in " + Player.MatchStats.XPTilNextLevel.ToString() + "XP";

            favoriteClass = "Favorite Class: " + Player.MatchStats.FavoriteClass.ToString();

            // TimeTotal is divided by 60 before being split into hours, minutes and seconds.
            // Example: 450000 gives 7500, so 2 hours with 300 left, then 5 minutes and 0 seconds,
            // shown as 02:05:00.
            ulong time = Player.MatchStats.TimeTotal / 60;
            long hours = (long)(time / 3600);
            time = time % 3600;
            long minutes = (long)(time / 60);
            long seconds = (long)(time % 60);

            // The "00" format pads to two digits but doesn't cap, so 123 hours print as 123.
            timePlayed = "Time Played: " + hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");

            kills = "Kills: " + Player.MatchStats.Kills.ToString();
            deaths = "Deaths: " + Player.MatchStats.Deaths.ToString();
            suicides = "Suicides: " + Player.MatchStats.Suicides.ToString();
            kdratio = "K/D Ratio: " + Player.MatchStats.KillDeathRatio.ToString();
            accuracy = "Accuracy: " + Player.MatchStats.Accuracy.ToString();
            shotsFired = "Shots Fired: " + Player.MatchStats.ShotsFired.ToString();

            flagCaptures = "Flags Captured: " + Player.MatchStats.FlagsCaptured.ToString();
            baseDefenses = "Bases Defended: " + Player.MatchStats.BasesDefended.ToString();

            packsCollected = "Packs Collected: " + Player.MatchStats.PacksCollected.ToString();
        }

        /// <summary>
        /// The left column starts at x 200 and the right at x 550, both with 20-pixel rows at half
        /// font scale; card text sits at x 843 at 0.4 scale.
        /// </summary>
        public void Draw(SpriteBatch sb, float elapsedTime)
        {
            if (!Visible) return;

            // The translucent backdrop spans y 138 to 580, starting at Y - 42 with height 442; it
            // begins at x -1 and is 1282 wide, one pixel past each side of the 1280-wide
            // rectangles.
            float Y = 180;
            GraphicUtil.DrawRectangle(sb, new Rectangle(-1, (int)Y - 42, 1282, 442), new Color(0,0,0,0.4f));
            GraphicUtil.RectangleDrawer.Draw(sb, new Rectangle(0, (int)Y - 42, 1280, 442), Color.Black);

            // Y moves to 541, so the bottom bar covers y 541 to 581 and overlaps the backdrop's
            // last rows.
            Y += 361;
            GraphicUtil.DrawRectangle(sb,new Rectangle(0, (int)Y, 1280, 40), new Color(0,0,0,0.9f));
            GraphicUtil.RectangleDrawer.Draw(sb, new Rectangle(0, (int)Y, 1280, 40), new Color(0,0,0,0.8f));

            // Text layout restarts at y 140, where the gamertag is drawn at full scale.
            Y = 140;
            float X = 200;

            float s = 20;

            

            sb.DrawString(screenManager.Font, Player.GamerTag, new Vector2(X, Y), Color.White);
            // The gamertag row takes 50 pixels, so level lands at 190, then XP at 210 and next
            // rank at 230.
            Y += s + 10;
            Y += s;

            sb.DrawString(screenManager.Font, level, new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            Y += s;
            sb.DrawString(screenManager.Font, exp, new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            Y += s;
            sb.DrawString(screenManager.Font, expToNextLevel, new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

            // Gaps of 40 and then 50 separate the groups: time at 270, class at 290, then kills at
            // 340 through the K/D ratio at 400.
            Y += s + 20;

            sb.DrawString(screenManager.Font, timePlayed, new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            Y += s;
            sb.DrawString(screenManager.Font, favoriteClass, new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            Y += s + 30;

            sb.DrawString(screenManager.Font, kills, new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            Y += s;
            sb.DrawString(screenManager.Font, deaths, new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            Y += s;
            sb.DrawString(screenManager.Font, suicides, new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            Y += s;
            sb.DrawString(screenManager.Font, kdratio, new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            // The second column restarts at y 200: shots 200, accuracy 220, then flags 270, bases
            // 290, packs 310, wins 330, losses 350 and abandons 370.
            X += 350;
            Y = 200;
            sb.DrawString(screenManager.Font, shotsFired, new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            Y += s;
            sb.DrawString(screenManager.Font, accuracy, new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

            Y += s + 30;

            sb.DrawString(screenManager.Font, flagCaptures, new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            Y += s;
            sb.DrawString(screenManager.Font, baseDefenses, new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            
            Y += s;
            sb.DrawString(screenManager.Font, packsCollected, new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

            Y += s;

            // These counts are concatenated on every draw from the live MatchStats rather than
            // cached by Initialize.
            sb.DrawString(screenManager.Font, "Win: " + Player.MatchStats.MatchesWon.ToString(), new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            Y += s;
            sb.DrawString(screenManager.Font, "Losses: " + Player.MatchStats.MatchesLost.ToString(), new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            Y += s;
            sb.DrawString(screenManager.Font, "Abandons: " + Player.MatchStats.MatchesAbandoned.ToString(), new Vector2(X, Y), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);


            // The card is drawn after the columns, and its text then goes at fixed coordinates
            // inside it.
            card.Draw(sb);
            //endscore
            int cardX = 843;
            sb.DrawString(screenManager.Font, Player.GamerTag, new Vector2(900, 160), Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            // The picture is drawn at its own size, left of the level text at (905, 196).
            if (profilePic != null)
                sb.Draw(profilePic, new Vector2(cardX, 180), Color.White);
            sb.DrawString(screenManager.Font, level, new Vector2(905, 196), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

            sb.DrawString(screenManager.Font, timePlayed, new Vector2(cardX, 250), Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
            sb.DrawString(screenManager.Font, favoriteClass, new Vector2(cardX, 270), Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
            sb.DrawString(screenManager.Font, kills, new Vector2(cardX, 300), Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
            sb.DrawString(screenManager.Font, deaths, new Vector2(cardX, 320), Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
            sb.DrawString(screenManager.Font, kdratio, new Vector2(cardX, 340), Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
            sb.DrawString(screenManager.Font, accuracy, new Vector2(cardX, 360), Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
            sb.DrawString(screenManager.Font, flagCaptures, new Vector2(cardX, 380), Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
            // Wins, losses and abandons share one line, again read live.
            sb.DrawString(screenManager.Font, "Win/Lose/Abandon: " + Player.MatchStats.MatchesWon.ToString() + "/" +
                Player.MatchStats.MatchesLost.ToString() + "/" + Player.MatchStats.MatchesAbandoned.ToString(), new Vector2(cardX, 400), Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);

            // Sits 40 pixels below the match line instead of the usual 20.
            sb.DrawString(screenManager.Font, exp, new Vector2(cardX, 440), Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);

        }
    }
}
