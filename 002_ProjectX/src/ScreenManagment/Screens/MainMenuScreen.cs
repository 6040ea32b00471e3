/*
 * Drives the game's main menu: it rebuilds its entries from the controlling player's sign-in
 * state, and it starts solo, quick-match and private network games. Update calls CheckOnlineStatus
 * every frame. That call keeps the menu state, the shared local player data and the static invite
 * handler in step with the signed-in gamer. When no gamer is signed in, it tears the screen stack
 * back down. Network work runs as a chain: a Begin call hands its IAsyncResult to a
 * NetworkBusyScreen, whose OperationCompleted handler calls the matching End method and moves to
 * the next step. Every successful chain ends in LoadLobbyScreen. The static networkSession and
 * LobbyScreen fields let the static invite handler tear down a running game and join the invited
 * one.
 */
namespace ProjectX.ScreenManagment.Screens
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Net;

    /// <summary>
    /// Menu screen that also owns the game-type list box, drawing and updating it inline rather
    /// than pushing it onto the screen manager. Implements IDisposable so the static invite handler
    /// is unhooked and the textures are released when it is torn down.
    /// </summary>
    public class MainMenuScreen : MenuScreen, IDisposable
    {
        /// <summary>
        /// Empty is only the starting value, so the first assignment of any signed-in or signed-out
        /// state counts as a change and builds the entry list.
        /// </summary>
        private enum MainMenuState
        {
            Empty,
            SignedOut,
            SignedInLocal,
            SignedInLive
        }

        private const string sPlayOnline = "Play Online";
        private const string sPlaySystemLink = "Play System Link";
        private const string sSolo = "Play";
        private const string sStats = "Stats";
        private const string sOptions = "Options";
        private const string sCredits = "Credits";
        private const string sExit = "Exit Game";
        private const string sSignIn = "Sign In";
        /// <summary>
        /// Static because the constructor passes it to the base constructor before any instance
        /// field exists.
        /// </summary>
        static Vector2 position = new Vector2(245, 250);

        Texture2D team, sidePeice;

        /// <summary>
        /// Game-type chooser shown inline while PlayOnlineDialogVisible is true; its Selected index
        /// maps to the game types in the constructor's list.
        /// </summary>
        private ListBox createJoinScreen;
        private ListMessageBox HostJoinScreen;
        ContentManager Manager;
        /// <summary>
        /// Static so the static invite handler can remove and dispose whichever lobby this class
        /// last opened.
        /// </summary>
        public static LobbyScreen LobbyScreen;

        MainMenuState state = MainMenuState.Empty;
        /// <summary>
        /// The setter rebuilds MenuEntries only when the value actually changes, so calling it
        /// every frame from CheckOnlineStatus does not reset the list or the menu's selection.
        /// </summary>
        MainMenuState State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;

                    // MenuEntries may still be null here; the state is stored anyway, and the list
                    // is rebuilt on the next change of state.
                    if (MenuEntries != null)
                    {
                        if (state == MainMenuState.SignedInLive || state == MainMenuState.SignedInLocal)
                        {
                            MenuEntries.Clear();

                            // Both signed-in states get the same five entries. For Live,
                            // CheckOnlineStatus then overwrites entry 0 with Play Online on the
                            // following frame, so for one frame the list starts with Play.
                            MenuEntries.Add(sSolo);
                            MenuEntries.Add(sStats);
                            MenuEntries.Add(sOptions);
                            MenuEntries.Add(sCredits);
                            MenuEntries.Add(sExit);
                        }
                        else if (state == MainMenuState.SignedOut)
                        {
                            MenuEntries.Clear();

                            MenuEntries.Add(sSignIn);
                            MenuEntries.Add(sExit);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputed from false at the start of every CheckOnlineStatus call, so its initial true
        /// only matters before the first Update.
        /// </summary>
        bool SignedIntoLive = true;
        /// <summary>
        /// Static so the static InviteAccepted handler is added at most once, however many menu
        /// instances exist; Dispose and the signed-out path clear it again.
        /// </summary>
        static bool InviteBound = false;

        /// <summary>
        /// Set before a search so that QuickMatchSearchCompleted creates a public session instead
        /// of reporting that nothing was found.
        /// </summary>
        bool quick = false;

        // Reference used when creating and joining a network session.
        public static NetworkSession networkSession = null;

        /// <summary>
        /// While true, input and updates go only to createJoinScreen, and Draw fades the dialog in.
        /// </summary>
        bool PlayOnlineDialogVisible = false;

        /// <summary>
        /// 0 means Any; 1 to 3 are the list box's game types. It is passed on to the lobby as the
        /// game type.
        /// </summary>
        int SelectedGameType = 0;
        bool PrivateMatch = true;
        /// <summary>
        /// Reused buffer that GetBestSession fills and sorts on each call, so one search does not
        /// allocate a new list.
        /// </summary>
        List<AvailableNetworkSession> SortSessions = new List<AvailableNetworkSession>();

        float DialogAlpha = 0f;

        #region Initialization
        public MainMenuScreen() : base(position)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.3);

            List<String> temp;

            // Index 4, Private Match, is handled separately in CreateJoin_Accepted; indices 0 to 3
            // start a quick search.
            temp = new List<string> { "Any", "Deathmatch", "Team Deathmatch", "Capture The Flag", "Private Match" };
            createJoinScreen = new ListBox("Game Type", temp, new Vector2(500, 203));
            createJoinScreen.Cancelled += new EventHandler<EventArgs>(CreateJoin_Cancelled);
            createJoinScreen.Accepted += new EventHandler<EventArgs>(CreateJoin_Accepted);

            // Index 0 hosts and index 1 joins, matching the test in HostJoinScreen_Accepted.
            temp = new List<string> { "Host", "Join" };
            HostJoinScreen = new ListMessageBox("Connection", temp);
            HostJoinScreen.Accepted += new EventHandler<EventArgs>(HostJoinScreen_Accepted);
            HostJoinScreen.Cancelled += new EventHandler<EventArgs>(InternetLocal_Cancelled);

            Scale = .86f;
        }

        /// <summary>
        /// Static so it can stay subscribed to the static InviteAccepted event independent of any
        /// menu instance. It runs only when the invite is for a different session. It closes the
        /// first gameplay screen it finds and any lobby, disposes the old session, and then joins
        /// the invited session.
        /// </summary>
        private static void NetworkSession_InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            if (!e.IsCurrentSession)
            {
                // Records whether a gameplay screen was closed, so that a lobby-state session
                // later gets a fresh background screen.
                bool OtherScreensOpen = false;
                for (int i = 0; i < GlobalShare.ScreenManager.screens.Count; i++)
                {
                    if (GlobalShare.ScreenManager.screens[i] is GameplayScreen)
                    {
                        GameplayScreen tempScreen2;
                        tempScreen2 = GlobalShare.ScreenManager.screens[i] as GameplayScreen;
                        OtherScreensOpen = true;
                        GlobalShare.ScreenManager.RemoveScreen(tempScreen2);
                        tempScreen2.EndNetworkSession();
                        tempScreen2.Dispose();
                        break;
                    }
                }
                if (LobbyScreen != null)
                {
                    GlobalShare.ScreenManager.RemoveScreen(LobbyScreen);
                    LobbyScreen.EndNetworkSession();
                    LobbyScreen.Dispose();
                }

                // The old session is released before JoinInvited, and the field is nulled so a
                // failed join below leaves it null.
                if (networkSession != null)
                {
                    if (!networkSession.IsDisposed)
                        networkSession.Dispose();
                    networkSession = null;
                }
                try
                {
                    // Network and privilege failures are swallowed here; they leave networkSession
                    // null, which the next check treats as a failed join.
                    networkSession = NetworkSession.JoinInvited(1);
                }
                catch (NetworkException)
                {
                }
                catch (GamerPrivilegeException)
                {
                }
                // Session property 4 carries the game version (see QuickFindGametype). A failed
                // join or a version mismatch sends the player back to a fresh background and main
                // menu instead of a lobby.
                if (networkSession == null || (networkSession.Host.Session.SessionProperties[4] != Settings.version))
                {
                    BackgroundScreen newBackgroundScreen2 = new BackgroundScreen();
                    GlobalShare.ScreenManager.AddScreen(newBackgroundScreen2);

                    MainMenuScreen newMainMenuScreen2 = new MainMenuScreen();
                    GlobalShare.ScreenManager.AddScreen(newMainMenuScreen2);
                }
                else
                {
                    // A session still in its lobby while a gameplay screen was just closed needs a
                    // background screen to sit over.
                    if (networkSession.Host.Session.SessionState == NetworkSessionState.Lobby && OtherScreensOpen)
                    {
                        BackgroundScreen newBackgroundScreen2 = new BackgroundScreen();
                        GlobalShare.ScreenManager.AddScreen(newBackgroundScreen2);
                    }
                    // Property 5 is 1 for a private match and 0 otherwise. Property 0 supplies the
                    // game type, and the lobby is told it was reached by invite.
                    if (networkSession.SessionProperties[5] == 1)
                        LoadLobbyScreen(networkSession, true, (int)networkSession.SessionProperties[0], true);
                    else
                        LoadLobbyScreen(networkSession, false, (int)networkSession.SessionProperties[0], true);
                }
               
            }
        }

        /// <summary>
        /// Runs when the Host/Join box is accepted, which only happens after Private Match was
        /// picked without Live.
        /// </summary>
        private void HostJoinScreen_Accepted(object sender, EventArgs e)
        {
            //if I'm hosting
            ListMessageBox temp = (ListMessageBox)sender;
            // CreateSession overwrites PrivateMatch with its own argument, so hosting always ends
            // up private here.
            PrivateMatch = true;

            // Selected 0 hosts: a PlayerMatch session with Live, or a SystemLink session
            // otherwise. Selected 1 searches for any session to join.
            if (temp.Selected == 0)
            {
                if (SignedIntoLive)
                {
                    CreateSession(NetworkSessionType.PlayerMatch, true);
                    PrivateMatch = true;
                }
                else
                {
                    CreateSession(NetworkSessionType.SystemLink, true);
                }
            }
            //if I'm joining
            else
            {
                SearchPrivateGame();
            }
        }
        #endregion
        #region Load/Unload Content
        public override void LoadContent()
        {
            GlobalShare.ShowMouse = true;
            // A private ContentManager, so UnloadContent frees only the textures this screen
            // loaded.
            Manager = new ContentManager(ScreenManager.Game.Services);

            team = Manager.Load<Texture2D>("Content/Textures/Menus/team");
            sidePeice = Manager.Load<Texture2D>("Content/Textures/Menus/sidepanel");

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            Manager.Unload();

            base.UnloadContent();
        }
        #endregion Load/Unload Content

        /// <summary>
        /// While the game-type dialog is shown it consumes all input, so the menu entries below
        /// cannot be moved or selected.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (PlayOnlineDialogVisible)
            {
                createJoinScreen.HandleInput(input);
            }
            else
            {
                #region Marketplace
                // In trial mode, Y opens the marketplace, but only when the controlling gamer is
                // signed into Live and may buy content.
                if (Guide.IsTrialMode)
                {
                    SignedInGamer tempGamer = Gamer.SignedInGamers[GlobalShare.ControllingPlayer];

                    if (tempGamer != null)
                    {
                        if (tempGamer.IsSignedInToLive)
                        {
                            if (tempGamer.Privileges.AllowPurchaseContent)
                            {
                                if (input.YButton)
                                    Guide.ShowMarketplace(GlobalShare.ControllingPlayer);
                            }
                        }
                    }
                }
                #endregion
                base.HandleInput(input);
            }
        }

        /// <summary>
        /// Called every Update. It sets SignedIntoLive, swaps entry 0 to Play Online for Live
        /// gamers, refreshes GlobalShare.LocalPlayer when the gamertag changes, and updates State.
        /// With no one signed in, it clears the screen stack instead.
        /// </summary>
        void CheckOnlineStatus()
        {
            SignedIntoLive = false;

            // Count can be positive while the controlling player's slot is null; State is then set
            // to SignedInLocal without touching the player data.
            if (Gamer.SignedInGamers.Count > 0)
            {
                SignedInGamer tempGamer = Gamer.SignedInGamers[GlobalShare.ControllingPlayer];

                if (tempGamer != null)
                {
                    // Live status counts only when the gamer is signed into Live and also has the
                    // online-sessions privilege; without the privilege the menu behaves as local.
                    if (tempGamer.IsSignedInToLive && tempGamer.Privileges.AllowOnlineSessions)
                    {
                        SignedIntoLive = true;
                        // Replaces Play with Play Online on each frame it differs; OnSelectEntry
                        // relies on this text to decide how entry indices map to actions.
                        if (MenuEntries != null && MenuEntries.Count > 0 && MenuEntries[0] != sPlayOnline)
                            MenuEntries[0] = sPlayOnline;
                    }

                    //if player object is null or gamertag has changed
                    if (GlobalShare.LocalPlayer == null || (GlobalShare.LocalPlayer != null && GlobalShare.LocalPlayer.GamerTag != tempGamer.Gamertag))
                    {
                        // A new gamertag gets new player data, with online and offline stats
                        // loaded separately.
                        GlobalShare.LocalPlayer = new PlayerData(true, tempGamer.Gamertag);
                        GlobalShare.LocalPlayer.OnlineStats = PlayerStats.Load(true);
                        GlobalShare.LocalPlayer.OfflineStats = PlayerStats.Load(false);

                        if (!GlobalShare.UserMusic)
                            GlobalShare.Soundtrack.Fadeout(1.5f);
                        else
                            GlobalShare.Soundtrack.Play(1.5f);

                        // Trial mode never binds the invite handler, and InviteBound prevents a
                        // second subscription to the static event.
                        if (!InviteBound && !Guide.IsTrialMode)
                        {
                            NetworkSession.InviteAccepted += NetworkSession_InviteAccepted;
                            InviteBound = true;
                        }
                    }
                }

                State = SignedIntoLive ? MainMenuState.SignedInLive : MainMenuState.SignedInLocal;
            }
            else
            {
                // Signing out drops the local player and unhooks invites so a later sign-in binds
                // them again.
                State = MainMenuState.SignedOut;

                if (GlobalShare.LocalPlayer != null)
                    GlobalShare.LocalPlayer = null;

                InviteBound = false;
                NetworkSession.InviteAccepted -= NetworkSession_InviteAccepted;

                bool background = false;
                // Walks the stack from the top down, so removing a screen does not shift the
                // indices still to be visited. This also removes and disposes this menu, keeping
                // only background screens.
                for (int i = GlobalShare.ScreenManager.screens.Count - 1; i > -1; i--)
                {
                    GameScreen tempScreen = GlobalShare.ScreenManager.screens[i];

                    if (!(tempScreen is BackgroundScreen))
                    {
                        if (tempScreen is IDisposable)
                        {
                            IDisposable asIdisposable = tempScreen as IDisposable;
                            asIdisposable.Dispose();
                        }
                        GlobalShare.ScreenManager.RemoveScreen(tempScreen);
                    }
                    else
                    {
                        background = true;
                    }
                }

                // A background is added only when none survived, so at most one is pushed here
                // beneath the sign-in prompt.
                if (!background)
                    this.ScreenManager.AddScreen(new BackgroundScreen());
                
                this.ScreenManager.AddScreen(new ChooseIndexScreen());
            }
        }

        /// <summary>
        /// CheckOnlineStatus runs before anything else, so a sign-out can tear this screen down
        /// within the same frame.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            CheckOnlineStatus();

            if (PlayOnlineDialogVisible)
            {
                createJoinScreen.Update(gameTime, false, false);
            }

            // Rich presence is reported only while this menu is on top and focused.
            if (!coveredByOtherScreen && !otherScreenHasFocus)
                PresenceHelper.UpdatePresence(GamerPresenceMode.MainMenu);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// The shift lets one switch serve both lists. In the local list, entries 0 to 4
        /// (Play…Exit) become cases 1 to 5. In the Live list, entry 0 is Play Online and stays 0,
        /// while Stats at index 1 becomes case 2. For example, selecting Credits at index 3 runs
        /// case 4 in either list.
        /// </summary>
        protected override void OnSelectEntry(int entryIndex)
        {
            // Shifts the index up by one before the switch, except for Play Online, so Play runs
            // case 1 and the fifth entry, Exit, runs case 5.
            if (entryIndex > 0 || MenuEntries[0] != sPlayOnline)
                entryIndex++;

            //If I'm signedIn Handle Entries
            if (state == MainMenuState.SignedInLive || state == MainMenuState.SignedInLocal)
            {
                // Only the signed-in states act on a selection; when signed out, nothing in this
                // switch runs for Sign In or Exit.
                switch (entryIndex)
                {
                    // Play Online does not push a screen; it only sets the flag that makes Update,
                    // HandleInput and Draw work through the inline dialog.
                    case 0: //Play Online
                        if (Guide.IsTrialMode)
                        {
                            MessageBoxScreen message = new MessageBoxScreen("Sorry, multiplayer is not available in the Trial!");
                            this.ScreenManager.AddScreen(message);
                            break;
                        }
                        PlayOnlineDialogVisible = true;
                        ShowCreateJoinScreen(true);
                        break;
                    // A Local session marked private goes through the same create-and-lobby chain
                    // as network games.
                    case 1: //Solo
                        CreateSession(NetworkSessionType.Local, true);
                        break;
                    case 2: //Stats         
                        GlobalShare.StatScreen.InitMainMenu();
                        ScreenManager.AddScreen(GlobalShare.StatScreen);
                        break;
                    case 3: //Options
                        OptionsScreen option = new OptionsScreen(false);
                        ScreenManager.AddScreen(option);
                        break;
                    case 4: //Credits
                        CreditsScreen credits = new CreditsScreen();
                        credits.ScreenManager = ScreenManager;
                        ScreenManager.AddScreen(credits);
                        break;
                    case 5: //Exit
                        OnCancel();
                        break;
                }
            }
        }

        /// <summary>
        /// Passing true resets the selection to 0, Any; passing false keeps the previous choice.
        /// The dialog is given the manager but is not added to it.
        /// </summary>
        private void ShowCreateJoinScreen(bool reset)
        {
            if (reset)
                createJoinScreen.Selected = 0;

            createJoinScreen.ScreenManager = ScreenManager;
        }

        /// <summary>
        /// Reached from Private Match. Without Live it offers Host or Join; with Live it goes
        /// straight to hosting a private PlayerMatch.
        /// </summary>
        private void ShowInternetLocalScreen()
        {
            if (!SignedIntoLive)
            {
                ScreenManager.AddScreen(HostJoinScreen);
            }
            else
            {
                CreateSession(NetworkSessionType.PlayerMatch, true);
                PrivateMatch = true;
            }
        }

        /// <summary>
        /// Cancelling Host/Join reattaches the game-type dialog while keeping its previous
        /// selection.
        /// </summary>
        private void InternetLocal_Cancelled(object sender, EventArgs e)
        {
           ShowCreateJoinScreen(false);
        }

        /// <summary>
        /// The dialog is hidden first in both branches, so Draw starts fading it out.
        /// </summary>
        private void CreateJoin_Accepted(object sender, EventArgs e)
        {
            PlayOnlineDialogVisible = false;
            ListBox temp = (ListBox)sender;
            // Indices 0 to 3 are Any and the three game types; for example, Selected 2 stores 2
            // here, and QuickFindGametype then searches property 0 for 1.
            if (temp.Selected < 4)
            {
                SelectedGameType = temp.Selected;
                QuickFindGametype();
            }
            else
            {
                ShowInternetLocalScreen();
            }
        }

        /// <summary>
        /// Hiding the flag is enough; Draw fades the dialog out over the following frames.
        /// </summary>
        private void CreateJoin_Cancelled(object sender, EventArgs e)
        {
            PlayOnlineDialogVisible = false;
        }

        /// <summary>
        /// Exit always asks for confirmation; only accepting the box ends the game, and cancelling
        /// does nothing.
        /// </summary>
        protected override void OnCancel()
        {
            const string message = "Are you sure you want to quit?";

            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen(message);

            confirmQuitMessageBox.Accepted += ExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmQuitMessageBox);
        }


        void ExitMessageBoxAccepted(object sender, EventArgs e)
        {
            ScreenManager.Game.Exit();
        }
        #region Networking
        /// <summary>
        /// Search for an available Player Match or System Link game
        /// </summary>
        void QuickFindGametype()
        {
            // Quick matches are public, and quick lets an empty search fall back to hosting a
            // public session.
            quick = true;
            PrivateMatch = false;
            try
            {
                // Search for session properties that match this title ID and version.
                NetworkSessionProperties properties = new NetworkSessionProperties();

                // Any leaves property 0 unset, so the search matches every game type. It then
                // picks a random game type for the lobby in case no session is found and one is
                // created. For example, a choice of Team Deathmatch, 2, searches for property 0
                // equal to 1.
                if (SelectedGameType == 0)
                    SelectedGameType = Discord.Utility.RandomBetween(1,4);
                else
                    properties[0] = (SelectedGameType - 1); //I subtract 1 so it lines up with the GameType Enum

                // Filtering on version and on property 5 being 0 matches only public sessions of
                // this game version, because SessionCreated marks private ones with 1.
                properties[4] = Settings.version; //Game version
                properties[5] = 0; //Private match == 1

                IAsyncResult findOperation = null;

                // The 1 is the count of local gamers joining; the search type follows whether the
                // player counts as on Live.
                if (SignedIntoLive)
                {
                    findOperation = NetworkSession.BeginFind(NetworkSessionType.PlayerMatch,
                        1, properties,
                        null, null);
                }
                else
                {
                    findOperation = NetworkSession.BeginFind(NetworkSessionType.SystemLink,
                        1, properties,
                        null, null);
                }

                // The busy screen tracks the async find and raises OperationCompleted, which
                // continues in QuickMatchSearchCompleted.
                NetworkBusyScreen find = new NetworkBusyScreen("Searching for a session...", findOperation);

                find.OperationCompleted += QuickMatchSearchCompleted;

                ScreenManager.AddScreen(find);
            }
            catch (NetworkException e)
            {
                MessageBoxScreen newMessageBox = new MessageBoxScreen("Failed searching for the session.");
                newMessageBox.Accepted += FailedMessageBox;
                newMessageBox.Cancelled += FailedMessageBox;
                ScreenManager.AddScreen(newMessageBox);
                Console.WriteLine("Failed to search for session:  " + e.Message);
            }
            catch (GamerPrivilegeException e)
            {
                MessageBoxScreen newMessageBox = new MessageBoxScreen("You do not have permission to search for a session.");
                newMessageBox.Accepted += FailedMessageBox;
                newMessageBox.Cancelled += FailedMessageBox;
                ScreenManager.AddScreen(newMessageBox);
                Console.WriteLine("Insufficient privilege to search for session:  " +
                                           e.Message);
            }
        }
        /// <summary>
        /// Search for an available Player Match or System Link game
        /// </summary>
        void SearchPrivateGame()
        {
            // No property filter is given, so any session of the matching type is found, public or
            // private. Completion goes to JoinPrivate, which reports an empty result instead of
            // hosting.
            quick = true;
            try
            {
                IAsyncResult findOperation = null;

                if (SignedIntoLive)
                {
                    findOperation = NetworkSession.BeginFind(NetworkSessionType.PlayerMatch,
                        1, null,
                        null, null);
                }
                else
                {
                    findOperation = NetworkSession.BeginFind(NetworkSessionType.SystemLink,
                        1, null,
                        null, null);
                }

                NetworkBusyScreen find = new NetworkBusyScreen("Searching for a session...", findOperation);

                find.OperationCompleted += JoinPrivate;

                ScreenManager.AddScreen(find);
            }
            catch (NetworkException e)
            {
                MessageBoxScreen newMessageBox = new MessageBoxScreen("Failed searching for the session.");
                newMessageBox.Accepted += FailedMessageBox;
                newMessageBox.Cancelled += FailedMessageBox;
                ScreenManager.AddScreen(newMessageBox);
                Console.WriteLine("Failed to search for session:  " + e.Message);
            }
            catch (GamerPrivilegeException e)
            {
                MessageBoxScreen newMessageBox = new MessageBoxScreen("You do not have permission to search for a session.");
                newMessageBox.Accepted += FailedMessageBox;
                newMessageBox.Cancelled += FailedMessageBox;
                ScreenManager.AddScreen(newMessageBox);
                Console.WriteLine("Insufficient privilege to search for session:  " +
                                           e.Message);
            }
        }

        /// <summary>
        /// Starts async creation with the controlling gamer as the only local player, a maximum of
        /// 8 gamers and no private slots. On success SessionCreated opens the lobby; a synchronous
        /// failure shows a message box instead.
        /// </summary>
        void CreateSession(NetworkSessionType sessionType, bool Private)
        {
            // Create the session asynchronously.  We supply a callback method
            // that will be called when this completes.
            try
            {
                IAsyncResult createOperation =
                    NetworkSession.BeginCreate(sessionType, new List<SignedInGamer> { Gamer.SignedInGamers[GlobalShare.ControllingPlayer] },
                        8, 0,
                        null, null, null);

                // Stored only after BeginCreate succeeds, so a thrown exception leaves the
                // previous PrivateMatch in place.
                PrivateMatch = Private;

                NetworkBusyScreen creating = new NetworkBusyScreen("Creating a session...", createOperation);

                creating.OperationCompleted += SessionCreated;

                ScreenManager.AddScreen(creating);
            }
            catch (NetworkException e)
            {
                MessageBoxScreen newMessageBox = new MessageBoxScreen("Failed creating the session.");
                newMessageBox.Accepted += FailedMessageBox;
                newMessageBox.Cancelled += FailedMessageBox;
                ScreenManager.AddScreen(newMessageBox);
                Console.WriteLine("Failed to create session:  " + e.Message);
            }
            catch (GamerPrivilegeException e)
            {
                MessageBoxScreen newMessageBox = new MessageBoxScreen("You do not have permission to create a session.");
                newMessageBox.Accepted += FailedMessageBox;
                newMessageBox.Cancelled += FailedMessageBox;
                ScreenManager.AddScreen(newMessageBox);
                Console.WriteLine("Insufficient privilege to create session:  " +
                                           e.Message);
            }
        }

        /// <summary>
        /// Finishes a private-game search. If it finds anything, it joins the best-ranked session
        /// through the same join handler that quick matches use; otherwise it shows a message box.
        /// </summary>
        void JoinPrivate(object sender, OperationCompletedEventArgs e)
        {
            AvailableNetworkSessionCollection availableSessions = NetworkSession.EndFind(e.AsyncResult);

            if (availableSessions != null && availableSessions.Count > 0)
            {
                // The count check above guarantees GetBestSession receives at least one session.
                AvailableNetworkSession session = GetBestSession(availableSessions);
                // Join the session asynchronously.
                try
                {
                    IAsyncResult asyncResult = NetworkSession.BeginJoin(session, null, null);

                    NetworkBusyScreen busy = new NetworkBusyScreen("Joining the session...", asyncResult);

                    busy.OperationCompleted += QuickMatchSessionJoined;

                    ScreenManager.AddScreen(busy);
                }
                catch (NetworkException m)
                {
                    MessageBoxScreen newMessageBox = new MessageBoxScreen("Failed joining the session.");
                    newMessageBox.Accepted += FailedMessageBox;
                    newMessageBox.Cancelled += FailedMessageBox;
                    ScreenManager.AddScreen(newMessageBox);
                    Console.WriteLine("Failed to join session:  " + m.Message);
                }
                catch (GamerPrivilegeException m)
                {
                    MessageBoxScreen newMessageBox = new MessageBoxScreen("You do not have permission to join a session.");
                    newMessageBox.Accepted += FailedMessageBox;
                    newMessageBox.Cancelled += FailedMessageBox;
                    ScreenManager.AddScreen(newMessageBox);
                    Console.WriteLine("Insufficient privilege to join session:  " +
                                               m.Message);
                }
            }
            else
            {
                MessageBoxScreen newMessageBox = new MessageBoxScreen("No matches were found.");
                newMessageBox.Accepted += FailedMessageBox;
                newMessageBox.Cancelled += FailedMessageBox;
                ScreenManager.AddScreen(newMessageBox);
            }
        }

        /// <summary>
        /// Copies the results into SortSessions so they can be sorted with SortSession, then
        /// returns the first one. Callers pass only non-empty collections, so index 0 always
        /// exists.
        /// </summary>
        AvailableNetworkSession GetBestSession(AvailableNetworkSessionCollection availableSessions)
        {
            SortSessions.Clear();
            for (int i = 0; i < availableSessions.Count; i++)
            {
                SortSessions.Add(availableSessions[i]);
            }

            SortSessions.Sort(SortSession);

            return SortSessions[0];
        }

        /// <summary>
        /// Orders by session property 6 ascending and breaks ties by average round-trip time,
        /// lowest first. Sessions lacking property 6 sort after those that have it.
        /// </summary>
        int SortSession(AvailableNetworkSession a, AvailableNetworkSession b)
        {
            // Example: property 6 values 2 and 5 give 2.CompareTo(5), which is -1, so the session
            // with 2 comes first. Equal values fall through to round-trip time.
            if (a.SessionProperties[6] != null && b.SessionProperties[6] != null)
            {
                if (a.SessionProperties[6] == b.SessionProperties[6])
                {
                    int r = a.QualityOfService.AverageRoundtripTime.CompareTo(b.QualityOfService.AverageRoundtripTime);

                    return r;
                }

                // CompareTo receives the other value boxed, which works because both are ints.
                int r2 = (int)a.SessionProperties[6];
                return r2.CompareTo(b.SessionProperties[6]);
            }

            // One value is missing: a null on a alone gives 1 - 0, which is 1, so a sorts later.
            // Both missing gives 0, so their order is left as it is.
            return (a.SessionProperties[6] == null ? 1 : 0) - (b.SessionProperties[6] == null ? 1 : 0);
        }


        /// <summary>
        /// Finishes a quick-match search. A non-empty result joins the best session. An empty
        /// result hosts a public session of the same type when quick is set, and otherwise reports
        /// no matches.
        /// </summary>
        void QuickMatchSearchCompleted(object sender, OperationCompletedEventArgs e)
        {
            // Search for available network sessions with the title's ProductVersion.
            AvailableNetworkSessionCollection availableSessions = NetworkSession.EndFind(e.AsyncResult);

            if (availableSessions != null && availableSessions.Count > 0)
            {
                AvailableNetworkSession session = GetBestSession(availableSessions);
                // Join the session asynchronously.
                try
                {
                    IAsyncResult asyncResult = NetworkSession.BeginJoin(session, null, null);

                    NetworkBusyScreen busy = new NetworkBusyScreen("Joining the session...", asyncResult);

                    busy.OperationCompleted += QuickMatchSessionJoined;

                    ScreenManager.AddScreen(busy);
                }
                catch (NetworkException m)
                {
                    MessageBoxScreen newMessageBox = new MessageBoxScreen("Failed joining the session.");
                    newMessageBox.Accepted += FailedMessageBox;
                    newMessageBox.Cancelled += FailedMessageBox;
                    ScreenManager.AddScreen(newMessageBox);
                    Console.WriteLine("Failed to join session:  " + m.Message);
                }
                catch (GamerPrivilegeException m)
                {
                    MessageBoxScreen newMessageBox = new MessageBoxScreen("You do not have permission to join a session.");
                    newMessageBox.Accepted += FailedMessageBox;
                    newMessageBox.Cancelled += FailedMessageBox;
                    ScreenManager.AddScreen(newMessageBox);
                    Console.WriteLine("Insufficient privilege to join session:  " +
                                               m.Message);
                }
            }
            else
            {
                // SelectedGameType was already fixed by QuickFindGametype, including the random
                // pick for Any, so the new session's lobby gets a concrete type.
                if (quick)
                {
                    if (SignedIntoLive)
                    {
                        CreateSession(NetworkSessionType.PlayerMatch, false);
                        PrivateMatch = false;
                    }
                    else
                    {
                        CreateSession(NetworkSessionType.SystemLink, false);
                        PrivateMatch = false;
                    }
                }
                else
                {
                    MessageBoxScreen newMessageBox = new MessageBoxScreen("No matches were found.");
                    newMessageBox.Accepted += FailedMessageBox;
                    newMessageBox.Cancelled += FailedMessageBox;
                    ScreenManager.AddScreen(newMessageBox);
                }
            }
        }

        /// <summary>
        /// Finishes async creation into the static networkSession field, which the invite handler
        /// later disposes. It turns on host migration and join-in-progress, tags the session public
        /// or private, and opens the lobby.
        /// </summary>
        void SessionCreated(object sender, OperationCompletedEventArgs e)
        {
            // Cleared first, so a failed EndCreate leaves null and skips the lobby below.
            networkSession = null;
            try
            {
                networkSession = NetworkSession.EndCreate(e.AsyncResult);
            }
            catch (NetworkException m)
            {
                MessageBoxScreen newMessageBox = new MessageBoxScreen("Failed creating the session.");
                newMessageBox.Accepted += FailedMessageBox;
                newMessageBox.Cancelled += FailedMessageBox;
                ScreenManager.AddScreen(newMessageBox);
                Console.WriteLine("Failed to create session:  " + m.Message);
            }
            catch (GamerPrivilegeException m)
            {
                MessageBoxScreen newMessageBox = new MessageBoxScreen("You do not have permission to create a session.");
                newMessageBox.Accepted += FailedMessageBox;
                newMessageBox.Cancelled += FailedMessageBox;
                ScreenManager.AddScreen(newMessageBox);
                Console.WriteLine("Insufficient privilege to create session:  " +
                                           m.Message);
            }

            if (networkSession != null)
            {
                networkSession.AllowHostMigration = true;
                networkSession.AllowJoinInProgress = true;
                // Only network sessions are tagged, so quick-match searches that filter on
                // property 5 equal to 0 skip private ones. Local sessions are never searched for,
                // so they need no tag.
                if (networkSession.SessionType != NetworkSessionType.Local)
                {
                    if (PrivateMatch)
                        networkSession.SessionProperties[5] = 1;
                    else
                        networkSession.SessionProperties[5] = 0;
                }

                LoadLobbyScreen(networkSession, PrivateMatch, SelectedGameType);
            }
        }

        /// <summary>
        /// Finishes an async join; the joined session goes only to the lobby and is not stored in
        /// the static networkSession field.
        /// </summary>
        void QuickMatchSessionJoined(object sender, OperationCompletedEventArgs e)
        {
            NetworkSession session = null;
            try
            {
                session = NetworkSession.EndJoin(e.AsyncResult);
            }
            catch (NetworkException m)
            {
                MessageBoxScreen newMessageBox = new MessageBoxScreen("Failed joining the session.");
                newMessageBox.Accepted += FailedMessageBox;
                newMessageBox.Cancelled += FailedMessageBox;
                ScreenManager.AddScreen(newMessageBox);
                Console.WriteLine("Failed to join session:  " + m.Message);
            }
            catch (GamerPrivilegeException m)
            {
                MessageBoxScreen newMessageBox = new MessageBoxScreen("You do not have permission to join a session.");
                newMessageBox.Accepted += FailedMessageBox;
                newMessageBox.Cancelled += FailedMessageBox;
                ScreenManager.AddScreen(newMessageBox);
                Console.WriteLine("Insufficient privilege to join session:  " +
                                           m.Message);
            }

            if (session != null)
            {
                // This screen's PrivateMatch and SelectedGameType are passed on; for a JoinPrivate
                // join, PrivateMatch still holds the true that HostJoinScreen_Accepted set.
                LoadLobbyScreen(session, PrivateMatch, SelectedGameType);
            }
        }

        /// <summary>
        /// Static overload for the invite path, which has no instance, so it uses
        /// GlobalShare.ScreenManager and passes the invited flag.
        /// </summary>
        private static void LoadLobbyScreen(NetworkSession networkSession, bool Private, int GameType, bool invited)
        {
            if (networkSession != null)
            {
                LobbyScreen = new LobbyScreen(networkSession, Private, GameType, invited);
                LobbyScreen.ScreenManager = GlobalShare.ScreenManager;
                GlobalShare.ScreenManager.AddScreen(LobbyScreen);
            }
        }

        /// <summary>
        /// Instance overload for sessions created or joined from this menu; it uses this screen's
        /// manager and the three-argument lobby constructor.
        /// </summary>
        private void LoadLobbyScreen(NetworkSession networkSession, bool Private, int GameType)
        {
            if (networkSession != null)
            {
                LobbyScreen = new LobbyScreen(networkSession, Private, GameType);
                LobbyScreen.ScreenManager = this.ScreenManager;
                this.ScreenManager.AddScreen(LobbyScreen);
            }
        }

        /// <summary>
        /// Attached to both Accepted and Cancelled of every failure box; it has no body, so
        /// dismissing a failure runs no further step.
        /// </summary>
        void FailedMessageBox(object sender, EventArgs e)
        {

        }

        #endregion
        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            // TransitionAlpha is on a 0–255 scale, so dividing by 255 gives the 0–1 alpha used for
            // every element the menu draws.
            float alpha = TransitionAlpha / 255.0f;

            Color colorScheme = new Color(1.0f, 1.0f, 1.0f, alpha);

            spritebatch.Draw(sidePeice, new Vector2(0, 221), null, colorScheme, 0.0f,
                Vector2.Zero, 1.0f, SpriteEffects.None, 1f);

            spritebatch.Draw(team, new Vector2(449f, 126f), null, colorScheme, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 1);

            spritebatch.Draw(ScreenManager.gameLogoTexture, ScreenManager.LogoPosition, ScreenManager.srcgameLogoTexture, colorScheme,
                             0f, ScreenManager.LogoOrigin, 1f, SpriteEffects.None, 1f);

            spritebatch.Draw(ScreenManager.botwarTexture, new Vector2(360, 180), null, colorScheme, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 1);

            base.Draw(spritebatch, gameTime);

            // The block keeps running after the dialog is hidden until its alpha reaches 0, so
            // closing fades out rather than vanishing.
            if (PlayOnlineDialogVisible || createJoinScreen.Alpha > 0f)
            {
                // Steps of 0.1 per Draw call: opening from 0 reaches 1 after 10 frames, and
                // closing counts back down the same way.
                if (!PlayOnlineDialogVisible)
                    createJoinScreen.Alpha -= .1f;
                else if (createJoinScreen.Alpha < 1f)
                    createJoinScreen.Alpha += .1f;

                // The dark band's alpha is the product of the screen transition and the dialog
                // fade; for example, 0.5 times 0.6 gives 0.3.
                Color backColor = new Color(.1f, .1f, .1f, alpha * createJoinScreen.Alpha);
                GraphicUtil.DrawRectangle(spritebatch, new Rectangle(0, 200, 2000, 300), backColor);

                createJoinScreen.Draw(spritebatch, gameTime);
            }
        }

        /// <summary>
        /// Unhooks the static invite handler and clears InviteBound so a later CheckOnlineStatus
        /// can bind it again. It also disposes the two menu textures directly and suppresses
        /// finalization.
        /// </summary>
        public void Dispose()
        {
            //I don't know if the code below is what prevents null screens on the lobby screen
            //when it deselects this screen, but it's here until further confirmation.
            InviteBound = false;
            NetworkSession.InviteAccepted -= NetworkSession_InviteAccepted;

            // These textures also belong to Manager, so they are released here as well as by
            // UnloadContent.
            sidePeice.Dispose();
            team.Dispose();
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization; it
        /// passes false so no managed objects are touched.
        /// </summary>
        ~MainMenuScreen()
        {
            Dispose(false);
        }

        /// <summary>
        /// The disposing flag tells whether the call came from Dispose (true) or from the finalizer
        /// (false).
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this)
                {
                }
            }
        }
    }
}
