/*
 * A screen that darkens whatever is beneath it while other screens load, and removes itself once
 * it is active and the only screen the manager still holds. Load builds it, adds it to the
 * ScreenManager and then calls LoadSettings, which needs the manager's graphics device and font.
 * Update loops a three-second animation clock that drives two curves, one for a fade value and one
 * for horizontal text positions, while Draw sets the flag that the next Update uses to remove the
 * screen. The spinning icon and "Loading..." text are drawn only when loadingIsSlow is set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.ScreenManagment
{
    /// <summary>
    ///     The loading screen is shown on top of the other screens while data is
    ///     being loaded. Once it is the only screen left, it removes itself.
    /// </summary>
    public class LoadingScreen : GameScreen
    {
        #region Fields

        private EventHandler<EventArgs> loadNextScreen;

        private bool loadingIsSlow;
        private bool otherScreensAreGone;
        private string message2 = "testing ...";
        private string loadmessage = "Loading...";
        private const string message = "Loading";
        private float scale;
        private float elapsedtime = 0;
        private Vector2 textPosition;
        private Vector2 textPosition2;
        private Vector2 viewportSize;
        private float halfScreen;
        private Vector2 textSize;
        private Vector2 textSize2;
        private float halfScreen2;
        private float alpha;
        private Color color;
        private SpriteFont BigFont;
        private Curve curve;
        private Curve curve2;
        private ContentManager Manager;

        private Texture2D busyTexture;
        private Rectangle busySource;

        #endregion

        #region Initialization

        /// <summary>
        ///     The constructor is private: loading screens should
        ///     be activated via the static Load method instead.
        /// </summary>
        private LoadingScreen(string text)
        {
            scale = 1;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            message2 = text;
        }

        private void LoadSettings()
        {
            // Replaces the half-second TransitionOnTime set in the constructor.
            TransitionOnTime = TimeSpan.FromSeconds(1f);
            TransitionOffTime = TimeSpan.FromSeconds(0f);

            var viewport = ScreenManager.GraphicsDevice.Viewport;
            viewportSize.X = viewport.Width;
            viewportSize.Y = viewport.Height;

            textSize = ScreenManager.Font.MeasureString(message) * scale;
            textSize2 = ScreenManager.Font.MeasureString(message2) * scale;
            // Zeroing the Y size puts message2's top edge on the viewport's vertical middle rather
            // than centering the whole line.
            textSize2.Y = 0;
            textPosition2 = (viewportSize - textSize2) / 2f;
            textPosition = (viewportSize - textSize) / 2f;

            // Fade curve rising from 0 at 0s to 1 at 1.5s and back to 0 at 3s, matching the
            // three-second loop in Update.
            curve = new Curve();
            curve.Keys.Add(new CurveKey(0, 0));
            curve.Keys.Add(new CurveKey(1.5f, 1f));
            curve.Keys.Add(new CurveKey(3f, 0));

            // Position curve keyed with linear tangents; on a 1280-wide viewport it passes 0, 490,
            // 640, 790 and 1280 at 0, 0.5, 1.5, 2.5 and 3 seconds, so the motion slows through the
            // middle 300 pixels.
            curve2 = new Curve();
            curve2.Keys.Add(new CurveKey(0, 0));
            curve2.Keys.Add(new CurveKey(0.5f, viewport.Width / 2f - 150));
            curve2.Keys.Add(new CurveKey(1.5f, viewport.Width / 2f));
            curve2.Keys.Add(new CurveKey(2.5f, viewport.Width / 2f + 150));
            curve2.Keys.Add(new CurveKey(3, viewport.Width));
            curve2.ComputeTangents(CurveTangent.Linear, CurveTangent.Linear);
        }

        /// <summary>
        ///     Activates the loading screen.
        /// </summary>
        public static LoadingScreen Load(ScreenManager screenManager, string text, bool loadingIsSlow)
        {
            var loadingScreen = new LoadingScreen(text);
            loadingScreen.loadingIsSlow = loadingIsSlow;

            // Create and activate the loading screen.
            screenManager.AddScreen(loadingScreen);
            // LoadSettings reads ScreenManager, so it comes after AddScreen has attached the
            // screen to the manager.
            loadingScreen.LoadSettings();

            return loadingScreen;
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            elapsedtime += (float) gameTime.ElapsedGameTime.TotalSeconds;
            var left = 0f;
            var right = 0f;

            // Wrapping at 3 seconds restarts both curves; the small overshoot past 3 is dropped
            // rather than carried over.
            if (elapsedtime >= 3f)
            {
                elapsedtime = 0;
            }

            alpha = curve.Evaluate(elapsedtime);
            var x = curve2.Evaluate(elapsedtime);

            // The first text's center follows x from left to right while the second is mirrored,
            // so at x = 490 on a 1280-wide viewport the first is centered at 490 and the second at
            // 790.
            left = x;
            right = (viewportSize.X - x);

            textPosition.X = left - textSize.X / 2f;
            textPosition2.X = right - textSize2.X / 2f;

            // otherScreensAreGone is set in Draw, so removal happens on the update after the first
            // draw that found this screen alone and active.
            if (otherScreensAreGone)
            {
                ScreenManager.RemoveScreen(this);
            }
        }

        public override void LoadContent()
        {
            Manager = new ContentManager(ScreenManager.Game.Services);

            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "grenade", out busySource, out busyTexture);

            BigFont = Manager.Load<SpriteFont>("Content/Fonts/MenuFont1");
            BigFont.Spacing = -20f;

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        /// <summary>
        ///     Draws the loading screen.
        /// </summary>
        public override void Draw(SpriteBatch screenSpriteBatch, GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(screenSpriteBatch, TransitionAlpha * 2 / 3);
            if (ScreenState == ScreenState.Active && ScreenManager.GetScreens().Length == 1)
                otherScreensAreGone = true;

            if (loadingIsSlow)
            {
                color = ColorScheme.GUIHighLightColor;
                // Rotating around the center of the source rectangle makes the icon spin in place
                // at 4 radians per second instead of swinging around its corner.
                var Origin = new Vector2(busySource.Width / 2, busySource.Height / 2);
                var rotation = (float) gameTime.TotalGameTime.TotalSeconds * 4;
                // A full-resolution opaque black rectangle hides everything beneath, on top of the
                // partial fade above.
                GraphicUtil.DrawRectangle(screenSpriteBatch, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), new Color(0, 0, 0, 255));

                color = new Color(255, 255, 255, (int)TransitionAlpha);

                screenSpriteBatch.DrawString(BigFont, loadmessage, new Vector2(520, 295), new Color(255, 255, 255, (int)TransitionAlpha), 0.0f, Vector2.Zero, 0.85f, SpriteEffects.None, 1);
                screenSpriteBatch.Draw(busyTexture, new Vector2(725, 320), busySource, color, rotation, Origin, 1.0f,
                    SpriteEffects.None, 0.0f);
            }
        }

        public override void DrawAdditive(SpriteBatch screenSpriteBatch, GameTime gameTime)
        {
        }

        #endregion
    }
}
