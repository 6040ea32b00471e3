#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using ProjectX.Gameplay.Soldier;

#endregion
namespace ProjectX.ScreenManagment.Screens
{
    /// <summary>
    /// Screen that runs a networked game session
    /// </summary>
    public class GameplayScreen : GameScreen, IDisposable
    {
        #region Instances, variables

        readonly GameMenuScreen PauseMenu;
        Soldier localShip;
        World world;
        readonly EventHandler<GameEndedEventArgs> gameEndedHandler;
        readonly EventHandler<GamerLeftEventArgs> gamerLeftHandler;
        readonly EventHandler<NetworkSessionEndedEventArgs> sessionEndedHandler;
        NetworkSession networkSession;
        readonly float WaitBeforeScreen = 5f;
        float elapsedWaitBStime = 0;
        float LockoutTimeRemaining = 3.0f;
        #endregion

        public GameplayScreen(NetworkSession networkSession, World world)
        {
            if (networkSession == null)
            {
                throw new ArgumentNullException("networkSession");
            }
            if (world == null)
            {
                throw new ArgumentNullException("world");
            }

            this.networkSession = networkSession;
            this.world = world;
            // ExitScreen detaches these same stored delegates.
            sessionEndedHandler = networkSession_SessionEnded;
            networkSession.SessionEnded += sessionEndedHandler;
            gameEndedHandler = networkSession_GameEnded;
            networkSession.GameEnded += gameEndedHandler;
            gamerLeftHandler = networkSession_GamerLeft;
            networkSession.GamerLeft += gamerLeftHandler;

            // Get the local ship
            if (networkSession.LocalGamers.Count > 0)
            {
                // The tag may not hold a soldier yet, and Draw retries this lookup until it finds
                // one. The world is not drawn until it does.
                PlayerData pd = networkSession.LocalGamers[0].Tag as PlayerData;
                if (pd != null)
                {
                    this.localShip = pd.Soldier;
                }
            }
            
            // Initialize the Pause screen.
            PauseMenu = new GameMenuScreen();
            // Cancelling the pause menu ends the match instead of resuming it.
            PauseMenu.Canceled += ExitMessageBoxAccepted;
            // Kept hidden until HandleInput adds it to the screen manager on pause.
            PauseMenu.ScreenState = ScreenState.Hidden;

            TransitionOnTime = TimeSpan.FromSeconds(2);
            TransitionOffTime = TimeSpan.FromSeconds(1);
            
            // The menu music fades out over one second. ExitScreen starts it again when UserMusic
            // is set.
            GlobalShare.Soundtrack.Fadeout(1f);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// game-specific content.
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="otherScreenHasFocus"></param>
        /// <param name="coveredByOtherScreen"></param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {

            // Runs first so the transition state and IsExiting are current before the checks
            // below.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);


            // If there is no network session or no world, exit this screen
            if (networkSession == null || world == null)
            {
                if (!IsExiting)
                {
                    ExitScreen();
                }
                // End the network session
                EndNetworkSession();
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                return;
            }

            // if there is a world defined, check if it is exited
            if (world != null)
            {
                // if the game is exited, exit the screen
                if (world.GameExited == true)
                {
                    // ExitScreen runs before EndNetworkSession because it needs the session to
                    // detach the event handlers and restart the music; once EndNetworkSession
                    // nulls the field, both steps are skipped.
                    if (!this.IsExiting)
                    {
                        ExitScreen();
                    }
                    // End the network session
                    EndNetworkSession();
                    base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                }
                else // if the world is running, check the Pause and behave as the state tell
                {
                    // Update the world.
                    bool gameplayUpdateActive = PauseMenu.IsActive ||
                        otherScreenHasFocus || coveredByOtherScreen;


                    // The world is updated every frame, even behind the pause menu, and the flag
                    // above carries the paused state.
                    world.Update(gameTime, (float)gameTime.ElapsedGameTime.TotalSeconds,
                        gameplayUpdateActive);



                    // The game is WON
                    if (world.GameWon == true)
                    {
                        // wait a seconds in order to display the delete particles effects
                        if (elapsedWaitBStime >= WaitBeforeScreen)
                        {
                            // Once the five second wait is over, one frame sets the lockout to
                            // exactly 0, and the next frame ends the match. HandleInput allows
                            // leaving by menu select only when the lockout equals 0.
                            if (LockoutTimeRemaining > 0)
                            {
                                LockoutTimeRemaining -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                                LockoutTimeRemaining = 0;
                            }
                            else
                            {
                                // With the world set to null, any later Update takes the first
                                // branch and only exits the screen.
                                world.GameExited = true;
                                world = null;
                                if (!this.IsExiting)
                                {
                                    ExitScreen();
                                }
                                // End the network session
                                EndNetworkSession();
                                GlobalShare.ShowMouse = true;
                            }
                        }
                        else
                        {
                            // At 60 frames per second, about 300 frames pass before
                            // WaitBeforeScreen is reached.
                            elapsedWaitBStime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispose network session
        /// </summary>
        public void EndNetworkSession()
        {
            if (networkSession != null)
            {
                // Disposes the soldier of every gamer in the session, remote ones included. Tags
                // that are not PlayerData are skipped.
                for (int i = 0; i < networkSession.AllGamers.Count; i++)
                {
                    NetworkGamer gamer = networkSession.AllGamers[i];
                    if (gamer.Tag is PlayerData)
                    {
                        Soldier ship = ((PlayerData)gamer.Tag).Soldier;
                        if (ship != null) ship.Dispose();
                    }
                }
                // Later calls do nothing once the field is null.
                networkSession = null;
            }
        }


        /// <summary>
        /// Handle input , every update loop, this method receive the inputstate class and check what kind of input has been requested
        /// </summary>
        /// <param name="input"></param>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            // Input is ignored while the screen is leaving or once the world is gone.
            if (!IsExiting)
            {
                if (world != null && !world.GameExited)
                {
                    // set Tab pressed for show score screen
                    if (input.CurrentKeyboardState.IsKeyDown(Keys.Tab) || input.CurrentGamePadState.IsButtonDown(Buttons.Back))
                        world.ScoreScreen.Visible = true;
                    else
                        world.ScoreScreen.Visible = false;

                    // set p pressed for showing stat
                    if (input.CurrentKeyboardState.IsKeyDown(Keys.P))
                    {
                        // The panel is initialized only while it is not visible, so holding P does
                        // not initialize it again each frame.
                        if (world.PlayerStatPanel.Visible == false)
                            world.PlayerStatPanel.Initialize();
                    }
                    else
                        world.PlayerStatPanel.Visible = false;

                    // if the game isn't Won
                    if (world.GameWon == false)
                    {
                        if (input.PauseGame)
                        {
                            // Clears the local soldier's input so the last input is not carried on
                            // while the world keeps updating behind the menu.
                            GlobalShare.LocalPlayer.Soldier.Input = SoldierInput.Empty;
                            GlobalShare.StatScreen.InitInGame();
                            this.ScreenManager.AddScreen(PauseMenu);
                        }
                    }
                    // if game is wonned
                    if (input.MenuSelect == true && world.GameWon == true)
                    {
                        // The exact comparison holds because Update assigns 0 directly.
                        if (LockoutTimeRemaining == 0)
                        {
                            world.GameExited = true;
                            world = null;
                            if (!IsExiting)
                            {
                                ExitScreen();
                            }
                            // End the network session
                            EndNetworkSession();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Pause menu cancelled: mark the game as exited
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ExitMessageBoxAccepted(object sender, EventArgs e)
        {
            // The flag is set and the world dropped, and the next Update sees world as null and
            // exits the screen.
            world.GameExited = true;
            world = null;
        }

        /// <summary>
        /// Exit screen
        /// </summary>
        public override void ExitScreen()
        {
            if (!IsExiting)
            {
                if (networkSession != null)
                {
                    networkSession.SessionEnded -= sessionEndedHandler;
                    networkSession.GameEnded -= gameEndedHandler;
                    networkSession.GamerLeft -= gamerLeftHandler;

                    // Clearing the world stops Draw and HandleInput from using it while the screen
                    // transitions off.
                    world = null;
                    if (GlobalShare.UserMusic)
                        GlobalShare.Soundtrack.Play(1f);
                }
            }
            base.ExitScreen();
        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (networkSession != null)
            {
                if (localShip == null)
                {
                    // Find the local ship
                    if (networkSession.LocalGamers.Count > 0)
                    {
                        PlayerData pd = networkSession.LocalGamers[0].Tag as PlayerData;
                        if (pd != null && pd.Soldier != null)
                        {
                            this.localShip = pd.Soldier;
                        }
                    }
                }
                if (world != null && localShip != null && !IsExiting)
                {
                    // The batch handed in is already begun, so it is ended for World.Draw. It is
                    // begun again afterwards so the caller's later drawing and End still pair up.
                    spritebatch.End();
                    world.Draw(spritebatch, deltaTime, gameTime);
                    spritebatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                }
            }
            // Fade the popup alpha during transitions
            if ((ScreenState == ScreenState.Active) &&
                (TransitionPosition > 0))
                ScreenManager.FadeBackBufferToBlack(spritebatch, 255 - TransitionAlpha);
        }



        /// <summary>
        /// Event handler for when the game of the session ends
        /// </summary>
        void networkSession_GameEnded(object sender, GameEndedEventArgs e)
        {
            // End the game, if it's not already and exit the ownedWorld
            if (world != null && !world.GameWon && !world.GameExited)
            {
                world.GameExited = true;
            }
            if (!this.IsExiting && (world == null || world.GameExited))
            {
                world = null;
                ExitScreen();
                // End the network session
                EndNetworkSession();
            }

        }
        /// <summary>
        /// Event handler for when the host session ends (event sent to session)
        /// </summary>
        void networkSession_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            // End the game, if it's not already and exit the ownedWorld
            if (world != null && !world.GameExited)
            {
                world.GameExited = true;
                // Sound is stopped before the reference is dropped, because nothing can reach the
                // world afterwards.
                world.KillSound();
                world = null;
            }

            if (!this.IsExiting)
            {
                ExitScreen();
            }

            // End the network session
            EndNetworkSession();
        }

        /// <summary>
        /// Event handler for when a host or local ownedPlayer has left
        /// </summary>
        void networkSession_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            PlayerData pd = e.Gamer.Tag as PlayerData;
            if (pd != null && pd.Soldier != null)
            {
                // The soldier of a leaving gamer is killed so it does not stay in play.
                pd.Soldier.Die(null, true);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            world = null;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~GameplayScreen()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this)
                {
   
                }
            }

        }
        #endregion
    }
}
