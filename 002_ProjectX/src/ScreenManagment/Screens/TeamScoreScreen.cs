/*
 * Builds and draws a two-team scoreboard for a ScoreScreen. When doUpdate is set, it gathers
 * PlayerData from every network gamer and every AI unit into red and green lists, sorts each and
 * rewrites their rank, score and death text in place. DrawBoard shows green above red along with
 * game type and score limit. DrawEndResult announces the team read in InitializeEndGamePositions
 * and animates from the entry at index 0 that method adds. GetRank and ScoreTilFirst give no
 * per-player text, returning an empty string and null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Discord.Particles;
using Microsoft.Xna.Framework.Graphics;
using ProjectX.Gameplay;

namespace ProjectX.ScreenManagment.Screens
{
    public class TeamScoreSCreen : ScoreScreen
    {
        /// <summary>
        /// Returned by UpdateBoard whether or not the lists were rebuilt.
        /// </summary>
        public bool Visible { get; set; }
        List<PlayerData> sortedRedPlayers;
        List<PlayerData> sortedGreenPlayers;

        /// <summary>
        /// Set from RulesEngine in InitializeEndGamePositions; any value other than Red is shown as
        /// a green win.
        /// </summary>
        Team WinningTeam;
        public TeamScoreSCreen(World world, NetworkSession networkGamers1)
            : base(world, networkGamers1)
        {
            sortedRedPlayers = new List<PlayerData>();
            sortedGreenPlayers = new List<PlayerData>();
        }

        public override string GetRank(PlayerData data)
        {
            return string.Empty;
        }

        public override StringBuilder ScoreTilFirst(PlayerData data)
        {
            return null;
        }

        protected override bool UpdateBoard()
        {
            //Can skip updating unless we have to.
            if (doUpdate)
            {
                // A rebuild clears both lists and refills them. Contains checks keep a PlayerData
                // from being listed twice, and entries on any team other than Red or Green are
                // left out.
                sortedRedPlayers.Clear();
                sortedGreenPlayers.Clear();

                for (int i = 0; i < networkSession.AllGamers.Count; i++)
                {
                    var holder = networkSession.AllGamers[i];

                    // Each gamer's Tag is expected to hold a PlayerData, since its Team is read
                    // right away.
                    PlayerData  playerdata = holder.Tag as PlayerData;

                    if (playerdata.Team == Team.Red)
                    {
                        if(!sortedRedPlayers.Contains(playerdata))
                            sortedRedPlayers.Add(playerdata);
                    }
                    else if (playerdata.Team == Team.Green)
                    {
                        if(!sortedGreenPlayers.Contains(playerdata))
                            sortedGreenPlayers.Add(playerdata);
                    }
                }

                // AI units join the same lists through their PlayerData, so they are ranked
                // alongside networked players.
                for (int i = 0; i < GlobalShare.world.AImanager.AiUnits.Count; i++)
                {
                    if (GlobalShare.world.AImanager.AiUnits[i].PlayerData.Team == Team.Red)
                    {
                        if(!sortedRedPlayers.Contains(GlobalShare.world.AImanager.AiUnits[i].PlayerData))
                            sortedRedPlayers.Add(GlobalShare.world.AImanager.AiUnits[i].PlayerData);
                    }
                    else if (GlobalShare.world.AImanager.AiUnits[i].PlayerData.Team == Team.Green)
                    {
                        if(!sortedGreenPlayers.Contains(GlobalShare.world.AImanager.AiUnits[i].PlayerData))
                            sortedGreenPlayers.Add(GlobalShare.world.AImanager.AiUnits[i].PlayerData);
                    }
                }

                Sort(sortedRedPlayers);
                Sort(sortedGreenPlayers);
                // Later calls only report Visible until doUpdate is set again.
                doUpdate = false;
            }

            if (Visible)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sorts by PlayerData's own ordering and numbers from the end, so the last element gets
        /// rank 1: with [A, B, C], C is 1, B 2, A 3. Ranks restart at 1 for each team.
        /// </summary>
        private void Sort(List<PlayerData> list)
        {
            list.Sort();

            int rank = 1;

            //walks down the list, decrementing to show highest on top
            for (int i = list.Count-1; i > -1; i--)
            {
                // The existing StringBuilders held by each PlayerData are emptied and refilled
                // rather than replaced.
                if (0 < list[i].ScoreText.Length)
                    list[i].ScoreText.Remove(0, list[i].ScoreText.Length);

                if (0 < list[i].RankText.Length)
                    list[i].RankText.Remove(0, list[i].RankText.Length);

                if (0 < list[i].Deaths.Length)
                    list[i].Deaths.Remove(0, list[i].Deaths.Length);

                Discord.Utility.AppendWithoutGarbage(list[i].RankText, rank);
                // Rank text becomes the number followed by period, e.g. "2" then period for rank
                // 2.
                list[i].RankText.Append(period);

                Discord.Utility.AppendWithoutGarbage(list[i].ScoreText, list[i].Soldier.Score);
                Discord.Utility.AppendWithoutGarbage(list[i].Deaths, list[i].Soldier.Deaths);
                rank++;
            }
        }

        protected override void InitializeEndGamePositions()
        {
            int index = 0;
            // A single entry is added at index 0, which DrawEndResult uses for both logo and text.
            EndResultPositions.Add(
                new PositionInfo(
                Discord.Tween.Quadratic.EaseOut,
                new Vector2(200, 200),//Start
                Vector2.Zero,//End
                    20f,
                    0,
                    index,
                    .2f));

            WinningTeam = RulesEngine.GetWinningTeam();
        }

        public override void DrawBoard(bool matchOver, SpriteBatch sb, Rectangle bar)
        {
            //Draw game type bottom left
            sb.DrawString(font, StringGameType, new Vector2(gameTypeX, bar.Y - 67),
                Color.White, 0f, Vector2.Zero, gameTypeScale, SpriteEffects.None, 1f);

            sb.DrawString(font, scoreLimitString, new Vector2(scoreLimitX, bar.Y - 5),
                Color.Black, 0f, Vector2.Zero, .65f, SpriteEffects.None, 1f);

            // Both boards start 393 pixels left of centre, green at y 150 and red at y 355.
            Vector2 positionGreen = new Vector2(screenWidth / 2 - 393, 150);
            Vector2 positionRed = new Vector2(screenWidth / 2 - 393, 355);

            DrawBoard(sb, sortedGreenPlayers, Team.Green, ref positionGreen, matchOver);
            DrawBoard(sb, sortedRedPlayers, Team.Red, ref positionRed, matchOver);            
        }

        protected override void DrawEndResult(SpriteBatch sb)
        {
            Vector2 position = new Vector2(screenWidth / 2, screenHeight / 2);

            //Draw team logo, team won match text, and name of winning player
            int index = 0;
            string txt = string.Empty;

            if (WinningTeam == Team.Red)
            {
                txt = "Red Team Wins";
            }
            else
            {
                txt = "Green Team Wins";
            }

            Vector2 positiontxt = position + EndResultPositions[index].CurrentPosition;
            Color textcolor = new Color(1, 1, 1, endResultAlphaValue);

            // Logo and text grow by the same CurrentSize offset, from base scales 1 and .6.
            if (WinningTeam == Team.Red)
                RedTeamLogo.Draw(sb, positiontxt, textcolor, 0f, 1f + EndResultPositions[index].CurrentSize);
            else
                GreenTeamLogo.Draw(sb, positiontxt, textcolor, 0f, 1f + EndResultPositions[index].CurrentSize);

            float endresultScale = .6f + EndResultPositions[index].CurrentSize;
            Vector2 teamTextLength = Bigfont.MeasureString(txt);
            // Only X is halved and scaled. A 400 wide string at scale .6 shifts left by 120, while
            // Y shifts up by the full unscaled height.
            teamTextLength.X = (teamTextLength.X / 2) * endresultScale;

            // FlarPosition gets the same top-left point the text is drawn at.
            FlarPosition = positiontxt - teamTextLength;

            positiontxt -= teamTextLength;

            sb.DrawString(Bigfont, txt, positiontxt, textcolor, 0f,
                Vector2.Zero, .6f + EndResultPositions[index].CurrentSize, SpriteEffects.None, 1f);

            // Fires once the entry passes half its EndTime: the cue plays, and an
            // ExplosionScreenWidth effect is reset, activated at the screen centre and added.
            // FinishCheck stops this repeating on later frames.
            if (EndResultPositions[index].ElapsedTime > EndResultPositions[index].EndTime / 2 &&
                !EndResultPositions[index].FinishCheck)
            {
                GlobalShare.AudioEngine.PlayCue(SoundEffects.HUD_Match_Scoring);

                EndResultPositions[index].FinishCheck = true;
                ParticleEffect pfx = GlobalShare.ParticleEffectManager1.GetParticleEffect(ParticleEffectType.ExplosionScreenWidth);
                pfx.Reset();
                pfx.Active = true;
                pfx.Position = position;

                ParticleEffects.Add(pfx);
            }
            position.Y += 100f;
        }
    }
}
