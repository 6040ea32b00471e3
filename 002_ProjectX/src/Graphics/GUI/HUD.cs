/*
 * Builds and draws the local soldier's heads-up display: the ammo and grenade panel, the health
 * panel, the team or deathmatch score strip, the end-of-round countdown, the "killed by" notice,
 * pooled pickup messages and the mini-map pie. Update runs once per frame. It rebuilds the strings
 * flagged through UpdateLife, UpdateGrenades, UpdateAmmoClip and UpdateAmmoCache, drives the
 * auto-hide fade, and ages other soldiers' mini-map markers, the pickup messages and the kill
 * notice. Draw, DrawPie, DrawPickupMessages and DrawAlerts are separate entry points, so the
 * caller decides their order within its sprite batch. Most fades and flashes step by a fixed
 * amount per call, so their speed follows the frame rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Discord;
using Discord.Graphics;
using ProjectX.Gameplay.Soldier;
using ProjectX.Gameplay;
using ProjectX.Weapons;

namespace ProjectX.Graphics.GUI
{
    /// <summary>
    /// Creates and draws a heads up display under the player.
    /// </summary>
    public class HUD
    {
        #region Fields

        /// <summary>
        /// Soldier whose activity and selected weapon drive Update; Draw reads most of its values
        /// from GlobalShare.LocalPlayer.Soldier instead.
        /// </summary>
        private readonly Soldier _soldier;
        /// <summary>
        /// Seconds since the last Show call; once it passes 2 the auto-hide fade starts lowering
        /// the alphas below.
        /// </summary>
        private float _timeTracker;
        /// <summary>
        /// Box alpha used as the alpha factor for the panel rectangles in Draw; Update moves it in
        /// 0.1 steps when auto-hide is on and sets it to 0.7 when auto-hide is off.
        /// </summary>
        private float _boxAlpha = 0.87f;
        /// <summary>
        /// Text alpha for the panel digits and icons, faded alongside _boxAlpha; it is set to 1
        /// when auto-hide is off.
        /// </summary>
        private float _textAlpha = 0.9f;
        /// <summary>
        /// Pulse value that bounces between reloadAlphaMin and reloadAlphaMax in steps of
        /// reloadIncrement while ammo is low; reloadIncrease gives the current direction.
        /// </summary>
        float reloadAlpha = 0;
        float reloadAlphaMin = 0.1f, reloadAlphaMax = 1;
        float reloadIncrement = 0.025f;
        bool reloadIncrease = true;

        //Grenade textures
        private Texture2D textureGrenade;
        private Rectangle srcGrenade;
        private Texture2D textureRound;
        private Rectangle srcRound;
        private Texture2D textureHealth;
        private Rectangle srcHealth;

        //CTF Icons
        private Sprite textureCtfArrow;

        //Fonts
        private SpriteFont font;

        //Health, ammo, and grenade strings.
        private StringBuilder grenades;
        /// <summary>
        /// Cached number strings, rebuilt in Update only when their dirty flag is set; values below
        /// 10 get a leading zero, so 7 becomes "07".
        /// </summary>
        private StringBuilder ammoClip;
        private StringBuilder ammoCache;
        private StringBuilder health;
        private StringBuilder timeRemaining;

        //CTF Symbols
        private Sprite greenBaseIcon;
        private Sprite redBaseIcon;
        private Sprite greenFlagCarrier;
        private Sprite redFlagCarrier;
        private Sprite ctf_dropped_green;
        private Sprite ctf_dropped_red;

        //UI Elements
        private bool _incrementUp = false;

        //Team score helpers
        StringBuilder YourScore = new StringBuilder();
        private StringBuilder OtherScore = new StringBuilder();
        private StringBuilder StringBuilder1 = new StringBuilder();

        //Ammo and health
        private Color ColorAmmo = new Color(1f, 1f, 1f, 0.9f);
        private Color EdgeColor = new Color(0.3f, 0.3f, 0.3f, 0.3f);
        private Color HealthColorText = new Color(1, 1, 1, 1);
        private Color HealthColor = Color.White;

        //Flags
        private bool doUpdateLife;
        /// <summary>
        /// Dirty flags raised by the public Update* methods and cleared by Update after it rebuilds
        /// the matching string, so the strings change only when a value changes.
        /// </summary>
        private bool doUpdateAmmoClip;
        private bool doUpdateAmmoCache;
        private bool doUpdateGrenades;

        /// <summary>
        /// Scratch digit list filled by Utility.IntToCharList and drained from its end by
        /// DrawIntEvenly; tempBuilder is a reused one-character buffer for measuring and drawing a
        /// single glyph.
        /// </summary>
        private List<char> NumberCharacters = new List<char>();
        private StringBuilder tempBuilder = new StringBuilder();
        /// <summary>
        /// Half the measured width of each character drawn by DrawIntEvenly, cached so each
        /// distinct character is measured only once.
        /// </summary>
        private Dictionary<char, float> CharacterMesurements = new Dictionary<char, float>();
        private List<char> TimerCharacters = new List<char>();
        /// <summary>
        /// Timer characters and their cached half widths, kept apart from the ammo digit cache and
        /// drained the same way by DrawTimer.
        /// </summary>
        private Dictionary<char, float> TimerCharacterMesurements = new Dictionary<char, float>();

        public AlertSystem AlertSystem;

        readonly char charMinus = '-';
        readonly char charPeriod = '.';
        readonly char charSeconds = 's';
        readonly char charZero = '0';

        string suddenDeath = "SUDDEN DEATH!";

        /// <summary>
        /// Pool of pickup messages; the constructor preloads 12, and Update returns expired ones to
        /// the pool.
        /// </summary>
        PoolList<PackPickupMessage> PackMessagePool; //pickup messages

        /// <summary>
        /// "Blackbars" for the top of the hud for kills and time remaining.
        /// </summary>
        private Texture2D blackBar;

        /// <summary>
        /// Icon next to a player recently killed.
        /// </summary>
        protected readonly Sprite redIcon;

        /// <summary>
        /// Icon next to a player recently killed.
        /// </summary>
        protected readonly Sprite greenIcon;

        /// <summary>
        /// Mini-map pie
        /// </summary>
        public Pie2D Pie;

        /// <summary>
        /// Fixed prefix of the kill notice; the killer's tag is appended to it in
        /// AddPlayerDeathAlert.
        /// </summary>
        private const string killYouMessage = "You were killed by ";
        /// <summary>
        /// Seconds the kill notice stays up after AddPlayerDeathAlert.
        /// </summary>
        private const float killYouDisplayMax = 2f;
        /// <summary>
        /// Text scale of the kill notice and of the sudden-death label; the constructor also uses
        /// the same 0.75 as the alpha of the team logos.
        /// </summary>
        private const float killYouScale = 0.75f;
        private Color killYouDisplayColor;
        /// <summary>
        /// Scaled width of the prefix alone, measured once in the constructor and used to place the
        /// killer's name after it.
        /// </summary>
        private float killYouMessageLength;
        /// <summary>
        /// Scaled width of the whole notice, used to center it horizontally on the 1280-wide
        /// screen.
        /// </summary>
        private float killYouMessageTotalLength;
        /// <summary>
        /// Seconds left on the kill notice; Draw shows it only while this value is positive.
        /// </summary>
        private float killYouDisplayLength;
        private StringBuilder killYouBuilder;
        private StringBuilder killYouPlayerBuilder;
        private float killYouAlpha;

        /// <summary>
        /// Running phase of the low-ammo flash; each Draw adds 0.16 while ammo is under half a
        /// clip.
        /// </summary>
        private float highlightTime = 0;

        private const string sidearmAmmo = "- - -";

        /// <summary>
        /// Life seen at the previous Draw; a lower value now turns the health panel red.
        /// </summary>
        private int lasthealth;

        /// <summary>
        /// Running phase of the countdown flash in the last 10 seconds.
        /// </summary>
        private float timerHighlightTime = 0;

        #endregion

        /// <summary>
        /// Creates a new instance of the HUD class.
        /// </summary>
        /// <param name="soldier">The soldier that this HUD belongs to.</param>
        public HUD(Soldier soldier)
        {
            // Keeps the owning soldier; the constructor also hands it to the mini-map pie below.
            _soldier = soldier;

            // Each call fills an out source rectangle and texture, so these three icons are drawn
            // later with sb.Draw and an explicit source rectangle.
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "grenade", out srcGrenade, out textureGrenade);
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "round", out srcRound, out textureRound);
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "health", out srcHealth, out textureHealth);

            greenBaseIcon = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "greenBaseIcon");
            redBaseIcon = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "redBaseIcon");

            greenFlagCarrier = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "greenFlagCarrier");
            redFlagCarrier = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "redFlagCarrier");

            ctf_dropped_red = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "ctf_dropped_red");
            ctf_dropped_green = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "ctf_dropped_green");

            // The remaining decals load as Sprite objects that draw themselves.
            textureCtfArrow = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "ctf_arrow"); ;

            redIcon = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "redLogoSmall");
            greenIcon = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "greenLogoSmall");

            // Team logos are tinted to 75% alpha; the alpha value comes from the killYouScale
            // constant.
            redIcon.Color = new Color(1f, 1f, 1f, killYouScale);
            greenIcon.Color = new Color(1f, 1f, 1f, killYouScale);


            blackBar = GlobalShare.SharedContent.Load<Texture2D>("Textures/HUD/blackBar2");

            font = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/MenuFont1");

            //for health, ammo, and grenades
            grenades = new StringBuilder();
            ammoClip = new StringBuilder();
            ammoCache = new StringBuilder();
            health = new StringBuilder();
            timeRemaining = new StringBuilder();

            killYouBuilder = new StringBuilder();
            killYouPlayerBuilder = new StringBuilder();
            // The prefix never changes, so its scaled width is measured once here rather than on
            // every alert.
            killYouMessageLength = font.MeasureString(killYouMessage).X * killYouScale;

            this.AlertSystem = new AlertSystem();

            // Registers this instance as the shared HUD, so the most recently constructed HUD is
            // the one other code reaches through GlobalShare.
            GlobalShare.HUD = this;

            PackMessagePool = new PoolList<PackPickupMessage>();
            // Preallocates 12 pickup messages so new pickups reuse pooled objects.
            for (int i = 0; i < 12; i++)
                PackMessagePool.AddToPool(new PackPickupMessage());

            //Mini-Map Pie; Overlay
            Pie = new Pie2D(GlobalShare.Game, 0.0f, soldier);
            // The pie loads its own content and is drawn separately through DrawPie.
            Pie.LoadContent(GlobalShare.SharedContent);
        }

        /// <summary>
        /// Starts the "You were killed by" notice. The killer's tag goes into its own builder so
        /// Draw can overlay it in team color on top of the white full message.
        /// </summary>
        public void AddPlayerDeathAlert(PlayerData killer)
        {
            // Builders are cleared with Remove rather than replaced, so the same buffers are
            // reused for every alert.
            killYouPlayerBuilder.Remove(0, killYouPlayerBuilder.Length);
            killYouPlayerBuilder.Append(killer.GamerTag);

            killYouBuilder.Remove(0, killYouBuilder.Length);
            killYouBuilder.Append(killYouMessage);
            killYouBuilder.Append(killer.GamerTag);
            killYouBuilder.Append(charPeriod);

            // Full width at display scale; Draw centers the notice with it.
            killYouMessageTotalLength = font.MeasureString(killYouBuilder).X * killYouScale;

            // Restarts the 2 second countdown at full opacity, even if an earlier notice is still
            // showing.
            killYouDisplayLength = killYouDisplayMax;
            killYouAlpha = 1;

            // Red is the default color, so any killer whose team is not Green is shown in red.
            killYouDisplayColor = ColorScheme.RedTeamColor;
            if (killer.Team == Team.Green)
                killYouDisplayColor = ColorScheme.GreenTeamColor;

            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select2Alt);
        }

        #region Update

        /// <summary>
        /// Per-frame HUD logic; elapsed is in seconds and is passed through to the alert system,
        /// the pickup messages and the kill-notice timer.
        /// </summary>
        public void Update(float elapsed)
        {
            this.AlertSystem.Update(elapsed);

            // While the soldier is inactive, string rebuilds, auto-hide, the low-ammo pulse and
            // mini-map markers all freeze; alerts, pickup messages and the kill notice below still
            // age.
            if (_soldier.Active)
            {
                #region Update strings

                if (doUpdateLife)
                {
                    health.Remove(0, health.Length);
                    Utility.AppendWithoutGarbage(health, _soldier.Life);
                    doUpdateLife = false;
                }

                if (doUpdateGrenades)
                {
                    grenades.Remove(0, grenades.Length);

                    // Pads with a zero below 10, so 3 grenades reads "03" and 12 reads "12".
                    if (_soldier.WeaponManager.Grenades < 10)
                        Utility.AppendWithoutGarbage(grenades, 0);
                    Utility.AppendWithoutGarbage(grenades, _soldier.WeaponManager.Grenades);

                    doUpdateGrenades = false;
                }

                if (doUpdateAmmoClip)
                {
                    ammoClip.Remove(0, ammoClip.Length);

                    if (_soldier.WeaponManager.SelectedWeapon.Ammo < 10)
                        Utility.AppendWithoutGarbage(ammoClip, 0);
                    Utility.AppendWithoutGarbage(ammoClip, _soldier.WeaponManager.SelectedWeapon.Ammo);

                    doUpdateAmmoClip = false;
                }

                if (doUpdateAmmoCache)
                {
                    ammoCache.Remove(0, ammoCache.Length);

                    // Infinite-ammo weapons leave the cache string empty; Draw shows the sidearm
                    // dashes for them.
                    if (!_soldier.WeaponManager.SelectedWeapon.InfiniteAmmo)
                    {
                        if (_soldier.WeaponManager.SelectedWeapon.AmmoTotal < 10)
                            Utility.AppendWithoutGarbage(ammoCache, 0);
                        Utility.AppendWithoutGarbage(ammoCache,
                            _soldier.WeaponManager.SelectedWeapon.AmmoTotal);
                    }
                    doUpdateAmmoCache = false;
                }

                #endregion

                // Reloading, switching weapons, firing or throwing each call Show, which keeps the
                // HUD visible under auto-hide.
                switch (_soldier.WeaponManager.SelectedWeapon.State)
                {
                    case WeaponState.Reloading:
                    case WeaponState.GettingOut:
                        Show();
                        break;
                    default:
                        if (_soldier.WeaponManager.SelectedWeapon.IsFiring || _soldier.WeaponManager.SelectedWeapon.State == WeaponState.ThrowingItem)
                        {
                            Show();
                        }
                        break;
                }

                // With auto-hide on, the alphas step 0.1 per frame toward visible (text toward 1,
                // box toward 0.6) while _incrementUp is set, and toward 0 once it is cleared.
                if (GlobalShare.UserAutoHideHUD)
                {
                    if (_incrementUp)
                    {
                        // _timeTracker is reset on every frame the text is still fading in, so the
                        // 2 second hold counts from the moment the text reaches full opacity.
                        if (_textAlpha < 1.0f)
                        {
                            _timeTracker = 0;
                            _textAlpha += 0.1f;
                        }

                        if (_boxAlpha < 0.6f)
                            _boxAlpha += 0.1f;
                    }
                    else
                    {
                        if (_textAlpha > 0.0f)
                            _textAlpha -= 0.1f;

                        if (_boxAlpha > 0.0f)
                            _boxAlpha -= 0.1f;
                    }

                    _timeTracker += elapsed;

                    // Without a new Show call for more than 2 seconds, the HUD starts fading out
                    // on the next frame.
                    if (_timeTracker > 2f) _incrementUp = false;
                }
                else
                {
                    // With auto-hide off the HUD stays at fixed alphas, whatever the fade state
                    // was.
                    _boxAlpha = .7f;
                    _textAlpha = 1f;
                }

                // Low-ammo threshold is a quarter of the clip rounded up: a 30-round clip gives
                // ceil(7.5) = 8, so the reload status is raised at 8 rounds or fewer.
                if (_soldier.WeaponManager.SelectedWeapon.Ammo <= System.Math.Ceiling(_soldier.WeaponManager.SelectedWeapon.AmmoMaxClip * 0.25))
                {
                    _soldier.InfoDisplay.StatusChange(PlayerIconStatus.Reload);

                    // At 0.025 per frame the pulse takes 36 frames to go from 0.1 to 1 and 36
                    // frames back.
                    if (reloadIncrease)
                    {
                        reloadAlpha += reloadIncrement;
                        if (reloadAlpha >= reloadAlphaMax)
                        {
                            reloadAlpha = reloadAlphaMax;
                            reloadIncrease = false;
                        }

                    }
                    else
                    {
                        reloadAlpha -= reloadIncrement;
                        if (reloadAlpha <= reloadAlphaMin)
                        {
                            reloadAlpha = reloadAlphaMin;
                            reloadIncrease = true;
                        }

                    }

                }

                // Handle mini-mapping
                for (int i = 0; i < GlobalShare.world.AImanager.Soldiers.Count; i++)
                {
                    // Checks every soldier the AI manager holds, including the owner, who is
                    // skipped by the condition below.
                    Soldier oppsoldier = GlobalShare.world.AImanager.Soldiers[i];


                    // Another soldier is plotted only when it fires while off screen and its
                    // previous marker has fully faded; the fade below therefore limits how often a
                    // marker can be re-placed.
                    if (oppsoldier != _soldier && oppsoldier.Input.IsFiring && !oppsoldier.Visible && oppsoldier.MiniMapAlphaValue <= 0)
                    {
                        oppsoldier.MiniMapAlphaValue = 1;

                        Vector2 worldPosition = oppsoldier.Position;

                        bool swapBottom = false, swapLeft = false;

                        // Clamps the shooter's world position to the camera viewport edges,
                        // recording when it was pinned to the left or top edge.
                        if (worldPosition.X > GlobalShare.Camera.ViewPort.Right)
                        {
                            worldPosition.X = GlobalShare.Camera.ViewPort.Right;
                        }
                        else if (worldPosition.X < GlobalShare.Camera.ViewPort.Left)
                        {
                            worldPosition.X = GlobalShare.Camera.ViewPort.Left;
                            swapLeft = true;
                        }

                        if (worldPosition.Y > GlobalShare.Camera.ViewPort.Bottom)
                        {
                            worldPosition.Y = GlobalShare.Camera.ViewPort.Bottom;
                        }
                        else if (worldPosition.Y < GlobalShare.Camera.ViewPort.Top)
                        {
                            swapBottom = true;
                            worldPosition.Y = GlobalShare.Camera.ViewPort.Top;
                        }


                        Vector2 positionHUD = GlobalShare.Camera.WorldToScreen(worldPosition);

                        // Pulls the marker inside the overscan margin: a soldier pinned to the top
                        // or left edge is moved down or right, and every other case is moved up or
                        // left.
                        if (swapBottom)
                            positionHUD.Y += GlobalShare.UserOverscanY;
                        else
                            positionHUD.Y -= GlobalShare.UserOverscanY;

                        if (swapLeft)
                            positionHUD.X += GlobalShare.UserOverscanX;
                        else
                            positionHUD.X -= GlobalShare.UserOverscanX;

                        oppsoldier.PlotPosition = positionHUD;
                    }
                    else
                    {
                        // Markers fade by 0.002 per frame, so a marker at full alpha lasts 500
                        // frames before the soldier can be plotted again.
                        if (oppsoldier.MiniMapAlphaValue > 0)
                        {
                            oppsoldier.MiniMapAlphaValue -= 0.002f;
                        }
                    }
                }
            }

            //pickup messages
            LinkedListNode<PackPickupMessage> node = PackMessagePool.Actives.First;

            // Walks the active pickup messages; a message whose Update returns false goes back to
            // the pool.
            while (node != null)
            {
                if (!node.Value.Update(elapsed))
                {
                    // Next is read before MakeUnusedAt so the walk carries on from the node that
                    // followed the removed one.
                    LinkedListNode<PackPickupMessage> temp = node.Next;
                    PackMessagePool.MakeUnusedAt(node);
                    node = temp;
                }
                else
                    node = node.Next;
            }

            //kill notification
            if (killYouDisplayLength > 0f)
            {
                // The notice counts down in real seconds, but during its last 0.6 seconds its
                // alpha drops by a fixed 0.01 per frame.
                killYouDisplayLength -= elapsed;

                if (killYouDisplayLength <= 0.6f)
                {
                    killYouAlpha -= 0.010000001f;
                }

                // Clamps at zero so Draw's positive check turns the notice off.
                if (killYouDisplayLength < 0f) killYouDisplayLength = 0f;
            }
        }
        #endregion

        /// <summary>
        /// Flags the health string as stale; the rebuild happens in the next Update while the
        /// soldier is active.
        /// </summary>
        public void UpdateLife()
        {
            doUpdateLife = true;
        }

        /// <summary>
        /// Flags the grenade string for rebuilding on the next active Update.
        /// </summary>
        public void UpdateGrenades()
        {
            doUpdateGrenades = true;
        }

        /// <summary>
        /// Flags the clip string for rebuilding on the next active Update.
        /// </summary>
        public void UpdateAmmoClip()
        {
            doUpdateAmmoClip = true;
        }

        /// <summary>
        /// Flags the reserve-ammo string for rebuilding on the next active Update, where
        /// infinite-ammo weapons leave it empty.
        /// </summary>
        public void UpdateAmmoCache()
        {
            doUpdateAmmoCache = true;
        }

        /// <summary>
        /// Takes the next pooled message and sets it up for the pickup type at a position, with an
        /// amount and a start delay; Update later returns it to the pool.
        /// </summary>
        public void AddPickupMessage(PackPickupMessage.PackPickupType type, Vector2 position, int amount, float delay)
        {
            PackPickupMessage message = PackMessagePool.GetNextAvailable();

            switch (type)
            {
                case PackPickupMessage.PackPickupType.Health:
                    message.InitializeHealth(position, amount, delay);
                    break;
                case PackPickupMessage.PackPickupType.Ammo:
                    message.InitializeAmmo(position, amount, delay);
                    break;
                case PackPickupMessage.PackPickupType.Grenade:
                    message.InitializeGrenade(position, amount, delay);
                    break;
            }
        }

        /// <summary>
        /// Starts or restarts the auto-hide fade-in and resets the 2 second hold timer.
        /// </summary>
        public void Show()
        {
            _incrementUp = true;
            _timeTracker = 0.0f;
        }

        /// <summary>
        /// Draws the mini-map pie created in the constructor; it is separate from Draw so the
        /// caller controls when the pie is drawn.
        /// </summary>
        public void DrawPie(SpriteBatch sb)
        {

            Pie.Draw(sb);

        }

        /// <summary>
        /// Draws the score strip for the game mode, then the ammo panel and health panel (only
        /// while the local soldier is alive), then the countdown and the kill notice. Layout
        /// assumes a 1280-wide screen inset by the user's overscan.
        /// </summary>
        public void Draw(SpriteBatch sb)
        {
            Color TextAlphaColor = new Color(1.0f, 1.0f, 1.0f, _textAlpha);

            Color ColorBackground = new Color(60, 60, 60);
            ColorBackground.A = 152;

            // Reserved width beside the score strip; both side panels are placed relative to it.
            float quickScoreWidth = 80;

            // Team modes get the two-sided team score strip; deathmatch gets the player's rank and
            // the score needed to reach first.
            if (GlobalShare.world.GameType == GameType.TeamDeathmatch || GlobalShare.world.GameType == GameType.CaptureTheFlag)
            {
                DrawTeamQuickScore(sb);
            }
            else if (GlobalShare.world.GameType == GameType.Deathmatch)
            {
                //score til first
                Vector2 topLeft = new Vector2(GlobalShare.UserOverscanX, GlobalShare.UserOverscanY + 100);

                //Rank indicator and background
                float rankOffset = font.MeasureString(GlobalShare.world.ScoreScreen.GetRank(GlobalShare.LocalPlayer)).X * 0.85f;
                // Rank text is right-aligned so it ends at x = 162 past the overscan inset, drawn
                // at 0.85 scale.
                sb.DrawString(font, GlobalShare.world.ScoreScreen.GetRank(GlobalShare.LocalPlayer), new Vector2(162 - rankOffset + topLeft.X, topLeft.Y - 50), Color.White, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 1f);
                // The black bar is drawn twice, the second copy flipped and placed just left of
                // the first, forming a strip centered on topLeft.
                sb.Draw(blackBar, topLeft, null, new Color(0, 0, 0, 0.6f));
                sb.Draw(blackBar, new Vector2(topLeft.X - blackBar.Width, topLeft.Y), null, new Color(0, 0, 0, 0.6f), 0f, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 1f);

                //Score til first
                float scoreOffset = font.MeasureString(GlobalShare.world.ScoreScreen.ScoreTilFirst(GlobalShare.LocalPlayer)).X * 0.65f;
                // Score-to-first text is right-aligned to end 148 pixels past topLeft at 0.65
                // scale.
                sb.DrawString(font, GlobalShare.world.ScoreScreen.ScoreTilFirst(GlobalShare.LocalPlayer), new Vector2(topLeft.X + 148 - scoreOffset, topLeft.Y - 5), new Color(1, 1, 1, 0.8f), 0f, Vector2.Zero, 0.65f, SpriteEffects.None, 1f);
            }

            if (GlobalShare.LocalPlayer.Soldier.Life > 0)
            {
                float textAmmoClipScale = 1.0f;
                Vector2 textAmmoBox = new Vector2(166, 70); //x;y

                // Right-hand ammo panel: with no overscan, x = 1280 - 80 - 9 - 166 = 1025 and y =
                // 585.
                int innerDrawBoxX = (int)(1280f - quickScoreWidth - 9f - textAmmoBox.X - GlobalShare.UserOverscanX);

                int innerDrawBoxY = 585 - GlobalShare.UserOverscanY;

                float fontsize = 0.92f;


                Vector2 topCornerBox = new Vector2(innerDrawBoxX + 15, innerDrawBoxY - 17);

                #region warning
                // The ammo warning flashes below half a clip (under 15 for a 30-round clip), a
                // stricter threshold than the quarter-clip reload status in Update.
                if (GlobalShare.LocalPlayer.Soldier.WeaponManager.SelectedWeapon.Ammo < GlobalShare.LocalPlayer.Soldier.WeaponManager.SelectedWeapon.AmmoMaxClip / 2.0f)
                {

                    highlightTime += 0.16f;
                    // (sin + 1) / π ranges from 0 to about 0.64, so the flash swings from red
                    // toward white without reaching pure white.
                    float highlightIntencity = ((float)Math.Sin(highlightTime * 3) + 1) / (float)Math.PI;

                    Color warningColor1 = new Color(0.78f, 0.27f, 0.27f, _boxAlpha);
                    Color warningColor2 = new Color(1, 1, 1, _boxAlpha);

                    ColorAmmo = Color.Lerp(warningColor1, warningColor2, highlightIntencity);
                    EdgeColor = Color.Lerp(warningColor1, warningColor2, highlightIntencity);

                    textAmmoClipScale = 2f;

                }
                else
                {
                    // Outside the warning, the ammo colors ease 10% per frame back toward white at
                    // the current box alpha instead of snapping.
                    ColorAmmo = Color.Lerp(ColorAmmo, new Color(1f, 1f, 1f, _boxAlpha * textAmmoClipScale * 1.2f), 0.1f);
                    EdgeColor = Color.Lerp(EdgeColor, new Color(1f, 1f, 1f, _boxAlpha * textAmmoClipScale), 0.1f);

                    textAmmoClipScale = 1f;

                }
                #endregion

                //Outer Draw Box
                GraphicUtil.DrawRectangle(sb, new Rectangle(innerDrawBoxX, innerDrawBoxY, 155, 60), new Color(1, 1, 1, (0.4f * _boxAlpha)));
                // Darker strip across the lower 26 pixels of the 60-pixel panel, behind the
                // reserve-ammo and grenade counts.
                GraphicUtil.DrawRectangle(sb, new Rectangle(innerDrawBoxX, innerDrawBoxY + 34, 155, 26), new Color(0, 0, 0, (0.4f * _boxAlpha)));
                // Outline 3 pixels larger on each side, in the flashing edge color.
                GraphicUtil.RectangleDrawer.Draw(sb, new Rectangle(innerDrawBoxX - 3, innerDrawBoxY - 3, 161, 66), EdgeColor);

                #region AmmoClip

                // Clip count drawn as three fixed-width digits 29 pixels apart, with leading zeros
                // dimmed.
                DrawIntEvenly(sb, topCornerBox, GlobalShare.LocalPlayer.Soldier.WeaponManager.SelectedWeapon.Ammo, 29, ColorAmmo, fontsize, _textAlpha);
                #endregion

                Color ColorGrenade = new Color(0.9f, 0.9f, 0.9f, _textAlpha);

                #region draw grenade

                float grenadescale = 0.5f;

                sb.Draw(textureGrenade, new Vector2(topCornerBox.X + 72f, topCornerBox.Y + 48), new Rectangle?(srcGrenade), ColorGrenade, 0, Vector2.Zero, grenadescale, SpriteEffects.None, 1);

                #endregion

                #region round
                float roundscale = 0.5f;
                
                Color ammoColor = new Color(0.9f, 0.9f, 0.9f, _textAlpha);
                sb.Draw(textureRound, new Vector2(topCornerBox.X - 12f, topCornerBox.Y + 51), new Rectangle?(srcRound), ammoColor, 0, Vector2.Zero, roundscale, SpriteEffects.None, 1);

                // Infinite-ammo weapons show "- - -" in place of a reserve count; this check uses
                // the owning soldier's weapon.
                if (!_soldier.WeaponManager.SelectedWeapon.InfiniteAmmo)
                {
                    DrawIntEvenly(sb, new Vector2(topCornerBox.X + 13, topCornerBox.Y + 45), GlobalShare.LocalPlayer.Soldier.WeaponManager.SelectedWeapon.AmmoTotal, 18, Color.White, 0.54f, _textAlpha);
                }
                else
                    sb.DrawString(font, sidearmAmmo, new Vector2(topCornerBox.X + 10, topCornerBox.Y + 45), ammoColor, 0, Vector2.Zero, roundscale, SpriteEffects.None, 1);
                #endregion

                #region grenade
                // Grenade count comes from the string rebuilt in Update, not from the live value.
                sb.DrawString(font, grenades, new Vector2(topCornerBox.X + 91, topCornerBox.Y + 45), ammoColor, 0, Vector2.Zero, 0.54f, SpriteEffects.None, 1);
                #endregion
            }

            #region Health
            if (GlobalShare.LocalPlayer.Soldier.Life > 0)
            {
                // Any drop in life since the last Draw snaps the panel red; afterwards it eases 5%
                // per frame back to white.
                if (GlobalShare.LocalPlayer.Soldier.Life < lasthealth)
                {
                    HealthColor = new Color(0.78f, 0.27f, 0.27f, _boxAlpha);
                    HealthColorText = new Color(0.78f, 0.27f, 0.27f, _textAlpha);
                }
                else
                {
                    HealthColor = Color.Lerp(HealthColor, new Color(1f, 1f, 1f, 1.2f * _boxAlpha), 0.05f);
                    HealthColorText = Color.Lerp(HealthColor, new Color(1f, 1f, 1f, 1.2f * _boxAlpha), 0.05f);
                }
                // Recorded only while alive, so the first comparison after a respawn uses the life
                // seen before death.
                lasthealth = GlobalShare.LocalPlayer.Soldier.Life;

                Vector2 textHealthBox = new Vector2(166, 70); //x;y

                //Inner safe zone
                int innerDrawBoxX = (int)(quickScoreWidth + 20f + GlobalShare.UserOverscanX);
                // Left-hand health panel: with no overscan it starts at x = 80 + 20 = 100 and y =
                // 585.
                int innerDrawBoxY = 585 - GlobalShare.UserOverscanY;

                //Outer Draw Box
                GraphicUtil.DrawRectangle(sb, new Rectangle(innerDrawBoxX, innerDrawBoxY, 130, 40), new Color(1, 1, 1, (0.4f * _boxAlpha)));
                GraphicUtil.DrawRectangle(sb, new Rectangle(innerDrawBoxX, innerDrawBoxY, 42, 40), new Color(0, 0, 0, (0.4f * _boxAlpha)));
                GraphicUtil.RectangleDrawer.Draw(sb, new Rectangle(innerDrawBoxX - 3, innerDrawBoxY - 3, 136, 46), HealthColor);

                //Health texture icon
                sb.Draw(textureHealth, new Vector2(quickScoreWidth + 24f + GlobalShare.UserOverscanX, innerDrawBoxY + 4), new Rectangle?(srcHealth), HealthColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

                //Health
                Vector2 healthPosition = (font.MeasureString(health) / 2) * 1.0f;
                // The origin is half the measured string size, so the health number is centered on
                // the given point.
                sb.DrawString(font, health, new Vector2(quickScoreWidth + GlobalShare.UserOverscanX + 105f, innerDrawBoxY + 18), HealthColorText, 0, healthPosition, 1, SpriteEffects.None, 1);
            }
            #endregion

            //top banner countdown
            DrawTimer(sb);

            #region kill alert
            // Kill notice centered on x = 640 at y = 290. The killer's name is drawn a second time
            // in team color, slightly left of the prefix's end, over the white copy.
            if (killYouDisplayLength > 0)
            {

                Vector2 position = new Vector2(640f - killYouMessageTotalLength / 2f, 290);

                // killYouAlpha can go below zero during the fade; the byte cast takes the scaled
                // value as it stands.
                byte alpha = (byte)(killYouAlpha * 255);

                sb.DrawString(font, killYouBuilder, position, new Color(255, 255, 255, (int)alpha), 0, Vector2.Zero, killYouScale, SpriteEffects.None, 1);
                sb.DrawString(font, killYouPlayerBuilder, new Vector2(position.X + (killYouMessageLength - 15), 290), new Color(killYouDisplayColor.R, killYouDisplayColor.G, killYouDisplayColor.B, alpha), 0, Vector2.Zero, killYouScale, SpriteEffects.None, 1);
            }
            #endregion
        }

        /// <summary>
        /// Clamps a world position into the camera viewport rectangle, returning it unchanged when
        /// it is already inside.
        /// </summary>
        public Vector2 WorldToMini(Vector2 position)
        {
            Vector2 OutPut = position;

            if (position.X > GlobalShare.Camera.ViewPort.Right) OutPut.X = GlobalShare.Camera.ViewPort.Right;
            if (position.X < GlobalShare.Camera.ViewPort.Left) OutPut.X = GlobalShare.Camera.ViewPort.Left;
            if (position.Y > GlobalShare.Camera.ViewPort.Bottom) OutPut.Y = GlobalShare.Camera.ViewPort.Bottom;
            if (position.Y < GlobalShare.Camera.ViewPort.Top) OutPut.Y = GlobalShare.Camera.ViewPort.Top;

            return OutPut;
        }

        /// <summary>
        /// Draws the pickup signal.
        /// </summary>
        public void DrawPickupMessages(SpriteBatch sb)
        {
            // Draws every active pickup message in pool order; expired ones were already removed
            // in Update.
            for (LinkedListNode<PackPickupMessage> node = PackMessagePool.Actives.First;
                node != null; node = node.Next)
                node.Value.Draw(sb);
        }

        #region mode draws
        /// <summary>
        /// Draws the two team score panels, green at x = 499 and red at x = 657, each 128 wide.
        /// Scores are centered and team or flag icons are drawn inside.
        /// </summary>
        private void DrawTeamQuickScore(SpriteBatch sb)
        {
            int height = 60 + GlobalShare.UserOverscanY;

            StringBuilder1.Remove(0, StringBuilder1.Length);
            Utility.AppendWithoutGarbage(StringBuilder1, RulesEngine.GreenScore);
            // Half the scaled width; subtracting it centers the green score on x = 535.
            float offset = font.MeasureString(StringBuilder1).X * 0.8f / 2;

            int leftPlacement = 499;

            GraphicUtil.DrawRectangle(sb, new Rectangle(leftPlacement + 1, height + 1, 69, 52), new Color(1, 1, 1, 0.2f));
            GraphicUtil.DrawRectangle(sb, new Rectangle(leftPlacement + 1 + 70 + 1, height + 1, 55, 52), new Color((int)ColorScheme.GreenTeamColor.R, (int)ColorScheme.GreenTeamColor.G, (int)ColorScheme.GreenTeamColor.B, 190));
            GraphicUtil.RectangleDrawer.Draw(sb, new Rectangle(leftPlacement + 1 + 70, height + 1, 0, 52), new Color(0, 0, 0, 0.2f));
            GraphicUtil.RectangleDrawer.Draw(sb, new Rectangle(leftPlacement, height, 128, 54), new Color(0, 0, 0, 0.4f));
            sb.DrawString(font, StringBuilder1, new Vector2(leftPlacement + 36 - offset, height - 2), new Color(230, 230, 230, 200), 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 1f);

            // The second vector is the panel's midpoint (x = 563), used as the center for the flag
            // radar arrow in capture the flag.
            DrawIcon(sb, new Vector2(leftPlacement + 98, height + 26), Team.Green, new Vector2(leftPlacement + 64, height + 25));

            StringBuilder1.Remove(0, StringBuilder1.Length);
            Utility.AppendWithoutGarbage(StringBuilder1, RulesEngine.RedScore);
            float offset2 = font.MeasureString(StringBuilder1).X * 0.8f / 2;

            int rightPlacement = 657;

            GraphicUtil.DrawRectangle(sb, new Rectangle(rightPlacement + 1 + 57, height + 1, 69, 52), new Color(1, 1, 1, 0.2f));
            GraphicUtil.DrawRectangle(sb, new Rectangle(rightPlacement + 1, height + 1, 55, 52), new Color((int)ColorScheme.RedTeamColor.R, (int)ColorScheme.RedTeamColor.G, (int)ColorScheme.RedTeamColor.B, 190));
            GraphicUtil.RectangleDrawer.Draw(sb, new Rectangle(rightPlacement + 1 + 56, height + 1, 0, 52), new Color(0, 0, 0, 0.2f));
            GraphicUtil.RectangleDrawer.Draw(sb, new Rectangle(rightPlacement, height, 128, 54), new Color(0, 0, 0, 0.4f));
            // The red score is centered on x = 750, mirroring the green layout.
            sb.DrawString(font, StringBuilder1, new Vector2(rightPlacement + 93 - offset2, height - 2), new Color(230, 230, 230, 200), 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 1f);

            DrawIcon(sb, new Vector2(rightPlacement + 27, height + 25), Team.Red, new Vector2(rightPlacement + 64, height + 25));
        }

        #endregion

        #region Draw methods
        /// <summary>
        /// Draws a team's icon. Outside capture the flag it is the team logo; in capture the flag
        /// it is chosen by flag state, plus an arrow pointing to the flag.
        /// </summary>
        private void DrawIcon(SpriteBatch sb, Vector2 position, Team team, Vector2 center)
        {
            if (GlobalShare.world.GameType == GameType.CaptureTheFlag)
            {
                // The flag of the team being drawn, not of the local player's team.
                Flag flag = (team == Team.Red) ? GlobalShare.world.FlagRed : GlobalShare.world.FlagGreen;

                // A dropped flag shows its own team's dropped icon; a carried flag shows the icon
                // of the carrier's team; any other state shows the base icon.
                if (flag.State == FlagState.Dropped)
                {
                    if (team == Team.Red)
                        ctf_dropped_red.Draw(sb, position);
                    else
                        ctf_dropped_green.Draw(sb, position);
                }
                else if (flag.State == FlagState.EnRoute)
                {
                    //Render with carrier's icon
                    if (flag.Carrier.PlayerData.Team == Team.Green)
                        greenFlagCarrier.Draw(sb, position);
                    else
                        redFlagCarrier.Draw(sb, position);
                }
                else
                {
                    //Render regularly
                    if (team == Team.Red)
                        redBaseIcon.Draw(sb, position);
                    else
                        greenBaseIcon.Draw(sb, position);
                }

                //if player's soldier is alive AND flag is NOT being carried by the player
                if (GlobalShare.LocalPlayer.Soldier.Life > 0)
                {
                    // The arrow is skipped while the local soldier is the one carrying this flag.
                    if (flag.Carrier != GlobalShare.LocalPlayer.Soldier)
                    {
                        //Render CTF radar beacon; calculate angle
                        float angle = Utility.AngleBetweenVectors(
                            GlobalShare.LocalPlayer.Soldier.Position, flag.Position);

                        //Create and extend vector
                        Vector2 direction = Utility.RadiansToVector2(angle) * 105;

                        //Add position
                        Vector2 position2 = direction + center;

                        //Clamp to avoid clipping outside the mini-map's surface
                        float radius = 32f;
                        // The 105-pixel direction vector is clamped to a 132 by 64 box around the
                        // center, so a flag straight ahead (angle 0) lands at center.X + 66.
                        position2.X = MathHelper.Clamp(position2.X, center.X - 66, center.X + 66);
                        position2.Y = MathHelper.Clamp(position2.Y, center.Y - radius, center.Y + radius);

                        //Draw
                        textureCtfArrow.Draw(sb, position2,
                            (team == Team.Red)
                            ? ColorScheme.RedTeamColor
                            : ColorScheme.GreenTeamColor, angle + MathHelper.PiOver2,
                            0.9f);
                    }
                }

            }
            else
            {
                if (team == Team.Red)
                    redIcon.Draw(sb, position);
                else
                    greenIcon.Draw(sb, position);
            }
        }

        /// <summary>
        /// Draws a number with every digit at a fixed step, padded to at least three digits, with
        /// leading zeros at 45% of alpha. For 7 the digits "0", "0", "7" are drawn and the first
        /// two are dimmed.
        /// </summary>
        private void DrawIntEvenly(SpriteBatch sb, Vector2 position, int number, int spacing, Color color, float fontsize, float alpha)
        {
            Utility.IntToCharList(NumberCharacters, number);

            //Append zeroes to make 3 digits
            if (number < 100)
            {
                // Padding zeros go on the end of the list, which is drawn first, so they appear on
                // the left.
                NumberCharacters.Add('0');
            }
            if (number < 10)
            {
                NumberCharacters.Add('0');
            }

            // Stays true only while each digit drawn so far has been a zero; a nonzero digit ends
            // the dimming, so 105 draws its middle zero at full alpha.
            bool zerosDetected = false;

            while (NumberCharacters.Count > 0)
            {

                char nextChar = NumberCharacters[NumberCharacters.Count - 1];

                tempBuilder.Clear();
                tempBuilder.Append(nextChar);

                // Measures each new character once and caches half its width for centering.
                if (!CharacterMesurements.ContainsKey(nextChar))
                {
                    Vector2 vector = font.MeasureString(tempBuilder);
                    CharacterMesurements.Add(nextChar, vector.X / 2);
                }

                float offset = CharacterMesurements[nextChar];

                Color d = color;
                // Only the first of three digits can start the dim run; numbers of four or more
                // digits begin with a full-alpha digit.
                if ((NumberCharacters.Count == 3 || zerosDetected) && nextChar == '0')
                {
                    zerosDetected = true;
                    d = new Color(color.R, color.G, color.B, (int)(alpha * 0.45 / 1 * 255));
                }
                else
                {
                    d = new Color(color.R, color.G, color.B, (int)(alpha / 1 * 255));
                    zerosDetected = false;
                }

                // The origin shifts each glyph left by half its width, so narrow and wide digits
                // share the same column centers.
                sb.DrawString(font, tempBuilder, position, d, 0f,
                              new Vector2(offset * fontsize, 0), fontsize, SpriteEffects.None, 0);

                position.X += spacing;

                NumberCharacters.RemoveAt(NumberCharacters.Count - 1);
            }
        }

        /// <summary>
        /// Shows a countdown or "SUDDEN DEATH!" near the top center, only during the last 30
        /// seconds of a timed round.
        /// </summary>
        private void DrawTimer(SpriteBatch sb)
        {
            // float.MaxValue marks an untimed round, so no timer is drawn.
            if (GlobalShare.world.MaxTime == float.MaxValue)
                return;

            TimeSpan remaining = TimeSpan.FromSeconds(GlobalShare.world.MaxTime - GlobalShare.world.TotalElapsedTime);

            // More than 30 seconds left shows nothing.
            if(remaining.TotalSeconds > 30)
                return;

            Color textColor = Color.White;

            // Ten seconds or less flashes the text between red and toward white, with the same
            // (sin + 1) / π intensity as the ammo warning.
            if (remaining.TotalSeconds <= 10)
            {
                timerHighlightTime += 0.16f;
                float highlightIntencity = ((float)Math.Sin(timerHighlightTime * 3) + 1) / (float)Math.PI;

                Color warningColor1 = new Color(200, 70, 70);
                Color warningColor2 = new Color(1, 1, 1);

                textColor = Color.Lerp(warningColor1, warningColor2, highlightIntencity);

            }
            else
            {
                textColor = Color.Lerp(textColor, new Color(1f, 1f, 1f, 1.2f), 0.1f);
            }

            // In sudden death the label replaces the countdown, centered on x = 640 at 0.75 scale.
            if (GlobalShare.world.SuddenDeath)
            {
                float suddenDeathOffset = font.MeasureString(suddenDeath).X * killYouScale;

                sb.DrawString(font, suddenDeath, new Vector2(640f - suddenDeathOffset / 2, 107 + GlobalShare.UserOverscanY), textColor, 0, Vector2.Zero, killYouScale, SpriteEffects.None, 0);
            }
            else
            {
                // The timer list is built back to front, "s" first, because the drawing loop reads
                // from the end: the result reads like "-07.4s".
                TimerCharacters.Add(charSeconds);

                // Fraction of the second rounded to one decimal, times ten, minus one: with 12.46
                // seconds left, 0.46 rounds to 0.5, giving 5 and then 4.
                double milliseconds = (Math.Round(remaining.TotalSeconds - Math.Floor(remaining.TotalSeconds), 1) * 10) - 1;
                Utility.IntToCharList(TimerCharacters, (int)milliseconds);

                TimerCharacters.Add(charPeriod);

                // Seconds component of the remaining time, padded with a zero below 10 so it
                // always shows two digits.
                Utility.IntToCharList(TimerCharacters, remaining.Seconds);
                if (remaining.Seconds < 10)
                    TimerCharacters.Add(charZero);

                TimerCharacters.Add(charMinus);

                Vector2 position = new Vector2(575, 105 + GlobalShare.UserOverscanY);
                int spacing = 30;
                float fontsize = 1f;
                float alpha = 1f;

                // Draws each character on a 30-pixel step from x = 575, removing it from the list
                // after drawing.
                while (TimerCharacters.Count > 0)
                {

                    char nextChar = TimerCharacters[TimerCharacters.Count - 1];

                    tempBuilder.Clear();
                    tempBuilder.Append(nextChar);

                    if (!TimerCharacterMesurements.ContainsKey(nextChar))
                    {
                        Vector2 vector = font.MeasureString(tempBuilder);
                        TimerCharacterMesurements.Add(nextChar, vector.X / 2);
                    }

                    float offset = TimerCharacterMesurements[nextChar];

                    Color d = new Color(textColor.R, textColor.G, textColor.B, (int)(alpha / 1 * 255));
                    sb.DrawString(font, tempBuilder, position, d, 0f,
                                  new Vector2(offset * fontsize, 0), fontsize, SpriteEffects.None, 0);

                    position.X += spacing;

                    // Tightens spacing: the step after the minus sign shrinks by 4, and the steps
                    // after the last seconds digit and after the period shrink by 9.
                    if (tempBuilder[0] == charMinus)
                        position.X -= 4;
                    else if (tempBuilder[0] == charPeriod || (TimerCharacters.Count > 2 && TimerCharacters[TimerCharacters.Count - 2] == charPeriod))
                        position.X -= 9;

                    TimerCharacters.RemoveAt(TimerCharacters.Count - 1);
                }
            }

        }

        #endregion

        #region alert

        /// <summary>
        /// Draws the alert system's content; the alert system is updated at the start of Update.
        /// </summary>
        public void DrawAlerts(SpriteBatch sb)
        {
            this.AlertSystem.Draw(sb);
        }

        #endregion
    }
}
