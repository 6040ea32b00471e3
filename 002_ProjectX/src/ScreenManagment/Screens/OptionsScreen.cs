/*
 * Builds and runs the options menu: six entries for a controls view, music, brightness, contrast,
 * HUD auto-hide and fullscreen, whose values live in shared GlobalShare settings. Selecting an
 * entry toggles a setting at once, or for brightness and contrast toggles Locked, so that
 * HandleInput then steps the value with left and right at a rate limited by a timer that Update
 * counts down. The screen owns a hidden ViewControlsScreen and passes Update and Draw to it while
 * it is not Hidden. Cancelling first closes that view, and otherwise writes the settings to
 * storage and exits.
 */
namespace ProjectX.ScreenManagment.Screens
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Input;

    using EasyStorage;

    using System.IO;
    public class OptionsScreen : MenuScreen
    {

        /// <summary>
        /// Minimum seconds between two brightness or contrast steps, so holding a direction moves
        /// about 8 steps per second.
        /// </summary>
        const float maxNavTime = 0.125f;
        /// <summary>
        /// Set to maxNavTime after each step and lowered by Update; it may go below zero, which
        /// HandleInput treats the same as zero.
        /// </summary>
        float remainingNavTime;

        /// <summary>
        /// Used as the menu position unless the side-panel constructor replaces it.
        /// </summary>
        static readonly Vector2 position = new Vector2(375, 270);

        /// <summary>
        /// Only set by the side-panel constructor; OnCancel clears ForceHidden on it for popups and
        /// then drops the reference.
        /// </summary>
        GameMenuScreen parent;

        /// <summary>
        /// Chooses between the side-panel layout and the full-width layout in both the Back hit
        /// test and Draw.
        /// </summary>
        bool SidePanel;

        /// <summary>
        /// True while the mouse is over the Back label; HandleInput keeps it in step and Draw uses
        /// it to turn the label red.
        /// </summary>
        bool overBack;

        /// <summary>
        /// Held privately rather than pushed as its own screen, so this class has to drive its
        /// Update, Draw and exit.
        /// </summary>
        ViewControlsScreen ControlScreen;

        const string BackString = "Back";
        const string SelectString = "Accept";
        const string ChangeString = "Change";
        
        /// <summary>
        /// In side-panel mode the menu takes GameMenuScreen.position, and all Back and hint
        /// positions are then placed relative to it.
        /// </summary>
        public OptionsScreen(bool popup, GameMenuScreen parent, bool sidePanel)
            : base(position)
        {
            this.parent = parent;

            this.IsPopup = popup;

            this.SidePanel = sidePanel;
            if (sidePanel) this.menuPosition = GameMenuScreen.position;

            this.Construct();

        }

        /// <summary>
        /// Leaves parent null and SidePanel false, so this form always uses the full-width layout.
        /// </summary>
        public OptionsScreen(bool popup)
            : base(position)
        {

            this.IsPopup = popup;

            this.Construct();

        }

        /// <summary>
        /// The order of entries is the index contract used by OnSelectEntry (0 to 5) and by the
        /// selectedEntry checks in HandleInput (2 and 3), so adding or reordering entries means
        /// updating both.
        /// </summary>
        public void Construct()
        {

            TransitionOnTime = TimeSpan.FromSeconds(1.0f);
            TransitionOffTime = TimeSpan.FromSeconds(0.0f);

            this.Scale = 0.8f;

            // Clearing first means a second call rebuilds the labels from current settings instead
            // of adding duplicates.
            MenuEntries.Clear();

            MenuEntries.Add("View Controls");
            MenuEntries.Add("Music: " + (GlobalShare.UserMusic ? "On" : "Off"));

            MenuEntries.Add("Brightness: " + GlobalShare.UserBrightness);
            MenuEntries.Add("Contrast: " + GlobalShare.UserContrast);
            MenuEntries.Add("Auto-Hide HUD: " + (GlobalShare .UserAutoHideHUD? "On" : "Off"));
            MenuEntries.Add("Fullscreen: " + (GlobalShare.UserFullscreen ? "On" : "Off"));

            // The controls view is given the shared ScreenManager and has its content loaded here
            // because it is never added through the usual screen path; starting it Hidden keeps it
            // out of Update and Draw until entry 0 is chosen.
            ControlScreen = new ViewControlsScreen(true);
            ControlScreen.ScreenManager = GlobalShare.ScreenManager;
            ControlScreen.LoadContent();
            ControlScreen.ScreenState = ScreenState.Hidden;

        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {

            // Presence is set only while this screen has focus and is uncovered, so a screen on
            // top can set its own presence.
            if (!coveredByOtherScreen && !otherScreenHasFocus)
            {
                PresenceHelper.UpdatePresence(GamerPresenceMode.Options);

            }

            if (ControlScreen.ScreenState != ScreenState.Hidden)
                ControlScreen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Counting down only while positive stops the timer from drifting far below zero
            // during long idle spells.
            if (remainingNavTime > 0)
                remainingNavTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;


        }
        public override void HandleInput(InputState input)
        {

            // The mouse is read from GlobalShare.InputState, while the sliders below read the
            // InputState passed in.
            Vector2 mousepos = new Vector2(GlobalShare.InputState.CurrentMouseState.X, GlobalShare.InputState.CurrentMouseState.Y);

            // Hit box of the Back label in the full-width layout; the side-panel branch moves it
            // to the spot where Draw writes the label there.
            Rectangle optionright = new Rectangle(379, 586, 80, 23);

            if (SidePanel)
            {
                optionright.X = (int)menuPosition.X + 35;
                optionright.Y = 566;
            }

            bool overthisone = false;

            // The test includes the right and bottom edges, so a cursor at X 459 or Y 609 still
            // counts as over the box.
            if (mousepos.X >= optionright.X && mousepos.X <= optionright.Right
                            && mousepos.Y >= optionright.Y && mousepos.Y <= optionright.Bottom)
            {
                overthisone = true;
            }

            // The move cue plays on each change, both entering and leaving the label.
            if (overthisone != overBack)
            {
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                overBack = overthisone;
            }

            if (overBack)
            {
                // Fires only on the frame the button goes from released to pressed, so holding it
                // down cancels once.
                if (GlobalShare.InputState.CurrentMouseState.LeftButton == ButtonState.Pressed &&
                    GlobalShare.InputState.LastMouseState.LeftButton == ButtonState.Released)
                {
                    OnCancel();
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Cancel);

                }

            }

            // Locked is switched by selecting entry 2 or 3, which turns those rows into sliders
            // until selected again.
            if (Locked)
            {

                if (selectedEntry == 2)
                {

                    if (remainingNavTime <= 0)
                    {

                        // Any leftward stick tilt or the Left key counts; the timer check above
                        // limits it to one step per maxNavTime.
                        if (input.CurrentGamePadState.ThumbSticks.Left.X < 0 || input.CurrentKeyboardState.IsKeyDown (Keys.Left))
                        {
                            GlobalShare.UserBrightness--;
                            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select2Alt);
                            // Clamping after the decrement keeps the value within 0 to 100.
                            if (GlobalShare.UserBrightness < 0) GlobalShare.UserBrightness = 0;
                            MenuEntries[selectedEntry] = "Brightness: " + GlobalShare.UserBrightness;
                            remainingNavTime = maxNavTime;
                            // Maps 0..100 onto -0.2..0.2 around 50; for example 75 gives 0.2 * 25
                            // / 50 = 0.1 and 0 gives -0.2.
                            GlobalShare.ComputedBrightness = .2f * (GlobalShare.UserBrightness - 50) / 50.0f;

                        }

                        if (input.CurrentGamePadState.ThumbSticks.Left.X > 0 || input.CurrentKeyboardState.IsKeyDown (Keys.Right))
                        {
                            GlobalShare.UserBrightness++;
                            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select2Alt);
                            if (GlobalShare.UserBrightness > 100) GlobalShare.UserBrightness = 100;
                            MenuEntries[selectedEntry] = "Brightness: " + GlobalShare.UserBrightness;
                            remainingNavTime = maxNavTime;
                            GlobalShare.ComputedBrightness = .2f * (GlobalShare.UserBrightness - 50) / 50.0f;

                        }

                    }
                }

                else if (selectedEntry == 3)
                {

                    if (remainingNavTime <= 0)
                    {

                        if (input.CurrentGamePadState.ThumbSticks.Left.X < 0 || input.CurrentKeyboardState.IsKeyDown (Keys.Left))
                        {
                            GlobalShare.UserContrast--;
                            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select2Alt);
                            if (GlobalShare.UserContrast < 0) GlobalShare.UserContrast = 0;
                            MenuEntries[selectedEntry] = "Contrast: " + GlobalShare.UserContrast;
                            remainingNavTime = maxNavTime;
                            // Maps 0..100 onto 0.5..1.5 around 1; for example 20 gives 1 + 0.5 *
                            // (-30) / 50 = 0.7.
                            GlobalShare.ComputedContrast = 1f + .5f * (GlobalShare.UserContrast - 50) / 50.0f;

                        }

                        if (input.CurrentGamePadState.ThumbSticks.Left.X > 0 || input.CurrentKeyboardState.IsKeyDown(Keys.Right))
                        {
                            GlobalShare.UserContrast++;
                            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select2Alt);
                            if (GlobalShare.UserContrast > 100) GlobalShare.UserContrast = 100;
                            MenuEntries[selectedEntry] = "Contrast: " + GlobalShare.UserContrast;
                            remainingNavTime = maxNavTime;
                            GlobalShare.ComputedContrast = 1f + .5f * (GlobalShare.UserContrast - 50) / 50.0f;

                        }


                    }
                }

            }

            // Runs after the slider handling so the base menu sees this frame's input too.
            base.HandleInput(input);

        }


        protected override void OnSelectEntry(int entryIndex)
        {

            switch (entryIndex)
            {

                case 0:
                    // Showing the view restarts its transition from position 1 and clears
                    // IsExiting, so a view that was closed before can be opened again.
                    ControlScreen.ScreenState = ScreenState.TransitionOn;
                    ControlScreen.TransitionPosition = 1.0f;
                    ControlScreen.IsExiting = false;
                    break;


                case 1:

                    GlobalShare.UserMusic = !GlobalShare.UserMusic;
                    // In popup mode only the flag changes and the soundtrack is left as it is.
                    if(!IsPopup) {
                        if(GlobalShare.UserMusic) GlobalShare.Soundtrack.Play(.5f);
                        else GlobalShare.Soundtrack.Fadeout(.5f);
                    }

                    MenuEntries[entryIndex] = "Music: " + (GlobalShare.UserMusic ? "On" : "Off");
                    break;


                // Cases 2 and 3 only toggle Locked; the values are changed in HandleInput.
                case 2:

                    Locked = !Locked;

                    break;

                case 3:

                    Locked = !Locked;

                    break;
                                    

                case 4:

                    GlobalShare.UserAutoHideHUD = !GlobalShare.UserAutoHideHUD;
                    MenuEntries[entryIndex] = "Auto-Hide HUD: " + (GlobalShare.UserAutoHideHUD ? "On" : "Off");
                    break;

                case 5:

                    GlobalShare.UserFullscreen = !GlobalShare.UserFullscreen;
                    MenuEntries[entryIndex] = "Fullscreen: " + (GlobalShare.UserFullscreen ? "On" : "Off");
                    
                    // Reads the current display mode each time, so fullscreen uses whatever the
                    // desktop size is at the moment of the toggle.
                    GlobalShare.DesktopResolution = new Point(GlobalShare.GraphicsDevice.DisplayMode.Width, GlobalShare.GraphicsDevice.DisplayMode.Height);
                    
                    if (GlobalShare.UserFullscreen)
                    {
                        GlobalShare.DisplayResolution = GlobalShare.DesktopResolution;
                        GlobalShare.GraphicsDeviceManager.PreferredBackBufferWidth = GlobalShare.DesktopResolution.X;
                        GlobalShare.GraphicsDeviceManager.PreferredBackBufferHeight = GlobalShare.DesktopResolution.Y;
                        GlobalShare.GraphicsDeviceManager.IsFullScreen = true;
                    }
                    else
                    {
                        // Going windowed returns to NativeResolution rather than the desktop size.
                        GlobalShare.DisplayResolution = GlobalShare.NativeResolution;
                        GlobalShare.GraphicsDeviceManager.PreferredBackBufferWidth = GlobalShare.NativeResolution.X;
                        GlobalShare.GraphicsDeviceManager.PreferredBackBufferHeight = GlobalShare.NativeResolution.Y;
                        GlobalShare.GraphicsDeviceManager.IsFullScreen = false;
                    }

                    // The preferred sizes and IsFullScreen set above take effect only through this
                    // call.
                    GlobalShare.GraphicsDeviceManager.ApplyChanges();
                    break;

            }




        }

        protected override void OnCancel()
        {

            // While the controls view is coming in or shown, cancel closes just that view and the
            // options screen stays open.
            if (ControlScreen.ScreenState == ScreenState.TransitionOn || ControlScreen.ScreenState == ScreenState.Active)
            {

                ControlScreen.ExitScreen();

            } else {

                try
                {
                    // Saving is skipped when the storage device is marked as removed, but the
                    // screen still exits.
                    if (!GlobalShare.StorageDeviceRemoved)
                    {
                        // The seven values are written one per line in this fixed order, so
                        // whatever reads the options file must read them in the same order.
                        GlobalShare.MyPCSaveDevice.Save(GlobalShare.containerName, GlobalShare.fileName_options, delegate(
                        Stream stream)
                        {
                            // create a writer for the stream
                            using (StreamWriter sw = new StreamWriter(stream))
                            {
                                sw.WriteLine(GlobalShare.UserMusic);
                                sw.WriteLine(GlobalShare.UserBrightness);
                                sw.WriteLine(GlobalShare.UserContrast);
                                sw.WriteLine(GlobalShare.UserAutoHideHUD);
                                sw.WriteLine(GlobalShare.UserOverscanX);
                                sw.WriteLine(GlobalShare.UserOverscanY);
                                sw.WriteLine(GlobalShare.UserFullscreen);

                            }


                        });
                    }

                }

                catch
                {

                }

                // Lets a parent hidden behind the popup show again.
                if (IsPopup && parent != null) parent.ForceHidden = false;

                parent = null;

                this.ExitScreen();
            }
        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {

            // Turns TransitionAlpha from 0..255 into 0..1 for the Color fades; for example 255
            // gives 1 and 128 gives about 0.5.
            float factor = TransitionAlpha / 255.0f;

            if (SidePanel)
            {

                // Darkens from 100 pixels left of the menu to the right, using the back buffer
                // size so it follows the fullscreen setting.
                Rectangle inboundsrc = new Rectangle((int)(menuPosition.X - 100), 0, GlobalShare.GraphicsDeviceManager.PreferredBackBufferWidth, GlobalShare.GraphicsDeviceManager.PreferredBackBufferHeight);
                GraphicUtil.DrawRectangle(spritebatch, inboundsrc,new Color(0f,0f,0f,0.7f));

                
                if (ControlScreen.ScreenState != ScreenState.Hidden)
                {

                    ControlScreen.Draw(spritebatch, gameTime);

                }
                else
                {
                    // The bottom bar holding the Back and Change prompts is drawn only while the
                    // controls view is hidden, since that view draws its own Back prompt.
                    GraphicUtil.DrawRectangle(spritebatch, new Rectangle((int)(this.menuPosition.X - 100), 550, inboundsrc.Width, 50), new Color(0f, 0f, 0f, 1f));
                    
                    GraphicUtil.DrawButton(spritebatch, new Vector2(menuPosition.X + 20, 575), Buttons.B, 0.4f);
                    Color col = Color.White;
                    if (overBack) col = Color.Red;
                    spritebatch.DrawString(this.ScreenManager.Font, BackString, new Vector2(menuPosition.X + 35, 557), col, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

                    // The stick prompt appears only while a brightness or contrast slider is
                    // active.
                    if (Locked)
                    {
                        GraphicUtil.DrawButton(spritebatch, new Vector2(menuPosition.X + 330, 593), Buttons.LeftStick, 0.3f);
                        spritebatch.DrawString(this.ScreenManager.Font, ChangeString, new Vector2(menuPosition.X + 355, 577), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

                    }

                }

            }
            else
            {

                // The full-width layout fades with factor, unlike the side panel, which uses fixed
                // alpha.
                GraphicUtil.DrawRectangle(spritebatch, new Rectangle(0, 229, 1280, 380), new Color(0.3f, 0.3f, 0.3f, factor * 0.3f));
                GraphicUtil.RectangleDrawer.Draw(spritebatch, new Rectangle(0, 229, 1280, 380), new Color(0f, 0f, 0f, factor * 0.5f));
                
                int frameadd = 570;
                GraphicUtil.DrawRectangle(spritebatch, new Rectangle(0, frameadd, 1280, 50), new Color(0f, 0f, 0f, factor));
                
                if (ControlScreen.ScreenState != ScreenState.Hidden)
                {

                    ControlScreen.Draw(spritebatch, gameTime);

                }
                else
                {

                    Color coltitle = new Color(200, 200, 200, (int)TransitionAlpha);
                    GraphicUtil.DrawRectangle(spritebatch, new Rectangle(0, 160, 1280, 65), new Color(0f, 0f, 0f, factor * 0.3f));
                    GraphicUtil.RectangleDrawer.Draw(spritebatch, new Rectangle(0, 160, 1280, 65), new Color(0f, 0f, 0f, factor * 0.5f));
                    spritebatch.DrawString(this.ScreenManager.Font, "Options", new Vector2(350, 155), coltitle, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 1.0f);

                    
                    Color col = Color.White;
                    if (overBack) col = Color.Red;
                    
                    GraphicUtil.DrawButton(spritebatch, new Vector2(364, 594), Buttons.B, 0.4f);
                    spritebatch.DrawString(this.ScreenManager.Font, BackString, new Vector2(379, 576), col, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
                    if (Locked)
                    {
                        GraphicUtil.DrawButton(spritebatch, new Vector2(700, 593), Buttons.LeftStick, 0.3f);
                        spritebatch.DrawString(this.ScreenManager.Font, ChangeString, new Vector2(725, 577), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

                    }

                }


            }

            // The menu entries are hidden while the controls view is visible so the two do not
            // overlap.
            if (ControlScreen.ScreenState == ScreenState.Hidden)
                base.Draw(spritebatch, gameTime);

        }

    }

}
