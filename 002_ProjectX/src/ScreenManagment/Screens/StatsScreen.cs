/*
 * Shows a player's statistics as a menu screen: panels, labels and numbers drawn with SpriteBatch,
 * an XP progress bar, a split of time across three roles, and a pie chart. SetData, InitInGame or
 * InitMainMenu chooses a PlayerStats set and calls updateData, which computes target values and
 * resets the animation clock. While the screen is uncovered, Update eases each displayed value
 * from zero to its target over one second, and Draw renders whatever the displayed fields hold
 * that frame. HandleInput exits through a mouse-clickable Back area and, when the online menu is
 * shown, swaps between online and offline stats, which restarts the count-up.
 */
#region Using Statements

using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using ProjectX.Graphics;
using Discord;
using Discord.Tween;


#endregion

namespace ProjectX.ScreenManagment.Screens
{
    #region Stat Screen's Class

    /// <summary>
    /// Manages the stat screen
    /// </summary>
    public class StatsScreen : MenuScreen
    {
        #region Graphics

        /// <summary>
        /// Fonts are assigned in LoadContent. _tre23 draws most labels and numbers, _tre32 draws
        /// the rank label and rank number, and _bank27 draws the gamer tag and the time-played
        /// heading.
        /// </summary>
        private SpriteFont _tre32;
        private SpriteFont _tre23;
        private SpriteFont _bank27;
        
        #endregion

        #region Constants

        /// <summary>
        /// Label text that Draw renders as written. Most labels are drawn with a fixed pixel
        /// origin, so that origin does not adjust if the text or font changes.
        /// </summary>
        private const string _lconstLoss = "LOSSES";
        private const string _LabelXP = "XP";
        private const string _Label10 = "AS STRIKER";
        private const string _LDeaths = "DEATHS";
        private const string _Label4 = "AS GRUNT";
        private const string _lOffline = "OFFLINE";
        private const string _lconstShots = "FIRED";
        private const string _lconstHits = "HIT";
        private const string _lOnline = "ONLINE";
        private const string _Label5 = "TIME PLAYED";
        private const string _lconstNextRank = "NEXT RANK";
        private const string _lconstRank = "RANK";
        private const string _lconstWinPerc = "WIN PERCENT";
        private const string _Label7 = "AS DESTROYER";
        private const string _lconstAccur = "ACCURACY";
        private const string _lconstPacks = "PACKS COLLECTED";
        private const string _lconstKDR = "KILL/ DEATH RATIO";
        private const string _Label2 = "KILLS";
        private const string _lconstWins = "WINS";
        private const string _lconstAbandons = "ABANDONS";
        private const string _lconstSuicides = "SUICIDES";
        private const string totalHours = "TOTAL HOURS";
        private const string _Label13 = "BASES DEFENDED";
        private const string _Label12 = "FLAGS CAPTURED";
        /// <summary>
        /// The l-prefixed percentages are the eased values Draw shows. The unprefixed ones are
        /// targets set by updateData. Destroyer takes whatever share is left after striker and
        /// grunt, so the three targets always add up to 100.
        /// </summary>
        private int lstrikerPercent;
        private int lgruntPercent;
        private int ldestroyerPercent;
        private int strikerPercent;
        private int gruntPercent;
        private int destroyerPercent;
        #endregion
        #region Fields
        /// <summary>
        /// Created and loaded in LoadContent, then repositioned and drawn at the end of every Draw.
        /// </summary>
        PieChart chart;
        /// <summary>
        /// playerData supplies the gamer tag. stats is the set that updateData copies into targets,
        /// and Draw also reads it directly for the XP bar.
        /// </summary>
        private PlayerData playerData;
        private PlayerStats stats;
        /// <summary>
        /// Seconds of uncovered Update time since the last updateData. Update feeds it into the
        /// easing, and setting it back to 0 restarts the count-up.
        /// </summary>
        private float elapsed;
        /// <summary>
        /// The _l fields are the values drawn this frame. Update moves each one from 0 toward its
        /// matching _Target field and then holds it there.
        /// </summary>
        private string _lGamerTag = "Player One";
        private float _lwinPercent = 0f;
        private float _lDeaths = 0f;
        private float _lSuicides = 0f;
        private float _lRank = 0f;
        private float _llosses = 0f;
        private float _lWins = 0f;
        private float _lAbandons = 0f;
        private float _lXP = 0f;
        private float _lNextRank = 0f;
        private float _lKills = 0f;
        private float _lBases = 0f;
        private float _lShotsF = 0f;
        private float _lHits = 0f;
        private float _lFlagC = 0f;
        private float _lPacks = 0f;
        public float _lHStricker = 0f;
        private float _lAccuracy = 0f;
        private float _lKDR = 0f;
        public float _lHDest = 0f;
        public float _lHSoldier = 0f;
        /// <summary>
        /// Unlike the other displayed values, _lHours has no target and is not eased. updateData
        /// writes it directly, so total hours shows its final value while everything else counts
        /// up.
        /// </summary>
        public float _lHours = 0f;
        /// <summary>
        /// Target values, written only by updateData and read by Update as the end point of each
        /// ease.
        /// </summary>
        private float _TargetlwinPercent = 0f;
        private float _TargetlDeaths = 0f;
        private float _TargetSuicides = 0f;
        private float _TargetlRank = 0f;
        private float _Targetllosses = 0f;
        private float _TargetlWins = 0f;
        private float _TargetAbandons = 0f;
        private float _TargetlXP = 0f;
        private float _TargetlNextRank = 0f;
        private float _TargetlKills = 0f;
        private float _TargetlBases = 0f;
        private float _TargetlShotsF = 0f;
        private float _TargetHits = 0f;
        private float _TargetlFlagC = 0f;
        private float _TargetlPacks = 0f;
        private float _TargetlAccuracy = 0f;
        private float _TargetlKDR = 0f;
        private float _TargetlHStricker = 0f;
        private float _TargetlHDest = 0f;
        private float _TargetlHSoldier = 0f;
        /// <summary>
        /// Offsets most panels and text in Draw. The Back hit area, the Back button drawing and the
        /// chart's Y position use fixed coordinates and ignore this offset.
        /// </summary>
        public Vector2 _basePosition = Vector2.Zero;
        /// <summary>
        /// ShowOnlineMenu controls whether the online/offline tabs are drawn and whether left/right
        /// input switches stats. ShowBar controls only the drawing of the bottom bar and Back
        /// button; the mouse hit test in HandleInput runs either way.
        /// </summary>
        public bool ShowOnlineMenu = true;
        public bool ShowBar = true;
        readonly string BackString = "Back";

        /// <summary>
        /// Scratch values that Draw overwrites before each use. The StringBuilder is cleared and
        /// refilled for every number, so the same builder is reused every frame.
        /// </summary>
        Vector2 origin = Vector2.Zero;
        Vector2 size = Vector2.Zero;
        Vector2 fontsize = Vector2.Zero;
        Vector2 tposition = Vector2.Zero;        
        StringBuilder stringBulder = new StringBuilder();
               
        /// <summary>
        /// Whether the mouse was inside the Back area on the previous HandleInput. It is compared
        /// with the current test to detect entering or leaving, and Draw uses it to colour Back
        /// red.
        /// </summary>
        bool overBack;
        
        /// <summary>
        /// Also scratch state for Draw. alpha is recomputed from TransitionAlpha at the start of
        /// each Draw.
        /// </summary>
        Color color;
        Rectangle rectangle;
        float alpha;
        #endregion

        #region Initialization
        /// <summary>
        /// Constructs a new Stat screen
        /// </summary>
        public StatsScreen()
            : base(Vector2.Zero)
        {
            // Fades in over one second. The zero off time means ExitScreen removes the screen
            // without a fade-out.
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.0);
            // Accept is not used here, so its sound is turned off.
            PlayAcceptSound = false;
        }

        /// <summary>
        /// Load the graphics content for the screen
        /// </summary>
        public override void LoadContent()
        {
            // The font loaded from "Fonts/bank20" is stored in _tre23, and the next loads follow
            // the same pattern. Spacing is set on the loaded font object itself, so any other code
            // holding the same instance also sees the change.
            _tre23 = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/bank20");
            _tre23.Spacing = 1f;
            _tre32 = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/bank32");
            _tre32.Spacing = 1f;
            _bank27 = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/bank27");
            _bank27.Spacing = -10f;
            // The chart is given this screen as a constructor argument and loads its own content
            // from the shared content source.
            chart = new PieChart(GlobalShare.Game, this);
            chart.LoadContent(GlobalShare.SharedContent);
            // Placeholder position only; Draw sets the position again every frame using
            // _basePosition.X.
            chart.position = new Vector2(382, 477);
            base.LoadContent();
        }
        /// <summary>
        /// Sets the internal data for the stat screen
        /// </summary>
        /// <param name="data">Data for the stat screen</param>
        /// <param name="type">Network Session Type</param>
        /// <param name="isprivate">Is it a private session?</param>
        public void SetData(PlayerData data, NetworkSessionType type, bool isprivate)
        {
            playerData = data;
            // Online stats are used only for a non-private PlayerMatch session; every other
            // combination shows offline stats. The OnlineStats tab flag is not changed here.
            if (type == NetworkSessionType.PlayerMatch && !isprivate)
                stats = data.OnlineStats;
            else
                stats = data.OfflineStats;

            // Recomputes every target and resets elapsed, so the values count up again from zero.
            updateData();
        }
        /// <summary>
        /// Sets the internal data for the stats screen, to display local players
        /// session progress
        /// </summary>
        internal void InitInGame()
        {            
            // Shows the local player's current match figures instead of the online or offline
            // totals.
            playerData = GlobalShare.LocalPlayer;
            stats = playerData.MatchStats;
            updateData();
        }
        /// <summary>
        /// Sets the internal data for the stats screen, to display local players main stats
        /// </summary>
        internal void InitMainMenu()
        {
            // These writes go through GlobalShare.StatScreen, not this instance. The later
            // assignments win: OnlineStats and ShowOnlineMenu end up false and stats ends up as
            // OfflineStats, so offline stats are shown without the tab menu.
            GlobalShare.StatScreen.ShowOnlineMenu = true;
            GlobalShare.StatScreen.ShowBar = true;
            GlobalShare.StatScreen._basePosition = Vector2.Zero;
            GlobalShare.StatScreen.OnlineStats = true;
            playerData = GlobalShare.LocalPlayer;
            stats = playerData.OnlineStats;
            GlobalShare.StatScreen.OnlineStats = false;
            GlobalShare.StatScreen.ShowOnlineMenu = false;
            stats = playerData.OfflineStats;            
            updateData();
        }
        // set up stats
        private void updateData()
        {
            // Restarts the one-second ease in Update.
            elapsed = 0f;
            _lGamerTag = playerData.GamerTag;
            // Counters are copied into float targets so Update can ease them and Draw can truncate
            // them back to int.
            _TargetlXP = stats.XP;
            _Targetllosses = stats.MatchesLost;
            _TargetlDeaths = stats.Deaths;
            _TargetSuicides = stats.Suicides;
            _TargetlRank = stats.Level;
            _TargetlNextRank = stats.XPTilNextLevel;
            _TargetlWins = stats.MatchesWon;
            _TargetAbandons = stats.MatchesAbandoned;

            // Zero wins and zero losses gives 0%. No losses and no abandons, with at least one
            // win, gives 100%. Otherwise abandons count as played matches: 3 wins, 1 loss and 0
            // abandons gives 3 / 4 * 100 = 75.
            if (_TargetlWins == 0 && _Targetllosses == 0)
                _TargetlwinPercent = 0;
            else if (_Targetllosses == 0 && _TargetAbandons == 0)
                _TargetlwinPercent = 100;
            else
                _TargetlwinPercent = (_TargetlWins / (_Targetllosses + _TargetlWins + _TargetAbandons)) * 100;

            _TargetlKills = stats.Kills;
            _TargetlShotsF = stats.ShotsFired;
            // Body hits and head hits are added together into one HIT figure.
            _TargetHits = stats.ShotsHitBody + stats.ShotsHitHead;
            // Scaled by 100 for display as a percentage, so an accuracy of 0.42 becomes 42.
            _TargetlAccuracy = stats.Accuracy * 100;
            // Rounded to two decimals before easing. Draw then formats the eased value with the
            // argument 1.
            _TargetlKDR = (float)Math.Round(stats.KillDeathRatio, 2);
            _TargetlPacks = stats.PacksCollected;
            _TargetlBases = stats.BasesDefended;
            _TargetlFlagC = stats.FlagsCaptured;

            // Each role's time is divided by 60 and then by 3600. For example, TimeGrunt = 216000
            // gives sec1 = 3600 and ag = 1.0. The three role results and the total are each
            // rounded to four decimals.
            float sec1 = stats.TimeGrunt / 60f;
            float sec2 = stats.TimeStriker / 60f;
            float sec3 = stats.TimeDestroyer / 60f;
            float seconds = sec1 + sec2 + sec3;
            float h = (float)Math.Round(seconds / 3600, 4);
            float ts = (float)Math.Round(sec2 / 3600, 4);
            float td = (float)Math.Round(sec3 / 3600, 4);
            float ag = (float)Math.Round(sec1 / 3600, 4);
            // Written directly and not eased, so it is already final on the first Draw.
            _lHours = h;
            _TargetlHSoldier = ag;
            _TargetlHStricker = ts;
            _TargetlHDest = td;

            // Each share is truncated to an int, and destroyer takes the remainder. With 0.5 h
            // grunt, 0.3 h striker and 0.2 h destroyer out of 1.0 h, striker = 30, grunt = 50 and
            // destroyer = 100 - 30 - 50 = 20. Any loss from truncation is added to destroyer. When
            // _lHours is 0, Draw shows 0% instead of these values.
            int destroyer = 100;
            int striker = (int)((_TargetlHStricker / _lHours) * 100);
            destroyer -= striker;
            strikerPercent = striker;

            int grunt = (int)((_TargetlHSoldier / _lHours) * 100);
            destroyer -= grunt;
            gruntPercent = grunt;

            destroyerPercent = destroyer;
            // Zeroed so that, until the next Update, the XP text starts from nothing and the XP
            // bar stays hidden, because Draw requires _lXP > 0 before drawing the bar.
            _lXP = 0f;
            _lNextRank = 0f;

        }

        #endregion

        #region Update and Handle Input

        /// <summary>
        /// Updates the state of the screen ready for displaying.
        /// </summary>
        /// <param name="gameTime">Contains timing values for XNA to gameplay by.</param>
        /// <param name="otherScreenHasFocus">Determines of another screen above it has focus.</param>
        /// <param name="coveredByOtherScreen">Determines if this screen is covered by another screen.</param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The animation only advances while nothing covers this screen, so a covered screen
            // keeps its current display values and elapsed stays where it was.
            if (!coveredByOtherScreen)
            {
                // Length of the count-up in seconds. It is also the d argument to every ease
                // below.
                float duration = 1f;
                elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (elapsed < duration)
                {
                    // Each call eases from a start of 0 by a change equal to the target, using
                    // elapsed out of duration.
                    _lXP = Cubic.EaseOut(elapsed, 0, _TargetlXP, duration);
                    _llosses = Cubic.EaseOut(elapsed, 0, _Targetllosses, duration);
                    _lAbandons = Cubic.EaseOut(elapsed, 0, _TargetAbandons, duration);
                    _lDeaths = Cubic.EaseOut(elapsed, 0, _TargetlDeaths, duration);
                    _lSuicides = Cubic.EaseOut(elapsed, 0, _TargetSuicides, duration);
                    _lRank = Cubic.EaseOut(elapsed, 0, _TargetlRank, duration);
                    _lNextRank = Cubic.EaseOut(elapsed, 0, _TargetlNextRank, duration);
                    _lWins = Cubic.EaseOut(elapsed, 0, _TargetlWins, duration);
                    _lwinPercent = Cubic.EaseOut(elapsed, 0, _TargetlwinPercent, duration);
                    _lKills = Cubic.EaseOut(elapsed, 0, _TargetlKills, duration);
                    _lShotsF = Cubic.EaseOut(elapsed, 0, _TargetlShotsF, duration);
                    _lHits = Cubic.EaseOut(elapsed, 0, _TargetHits, duration);
                    _lAccuracy = Cubic.EaseOut(elapsed, 0, _TargetlAccuracy, duration);
                    _lKDR = Cubic.EaseOut(elapsed, 0, _TargetlKDR, duration);
                    _lPacks = Cubic.EaseOut(elapsed, 0, _TargetlPacks, duration);
                    _lBases = Cubic.EaseOut(elapsed, 0, _TargetlBases, duration);
                    _lFlagC = Cubic.EaseOut(elapsed, 0, _TargetlFlagC, duration);
                    _lHSoldier = Cubic.EaseOut(elapsed, 0, _TargetlHSoldier, duration);
                    _lHStricker = Cubic.EaseOut(elapsed, 0, _TargetlHStricker, duration);
                    _lHDest = Cubic.EaseOut(elapsed, 0, _TargetlHDest, duration);
                    // The percentages are truncated to int every frame, so they step through whole
                    // numbers as they ease.
                    lgruntPercent = (int)Cubic.EaseOut(elapsed, 0f, gruntPercent, duration);
                    lstrikerPercent = (int)Cubic.EaseOut(elapsed, 0f, strikerPercent, duration);
                    ldestroyerPercent = (int)Cubic.EaseOut(elapsed, 0f, destroyerPercent, duration);
                }
                else
                {
                    // Once the duration has passed, every value snaps exactly to its target, so
                    // the final display does not depend on where the last eased frame landed.
                    _lXP = _TargetlXP;
                    _llosses = _Targetllosses;
                    _lAbandons = _TargetAbandons;
                    _lDeaths = _TargetlDeaths;
                    _lSuicides = _TargetSuicides;
                    _lRank = _TargetlRank;
                    _lNextRank = _TargetlNextRank;
                    _lWins = _TargetlWins;
                    _lwinPercent = _TargetlwinPercent;
                    _lKills = _TargetlKills;
                    _lShotsF = _TargetlShotsF;
                    _lHits = _TargetHits;
                    _lAccuracy = _TargetlAccuracy;
                    _lKDR = _TargetlKDR;
                    _lPacks = _TargetlPacks;
                    _lBases = _TargetlBases;
                    _lFlagC = _TargetlFlagC;
                    _lHSoldier = _TargetlHSoldier;
                    _lHStricker = _TargetlHStricker;
                    _lHDest = _TargetlHDest;
                    lgruntPercent = gruntPercent;
                    lstrikerPercent = strikerPercent;
                    ldestroyerPercent = destroyerPercent;
                }
            }            
            // The base update runs whether or not the screen is covered, so transitions still
            // advance.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Selects which tab is highlighted and pulsing. HandleInput uses it so left/right only
        /// reload stats when the selection actually changes.
        /// </summary>
        public bool OnlineStats = true;
        /// <summary>
        /// Handle the user input for the stat screen
        /// </summary>
        /// <param name="input">The input from the user</param>
        public override void HandleInput(InputState input)
        {            
            // Handle mouse
            Vector2 Mpos = new Vector2(GlobalShare.InputState.CurrentMouseState.X,
                GlobalShare.InputState.CurrentMouseState.Y);

            // The Back hit area is in fixed screen coordinates and does not move with
            // _basePosition.
            Rectangle backrect = new Rectangle(289, 593, 80, 23);
            bool tover = false;

            // The test includes the edges, so a mouse exactly on Right or Bottom still counts as
            // over the area.
            if (Mpos.X >= backrect.X && Mpos.X <= backrect.Right && Mpos.Y >= backrect.Y && Mpos.Y <= backrect.Bottom)
            {
                tover = true;
            }

            // The move sound plays only when the mouse crosses into or out of the area, not on
            // every frame it stays inside.
            if (tover != overBack)
            {
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                overBack = tover;
            }

            if (overBack)
            {
                // A click counts only on the frame the button changes from released to pressed, so
                // holding the button does not fire again.
                if (GlobalShare.InputState.CurrentMouseState.LeftButton == ButtonState.Pressed &&
                    GlobalShare.InputState.LastMouseState.LeftButton == ButtonState.Released)
                {
                    // OnCancel exits the screen, and the cancel sound is played after it.
                    OnCancel();
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Cancel);
                }
            }

            // Left selects online and right selects offline. Both read GlobalShare.LocalPlayer
            // rather than playerData.
            if (ShowOnlineMenu)
            {
                if (input.MenuLeft)
                {
                    // The guard prevents a repeated press from restarting the count-up when that
                    // set is already shown.
                    if (!OnlineStats)
                    {                        
                        OnlineStats = true;
                        stats = GlobalShare.LocalPlayer.OnlineStats;
                        updateData();
                    }
                }
                if (input.MenuRight)
                {
                    if (OnlineStats)
                    {                        
                        OnlineStats = false;
                        stats = GlobalShare.LocalPlayer.OfflineStats;
                        updateData();
                    }
                }
            }

            // The base menu input handling runs after this screen's own checks.
            base.HandleInput(input);
        }
        /// <summary>
        /// When user wants to leave this screen
        /// </summary>
        protected override void OnCancel()
        {
            // With TransitionOffTime set to zero, the screen leaves immediately.
            ExitScreen();
        }
        /// <summary>
        /// No need for this, unless there are menu items 
        /// </summary>
        /// <param name="entryIndex"></param>
        protected override void OnSelectEntry(int entryIndex)
        {
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draw the stats
        /// </summary>
        /// <param name="spriteBatch">the current spritebatch</param>
        /// <param name="gameTime">Contains timing values for XNA to gameplay by.</param>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // TransitionAlpha is scaled to 0..1. Every faded colour below multiplies 255, or 230
            // for the middle panels and 200 for the bottom bar, by this value.
            alpha = ((float)TransitionAlpha / 255) * 1;

            // Draw middle selection buttons
            if (ShowOnlineMenu)
            {
                // The selected tab's background is drawn at grey 96 and the other at grey 68. The
                // ONLINE label sits over the left box and the OFFLINE label over the right box.
                if (OnlineStats)
                {
                    color = new Color(96, 96, 96).GetAlpha((int)(255f * alpha));
                }
                else color = new Color(68, 68, 68).GetAlpha((int)(255f * alpha));

                rectangle = new Rectangle((int)_basePosition.X + 263, (int)_basePosition.Y + 56,
                    182, 30);
                GraphicUtil.DrawRectangle(spriteBatch, rectangle, color);

                if (!OnlineStats)
                    color = new Color(96, 96, 96).GetAlpha((int)(255f * alpha));
                else color = new Color(68, 68, 68).GetAlpha((int)(255f * alpha));

                rectangle = new Rectangle((int)_basePosition.X + 447, (int)_basePosition.Y + 56,
                    174, 30);
                GraphicUtil.DrawRectangle(spriteBatch, rectangle, color);
            }
            // Right box
            color = new Color(51, 50, 50).GetAlpha((int)(255f * alpha));
            // The large lower panels sit behind the time-played block on the left and the flags,
            // bases and packs block on the right.
            rectangle = new Rectangle((int)_basePosition.X + 735, (int)_basePosition.Y + 345,
                288, 229);
            GraphicUtil.DrawRectangle(spriteBatch, rectangle, color);
            // Left Box
            color = new Color(51, 50, 50).GetAlpha((int)(255f * alpha));
            rectangle = new Rectangle((int)_basePosition.X + 263, (int)_basePosition.Y + 345,
                465, 229);
            GraphicUtil.DrawRectangle(spriteBatch, rectangle, color);

            color = new Color(96, 96, 96).GetAlpha((int)(255f * alpha));
            rectangle = new Rectangle((int)_basePosition.X + 263, (int)_basePosition.Y + 86,
                757, 105);
            GraphicUtil.DrawRectangle(spriteBatch, rectangle, color);

            // next rank
            color = new Color(66, 64, 64).GetAlpha((int)(230f * alpha));
            // The three middle panels use 230 instead of 255 as their alpha base, so they are
            // slightly translucent even after the fade-in ends.
            rectangle = new Rectangle((int)_basePosition.X + 553, (int)_basePosition.Y + 195,
                230, 144);
            GraphicUtil.DrawRectangle(spriteBatch, rectangle, color);
            // general stats
            color = new Color(66, 64, 64).GetAlpha((int)(230f * alpha));
            rectangle = new Rectangle((int)_basePosition.X + 791, (int)_basePosition.Y + 195,
                230, 144);
            GraphicUtil.DrawRectangle(spriteBatch, rectangle, color);

            // Kills etc
            color = new Color(66, 64, 64).GetAlpha((int)(230f * alpha));
            rectangle = new Rectangle((int)_basePosition.X + 263, (int)_basePosition.Y + 195,
                280, 144);
            GraphicUtil.DrawRectangle(spriteBatch, rectangle, color);

            // Next Rank Top - Rank Just below
            origin = new Vector2(59, 12);
            color = new Color(37, 35, 35).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(790, 175);
            // The label is centred on tposition plus _basePosition through a fixed origin measured
            // for this font.
            spriteBatch.DrawString(_tre23, _lconstNextRank, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            // Rank Top - Number to right
            origin = new Vector2(36.5f, 16.5f);
            color = new Color(37, 35, 35).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(325, 169);
            spriteBatch.DrawString(_tre32, _lconstRank, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            // win percentage
            origin = new Vector2(68.5f, 12);
            color = new Color(198, 197, 197).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(633, 224);
            spriteBatch.DrawString(_tre23, _lconstWinPerc, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            // accuracy
            origin = new Vector2(55, 12);
            color = new Color(198, 197, 197).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(854, 224);
            spriteBatch.DrawString(_tre23, _lconstAccur, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            
            // fired and hit
            origin = new Vector2(66.5f, 12);
            color = new Color(154, 153, 153).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(880, 257);
            spriteBatch.DrawString(_tre23, _lconstShots, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            spriteBatch.DrawString(_tre23, _lconstHits, tposition + _basePosition + new Vector2(0, 25), color, 0, origin, size, SpriteEffects.None, 0);

            // as striker
            origin = new Vector2(0, 10);
            // Each role label has its own colour. The grunt label is drawn with the fixed colour
            // passed in the call instead of the colour computed just before it.
            color = new Color(252, 196, 91).GetAlpha((int)(255f * alpha));
            size = new Vector2(1, 1);
            tposition = new Vector2(470, 428);
            spriteBatch.DrawString(_tre23, _Label10, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            // as grunt
            origin = new Vector2(0, 10);
            color = new Color(176, 176, 176).GetAlpha((int)(255f * alpha));
            size = new Vector2(1, 1);
            tposition = new Vector2(470, 450);
            spriteBatch.DrawString(_tre23, _Label4, tposition + _basePosition, new Color(63, 175, 108, 255), 0, origin, size, SpriteEffects.None, 0);
            // as destroyer
            origin = new Vector2(0, 10);
            color = new Color(187, 80, 80).GetAlpha((int)(255f * alpha));
            size = new Vector2(1, 1);
            tposition = new Vector2(470, 475);
            spriteBatch.DrawString(_tre23, _Label7, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            // total hours
            stringBulder.Clear();
            // Total hours is written into the reused builder, with the argument 1, and then
            // measured.
            Utility.AppendWithoutGarbage(stringBulder, _lHours, 1);
            fontsize = _tre23.MeasureString(stringBulder);
            // hours
            origin = new Vector2(fontsize.X, fontsize.Y / 2f);
            color = new Color(231, 231, 231).GetAlpha((int)(255f * alpha));
            size = new Vector2(1, 1);
            tposition = new Vector2(470, 515);
            // togo is the pixel width of the hours text. Drawing at 708 - togo with a zero origin
            // puts its right edge at x = 708. For example, a 40-pixel string starts at x = 668.
            float togo = _tre23.MeasureString(stringBulder).X;

            spriteBatch.DrawString(_tre23, totalHours, tposition + _basePosition, color, 0, new Vector2(0, 10), 1, SpriteEffects.None, 0);

            tposition = new Vector2(708 - togo, 505);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, Vector2.Zero, size, SpriteEffects.None, 0);
            // percentage
            stringBulder.Clear();

            // Shows 0 when there are no hours or the eased striker hours are still zero. This
            // keeps the percentage from being read when _lHours is 0, and it also means 0% shows
            // at the very start of the ease.
            if (_lHours == 0 || _lHStricker == 0)
                stringBulder.Append('0');
            else
            Utility.AppendWithoutGarbage(stringBulder, lstrikerPercent);
            stringBulder.Append('%');
            fontsize = _tre23.MeasureString(stringBulder);
            // The origin is the full width and half the height, so the text's right edge sits on
            // tposition and the text is centred vertically. The same pattern is used for the other
            // right-aligned numbers.
            origin = new Vector2(fontsize.X, fontsize.Y / 2f);
            color = new Color(200, 200, 200).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(710, 428);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            stringBulder.Clear();
            if (_lHours == 0 || _lHSoldier == 0)
                stringBulder.Append('0');
            else
                Utility.AppendWithoutGarbage(stringBulder, lgruntPercent);
            stringBulder.Append('%');
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(fontsize.X, fontsize.Y / 2f);
            color = new Color(200, 200, 200).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(710, 450);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            stringBulder.Clear();
            if (_lHours == 0 || _lHDest == 0)
                stringBulder.Append('0');
            else
                Utility.AppendWithoutGarbage(stringBulder, ldestroyerPercent);
            stringBulder.Append('%');
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(fontsize.X, fontsize.Y / 2f);
            color = new Color(200, 200, 200).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(710, 475);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            // Online or Offline Data
            if (ShowOnlineMenu)
            {
                origin = new Vector2(40f, 10f);
                if (!OnlineStats)
                {
                    // The pulse factor is (sin(4t) + 1) / pi, which ranges from 0 to about 0.64.
                    // The label never reaches the highlight colour fully and cycles about every
                    // 1.57 seconds.
                    float fadeEffectAmount = ((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 4) + 1) / MathHelper.Pi;
                    color = Color.Lerp(new Color(1, 1, 1, alpha), ColorScheme.GUIHighLightColor, fadeEffectAmount);
                }
                else
                {
                    color = new Color(0, 0, 0).GetAlpha((int)(255f * alpha));
                }
                size = new Vector2(1f, 1f);
                tposition = new Vector2(533, 73);
                spriteBatch.DrawString(_tre23, _lOffline, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            }
            // Time played 
            origin = new Vector2(78.5f, 10f);
            color = new Color(198, 197, 197).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(363, 366);
            spriteBatch.DrawString(_bank27, _Label5, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            
            // Stats Bar
            color = new Color(57, 56, 56).GetAlpha((int)(255f * alpha));             
            // Dark background for the XP bar. The filled part is drawn later, one pixel inside
            // this frame.
            rectangle = new Rectangle((int)_basePosition.X + 283, (int)_basePosition.Y + 126,                    
                701, 20);
            GraphicUtil.DrawRectangle(spriteBatch, rectangle, color);

            color = new Color(141, 142, 143).GetAlpha((int)(255f * alpha));
            rectangle = new Rectangle((int)_basePosition.X + 283, (int)_basePosition.Y + 126,
                701, 20);
            // The same rectangle is drawn again through RectangleDrawer in a lighter grey, on top
            // of the filled background.
            GraphicUtil.RectangleDrawer.Draw(spriteBatch, rectangle, color);

            // User name            
            origin = new Vector2(69f, 22f);
            color = new Color(255, 255, 255).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(345, 109);
            spriteBatch.DrawString(_bank27, _lGamerTag, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            // This is a drawing option only. The Back hit test in HandleInput still works when
            // ShowBar is false.
            if (ShowBar)
            {
                color = new Color(0, 0, 0).GetAlpha((int)(200f * alpha));
                rectangle = new Rectangle((int)_basePosition.X + -6, (int)_basePosition.Y + 583,
                    1288, 40);
                GraphicUtil.DrawRectangle(spriteBatch, rectangle, color);
            }

            origin = new Vector2(91f, 10f);
            color = new Color(154, 153, 153).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(839, 379);
            spriteBatch.DrawString(_tre23, _Label12, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            origin = new Vector2(87.5f, 10f);
            color = new Color(154, 153, 153).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(836, 428);
            spriteBatch.DrawString(_tre23, _Label13, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            // Ratio
            origin = new Vector2(101, 10);
            color = new Color(198, 197, 197).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(375, 222);
            spriteBatch.DrawString(_tre23, _lconstKDR, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            origin = new Vector2(96.5f, 10);
            color = new Color(154, 153, 153).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(845, 475);
            spriteBatch.DrawString(_tre23, _lconstPacks, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            // accuracy
            stringBulder.Clear();
            // Accuracy is truncated, not rounded, so an eased 42.7 shows as 42%.
            Utility.AppendWithoutGarbage(stringBulder, (int)_lAccuracy);
            stringBulder.Append('%');
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(fontsize.X, fontsize.Y / 2f);
            color = ColorScheme.GUIHighLightColor;
            // The highlight colour's alpha byte is set directly instead of through GetAlpha.
            color.A = (byte)(255f * alpha);
            size = new Vector2(1f, 1f);
            tposition = new Vector2(1011, 223);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            // Wins
            origin = new Vector2(24.5f, 10);
            color = new Color(154, 153, 153).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(604, 255);
            spriteBatch.DrawString(_tre23, _lconstWins, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            // Ratio Value
            stringBulder.Clear();            
            // The kill/death ratio is formatted with the argument 1, unlike the integer counters
            // around it.
            Utility.AppendWithoutGarbage(stringBulder, _lKDR, 1);
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(fontsize.X, fontsize.Y / 2f);
            color = ColorScheme.GUIHighLightColor;
            color.A = (byte)(255f * alpha);
            size = new Vector2(1f, 1f);
            tposition = new Vector2(528, 222);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            // win percentage
            stringBulder.Clear();            
            Utility.AppendWithoutGarbage(stringBulder, (int)_lwinPercent);
            stringBulder.Append('%');
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(fontsize.X, fontsize.Y / 2f);
            color = ColorScheme.GUIHighLightColor;
            color.A = (byte)(255f * alpha);
            size = new Vector2(1f, 1f);
            tposition = new Vector2(774, 222);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            // Kills            
            origin = new Vector2(26.5f, 10);
            color = new Color(154, 153, 153).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(313, 255);
            spriteBatch.DrawString(_tre23, _Label2, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            // XP
            origin = new Vector2(12.5f, 10f);
            color = new Color(37, 35, 35).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(518, 172);
            spriteBatch.DrawString(_tre23, _LabelXP, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            // Deaths  value          
            stringBulder.Clear();
            Utility.AppendWithoutGarbage(stringBulder, (int)_lDeaths);
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(fontsize.X, fontsize.Y / 2f);
            color = new Color(242, 242, 242).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(525, 280);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            stringBulder.Clear();
            Utility.AppendWithoutGarbage(stringBulder, (int)_lSuicides);
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(fontsize.X, fontsize.Y / 2f);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition + new Vector2(0, 24), color, 0, origin, size, SpriteEffects.None, 0);
            // Rank            
            stringBulder.Clear();            
            // The rank icon is drawn with the eased rank truncated to int, so the icon steps up
            // through ranks during the count-up along with the number.
            GraphicUtil.DrawRank(spriteBatch, new Vector2(_basePosition.X + 397, _basePosition.Y + 169), (int)_lRank);
            Utility.AppendWithoutGarbage(stringBulder, (int)_lRank);
            origin = new Vector2(7.5f, 16.5f);
            color = new Color(255, 255, 255).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(425, 169);
            spriteBatch.DrawString(_tre32, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            stringBulder.Clear();
            Utility.AppendWithoutGarbage(stringBulder, (int)_llosses);
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(fontsize.X, fontsize.Y / 2f);
            color = new Color(242, 242, 242).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(770, 280);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            stringBulder.Clear();
            Utility.AppendWithoutGarbage(stringBulder, (int)_lAbandons);
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(fontsize.X, fontsize.Y / 2f);
            color = new Color(242, 242, 242).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(770, 304);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            stringBulder.Clear();
            Utility.AppendWithoutGarbage(stringBulder, (int)_lWins);
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(fontsize.X, fontsize.Y / 2f);
            color = new Color(242, 242, 242).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(770, 255);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            // Deaths
            origin = new Vector2(40.5f, 10f);
            color = new Color(154, 153, 153).GetAlpha((int)(255f * alpha));
            size = new Vector2(1, 1);
            tposition = new Vector2(325, 280);
            spriteBatch.DrawString(_tre23, _LDeaths, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            spriteBatch.DrawString(_tre23, _lconstSuicides, tposition + _basePosition + new Vector2(0, 25), color, 0, origin, size, SpriteEffects.None, 0);
            // Losses
            origin = new Vector2(37.5f, 10);
            color = new Color(154, 153, 153).GetAlpha((int)(255f * alpha));
            size = new Vector2(1, 1);
            tposition = new Vector2(617, 280);
            spriteBatch.DrawString(_tre23, _lconstLoss, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            spriteBatch.DrawString(_tre23, _lconstAbandons, tposition + _basePosition + new Vector2(0, 25), color, 0, origin, size, SpriteEffects.None, 0);
            // XP
            stringBulder.Clear();
            // The XP number uses a fixed origin instead of its measured width, so it grows to the
            // right as digits are added.
            Utility.AppendWithoutGarbage(stringBulder, (int)_lXP);
            origin = new Vector2(27f, 10);
            color = new Color(230, 229, 229).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(576, 172);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);

            // Online or Offline Data          
            if (ShowOnlineMenu)
            {
                origin = new Vector2(34.5f, 12f);

                if (OnlineStats)
                {
                    float fadeEffectAmount2 = ((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 4) + 1) / MathHelper.Pi;
                    color = Color.Lerp(new Color(1, 1, 1, alpha), ColorScheme.GUIHighLightColor, fadeEffectAmount2);
                }
                else
                {
                    color = new Color(0, 0, 0).GetAlpha((int)(255f * alpha));
                }
                size = new Vector2(1f, 1f);
                tposition = new Vector2(343, 73);
                spriteBatch.DrawString(_tre23, _lOnline, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            }

            stringBulder.Clear();
            Utility.AppendWithoutGarbage(stringBulder, (int)_lNextRank);
            origin = new Vector2(27, 12);
            color = new Color(230, 229, 229).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(892, 175);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            stringBulder.Clear();
            Utility.AppendWithoutGarbage(stringBulder, (int)_lKills);
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(fontsize.X, fontsize.Y / 2f);
            color = new Color(242, 242, 242).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(525, 255);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            stringBulder.Clear();
            Utility.AppendWithoutGarbage(stringBulder, (int)_lBases);
            fontsize = _tre23.MeasureString(stringBulder);
            // Origin X is 0, so flags, bases and packs are left-aligned at x = 765, unlike the
            // right-aligned numbers above.
            origin = new Vector2(0f, fontsize.Y / 2f);
            color = new Color(242, 242, 242).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(765, 450);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            stringBulder.Clear();
            Utility.AppendWithoutGarbage(stringBulder, (int)_lShotsF);
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(fontsize.X, fontsize.Y / 2);
            color = new Color(242, 242, 242).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(1010, 255);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            stringBulder.Clear();
            Utility.AppendWithoutGarbage(stringBulder, (int)_lHits);
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(fontsize.X, fontsize.Y / 2);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition + new Vector2(0, 25), color, 0, origin, size, SpriteEffects.None, 0);
            stringBulder.Clear();
            Utility.AppendWithoutGarbage(stringBulder, (int)_lFlagC);
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(0f, fontsize.Y / 2f);
            color = new Color(242, 242, 242).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(765, 400);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            stringBulder.Clear();
            Utility.AppendWithoutGarbage(stringBulder, (int)_lPacks);
            fontsize = _tre23.MeasureString(stringBulder);
            origin = new Vector2(0f, fontsize.Y / 2f);
            color = new Color(242, 242, 242).GetAlpha((int)(255f * alpha));
            size = new Vector2(1f, 1f);
            tposition = new Vector2(765, 500);
            spriteBatch.DrawString(_tre23, stringBulder, tposition + _basePosition, color, 0, origin, size, SpriteEffects.None, 0);
            // XP Bar

            color = new Color(252, 196, 91).GetAlpha((int)(255f * alpha));
            // Get the XP Value for the next level
            float next = PlayerStats.GetXpForLevel(stats.Level + 1u);
            // Get the XP for current level
            float current = PlayerStats.GetXpForLevel(stats.Level);
            // Get distance betweely
            float value = next - current;
            // Get player XP - Current value
            float xpValue = stats.XP - current;
            // get value for XP bar
            int distance = 0;

            // When value is not positive the bar stays at zero width. For example, current = 1000,
            // next = 2000 and XP = 1500 gives 500 / 1000 * 698 = 349 pixels. The bar is drawn
            // starting at x = 284, one pixel inside the 701-wide frame.
            if (value > 0 && _lXP > 0)
                distance = (int)((xpValue / value) * 698);
            rectangle = new Rectangle((int)_basePosition.X + 284, (int)_basePosition.Y + 126,
                distance, 20);
            GraphicUtil.DrawRectangle(spriteBatch, rectangle, color);

            // The Back button and its text are drawn at fixed coordinates that match the hit area
            // in HandleInput, and they turn red while overBack is true.
            if (ShowBar)
            {
                Color back = Color.White;
                if (overBack)
                    back = Color.Red;

                GraphicUtil.DrawButton(spriteBatch, new Vector2(274, 600), Buttons.B, 0.4f);
                spriteBatch.DrawString(ScreenManager.Font, BackString, new Vector2(289, 583), back,
                    0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

            }

            // Only X follows _basePosition. Y stays at 477.
            chart.position = new Vector2(382 + _basePosition.X, 477);
            chart.Draw(spriteBatch);
            // The base draw runs last, so anything it renders appears on top of the stats.
            base.Draw(spriteBatch, gameTime);
        }

        #endregion
    }

    #endregion
}
