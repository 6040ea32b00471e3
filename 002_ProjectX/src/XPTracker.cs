/*
 * Tracks the experience a player earns during one match and shows it on screen. Initialize picks
 * online or offline stats as the baseline and prepares the local player's match copies; AddXP then
 * adds experience, spawns a floating XPMessage from a pool and, on a level gain, starts a fading
 * "Rank Up!" banner with the new level. Update and Draw run each frame: Update fades the banner
 * and hands expired messages back to the pool, and Draw renders whatever is still live. Fading
 * moves in fixed steps per Update call, not by elapsed time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Discord;
using Discord.Lists;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
namespace ProjectX
{
    public class XPTracker
    {
        public PlayerData Player;
        public List<XPMessage> Messages;
        public Pool<XPMessage> MessagePool;

        /// <summary>
        /// The stats chosen in Initialize, left as the baseline for the match.
        /// </summary>
        public PlayerStats originalStats;
        String rankup = "Rank Up!";
        float rankUpScale = .5f;
        float rankScale = 2.0f; 
        SpriteFont font;
        StringBuilder rankBuilder;
        /// <summary>
        /// Banner countdown; the banner is drawn only while this is above zero.
        /// </summary>
        float rankElapsed;
        float rankUpX;
        float rankAlpha;

        NetworkSessionType sessionType;

        public XPTracker()
        {
            MessagePool = new Pool<XPMessage>(10);
            Messages = new List<XPMessage>(10);
            font = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/MenuFont1");
            // Centres the scaled "Rank Up!" text on x = 640: half of its width times rankUpScale
            // is subtracted.
            rankUpX = 640 - font.MeasureString(rankup).X * rankUpScale / 2;

            rankBuilder = new StringBuilder();
        }
        public void Initialize(PlayerData player, NetworkSessionType sessionType, bool isPrivate)
        {
            Player = player;
            this.sessionType = sessionType;
            // Only a public PlayerMatch uses OnlineStats; private matches and every other session
            // type use OfflineStats.
            if (sessionType == NetworkSessionType.PlayerMatch && !isPrivate)
                originalStats = GlobalShare.LocalPlayer.OnlineStats;
            else
                {
                    originalStats = GlobalShare.LocalPlayer.OfflineStats;
                }   
            // MatchStats and LastGoodStats are both set from CloneStats of the baseline, while
            // originalStats keeps the chosen reference.
            GlobalShare.LocalPlayer.MatchStats = GlobalShare.LocalPlayer.CloneStats(originalStats);
            GlobalShare.LocalPlayer.LastGoodStats = GlobalShare.LocalPlayer.CloneStats(originalStats);
        }
        public void AddXP(XPType type, int amount, Vector2 position)
        {
            // Messages are fetched from the pool and returned to it in Update, which avoids
            // allocating a new one for every award.
            XPMessage message = MessagePool.Fetch();
            message.Initialize(type, amount, position);
            Messages.Add(message);
            // XP is added before the level cap check, so experience keeps accumulating at level 50
            // even though the level no longer changes.
            Player.MatchStats.XP += (uint)amount;
            if (Player.MatchStats.Level == 50)
                return;
            byte lvl = (byte)PlayerStats.GetLevelForXp(Player.MatchStats.XP);
            // The level only rises; if one award skips several levels, the banner shows only the
            // final one.
            if (lvl > Player.MatchStats.Level)
            {
                Player.MatchStats.Level = lvl;
                rankBuilder.Remove(0, rankBuilder.Length);
                Utility.AppendWithoutGarbage(rankBuilder, lvl);
                // At 0.01 per Update the countdown passes below 0.5 after about 125 calls, then
                // alpha drops for about 50 more, so the banner disappears at roughly half opacity
                // after about 175 calls.
                rankElapsed = 1.75f;
                rankAlpha = 1.0f;
                GlobalShare.AudioEngine.PlayCue(SoundEffects.HUD_LevelUp);
            }
        }

        public void Update(float elapsedTime)
        {
            if (rankElapsed > 0)
            {
                rankElapsed -= .01f;
                if (rankElapsed < .5f)
                {
                    rankAlpha -= .01f;
                }
            }
            // Walks backwards so RemoveAt does not shift an unvisited message into the current
            // index.
            for (int i = Messages.Count - 1; i > -1; i--)
            {
                if (Messages[i].Update(elapsedTime) == false)
                {
                    MessagePool.Insert(Messages[i]);
                    Messages.RemoveAt(i);
                }
            }
        }
        public void Draw(SpriteBatch spriteBatch)
        {
            if (rankElapsed > 0)
            {
                spriteBatch.DrawString(font, rankup, new Vector2(rankUpX, 125), Color.White * rankAlpha, 0, Vector2.Zero, rankUpScale, SpriteEffects.None, 1);
                // Measured each draw because the level text changes; it is centred on x = 640 at
                // twice the font size.
                float rankX = 640 - font.MeasureString(rankBuilder).X* rankScale / 2;
                spriteBatch.DrawString(font, rankBuilder, new Vector2(rankX, 120), Color.White * rankAlpha, 0, Vector2.Zero, rankScale, SpriteEffects.None, 1);
            }
            for (int i = 0; i < Messages.Count; i++)
                Messages[i].Draw(spriteBatch);
        }
    }
    public class XPMessage
    {
        int amount;
        Vector2 position;
        float alpha;
        SpriteFont font;
        StringBuilder builder;

        static String kill = "Kill ";
        static String baseDefense = "Defense ";
        static String flagCapture = "Capture ";
        static String matchWin = "Win ";
        static String plus = "+";
        static String xp = "XP";

        public XPMessage()
        {
            // ContentManager returns its cached font, so setting Spacing here also changes that
            // font for any other code that loads it through SharedContent.
            font = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/bank27");
            font.Spacing = -10;
            builder = new StringBuilder();
        }
        public void Initialize(XPType type, int amount, Vector2 position)
        {
            this.amount = amount;
            this.position = position;
            // Shifts the spawn point 50 units right and up in world space; Draw converts it to
            // screen space through the camera.
            this.position.X += 50;
            this.position.Y -= 50;
            alpha = 1.0f;
            builder.Remove(0, builder.Length);
            // An XPType not listed adds no label, so Kill with 25 reads "Kill +25XP" and an
            // unlisted type reads just "+25XP".
            switch (type)
            {
                case XPType.Kill:
                    builder.Append(kill);
                    break;
                case XPType.BaseDefense:
                    builder.Append(baseDefense);
                    break;
                case XPType.FlagCapture:
                    builder.Append(flagCapture);
                    break;
                case XPType.MatchWin:
                    builder.Append(matchWin);
                    break;
            }
            builder.Append(plus);
            Utility.AppendWithoutGarbage(builder, amount);
            builder.Append(xp);            
        }
        public bool Update(float elapsedTime)
        {
            // Starting from 1.0, a message lives about 100 Update calls and rises about 50 units
            // before returning false, which tells XPTracker to pool it.
            alpha -= .01f;
            position.Y -= .5f;
            if (alpha <= 0)
                return false;
            return true;
        }
        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(font, builder, GlobalShare.Camera.WorldToScreen(position), Color.White * alpha, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
        }
    }
}
