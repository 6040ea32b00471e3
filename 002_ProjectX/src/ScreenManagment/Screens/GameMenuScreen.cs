/*
 * Pops up an in-match menu with Resume, Options and Quit Match over the game, slides it in from
 * the left and moves the shared GlobalShare.StatScreen along with it. Update runs its own
 * transition logic and copies this screen's TransitionPosition and ScreenState into StatScreen
 * each frame. It also hides the stat bar while the menu is up and keeps the stat panel 50 pixels
 * right of the menu. ExitScreen with zero off time, the end of the off transition in Update, and
 * UnloadContent each show the stat bar again and set its X back to 0. Quit Match asks for
 * confirmation before raising Canceled, saving match stats, stopping world audio and exiting.
 */
using System;
using Discord.Tween;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Audio;

namespace ProjectX.ScreenManagment.Screens
{
    public class GameMenuScreen : MenuScreen
    {
        /// <summary>
        /// Resting position passed to MenuScreen; its X is also the end point of the slide computed
        /// in the constructor and in Update.
        /// </summary>
        public static readonly Vector2 position = new Vector2(100f, 180f);

        /// <summary>
        /// Starts as Empty so the constructor's assignment of MainMenu passes the equality check in
        /// the setter and builds the entries.
        /// </summary>
        private GameMenuScreenState state = GameMenuScreenState.Empty;
        private GameMenuScreenState State
        {
            get { return state; }
            // Setting the same state again does nothing, and if MenuEntries is null the state is
            // stored without touching entries, Scale or selection. Only MainMenu refills the list;
            // any other state keeps the current entries but still resets Scale and moves the
            // selection to the first entry.
            set 
            { 
                if(state == value)
                    return;

                state = value;

                if (MenuEntries == null)
                    return;

                Scale = .9f;

                switch (state)
                {
                    case GameMenuScreenState.MainMenu:
                        MenuEntries.Clear();
                        MenuEntries.Add("Resume");
                        MenuEntries.Add("Options");
                        MenuEntries.Add("Quit Match");
                        break;
                }

                selectedEntry = 0;
            }
        }
        /// <summary>
        /// Dimming rectangle sized once, from the preferred back buffer when the screen is
        /// constructed.
        /// </summary>
        Rectangle background = new Rectangle(0, 0,
            GlobalShare.GraphicsDeviceManager.PreferredBackBufferWidth,
            GlobalShare.GraphicsDeviceManager.PreferredBackBufferHeight);

        const string BackString = "Back";
        const string SelectString = "Accept";
        const string ChangeString = "Change";

        public event EventHandler Canceled;

        MouseState oldmouseState;
        private enum GameMenuScreenState
        {
            Empty,
            MainMenu,
            Debug
        }

        public GameMenuScreen()
            : base(position)
        {
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(.5);
            TransitionOffTime = TimeSpan.FromSeconds(.5);
            
            State = GameMenuScreenState.MainMenu;

            oldmouseState = Mouse.GetState();

            // Starting at 1 (fully off) places the menu at the start of its slide before the first
            // Update.
            TransitionPosition = 1;

            // The ease runs on the squared transition value. TransitionPosition 1 gives pos 1 and
            // time 1 - pos = 0, while 0 gives time 1. The begin value -380 plus the change
            // position.X + 380 adds up to position.X, which is 100.
            float pos = (float)Math.Pow(TransitionPosition, 2);
            menuPosition.X = Cubic.EaseIn(1 - pos, -380, position.X + 380, 1);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (!coveredByOtherScreen && !otherScreenHasFocus)
            {
                // Presence is reported only while this menu has focus and is not covered.
                PresenceHelper.UpdatePresence((GamerPresenceMode)48);
            }

            this.otherScreenHasFocus = otherScreenHasFocus;
            if (isExiting)
            {
                // If the screen is going away to die, it should transition off.
                screenState = ScreenState.TransitionOff;

                if (!UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    // When the transition finishes, remove the screen.
                    ScreenManager.RemoveScreen(this);
                    GlobalShare.StatScreen.ShowBar = true;
                    GlobalShare.StatScreen._basePosition.X = 0;

                    // The early return skips the StatScreen block below, which would otherwise set
                    // ShowBar back to false right after it was restored.
                    isExiting = false;
                    return;
                }
            }
            else if (coveredByOtherScreen)
            {
                // If the screen is covered by another, it should transition off.
                if (UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    // Still busy transitioning.
                    screenState = ScreenState.TransitionOff;
                }
                else
                {
                    // Transition finished!
                    screenState = ScreenState.Hidden;
                }
            }
            else
            {
                // Otherwise the screen should transition on and become active.
                if (UpdateTransition(gameTime, transitionOnTime, -1))
                {
                    // Still busy transitioning.
                    screenState = ScreenState.TransitionOn;
                }
                else
                {
                    // Transition finished!
                    screenState = ScreenState.Active;
                }
            }

            // The stat screen mirrors this menu's transition and state each frame, and its bar
            // stays hidden while the menu is shown.
            GlobalShare.StatScreen.ShowBar = false;
            GlobalShare.StatScreen.TransitionPosition = TransitionPosition;
            GlobalShare.StatScreen.ScreenState = ScreenState;
            GlobalShare.StatScreen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            float pos = (float)Math.Pow(TransitionPosition, 2);

            if (ScreenState == ScreenState.TransitionOn)
            {
                GlobalShare.ShowMouse = true;
            }

            // While Hidden, the menu and panel are not repositioned and stay where they last were.
            if (ScreenState == ScreenState.TransitionOn ||
                ScreenState == ScreenState.TransitionOff ||
                IsActive)
            {

                menuPosition.X = Cubic.EaseIn(1 - pos, -380, position.X + 380, 1);
                // With the menu resting at 100, the stat panel sits at 150.
                GlobalShare.StatScreen._basePosition.X = menuPosition.X + 50;
            }
        }

        /// <summary>
        /// Entries are matched by index, so the order must follow the list built in the State
        /// setter: 0 Resume, 1 Options, 2 Quit Match.
        /// </summary>
        protected override void OnSelectEntry(int entryIndex)
        {
            switch (state)
            {
                case GameMenuScreenState.MainMenu:
                    switch (entryIndex)
                    {
                        case 0:
                            GlobalShare.ShowMouse = false;
                            GlobalShare.Game.IsMouseVisible = false;
                            ExitScreen();
                            break;

                        case 1:
                            OptionsScreen optionsScreen = new OptionsScreen(true, this, true);
                            ScreenManager.AddScreen(optionsScreen);
                            ForceHidden = true;
                            break;

                        case 2:
                            MessageBoxScreen messageBox = new MessageBoxScreen("Quit Current Match?");
                            // The match is only left through ExitMessageBoxAccepted, when the
                            // player accepts the confirmation.
                            messageBox.Accepted += ExitMessageBoxAccepted;
                            ScreenManager.AddScreen(messageBox);
                            break;
                    }
                    break;
            }
        }

        public override void HandleInput(InputState input)
        {
            // In the Debug state, cancel only steps back to MainMenu and the input is not passed
            // on. In every other state, base.HandleInput receives it.
            if (input.MenuCancel)
            {
                switch (State)
                {
                    case GameMenuScreenState.Debug:
                        State = GameMenuScreenState.MainMenu;
                        return;
                }
            }
            
            base.HandleInput(input);
        }

        public override void UnloadContent()
        {
            // Leaves the stat screen hidden with its bar shown at X 0, matching what the exit
            // paths restore.
            GlobalShare.StatScreen.ScreenState = ScreenState.Hidden;
            GlobalShare.StatScreen.ShowBar = true;
            GlobalShare.StatScreen._basePosition.X = 0;

            base.UnloadContent();
        }

        protected override void OnCancel()
        {
            // Only MainMenu reacts here: settings are saved, a collection is forced and the cursor
            // hidden before the off transition starts.
            switch (state)
            {
                case GameMenuScreenState.MainMenu:
                    Settings.Save();
                    GC.Collect();
                    GlobalShare.ShowMouse = false;
                    GlobalShare.Game.IsMouseVisible = false;
                    ExitScreen();
                    break;
            }
        }

        void ExitMessageBoxAccepted(object sender, EventArgs e)
        {
            GlobalShare.Game.IsMouseVisible = false;
            GlobalShare.ShowMouse = false;
            // Canceled is raised with null sender and arguments, before match stats are copied and
            // audio is stopped.
            if (Canceled != null)
                Canceled(null, null);

            GlobalShare.LocalPlayer.CloneMatchToStats(GlobalShare.world.NetworkSession.SessionType, GlobalShare.world.IsPrivate, true);

            if (GlobalShare.world.Ambience != null)
                GlobalShare.world.Ambience.Stop();

            if (GlobalShare.world.Music != null)
                GlobalShare.world.Music.Stop();


            GC.Collect();

            ExitScreen();
        }

        public override void ExitScreen()
        {
            // With the .5 second off time from the constructor, the else branch is taken and
            // Update removes the screen once the transition ends.
            if (TransitionOffTime == TimeSpan.Zero)
            {
                // If the screen has a zero transition time, remove it immediately.
                GlobalShare.StatScreen.ShowBar = true;
                GlobalShare.StatScreen._basePosition.X = 0;
                ScreenManager.RemoveScreen(this);
            }
            else
            {
                // Otherwise flag that it should transition off and then exit.
                isExiting = true;
            }
        }


        void FailedMessageBox(object sender, EventArgs e)
        {

        }

        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spritebatch, GameTime gameTime)
        {
            // Overlay alpha is .7 * (1 - TransitionPosition): 0.7 fully on, 0.35 halfway, 0 fully
            // off.
            GraphicUtil.DrawRectangle(spritebatch, background, new Color(0f, 0f, 0f, .7f * (1 - TransitionPosition)));

            base.Draw(spritebatch, gameTime);

            // Drawn after the menu, this strip at y 550, 50 high, covers it, and the stat screen
            // is drawn last on top of both.
            GraphicUtil.DrawRectangle(spritebatch, new Rectangle(0, 550, background.Width, 50), new Color(0f, 0f, 0f, 1f * (1 - TransitionPosition)));

            GlobalShare.StatScreen.Draw(spritebatch, gameTime);
            
        }
    }
}
