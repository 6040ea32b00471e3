/*
 * Draws a lobby score card panel for one player, with grey boxes, text labels, numeric stats and
 * an XP progress bar, all placed relative to a movable base position. SetData copies a
 * PlayerData's online stats into private fields and works out the win percentage, and Draw renders
 * those fields every frame. Fading is shared state between the Visible setter and Draw. The setter
 * only marks a fade in or fade out and resets its timer, while Draw advances alpha, and it clears
 * the visible flag only after a fade out has reached zero. Numeric text goes through one reused
 * StringBuilder, which is cleared before each value.
 */
using System;
using Discord;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.ScreenManagment.Screens
{
    public class LobbyScoreCard
    {
        //String Data to be drawn
        private String _lGamerTag = "xx Player xx";
        /// <summary>
        /// Draw uses these initial stats as they stand if it runs before SetData has been called.
        /// </summary>
        private int _lXP = 3000;
        private int _llosses = 921;
        private int _lDeaths = 921;
        private int _lRank = 8;
        private int _lNextRank = 3000;
        private int _lWins = 1000;
        private int _lwinPercent = 30;
        private int _lKills = 1000;
        private int _lShotsF = 1000;
        private float _lAccuracy = 1.27f;
        private float _lKDR = 1.27f;

        /// <summary>
        /// Added to every text position and box corner in Draw, so moving the whole card only takes
        /// changing this vector. Rectangles truncate its components to int.
        /// </summary>
        public Vector2 _basePosition = new Vector2(0, 0);

        //localization stuffs
        private const string _Label1 = "RANK";
        private const string _Label11 = "ACCURACY";
        private const string _rankLabel = "NEXT RANK";
        private const string _Label8 = "SHOTS FIRED";
        private const string _Label15 = "WIN PERCENT";
        private const string _Label19 = "Score Card";

        private const string _Label5 = "KILL/ DEATH RATIO";
        private const string _Label7 = "KILLS";
        private const string _Label3 = "XP";
        private const string _Label17 = "WINS";
        private const string _Label13 = "DEATHS";
        private const string _Label2 = "LOSSES";

        /// <summary>
        /// Loaded once in the constructor. tre23 draws most labels and numbers, tre32 draws the
        /// rank label and value, and bank27 draws the title and gamer tag.
        /// </summary>
        private SpriteFont _tre32;
        private SpriteFont _tre23;
        private SpriteFont _bank27;
        /// <summary>
        /// visible means the card is on screen or fading. hide means a fade out is in progress, and
        /// visible stays true until Draw finishes it.
        /// </summary>
        private bool visible = false;
        /// <summary>
        /// Tween clock shared by fade in and fade out. The Visible setter resets it and each Draw
        /// call advances it by 0.1, so fade speed follows the draw rate rather than elapsed real
        /// time.
        /// </summary>
        private float elapsedtime = 0;
        private bool hide = false;
        /// <summary>
        /// One builder is reused for every number drawn in Draw. Each use clears it first, so
        /// values from the previous stat never leak into the next one.
        /// </summary>
        private readonly System.Text.StringBuilder stringBulder = new System.Text.StringBuilder();

        /// <summary>
        /// The getter returns the raw flag, so it still reads true while a fade out is running.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                // Compares against the effective state (shown and not hiding), so repeated sets
                // are ignored. Setting true during a fade out still gets through: visible is true,
                // hide is true, the effective state is false, so the setter cancels the hide.
                if (value == (visible && !hide))
                    return;

                if (value == false)
                {
                    // Leaves visible true so Draw keeps rendering the fade. Draw sets visible to
                    // false once alpha reaches 0.
                    hide = true;
                }
                else
                {
                    hide = false;
                    visible = value;
                }

                // Restarts the tween for whichever direction was just chosen. A reversed fade
                // therefore starts from the tween's start value, not from the current alpha.
                elapsedtime = 0;
            }
        }
        /// <summary>
        /// Multiplies the alpha of every color drawn, either 255 or 230 times alpha. It starts at
        /// 0, so a card that has never been shown draws fully transparent.
        /// </summary>
        public float alpha = 0.0f;
        /// <summary>
        /// Holds the reference passed to SetData, and SetData's other fields are read from it at
        /// that moment. Later changes to its stats are not reflected in the drawn numbers until
        /// SetData is called again.
        /// </summary>
        public PlayerData CurrentPlayerData;

        //  initialize the scoreCard
        public LobbyScoreCard(ContentManager contentManager)
        {
            //load up all of the required fonts
            _tre23 = contentManager.Load<SpriteFont>("Fonts\\tre23");
            _tre32 = contentManager.Load<SpriteFont>("Fonts\\tre32");
            _bank27 = contentManager.Load<SpriteFont>("Fonts\\bank27");
        }

        // set all of the stat values
        public void SetData(PlayerData data)
        {
            // Every stat is copied out here, so Draw never touches PlayerData and only needs the
            // fields below.
            CurrentPlayerData = data;
            // all of the non derivative data
            _lGamerTag = data.GamerTag;
            _lXP = (int)data.OnlineStats.XP;
            _llosses = (int)data.OnlineStats.MatchesLost;
            _lDeaths = (int)data.OnlineStats.Deaths;
            _lRank = data.OnlineStats.Level;
            _lNextRank = (int)data.OnlineStats.XPTilNextLevel;
            _lWins = (int)data.OnlineStats.MatchesWon;
            // Handles the zero cases before dividing. With no matches at all this gives 0, and
            // with wins but no losses it gives 100. Otherwise the float cast forces a real
            // division: 1000 wins and 921 losses give 1000 / 1921 = 0.5206, times 100 is 52.06,
            // which truncates to 52.
            if (_lWins == 0 && _llosses == 0)
                _lwinPercent = 0;
            else if (_llosses == 0)
                _lwinPercent = 100;
            else
                _lwinPercent = (int)((_lWins / (_lWins + (float)_llosses)) * 100);

            _lKills = (int)data.OnlineStats.Kills;
            _lShotsF = (int)data.OnlineStats.ShotsFired;

            //derivative data
            _lAccuracy = (float)Math.Round(data.OnlineStats.Accuracy, 2);
            _lKDR = (float)Math.Round(data.OnlineStats.KillDeathRatio, 2);
        }

        /// <summary>
        /// Advances the fade first and then draws every element with the resulting alpha. There is
        /// one early return: when hiding has driven alpha to 0 or below, it clears visible and
        /// draws nothing. When neither fade applies, alpha is left unchanged.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {

            // Fade out, eased from 1 with a change of -1. It runs only while alpha is still
            // positive.
            if (hide && alpha > 0.0f)
            {
                alpha = Discord.Tween.Cubic.EaseInOut(elapsedtime, 1, -1, 2);
                elapsedtime += 0.1f;
            }
            else if (hide && alpha <= 0.0f)
            {
                visible = false;
                return;
            }
            else if (visible && alpha < 1.0f)
            {
                // Fade in, eased from 0 with a change of 1. It stops advancing once alpha reaches
                // 1.
                alpha = Discord.Tween.Cubic.EaseInOut(elapsedtime, 0, 1, 2);
                elapsedtime += 0.1f;
            }
            #region Initialization

            Vector2 origin = Vector2.Zero;
            Color color;

            Vector2 stringScale = Vector2.Zero;
            Vector2 sizeRow1 = Vector2.Zero;
            Vector2 vpos = Vector2.Zero;
            #endregion

            #region Draw Boxes
            //bottom big box
            color = new Color(96, 96, 96, (int)(255 * alpha));
            // Box rectangles are absolute offsets from _basePosition. The four panels are drawn
            // first so that all text lands on top of them.
            Rectangle rect = new Rectangle((int)_basePosition.X + 320, (int)_basePosition.Y + 279, 757, 105);
            GraphicUtil.DrawRectangle(spriteBatch, rect, color);

            //wins box
            color = new Color(66, 64, 64, (int)(230 * alpha));
            rect = new Rectangle((int)_basePosition.X + 846, (int)_basePosition.Y + 388, 231, 144);
            GraphicUtil.DrawRectangle(spriteBatch, rect, color);

            //loss box
            color = new Color(66, 64, 64, (int)(230 * alpha));
            rect = new Rectangle((int)_basePosition.X + 608, (int)_basePosition.Y + 389, 224, 144);
            GraphicUtil.DrawRectangle(spriteBatch, rect, color);

            //kills box
            color = new Color(66, 64, 64, (int)(230 * alpha));
            rect = new Rectangle((int)_basePosition.X + 320, (int)_basePosition.Y + 389, 275, 144);
            GraphicUtil.DrawRectangle(spriteBatch, rect, color);
            #endregion

            #region Draw Text

            #region XP box
            // Centred labels use hand-set origins. DrawString places the origin point of the text
            // at vpos plus _basePosition, and scaling is applied around that point.
            origin = new Vector2(36.5f, 16.5f);
            color = new Color(37, 35, 35, (int)(255 * alpha));
            stringScale = new Vector2(1, 1);
            vpos = new Vector2(380.0f, 366.0f);
            spriteBatch.DrawString(_tre32, _Label1, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            origin = new Vector2(51.5f, 12);
            color = new Color(198, 197, 197, (int)(255 * alpha));
            stringScale = new Vector2(1, 1);
            vpos = new Vector2(909.0f, 419.0f);
            spriteBatch.DrawString(_tre23, _Label11, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            origin = new Vector2(55, 12);
            color = new Color(37, 35, 35, (int)(255 * alpha));
            stringScale = new Vector2(0.7818182f, 1.166667f);
            vpos = new Vector2(853.0f, 365.0f);
            spriteBatch.DrawString(_tre23, _rankLabel, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            // XP and NEXT RANK values use a fixed origin instead of a measured one, so longer
            // numbers grow to the right of that point.
            stringBulder.Clear();
            stringBulder.AppendWithoutGarbage(_lXP);
            origin = new Vector2(25, 12);
            color = new Color(230, 229, 229, (int)(255 * alpha));
            stringScale = new Vector2(1, 1.166667f);
            vpos = new Vector2(631.0f, 364.0f);
            spriteBatch.DrawString(_tre23, stringBulder, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);


            origin = new Vector2(61.5f, 12);
            color = new Color(154, 153, 153, (int)(255 * alpha));
            stringScale = new Vector2(0.8979592f, 0.75f);
            vpos = new Vector2(919.0f, 448.0f);
            spriteBatch.DrawString(_tre23, _Label8, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            origin = new Vector2(63.5f, 12);
            color = new Color(198, 197, 197, (int)(255 * alpha));
            stringScale = new Vector2(1, 1);
            vpos = new Vector2(688.0f, 419.0f);
            spriteBatch.DrawString(_tre23, _Label15, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);
            #endregion

            #region Progress bar
            // The bar background is filled first and then drawn again over the same rectangle with
            // a lighter color through RectangleDrawer. The blue fill is added at the very end of
            // Draw so it sits on top of both.
            color = new Color(57, 56, 56, (int)(255 * alpha));
            rect = new Rectangle((int)_basePosition.X + 338, (int)_basePosition.Y + 319, 701, 20);
            GraphicUtil.DrawRectangle(spriteBatch, rect, color);

            color = new Color(141, 142, 143, (int)(255 * alpha));
            rect = new Rectangle((int)_basePosition.X + 338, (int)_basePosition.Y + 319, 701, 20);
            GraphicUtil.RectangleDrawer.Draw(spriteBatch, rect, color);
            #endregion

            #region LOSSES box
            stringBulder.Clear();
            stringBulder.AppendWithoutGarbage(_llosses);
            // Right-aligned numbers are measured after they are built. The origin is set to the
            // full width and half the height, so the text's right edge, vertically centred, stays
            // at vpos whatever the digit count. Width scaling then shrinks it leftward from that
            // edge.
            sizeRow1 = _tre23.MeasureString(stringBulder);
            origin = new Vector2(sizeRow1.X, sizeRow1.Y / 2);
            color = new Color(242, 242, 242, (int)(255 * alpha));
            stringScale = new Vector2(0.9375f, 0.9166667f);
            vpos = new Vector2(814.0f, 472.0f);
            spriteBatch.DrawString(_tre23, stringBulder, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);
            #endregion

            #region My Score Card label
            // Title drawn in the larger bank27 font with its own scale.
            origin = new Vector2(79, 22);
            color = new Color(255, 255, 255, (int)(255 * alpha));
            stringScale = new Vector2(1.27835f, 1.272727f);
            vpos = new Vector2(412.0f, 267.0f);
            spriteBatch.DrawString(_bank27, _Label19, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            origin = new Vector2(93, 12);
            color = new Color(198, 197, 197, (int)(255 * alpha));
            stringScale = new Vector2(1, 1);
            vpos = new Vector2(430.0f, 419.0f);
            spriteBatch.DrawString(_tre23, _Label5, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            origin = new Vector2(69, 22);
            color = new Color(255, 255, 255, (int)(255 * alpha));
            stringScale = new Vector2(1, 1);
            vpos = new Vector2(403.0f, 303.0f);
            // The gamer tag uses a fixed origin rather than a measured one, so its left edge stays
            // near 403 - 69 = 334 plus the base X, and long tags extend to the right.
            spriteBatch.DrawString(_bank27, _lGamerTag, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            origin = new Vector2(24.5f, 12);
            color = new Color(154, 153, 153, (int)(255 * alpha));
            stringScale = new Vector2(0.8979592f, 0.75f);
            vpos = new Vector2(368.0f, 451.0f);
            spriteBatch.DrawString(_tre23, _Label7, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            origin = new Vector2(12, 12);
            color = new Color(37, 35, 35, (int)(255 * alpha));
            stringScale = new Vector2(1, 1.416667f);
            vpos = new Vector2(573.0f, 364.0f);
            spriteBatch.DrawString(_tre23, _Label3, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            stringBulder.Clear();
            // Deaths value, right-aligned at x 584 in the same way as losses.
            stringBulder.AppendWithoutGarbage(_lDeaths);
            sizeRow1 = _tre23.MeasureString(stringBulder);
            origin = new Vector2(sizeRow1.X, sizeRow1.Y / 2);
            color = new Color(242, 242, 242, (int)(255 * alpha));
            stringScale = new Vector2(0.9375f, 0.9166667f);
            vpos = new Vector2(584.0f, 470.0f);
            spriteBatch.DrawString(_tre23, stringBulder, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            stringBulder.Clear();
            // The value passed here was already rounded to two decimals in SetData. It is drawn in
            // red and right-aligned at the edge of the wins box.
            stringBulder.AppendWithoutGarbage(_lAccuracy, 1);
            sizeRow1 = _tre23.MeasureString(stringBulder);
            origin = new Vector2(sizeRow1.X, sizeRow1.Y / 2);
            color = new Color(219, 89, 89, (int)(255 * alpha));
            stringScale = new Vector2(1, 1);
            vpos = new Vector2(1066.0f, 418.0f);
            spriteBatch.DrawString(_tre23, stringBulder, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            stringBulder.Clear();
            // Rank is drawn in tre32 with a fixed origin and is stretched to a third wider
            // horizontally.
            stringBulder.AppendWithoutGarbage(_lRank);
            origin = new Vector2(7.5f, 16.5f);
            color = new Color(255, 255, 255, (int)(255 * alpha));
            stringScale = new Vector2(1.333333f, 1);
            vpos = new Vector2(452.0f, 366.0f);
            spriteBatch.DrawString(_tre32, stringBulder, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            stringBulder.Clear();
            // Kill/death ratio, shown in the same red as accuracy and win percent, right-aligned
            // under its label.
            stringBulder.AppendWithoutGarbage(_lKDR, 1);
            sizeRow1 = _tre23.MeasureString(stringBulder);
            origin = new Vector2(sizeRow1.X, sizeRow1.Y / 2);
            color = new Color(219, 89, 89, (int)(255 * alpha));
            stringScale = new Vector2(0.9375f, 1);
            vpos = new Vector2(586.0f, 420.0f);
            spriteBatch.DrawString(_tre23, stringBulder, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            origin = new Vector2(23, 12);
            color = new Color(154, 153, 153, (int)(255 * alpha));
            stringScale = new Vector2(0.8979592f, 0.75f);
            vpos = new Vector2(659.0f, 448.0f);
            spriteBatch.DrawString(_tre23, _Label17, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            origin = new Vector2(38.0f, 12);
            color = new Color(154, 153, 153, (int)(255 * alpha));
            stringScale = new Vector2(0.8979592f, 0.6666667f);
            vpos = new Vector2(382.0f, 474.0f);
            spriteBatch.DrawString(_tre23, _Label13, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            origin = new Vector2(35, 12);
            color = new Color(154, 153, 153, (int)(255 * alpha));
            stringScale = new Vector2(0.8979592f, 0.75f);
            vpos = new Vector2(672.0f, 472.0f);
            spriteBatch.DrawString(_tre23, _Label2, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            stringBulder.Clear();
            // Next-rank XP sits at x 933, to the right of its label at 853.
            stringBulder.AppendWithoutGarbage(_lNextRank);
            origin = new Vector2(25, 12);
            color = new Color(230, 229, 229, (int)(255 * alpha));
            stringScale = new Vector2(1, 1.166667f);
            vpos = new Vector2(933, 364);
            spriteBatch.DrawString(_tre23, stringBulder, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            stringBulder.Clear();
            stringBulder.AppendWithoutGarbage(_lWins);
            sizeRow1 = _tre23.MeasureString(stringBulder);
            origin = new Vector2(sizeRow1.X, sizeRow1.Y / 2);
            color = new Color(242, 242, 242, (int)(255 * alpha));
            stringScale = new Vector2(0.9375f, 0.9166667f);
            vpos = new Vector2(815.0f, 446.0f);
            spriteBatch.DrawString(_tre23, stringBulder, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            stringBulder.Clear();
            // The percent sign is appended before measuring, so the right alignment includes it.
            // 52 is drawn as "52%" with the % ending at vpos.
            stringBulder.AppendWithoutGarbage(_lwinPercent);
            stringBulder.Append('%');
            sizeRow1 = _tre23.MeasureString(stringBulder);
            origin = new Vector2(sizeRow1.X, sizeRow1.Y / 2);
            color = new Color(219, 89, 89, (int)(255 * alpha));
            stringScale = new Vector2(1, 1);
            vpos = new Vector2(816.0f, 418.0f);
            spriteBatch.DrawString(_tre23, stringBulder, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            stringBulder.Clear();
            // Kills and shots fired share the row at y 449, right-aligned in the kills box and the
            // wins box.
            stringBulder.AppendWithoutGarbage(_lKills);
            sizeRow1 = _tre23.MeasureString(stringBulder);
            origin = new Vector2(sizeRow1.X, sizeRow1.Y / 2);
            color = new Color(242, 242, 242, (int)(255 * alpha));
            stringScale = new Vector2(0.9375f, 0.9166667f);
            vpos = new Vector2(586.0f, 449.0f);
            spriteBatch.DrawString(_tre23, stringBulder, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);

            stringBulder.Clear();
            stringBulder.AppendWithoutGarbage(_lShotsF);
            sizeRow1 = _tre23.MeasureString(stringBulder);
            origin = new Vector2(sizeRow1.X, sizeRow1.Y / 2);
            color = new Color(242, 242, 242, (int)(255 * alpha));
            stringScale = new Vector2(0.9375f, 0.9166667f);
            vpos = new Vector2(1064.0f, 449.0f);
            spriteBatch.DrawString(_tre23, stringBulder, vpos + _basePosition, color, 0, origin, stringScale, SpriteEffects.None, 0);
            #endregion

            #region Blue progress bar
            color = new Color(64, 104, 141, (int)(255 * alpha));
            // The fill length is the share of XP already earned, out of XP plus XP still needed,
            // scaled to 698 pixels. With 3000 and 3000 that gives 0.5 × 698 = 349. The rectangle
            // starts one pixel right of the 701-wide frame so the fill sits inside it.
            float divA = _lXP + (float)_lNextRank;
            int lengthA = (int)((_lXP / divA) * 698);
            rect = new Rectangle((int)_basePosition.X + 339, (int)_basePosition.Y + 319, lengthA, 20);
            GraphicUtil.DrawRectangle(spriteBatch, rect, color);
            #endregion

            #endregion
        }
    }
}
