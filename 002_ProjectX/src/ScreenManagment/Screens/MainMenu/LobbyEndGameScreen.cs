/*
 * Shows the end-of-game results board. LoadPlayers must run before Draw. It reads the game and
 * world type from a World and fills one list for deathmatch, or green and red lists for team
 * modes, with ScoreInfo rows built from PlayerData. It then sorts each list by score in ascending
 * order. Rows come from the AI manager's soldiers in single player, and from network gamers' tags
 * otherwise. Draw, while Visible, paints a background box and then either one board or two team
 * boards. DrawBoard walks each list from its end, so the highest scores appear at the top.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Discord;
using Discord.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using ProjectX.Gameplay;
using ProjectX.Gameplay.Soldier;

namespace ProjectX.ScreenManagment.Screens.MainMenu
{
    public class LobbyEndGameScreen
    {
        protected readonly Texture2D BottomGradient;
        internal const string CaptureTheFlagGameType = "Capture the Flag";
        internal const string DeathmatchGameType = "Deathmatch";
        private readonly Vector2 DeathsOrigin;
        private readonly Vector2 KillsOrigin;
        internal const string TeamDeathmatchGameType = "Team Deathmatch";

        private const string deathString = "Deaths";

        protected readonly SpriteFont font;
        protected const string killsString = "Kills";
        protected const string playerString = "Player";

        protected readonly SpriteFont smallFont;

        protected Vector2 FontOrigin;

        public Sprite GreenTeamLogoSmall;

        public Sprite RedTeamLogoSmall;

        internal readonly float gameTypeScale = 1f;

        internal string StringGameType;

        internal StringBuilder StringBuilder1 = new StringBuilder();

        private SpriteBox spriteBox;

        internal float gameTypeX;

        protected int screenWidth;

        private List<ScoreInfo> sortedGreenPlayers;

        private List<ScoreInfo> sortedRedPlayers;

        public LobbyEndGameScreen()
        {
            Visible = false;
            font = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/MenuFont1");
            smallFont = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/bank27");
            spriteBox = new SpriteBox(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "endResultsBack"), new Vector2(210, 103), 837);
            // Negative spacing pulls the small font's letters closer together, and this applies
            // wherever that shared font is used.
            smallFont.Spacing = -10;
            screenWidth = GlobalShare.NativeResolution.X;
            // FontOrigin is half the measured size of "0" in the menu font, and its Y sets the
            // header offset and the row step in DrawBoard.
            FontOrigin = font.MeasureString("0")*.5f;
            RedTeamLogoSmall = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "redLogoSmall");
            GreenTeamLogoSmall = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "greenLogoSmall");
            // Only the X half is kept for both headers, so they centre horizontally on their
            // anchor but align at the top.
            KillsOrigin = font.MeasureString(killsString)*0.5f;
            KillsOrigin.Y = 0;
            DeathsOrigin = font.MeasureString(deathString)*0.5f;
            DeathsOrigin.Y = 0;
        }

        public bool Visible { get; set; }

        public GameType gameType = GameType.Deathmatch;
        public WorldType worldType = WorldType.SinglePlayer;

        public bool IsLoaded = false;

        /// <summary>
        /// Draws one board at basePosition: a team logo for Red or Green, a header row, then one
        /// row per entry with name, kills and deaths. It moves basePosition.Y down to just below
        /// the last row.
        /// </summary>
        protected void DrawBoard(SpriteBatch sb, List<ScoreInfo> list, Team team, ref Vector2 basePosition)
        {
            // Column anchors sit 53, 500 and 620 pixels right of the board's left edge for name,
            // kills and deaths.
            var tOff = new Vector2(basePosition.X + 53, basePosition.Y + FontOrigin.Y/2);
            var kOff = new Vector2(basePosition.X + 500, basePosition.Y + FontOrigin.Y/2);
            var dOff = new Vector2(basePosition.X + 620, kOff.Y);
            var lOff = new Vector2(basePosition.X + 20, basePosition.Y + 30);
            Color color;
            var darkBlue = new Color(0, 0, 0);
            Vector2 off;
            Rectangle src;
            // Team boards get a logo and a translucent team colour for the row backgrounds, while
            // Team.None gets no logo and a fainter steel blue.
            if (team == Team.Red)
            {
                color = ColorScheme.RedTeamColor;
                Vector2 p = lOff;
                p.X += 25;
                p.Y += 15;
                RedTeamLogoSmall.Draw(sb, p);
                color.A = 120;
            }
            else if (team == Team.Green)
            {
                color = ColorScheme.GreenTeamColor;
                Vector2 p = lOff;
                p.X += 25;
                p.Y += 15;
                GreenTeamLogoSmall.Draw(sb, p);
                color.A = 120;
            }
            else
            {
                color = Color.SteelBlue;
                color.A = 80;
            }
            off = new Vector2(0, 15);

            // In deathmatch the first header reads "Player", and in team modes it shows the team's
            // current score from RulesEngine instead.
            if (gameType == GameType.Deathmatch)
            {
                sb.DrawString(smallFont, playerString, new Vector2(tOff.X + 15, tOff.Y + off.Y - 9), darkBlue, 0f,
                    Vector2.Zero,
                    1f,
                    SpriteEffects.None, 1f);
            }
            else
            {
                // The builder is a shared field, so it is emptied before each use, or scores would
                // pile up across frames and boards.
                StringBuilder1.Remove(0, StringBuilder1.Length);

                Utility.AppendWithoutGarbage(StringBuilder1, RulesEngine.GetScore(team));
                sb.DrawString(font, StringBuilder1, new Vector2(tOff.X + 15, tOff.Y + off.Y - 15), darkBlue, 0f,
                    Vector2.Zero,
                    .78f,
                    SpriteEffects.None, 1f);
            }
            sb.DrawString(smallFont, killsString, new Vector2(kOff.X + 50, kOff.Y + off.Y - 9), darkBlue, 0f,
                KillsOrigin,
                1f,
                SpriteEffects.None, 1f);

            sb.DrawString(smallFont, deathString, new Vector2(dOff.X + 84, dOff.Y + off.Y - 9), darkBlue, 0f,
                DeathsOrigin,
                1f,
                SpriteEffects.None, 1f);
            

            // Rows start 40 pixels below the header, with names moved 18 pixels right to leave
            // room for the rank badge.
            tOff.X += 18;
            tOff.Y += 40;
            kOff.Y += 40;
            dOff.Y += 40;
            off.Y =  3;
            src = new Rectangle((int)basePosition.X + 19, (int)kOff.Y + 2, 742, 162);

            if (GlobalShare.world.GameType == GameType.Deathmatch) src.Height += 162;

            // The lists are sorted in ascending order, so walking from the end puts the highest
            // score at the top.
            for (int i = list.Count - 1; i > -1; i--)
            {
                // Each row background is 836 pixels wide, starting 10 pixels left of the board
                // edge.
                Rectangle bg = new Rectangle((int)basePosition.X - 10, (int)kOff.Y + 8, 836, 30);
                GraphicUtil.DrawRectangle(sb, bg, color);
                Color c = new Color(217, 217, 217);
                if (list[i].IsLocal) c = Color.Orange;
                // A rank of -1 means no rank badge, and in single player only the local soldier
                // gets a real rank.
                if (list[i].Rank >= 0)
                {
                    GraphicUtil.DrawRank(sb, new Vector2(tOff.X - 54, tOff.Y + 20), list[i].Rank);
                    GraphicUtil.Buttonbuilder.Clear();
                    Utility.AppendWithoutGarbage(GraphicUtil.Buttonbuilder, list[i].Rank);
                    Color rankColor = new Color(.8f, .8f, .8f, 1);
                    sb.DrawString(font, GraphicUtil.Buttonbuilder, new Vector2(tOff.X - 43, tOff.Y + 5), rankColor, 0,
                        Vector2.Zero, .45f, SpriteEffects.None, 1f);
                }
                sb.DrawString(font, list[i].Name, tOff, c, 0f, Vector2.Zero, .6f, SpriteEffects.None, 1f);

                sb.DrawString(font, list[i].StringKills, kOff + off, c, 0f, Vector2.Zero, .5f, SpriteEffects.None, 1f);

                sb.DrawString(font, list[i].StringDeath, dOff + off, c, 0f, Vector2.Zero, .5f, SpriteEffects.None, 1f);

                // Rows are half a "0" height plus 2 pixels apart, so a 40-pixel-high "0" gives a
                // 22-pixel step.
                tOff.Y += FontOrigin.Y + 2;
                kOff.Y += FontOrigin.Y + 2;
                dOff.Y += FontOrigin.Y + 2;
            }
            // The position is passed by reference, so the caller learns where this board ended.
            basePosition.Y = tOff.Y;
        }


        /// <summary>
        /// In deathmatch every player sits in the green list, which is drawn here with neutral
        /// Team.None colouring.
        /// </summary>
        public virtual void DrawSingleBoard(SpriteBatch sb, Rectangle bar)
        {
            // The title sits 67 pixels above the bar, at the X worked out in LoadPlayers.
            sb.DrawString(font, StringGameType, new Vector2(gameTypeX, bar.Y - 67), Color.White, 0f, Vector2.Zero,
                gameTypeScale,
                SpriteEffects.None, 1f);

            // Players
            var sbOff = new Vector2(screenWidth/2 - 398, 150);
            DrawBoard(sb, sortedGreenPlayers, Team.None, ref sbOff);
        }


        public void DrawTeamBoard(SpriteBatch sb, Rectangle bar)
        {
            sb.DrawString(font, StringGameType, new Vector2(gameTypeX, bar.Y - 67), Color.White, 0f, Vector2.Zero,
                gameTypeScale,
                SpriteEffects.None, 1f);

            // The red board's position is fixed 192 pixels below the green one, whichever team
            // wins.
            var greenOff = new Vector2(screenWidth/2 - 398, 140);

            var redOff = new Vector2(screenWidth/2 - 398, 140 + 192);

            // decide winner, default - Green loses
            int greenPoints = RulesEngine.GetScore(Team.Green);
            int redPoints = RulesEngine.GetScore(Team.Red);

            // Only the draw order changes: the team with more points is drawn second, and on a tie
            // red is drawn last.
            if (greenPoints > redPoints)
            {
                DrawBoard(sb, sortedRedPlayers, Team.Red, ref redOff);
                DrawBoard(sb, sortedGreenPlayers, Team.Green, ref greenOff);
            }
            else
            {
                DrawBoard(sb, sortedGreenPlayers, Team.Green, ref greenOff);
                DrawBoard(sb, sortedRedPlayers, Team.Red, ref redOff);
            }
        }

        /// <summary>
        /// Sets IsLoaded and rebuilds the lists from the current world. Call it again for each
        /// finished game before drawing.
        /// </summary>
        public void LoadPlayers(World world)
        {
            IsLoaded = true;
            worldType = world.WorldType;
            gameType = world.GameType;

            // Game types not listed here leave StringGameType with its previous value.
            switch (gameType)
            {
                case GameType.Deathmatch:
                    StringGameType = DeathmatchGameType;
                    break;

                case GameType.TeamDeathmatch:
                    StringGameType = TeamDeathmatchGameType;
                    break;

                case GameType.CaptureTheFlag:
                    StringGameType = CaptureTheFlagGameType;
                    break;
            }
            // The title is centred about x = 640 and not about screenWidth, so a 300-pixel title
            // starts at x = 490.
            gameTypeX = 640 - font.MeasureString(StringGameType).X*gameTypeScale/2;

            bool teamGame = gameType != GameType.Deathmatch;
            // Existing lists are cleared and reused, and in deathmatch the red list is not reset
            // because it is never drawn.
            sortedGreenPlayers = ResetList(sortedGreenPlayers);
            if (teamGame) sortedRedPlayers = ResetList(sortedRedPlayers);

            if (worldType == WorldType.SinglePlayer)
            {
                foreach (var soldier in world.AImanager.Soldiers)
                {
                    PlayerData data = soldier.PlayerData;
                    // Team games take the score from the PlayerData's soldier and deathmatch takes
                    // it from the iterated soldier.
                    int score = teamGame ? data.Soldier.Score : soldier.Score;
                    int rank = soldier.IsLocal ? data.Rank : -1;
                    AddPlayer(CreateScoreInfo(data, soldier.IsLocal, score, rank), data, teamGame);
                }
            }
            else
            {
                foreach (NetworkGamer gamer in world.NetworkSession.AllGamers)
                {
                    var data = gamer.Tag as PlayerData;
                    // Gamers whose Tag is not PlayerData are left off the board.
                    if (data == null) continue;
                    AddPlayer(CreateScoreInfo(data, data.Soldier.IsLocal, data.Soldier.Score, data.Rank), data, teamGame);
                }
            }

            SortPlayers();
        }

        private static List<ScoreInfo> ResetList(List<ScoreInfo> list)
        {
            if (list == null) return new List<ScoreInfo>();
            list.Clear();
            return list;
        }

        private static ScoreInfo CreateScoreInfo(PlayerData data, bool isLocal, int score, int rank)
        {
            var info = new ScoreInfo();
            info.Name = data.GamerTag;
            // Kills and deaths are turned into strings once here, and the kills column shows
            // ScoreText.
            info.StringKills = data.ScoreText.ToString();
            info.StringDeath = data.Deaths.ToString();
            info.IsLocal = isLocal;
            info.Score = score;
            info.Rank = rank;
            return info;
        }

        private void AddPlayer(ScoreInfo info, PlayerData data, bool teamGame)
        {
            // In team games every team other than Green goes into the red list, and in deathmatch
            // everyone lands in the green list.
            if (teamGame && data.Team != Team.Green)
                sortedRedPlayers.Add(info);
            else
                sortedGreenPlayers.Add(info);
        }

        private void SortPlayers()
        {
            if (gameType == GameType.Deathmatch)
            {
                sortedGreenPlayers.Sort(sort);
            }
            else
            {
                sortedRedPlayers.Sort(sort);
                sortedGreenPlayers.Sort(sort);
            }
        }

        /// <summary>
        /// Orders by ascending score. List.Sort is not stable, so players with equal scores may
        /// come out in any order.
        /// </summary>
        private int sort(ScoreInfo a, ScoreInfo b)
        {
            return a.Score.CompareTo(b.Score);
        }


        public virtual void Draw(SpriteBatch sb)
        {
            // The constructor starts hidden, so nothing is drawn until Visible is set.
            if (!Visible) return;

            spriteBox.Draw(sb);

            // Of the bar, only its Y is used, to place the game-type title.
            var bar = new Rectangle(0, 178, screenWidth, 38);

            // Game types not listed here draw only the background box.
            switch (gameType)
            {
                case GameType.Deathmatch:
                    DrawSingleBoard(sb, bar);
                    break;

                case GameType.TeamDeathmatch:
                case GameType.CaptureTheFlag:
                    DrawTeamBoard(sb, bar);
                    break;
            }
        }
    }
}
