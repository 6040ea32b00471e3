/*
 * Keeps a stack of GameScreen objects as a game component, loads shared fonts and textures once,
 * and exposes them to screens through public members. Each Update walks a copy of the stack from
 * the top down: only the topmost active screen gets input, and lower screens are told when a
 * non-popup covers them. Each Draw renders the screens bottom to top inside one SpriteBatch, then
 * overlays a save indicator and the mouse crosshair. AddScreen and RemoveScreen maintain the list
 * and load or unload each screen's content. After the press-start stage, a controller-disconnect
 * popup is pushed when the pad drops.
 */
using Discord.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectX.ScreenManagment.Screens;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ProjectX.ScreenManagment
{
    public class ScreenManager : DrawableGameComponent
    {


        private readonly ContentManager content;
        private readonly IGraphicsDeviceService graphicsDeviceService;
        private readonly InputState input = new InputState();

        public Texture2D botwarTexture;
        private Texture2D blankTexture;
        public Texture2D gameLogoTexture;
        public Rectangle srcgameLogoTexture;
        public Vector2 LogoOrigin;

        /// <summary>
        /// Index 0 is the bottom screen and the last entry is the topmost; Update consumes it from
        /// the end and Draw iterates from the start.
        /// </summary>
        public readonly List<GameScreen> screens = new List<GameScreen>();
        private readonly List<GameScreen> screensToDraw = new List<GameScreen>();
        /// <summary>
        /// Per-frame snapshot of screens; RemoveScreen also deletes from it, so a screen removed
        /// while another one updates is not updated later in that frame.
        /// </summary>
        private readonly List<GameScreen> screensToUpdate = new List<GameScreen>();

        private SpriteFont font;
        private SpriteFont fontBold;
        private SpriteBatch spriteBatch;

        private Rectangle titleSafeArea;

        public Texture2D Texture_A_Button;
        public Texture2D Texture_B_Button;
        Sprite Grenade;
        public Texture2D SaveIcon;
        public Texture2D SaveIconShadow;
        public Vector2 LogoPosition = new Vector2(620, 160);
        Texture2D _crossHireTexture;
        /// <summary>
        /// The setter derives CrossHireOrigin from srcCrossHire, so srcCrossHire must be assigned
        /// before the texture; a 32 by 32 source gives origin (16, 16), centring the sprite on the
        /// draw point.
        /// </summary>
        protected Texture2D CrossHireTexture 
        {
            get 
            {
                return _crossHireTexture;
            }
            set 
            {
                _crossHireTexture = value;
                CrossHireOrigin = new Vector2(srcCrossHire.Width/2,srcCrossHire.Height/2);
            }
        }  
        protected Vector2 CrossHireOrigin;
        protected Rectangle srcCrossHire;

        public Game Game { get { return base.Game; } }
        public GraphicsDevice GraphicsDevice { get { return base.GraphicsDevice; } }
        public ContentManager Content { get { return content; } }
        public SpriteFont Font { get { return font; } }
        public bool TraceEnabled { get => traceEnabled; set => traceEnabled = value; }
        public Rectangle TitleSafeArea
        {
            get { return titleSafeArea; }
        }

        private bool traceEnabled;
        public bool PastPressStart;
        public bool ShowingReconnectScreen;

        public ScreenManager(Game game, ContentManager contentManager)
            : base(game)
        {
            content = contentManager;

            // Construction throws InvalidOperationException when the game registers no graphics
            // device service, so later null checks on the service itself always pass.
            graphicsDeviceService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
            if (graphicsDeviceService == null)
                throw new InvalidOperationException("No graphics device service.");

            // Publishes this manager's InputState globally, so code outside the screen stack reads
            // the same per-frame pad and key state.
            GlobalShare.InputState = input;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = content.Load<SpriteFont>("Fonts/MenuFont1");
            blankTexture = content.Load<Texture2D>("Textures/blank");

            // Negative spacing pulls glyphs 20 units closer; screens measure and draw with this
            // same font through Font, so their layouts depend on this value.
            font.Spacing = -20f;

            SaveIcon = content.Load<Texture2D>("Textures/save");
            SaveIconShadow = content.Load<Texture2D>("Textures/saveShadow");
            Grenade = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "grenade");
            gameLogoTexture = Content.Load<Texture2D>("Textures/Menus/gamelogo");
            srcgameLogoTexture = new Rectangle(0,0, gameLogoTexture.Width, gameLogoTexture.Height);
            LogoOrigin = new Vector2(srcgameLogoTexture.Width / 2f, srcgameLogoTexture.Height / 2f);

            botwarTexture = Content.Load<Texture2D>("Textures/botwar");


            // Screens added before a graphics device existed get their content here.
            foreach (GameScreen screen in screens)          
                screen.LoadContent();


            // Insets 5 percent on every edge: a 1280 by 720 viewport at the origin gives (64, 36,
            // 1152, 648).
            titleSafeArea = new Rectangle(
             (int)Math.Floor(GraphicsDevice.Viewport.X + GraphicsDevice.Viewport.Width * 0.05f)
             , (int)Math.Floor(GraphicsDevice.Viewport.Y + GraphicsDevice.Viewport.Height * 0.05f)
             , (int)Math.Floor(GraphicsDevice.Viewport.Width * 0.9f)
             , (int)Math.Floor(GraphicsDevice.Viewport.Height * 0.9f));


            // The stats screen is built and loaded here but stored in GlobalShare, not in the
            // screen list, so this manager does not update or draw it unless it is added.
            GlobalShare.StatScreen = new Screens.StatsScreen();
            GlobalShare.StatScreen.LoadContent();
            GlobalShare.StatScreen.ScreenManager = this;

            // The out rectangle is filled before the CrossHireTexture setter runs, which reads it
            // to compute the origin.
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "crossHair", out srcCrossHire, out Texture2D C);
            CrossHireTexture = C;
        }

        protected override void UnloadContent()
        {
            // Releases every asset loaded through this ContentManager, then each screen unloads
            // its own content.
            content.Unload();

            foreach (GameScreen screen in screens)
            {
                screen.UnloadContent();
            }
        }
        public override void Update(GameTime gameTime)
        {
            input.Update();

            // Fires only on the frame the pad goes from connected to disconnected;
            // ShowingReconnectScreen blocks a second popup until the popup's Accepted event clears
            // it.
            if (PastPressStart && !ShowingReconnectScreen
                && input.LastGamePadState.IsConnected && !input.CurrentGamePadState.IsConnected)
            {
                ControllerDisconnectedScreen d = new ControllerDisconnectedScreen();
                d.Accepted += ControllerDisconnect_Accepted;
                AddScreen(d);
                ShowingReconnectScreen = true;
            }

            // Make a copy of the master screen list, to avoid confusion if
            // the process of updating one screen adds or removes others.
            screensToUpdate.Clear();

            for (int i = 0; i < screens.Count; i++)
            {
                GameScreen screen = screens[i];
                screensToUpdate.Add(screen);
            }

            // When the game window is inactive this starts true, so no screen receives input that
            // frame.
            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            // Loop as long as there are screens waiting to be updated.
            while (screensToUpdate.Count > 0)
            {
                // Pop the topmost screen off the waiting list.
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                // Update the screen.
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Screens that are transitioning off or hidden neither take input nor cover the
                // screens below them.
                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)
                {
                    // If this is the first active screen we came across,
                    // give it a chance to handle input.
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);

                        // Only the first active screen from the top handles input; every lower
                        // screen sees otherScreenHasFocus as true.
                        otherScreenHasFocus = true;
                    }

                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        private void ControllerDisconnect_Accepted(object sender, EventArgs e)
        {
            ShowingReconnectScreen = false;
        }

        [Conditional("DEBUG")]
        private void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            for (int i = 0; i < screens.Count; i++)
            {
                GameScreen screen = screens[i];
                screenNames.Add(screen.GetType().Name);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            screensToDraw.Clear();

            // Copy the screens to the drawing queue, since drawing a screen
            // may change the Screens collection.
            for (int i = 0; i < screens.Count; i++)
            {
                GameScreen screen = screens[i];

                screensToDraw.Add(screen);
            }

            // All screens draw into this one begun batch in list order. Deferred mode keeps call
            // order, so later screens appear on top, and color alpha is applied as
            // non-premultiplied.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            for (int i = 0; i < screensToDraw.Count; i++)
            {
                GameScreen screen = screensToDraw[i];                

                // ForceHidden suppresses drawing without changing the screen's state or stopping
                // its updates.
                if (screen.ScreenState == ScreenState.Hidden || screen.ForceHidden)
                    continue;

                screen.Draw(spriteBatch, gameTime);
            }

            if (GlobalShare.SaveDevice != null && GlobalShare.SaveDevice.IsBusy)
            {
                var Final_Y = 100f;

                // At 6 radians per second, period ranges from 0 to 2/π (about 0.64). The icon
                // therefore bobs between Y 100 and about 106.4, and the shadow scale swings
                // between 0.65 and about 0.71.
                float period = ((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6) + 1) / (float)Math.PI;
                float Y = Final_Y + period * 10;
                float X = 140;
                float Scale = 0.65f + period * 0.1f;



      
                Color C = Color.Lerp(ColorScheme.RedTeamColor, Color.Black, period);
                // Both sprites are drawn around their centres; the shadow stays fixed at Y 140
                // while only the icon moves.
                spriteBatch.Draw(SaveIcon, new Vector2(X, Y), null, Color.White
                    , 0, new Vector2(SaveIcon.Width / 2, SaveIcon.Height / 2), 0.7f, SpriteEffects.None, 0f);
                spriteBatch.Draw(SaveIconShadow, new Vector2(X, Final_Y + 40), null, Color.White
                    , 0, new Vector2(SaveIconShadow.Width / 2, SaveIconShadow.Height / 2), Scale, SpriteEffects.None, 0f);
            }
                    if (GlobalShare.ShowMouse)
                    {
                        var Mo = Mouse.GetState();
                        Vector2 Offset = new Vector2(2, 1);
                        // Drawn last in the batch so the crosshair sits above every screen,
                        // centred on the mouse position through CrossHireOrigin.
                        spriteBatch.Draw(CrossHireTexture, new Vector2(Mo.X, Mo.Y), srcCrossHire, Color.White
                            , 0, CrossHireOrigin, 1f, SpriteEffects.None, 0);
                    }



            spriteBatch.End();
        }

        /// <summary>
        /// Stretches the blank texture over the rectangle so the color alone gives a solid fill;
        /// the batch must already be begun.
        /// </summary>
        public void DrawRectangle(SpriteBatch spritebatch, Rectangle rectangle, Color color)
        {
            spritebatch.Draw(blankTexture, rectangle, color);
        }


        public void AddScreen(GameScreen screen)
        {
            // Assigned before LoadContent so the screen can reach the shared font and textures
            // while loading.
            screen.ScreenManager = this;

            // The service is never null after construction, so this only defers loading until a
            // device exists.
            if (graphicsDeviceService != null && graphicsDeviceService.GraphicsDevice != null)
            {
                screen.LoadContent();

            }
            // Keeps an AlwaysTop screen at the top: adding S to [A, T] with T AlwaysTop gives [A,
            // S, T]. Only the last entry is checked.
            if (screens.Count > 0 && screens[screens.Count - 1].AlwaysTop)
                screens.Insert(screens.Count-1, screen);
            else
                screens.Add(screen);
        }
 
        public void RemoveScreen(GameScreen screen)
        {
            if (graphicsDeviceService != null && graphicsDeviceService.GraphicsDevice != null)
            {
                screen.UnloadContent();
  
            }
            // Setting Hidden also stops Draw from rendering the screen if it is still in the
            // current draw snapshot.
            screen.ScreenState = ScreenState.Hidden;

            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }


        public GameScreen[] GetScreens()
        {
            // Returns a copy, so callers can iterate it while screens are added or removed.
            return screens.ToArray();
        }

        public void FadeBackBufferToBlack(SpriteBatch SpriteBatch, int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            // The byte cast keeps only the low 8 bits, so alpha should be 0 to 255. Under
            // non-premultiplied blending, 255 paints full black and 0 leaves the frame unchanged.
            SpriteBatch.Draw(blankTexture, new Rectangle(0,0, viewport.Width, viewport.Height), new Color(0, 0, 0, (int)(byte)alpha));
        }

    }
}
