/*
 * Runs the lobby for a network session and also owns the World that plays each match, so one
 * screen covers setup, play and the return afterwards. LoadContent builds the World, subscribes
 * the session events once and syncs the match settings. The host writes settings to
 * SessionProperties through SetProperties, and clients copy them back into the World on every
 * lobby-state Update. Each gamer's Tag holds a PlayerData; leaving gamers park theirs in
 * playerDataCache and joining gamers reuse it. ExitScreen unsubscribes the events, and ExitLobby
 * tears down the World and session and puts the background and main menu screens back on the
 * stack.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using ProjectX.ScreenManagment.Screens.MainMenu;
using ProjectX.Gameplay.Soldier;

using Discord.Graphics;
using ProjectX.Entity.AI;

namespace ProjectX.ScreenManagment.Screens
{
    /// <summary>
    /// The screen is pushed onto the screen manager once the session is created or joined.
    /// While this screen is active, the screen manager will continuously transmit and receive
    /// network packets. This ensures that the networking continues even if the user
    /// goes idle, and doesn't watch the lobby, which is also the gameplay screen.
    /// </summary>
    public class LobbyScreen : MenuScreen, IDisposable, IAsyncResult
    {

        #region Fields

        /// <summary>
        /// Set in the constructor from the same test as SinglePlayer, a Local session type. It
        /// decides whether bot settings or the version and match-type values go into the session
        /// properties.
        /// </summary>
        private bool Local = false;

        /// <summary>
        /// Display strings that the World's integer indices point into. The length of Options, four
        /// or six, sets how many setting rows are drawn and hit-tested and where OptionsIndex
        /// wraps. Rows 4 and 5 (bots, skill) exist only in local sessions.
        /// </summary>
        List<string> GameModes, Options, DeathmatchScoreLimits, TeamDeathmatchScoreLimits, CtfScoreLimits, TimeLimits, BotList, BotSkill;
        const string BackString = "Back";
        const string StartString = "Start"; 
        const string ResultString = "Scoreboard";
        const string PlayerStatString = "Player Options";
        const string EditString = "Edit";
        /// <summary>
        /// Highlighted row in the settings column. Keyboard, pad and mouse all keep it within
        /// 0..Options.Count-1.
        /// </summary>
        int OptionsIndex = 0;
        /// <summary>
        /// When false, Update holds a public match's host in the waiting state. Both event handlers
        /// that assign it set it to true whichever branch runs.
        /// </summary>
        public bool TeamsBalanced = false;

        Texture2D readyTexture, greenDestroyer;
        Rectangle srcreadyTexture;
        /// <summary>
        /// Assigned only by the four-argument constructor and not read elsewhere in this class.
        /// </summary>
        public bool WasInvited = false;
        /// <summary>
        /// Status text drawn in the bottom area of public matches. Update rewrites it each lobby
        /// frame from the first state that matches.
        /// </summary>
        string directions;

        /// <summary>
        /// One writer serves every packet this screen sends. Each send writes a leading byte, plus
        /// any payload, and then hands the writer to SendData.
        /// </summary>
        PacketWriter packetWriter = new PacketWriter();

        World world;

        /// <summary>
        /// Update clears this each frame and sets it only while the public-match countdown is
        /// ticking, so Draw shows the number only during those frames.
        /// </summary>
        bool countdown = false;
        bool OnLive = false;
        /// <summary>
        /// On the host, the first LoadContent pushes the World's settings into the session. Later
        /// calls, after a match rebuilds the World, pull the session's current values back instead.
        /// </summary>
        bool FirstLoad = true;
        bool SinglePlayer = false;
        /// <summary>
        /// The handlers are stored as fields so that ExitScreen removes the same delegate instances
        /// that LoadContent added.
        /// </summary>
        EventHandler<GameStartedEventArgs> gameStartedHandler;
        EventHandler<GamerJoinedEventArgs> gamerJoinedHandler;
        EventHandler<NetworkSessionEndedEventArgs> sessionEndedHandler;
        EventHandler<GamerLeftEventArgs> gamerLeftHandler;
        EventHandler<GameEndedEventArgs> gameEndedHandler;
        /// <summary>
        /// LoadContent runs again after every match, and this flag keeps the session events from
        /// being added a second time.
        /// </summary>
        bool networkSessionEventsAssigned = false;
        NetworkSession networkSession;
        /// <summary>
        /// True until LoadContent creates Manager, and true again after UnloadImages disposes it.
        /// Draw checks it before touching textures from Manager, and Update uses it to decide
        /// whether the screen must be reloaded after a match.
        /// </summary>
        public bool ManagerDisposed = true;
        string name;
        Texture2D menuTexture, SpeakerIcon;
        Rectangle srcmenuTexture, srcRectSpeakerOn, srcRectSpeakerOff;

        /// <summary>
        /// PlayerData objects of gamers who left. GamerJoined dequeues from here before it
        /// allocates a new one, and Dispose drains and disposes whatever remains.
        /// </summary>
        public Queue<PlayerData> playerDataCache = new Queue<PlayerData>();

        /// <summary>
        /// Content manager private to this screen, so its textures can be freed apart from the
        /// shared content.
        /// </summary>
        ContentManager Manager;

        Discord.Graphics.Sprite EditIcon, RedXIcon;
        Discord.Graphics.Sprite selectionTexture;
        /// <summary>
        /// Chooses between the host-driven ready and start flow of a private match and the
        /// automatic countdown flow of a public one.
        /// </summary>
        bool PrivateMatch = false;
        /// <summary>
        /// One-based mode number from the caller. LoadContent subtracts one to get the World's
        /// zero-based GameTypeIndex.
        /// </summary>
        int GameTypeSelected;
        LobbyEndGameScreen endGameResults;
        /// <summary>
        /// True while the World field holds a live World. Update's match handling is skipped when
        /// it is false.
        /// </summary>
        bool WorldEnabled = false;
        /// <summary>
        /// True when input goes to the settings column rather than the player list. Only the host
        /// of a private online match can switch it with left and right; otherwise HandleInput
        /// forces it to SinglePlayer.
        /// </summary>
        bool Column2Selected = true;

        ListMessageBox GamerMenu;
        /// <summary>
        /// Index into networkSession.AllGamers for the player list. It wraps on up and down and is
        /// range-checked again before the gamer menu opens, because the gamer count can shrink.
        /// </summary>
        int selectedNetworkGamer = 0;
        /// <summary>
        /// Mouse position at the last keyboard move of OptionsIndex. Hovering changes the row only
        /// once the mouse has moved away from here, so a resting pointer does not undo a keyboard
        /// move.
        /// </summary>
        Vector2 lastItemChangeMousePos;
        /// <summary>
        /// Hover states of the Back and Start labels. They are compared with each new test so the
        /// move sound plays only when the hover changes, and Draw turns a hovered label red.
        /// </summary>
        bool overBack = false;
        bool overStart = false;

        string scoreLimitString;

        /// <summary>
        /// Reused each frame for the countdown number instead of building a new string.
        /// </summary>
        StringBuilder CountDownBuilder = new StringBuilder();
        #endregion
        #region Events
        /// <summary>
        /// Detaches the leaving gamer's PlayerData and queues it for reuse. During a live World it
        /// hands the soldier back to the World's cache, refreshes the scoreboard and shows a leave
        /// alert.
        /// </summary>
        void networkSession_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            // Clean up references to the gamer who is leaving.

            PlayerData oldData =  e.Gamer.Tag as PlayerData;
            // Clearing Gamer and ReadyToSpawn keeps a cached PlayerData from pointing at a
            // departed gamer or spawning before GamerJoined reassigns it.
            oldData.Gamer = null;
            oldData.ReadyToSpawn = false;
            playerDataCache.Enqueue((PlayerData)e.Gamer.Tag);
            if (world != null && world.Initialized)
            {
                if (oldData.Soldier != null)
                {
                    // The soldier goes back into the World's cache, where GamerJoined takes it for
                    // the next mid-game joiner. Its initial-spawn flag is cleared so its next use
                    // starts as a fresh spawn.
                    world.SoldierCache.Enqueue(((PlayerData)e.Gamer.Tag).Soldier);
                    ((PlayerData)e.Gamer.Tag).Soldier.HasSpawnedIntial = false;
                }
                if (world.ScoreScreen != null)
                    world.ScoreScreen.ScheduleRefresh();
                if (GlobalShare.HUD != null)
                    GlobalShare.HUD.AlertSystem.AddJoinLeaveAlert(false, oldData);
            }

            // Only the host rebalances, and only while playing a team mode (CTF or Team DM).
            // Deathmatch and lobby departures skip BalanceTeams.
            if (networkSession.IsHost &&
                networkSession.LocalGamers[0].Session.SessionState == NetworkSessionState.Playing &&
                (world.GameType == GameType.CaptureTheFlag||world.GameType ==GameType.TeamDeathmatch))
            {
                world.BalanceTeams();
                TeamsBalanced = true;
            }
            else
                TeamsBalanced = true;
             
        }
        #endregion

        #region Construction


        /// <summary>
        /// Constructor.
        /// </summary>
        public LobbyScreen(NetworkSession networkSession, bool Private, int GameType, bool Invited)
            : base(Vector2.Zero)
        {
            // Records the invite flag, then runs the same setup as the three-argument constructor.
            WasInvited = Invited;
            LobbyScreenConstruct(networkSession, Private, GameType);
        }

        public LobbyScreen(NetworkSession networkSession, bool Private, int GameType)
            : base(Vector2.Zero)
        {
            LobbyScreenConstruct(networkSession, Private, GameType);
        }
        /// <summary>
        /// Shared constructor body. It throws ArgumentNullException for a null session, though
        /// PrivateMatch and GameTypeSelected are already set by then. It derives OnLive (player
        /// match), SinglePlayer and Local (local session), builds the option lists, loads shared
        /// decals and builds the gamer menu.
        /// </summary>
        private void LobbyScreenConstruct(NetworkSession networkSession, bool Private, int GameType)
        {
            PrivateMatch = Private;
            GameTypeSelected = GameType;
            if (networkSession == null)
            {
                throw new ArgumentNullException("networkSession");
            }
            OnLive = networkSession.SessionType == NetworkSessionType.PlayerMatch;
            SinglePlayer = networkSession.SessionType == NetworkSessionType.Local;
            this.networkSession = networkSession;

            MenuEntries.Add("");
            directions = string.Empty;

            // Fills the source rectangle and texture for the player-list panel from the shared
            // content's decal prefab.
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "menu", out  srcmenuTexture, out  menuTexture);

            TransitionOnTime = TimeSpan.FromSeconds(1.0f);
            TransitionOffTime = TimeSpan.FromSeconds(.2f);

            // Event handler for when a Gamer joins the session.
            gamerJoinedHandler = networkSession_GamerJoined;

            // Event handler for when the host starts the game.
            gameStartedHandler = networkSession_GameStarted;

            // Event handler for when the session ends.
            sessionEndedHandler = networkSession_SessionEnded;

            // Event handler for when a Gamer leaves the game
            gamerLeftHandler = networkSession_GamerLeft;

            // Event handler for when the game ends.
            gameEndedHandler = networkSession_GameEnded;

            GameModes = new List<string>() { "Deathmatch", "Team DM", "CTF" };
            Options = new List<string>() { "Type: ", "Map: ", "Score Limit: ", "Time Limit: " };

            Local = networkSession.SessionType == NetworkSessionType.Local;

            // A local session gets the Bots and Skill rows. That makes Options six long, so option
            // cases 4 and 5 in HandleInput and Draw become reachable.
            if (networkSession.SessionType == NetworkSessionType.Local)
            {
                Options.Add("Bots: ");
                Options.Add("Skill: ");
                name = "Solo";
                GlobalShare.StatScreen.ShowOnlineMenu = false;
            }
            else
            {
                name = "Lobby";
                GlobalShare.StatScreen.ShowOnlineMenu = false;
            }

            // World.ScoreLimitIndex points into the list of the current mode. The lists differ in
            // length (6, 7, 4), which is why a mode change in HandleInput resets the index to that
            // mode's default.
            DeathmatchScoreLimits = new List<string>() { "5", "10", "20", "30", "50", "100" };
            TeamDeathmatchScoreLimits = new List<string>() { "10", "20", "30", "40", "50", "75", "100" };
            CtfScoreLimits = new List<string>() { "1", "3", "5", "10" };
            TimeLimits = new List<string>() { "5:00", "10:00", "15:00", "20:00", "None" };

            //Bots

            BotList = new List<string>() { "0", "1", "2", "3", "4", "5", "6", "7"};

            // Indexed by the World's bot skill cast to int. HandleInput wraps that value with this
            // list's count.
            BotSkill = new List<string>() { "Easy", "Medium", "Hard", "Random" };
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "ready", out  srcreadyTexture, out readyTexture);
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "speaker", out srcRectSpeakerOn, out SpeakerIcon);

            RedXIcon = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "redX");
              
          
            selectionTexture = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "selectionBar1");
            // The speaker-off source rectangle is the speaker-on one made 6 pixels narrower, so
            // Draw shows a cropped icon when a gamer is silent.
            srcRectSpeakerOff = srcRectSpeakerOn;
            srcRectSpeakerOff.Width -= 6;
            UseAltAcceptSound = true;


            endGameResults = new LobbyEndGameScreen();


            List<string> itemList = new List<string>() {"View Gamer Card", "View Score Card"};
            GamerMenu = new ListMessageBox(PlayerStatString, itemList);
            // Outside a player match the gamer-card entry is disabled and the menu opens on the
            // score card entry.
            if (!OnLive)
            {
                GamerMenu.DisabledIndices.Add(0);
                GamerMenu.Selected = 1;
            }
            GamerMenu.Accepted += new EventHandler<EventArgs>(GamerMenu_Accepted);
        }

        /// <summary>
        /// Handles the choice in the gamer menu for the player at selectedNetworkGamer. Entry 0
        /// shows that gamer's card. Entry 1 opens the stat screen at once for a local gamer. For a
        /// remote gamer it clears IsCompleted, shows a busy screen built with this screen, sends
        /// that gamer a request packet and opens the stats from the busy screen's
        /// OperationCompleted.
        /// </summary>
        void GamerMenu_Accepted(object sender, EventArgs e)
        {
            ListMessageBox x = (ListMessageBox)sender;
            switch (x.Selected)
            {
                case 0:
                    Guide.ShowGamerCard(GlobalShare.ControllingPlayer, networkSession.AllGamers[selectedNetworkGamer]);
                    break;
                case 1:
                    if (networkSession.AllGamers[selectedNetworkGamer].IsLocal)
                    {
                        // A local gamer's data is already at hand, so the completion handler is
                        // called directly with null arguments.
                        busyScreen_OperationCompleted(null, null);
                    }
                    else
                    {
                        IsCompleted = false;
                        NetworkBusyScreen busyScreen = new NetworkBusyScreen("Creating a session...",
                                                                              this);

                        busyScreen.OperationCompleted +=
                                new EventHandler<ProjectX.ScreenManagment.Screens.OperationCompletedEventArgs>(busyScreen_OperationCompleted);


                        ScreenManager.AddScreen(busyScreen);

                        // Leading byte 20, with no payload, sent reliably and in order only to the
                        // selected gamer.
                        packetWriter.Write((byte)20);
                        networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder, networkSession.AllGamers[selectedNetworkGamer]);
                    }
                    break;
            }
        }

        /// <summary>
        /// Opens the shared stat screen for the selected gamer's PlayerData, passing the session
        /// type and the private flag. It runs either from the busy screen or directly for a local
        /// gamer.
        /// </summary>
        void busyScreen_OperationCompleted(object sender, ProjectX.ScreenManagment.Screens.OperationCompletedEventArgs e)
        {
            GlobalShare.StatScreen.ShowBar = true;
            GlobalShare.StatScreen.ShowOnlineMenu = false;
            GlobalShare.StatScreen.SetData(networkSession.AllGamers[selectedNetworkGamer].Tag as PlayerData, networkSession.SessionType, PrivateMatch);
            ScreenManager.AddScreen(GlobalShare.StatScreen);

        }

        /// <summary>
        /// Load graphics content.
        /// </summary>
        public override void LoadContent()
        {
            // Builds a fresh World on every call; Update and ExitLobby dispose the previous one.
            // Then it sets the world type, subscribes the session events once, applies
            // public-match defaults, syncs settings with the session and loads this screen's own
            // textures.
            base.LoadContent();

            Manager = new ContentManager(ScreenManager.Game.Services, "Content/");

            world = new World(ScreenManager.GraphicsDevice, networkSession, PrivateMatch, this.ScreenManager,this);
            

            if (networkSession.SessionType == NetworkSessionType.Local)
            {
                world.WorldType = WorldType.SinglePlayer;
                // The end-game results screen gets the same world type as the World.
                endGameResults.worldType = WorldType.SinglePlayer;
                
            }
            else
            {
                world.WorldType = WorldType.MultiPlayer;
                endGameResults.worldType = WorldType.MultiPlayer;
            }
            WorldEnabled = true;

           if (!networkSessionEventsAssigned)
            {
                networkSessionEventsAssigned = true;
                // Register event handlers.
                networkSession.GamerJoined += gamerJoinedHandler;
                networkSession.GameStarted += gameStartedHandler;
                networkSession.SessionEnded += sessionEndedHandler;
                networkSession.GamerLeft += gamerLeftHandler;
                networkSession.GameEnded += gameEndedHandler;
                
            }

           // In a public match the host takes the mode from GameTypeSelected, where 1 gives index
           // 0, and picks a random map. Every member sets the default score index of the chosen
           // mode; a mode number outside 1..3 leaves it unchanged.
           if (!PrivateMatch)
           {
               if (networkSession.IsHost)
               {
                   world.GameTypeIndex = GameTypeSelected - 1;
                   world.MapIndex = Discord.Utility.RandomBetween(0, world.MapNames.Count);
               }

               switch (GameTypeSelected)
               {
                   case 1: world.ScoreLimitIndex = Settings.DefaultDeathmatchScoreIndex; break;
                   case 2: world.ScoreLimitIndex = Settings.DefaultTeamDeathmatchScoreIndex; break;
                   case 3: world.ScoreLimitIndex = Settings.DefaultCtfScoreIndex; break;
               }
           }

           // On the first load the host publishes its World values. Later loads run after a match
           // rebuilt the World, so the host reads the session's values back to keep the settings
           // that were in force.
           if (networkSession.IsHost)
            {
                if (FirstLoad)
                {
                    networkSession.SessionProperties[(int)SessionNetworkIndex.GameType] = world.GameTypeIndex;
                    networkSession.SessionProperties[(int)SessionNetworkIndex.MapIndex] = world.MapIndex;
                    networkSession.SessionProperties[(int)SessionNetworkIndex.TimeLimit] = world.TimeLimitIndex;
                    networkSession.SessionProperties[(int)SessionNetworkIndex.ScoreLimit] = world.ScoreLimitIndex;

                    // Local sessions carry bot count and skill. Online sessions carry the game
                    // version and a match-type flag, 1 for private and 0 for public.
                    if (Local)
                    {
                        networkSession.SessionProperties[(int)SessionNetworkIndex.BotLimit] = world.BotLimitIndex;
                        networkSession.SessionProperties[(int)SessionNetworkIndex.BotSkill] = (int)world.BotSkill;

                    }
                    else
                    {
                        networkSession.SessionProperties[(int)SessionNetworkIndex.GameVersion] = Settings.version;
                        
                        if (PrivateMatch)
                            networkSession.SessionProperties[(int)SessionNetworkIndex.MatchType] = 1;
                        else
                            networkSession.SessionProperties[(int)SessionNetworkIndex.MatchType] = 0;
                    }

                    // Property slot 6 is written 0 here. GameStarted sets it to 1, GameEnded sets
                    // it to 0, and SetProperties writes it from World.Initialized.
                    networkSession.SessionProperties[6] = 0;
                    FirstLoad = false;
                }
                else
                {
                    world.GameTypeIndex = networkSession.SessionProperties[(int)SessionNetworkIndex.GameType].Value;
                    world.MapIndex = networkSession.SessionProperties[(int)SessionNetworkIndex.MapIndex].Value;
                    world.ScoreLimitIndex = networkSession.SessionProperties[(int)SessionNetworkIndex.ScoreLimit].Value;
                    world.TimeLimitIndex = networkSession.SessionProperties[(int)SessionNetworkIndex.TimeLimit].Value;
                    
                    if (Local)
                    {
                        world.BotLimitIndex = networkSession.SessionProperties[(int)SessionNetworkIndex.BotLimit].Value;
                        world.BotSkill = (botSkill)networkSession.SessionProperties[(int)SessionNetworkIndex.BotSkill].Value;
                    }
                    else
                    {
                        networkSession.SessionProperties[(int)SessionNetworkIndex.GameVersion] = Settings.version;

                        if (PrivateMatch)
                            networkSession.SessionProperties[(int)SessionNetworkIndex.MatchType] = 1;
                        else
                            networkSession.SessionProperties[(int)SessionNetworkIndex.MatchType] = 0;
                    }
                    networkSession.SessionProperties[6] = 0;
                }
            }

            // These textures come from this screen's Manager, so UnloadImages frees them. Clearing
            // ManagerDisposed re-enables the Draw calls that use them.
            EditIcon = new Discord.Graphics.Sprite(Manager.Load<Texture2D>("Textures/Menus/editIcon"));
            greenDestroyer = Manager.Load<Texture2D>("Textures/Menus/greenDestroyer");
            ManagerDisposed = false;
        }
        public override void UnloadContent()
        {
            // Frees this screen's textures before the base class unloads the rest.
            UnloadImages();
            base.UnloadContent();
        }
        /// <summary>
        /// Disposes Manager at most once per load. The flag makes repeated calls harmless until
        /// LoadContent creates a new Manager.
        /// </summary>
        public void UnloadImages()
        {
            if (!ManagerDisposed)
                Manager.Dispose();
            ManagerDisposed = true;
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the lobby world, keeps multiplayer gameplay transmitting, and
        /// check for input from the host (to start the game) or remote players
        /// (to mark themselves ready).
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Pumps the session, updates presence, handles the end of a match, and picks the lobby
            // status text. When the state allows, it also ticks the countdown or starts the game.
            GlobalShare.InGame = false;
            if (networkSession != null)
            {
                try
                {
                    // A NetworkException while pumping sends the player back to the main menu. The
                    // return skips the rest of the frame, including base.Update.
                    networkSession.Update();

                    // Presence is updated only while this screen is on top: InLobby for the host,
                    // TeamMatch for clients.
                    if (!otherScreenHasFocus && !coveredByOtherScreen)
                    {
                        if (networkSession.IsHost)
                            PresenceHelper.UpdatePresence(GamerPresenceMode.InLobby);
                        else
                            PresenceHelper.UpdatePresence(GamerPresenceMode.TeamMatch);
                    }
                }
                catch (Microsoft.Xna.Framework.GamerServices.NetworkException e)
                {
                    Console.WriteLine("Network failed to update:  " + e);
                    ExitLobby();
                    return;
                }

            }
            // Update the world.
            if (!IsExiting)
            {
                if (WorldEnabled)
                {
                    // A won and exited match ends the game on the host if it is still playing and
                    // loads the results. It then re-enables voice to every gamer, drops every
                    // soldier and disposes the World. The screen is re-added above a new
                    // background, reloaded if its content was unloaded, and given the next map.
                    if (world.GameWon && world.GameExited)
                    {
                        if (networkSession == null)
                            ExitLobby();
                        if (networkSession.IsHost)
                        {
                            if (networkSession.SessionState == NetworkSessionState.Playing)
                                networkSession.EndGame();
                        }
                        
                        endGameResults.LoadPlayers(world);
                        endGameResults.Visible = true;
                        int map = world.MapIndex;
                        // Voice sending is enabled from the first local gamer to every gamer, and
                        // each PlayerData loses its Soldier before the World is disposed.
                        for (int i = 0; i < networkSession.AllGamers.Count; i++)
                        {
                            NetworkGamer gamer = networkSession.AllGamers[i];
                            networkSession.LocalGamers[0].EnableSendVoice(gamer, true);
                            // Look up the player associated with this gamer.
                            PlayerData player = gamer.Tag as PlayerData;
                            if (player != null && player.Soldier != null)
                            {
                                player.Soldier = null;
                            }
                        }
                        world.Dispose();
                        world = null;
                        WorldEnabled = false;
                        // Removing and re-adding the screen puts it above the newly added
                        // background screen.
                        ScreenManager.RemoveScreen(this);

                        BackgroundScreen background = new BackgroundScreen();
                        ScreenManager.AddScreen( background);

                        ScreenManager.AddScreen(this);
                        GC.Collect();
                        // The World was nulled above. The map lines below need LoadContent to have
                        // run here and rebuilt it.
                        if (ManagerDisposed)
                            LoadContent();

                        if (networkSession.IsHost && !Local)
                        {
                            // The host of an online session moves to the next map and wraps, then
                            // publishes. For example, with 3 maps index 2 becomes 3, which is past
                            // 2, so it becomes 0. Clients and local play keep the same map.
                            map++;
                            if (map > world.MapNames.Count - 1)
                                map = 0;
                            world.MapIndex = map;
                            SetProperties();
                        }
                        else
                        {
                            world.MapIndex = map;
                        }
                    }
                    else
                    {
                        // A World that exited without a win leaves the lobby completely.
                        // base.Update is still called before returning.
                        if (world.GameExited)
                        {
                            ExitLobby();
                            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                            return;
                        }
                    

                        // The World is updated here only until it reports itself initialized.
                        if (world.Initialized == false)
                            world.Update(gameTime, (float)gameTime.ElapsedGameTime.TotalSeconds, true);
                    }
                }

                // Cleared every frame so the countdown shows only while the branch below sets it
                // again.
                countdown = false;

                // Lobby-state handling for a session that still has a local gamer. Clients first
                // copy the four shared settings from the session properties into the World.
                if (networkSession.LocalGamers.Count > 0 &&
                    networkSession.SessionState == NetworkSessionState.Lobby)
                {
                    //Properties
                    if (!networkSession.IsHost)
                    {
                        world.GameTypeIndex = networkSession.SessionProperties[(int)SessionNetworkIndex.GameType].Value;
                        world.MapIndex = networkSession.SessionProperties[(int)SessionNetworkIndex.MapIndex].Value;
                        world.ScoreLimitIndex = networkSession.SessionProperties[(int)SessionNetworkIndex.ScoreLimit].Value;
                        world.TimeLimitIndex = networkSession.SessionProperties[(int)SessionNetworkIndex.TimeLimit].Value;
                    }

                    // The branches are tested in order and the first match wins. A private match
                    // whose local gamer is not ready shows the start prompt. A public host with no
                    // remote gamers or unbalanced teams is forced not ready. A client whose host
                    // is not ready waits. A running public countdown ticks. Anything else falls
                    // through to the start logic.
                    if (!networkSession.LocalGamers[0].IsReady&&PrivateMatch)
                    {
                        directions = "Start Game";
                    }
                    else if ((networkSession.RemoteGamers.Count == 0 || TeamsBalanced==false ) && !PrivateMatch&&networkSession.IsHost)
                    {
                        networkSession.LocalGamers[0].IsReady=false;
                        directions = "Waiting for more Players..";
                    }
                    else if (!networkSession.IsHost && !networkSession.Host.IsReady)
                    {
                        directions = "Waiting for more Players..";
                        
                    }
                    else if (world.GameStartCountDown > 0 && !PrivateMatch)
                    {
                        countdown = true;

                        // Counts down by real elapsed seconds. At 60 frames per second a 5-second
                        // countdown drops about 0.0167 per frame and lasts about 300 frames. The
                        // local gamer is marked ready each of those frames.
                        world.GameStartCountDown -= gameTime.ElapsedGameTime.TotalSeconds;
                        directions = "Game begins in ";
                        networkSession.LocalGamers[0].IsReady = true;

                    }
                    else 
                    {
                        // A public host marks itself ready automatically; a private host must
                        // press Start. Once every gamer is ready the host publishes the settings
                        // and marks an online match as in progress. It closes host migration and
                        // joining, sends the teams and only then calls StartGame, so the teams go
                        // out before the game starts.
                        if (networkSession.IsHost)
                        {
                            if(!PrivateMatch)
                                networkSession.LocalGamers[0].IsReady = true;
                            if (networkSession.IsEveryoneReady)
                            {
                                
                                SetProperties();
                                if(!Local)
                                    networkSession.SessionProperties[(int)SessionNetworkIndex.MatchType] = 1;
                                networkSession.AllowHostMigration = false;
                                networkSession.AllowJoinInProgress = false;
                                world.SendPlayerTeams();
                                networkSession.StartGame();
                                
                            }
                        }
                        else
                        {
                            // This branch runs only for clients, who see the wait-for-host
                            // message.
                            if (!networkSession.IsHost)
                                directions = "Waiting for the host to start game...";
                            else
                                directions = "Starting the game...";
                        }
                    }
                }
                else if (networkSession.SessionState == NetworkSessionState.Playing)
                {
                    // Once the session is playing, the lobby shows only the starting message.
                    directions = "Game starting...";
                }
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Disposes every gamer's PlayerData, then the session if it is not disposed already, and
        /// clears the field. Clearing it makes later null checks in Update, Draw and ExitLobby skip
        /// the session.
        /// </summary>
        public void EndNetworkSession()
        {
            if (networkSession != null)
            {
                if (!networkSession.IsDisposed)
                {
                    for (int i = 0; i < networkSession.AllGamers.Count; i++)
                    {
                        NetworkGamer gamer = networkSession.AllGamers[i];

                        PlayerData player = gamer.Tag as PlayerData;
                        player.Dispose();
                        
                    }
                    
                    networkSession.Dispose();
                }
                networkSession = null;
            }
        }
        /// <summary>
        /// Toggles the ready flag of the first local gamer. Pressing it again un-readies that
        /// gamer.
        /// </summary>
        private void MarkReady()
        {
            networkSession.LocalGamers[0].IsReady = !networkSession.LocalGamers[0].IsReady;
            GlobalShare.ShowMouse = false;
            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select2);
        }
        /// <summary>
        /// Throws ArgumentNullException for null input. While the results overlay is visible, only
        /// its Back button and cancel are handled. Otherwise it routes input either to editing
        /// settings (private host, settings column) or to the player list, then lets the base class
        /// handle back.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }


            Vector2 mp = new Vector2(input.CurrentMouseState.X, input.CurrentMouseState.Y);

            if (endGameResults.Visible)
            {
                //End Game Result Screen
                bool overButton = false;
                // Inclusive hit box for the Back label as drawn while results show: Draw puts the
                // text at 364 + 15 - 120 = 259 on the x axis.
                Rectangle back = new Rectangle(260, 575, 66, 27);
                if (mp.X >= back.X && mp.X <= back.Right &&
                                 mp.Y >= back.Y && mp.Y <= back.Bottom)
                {
                    overButton = true;
                }
                // The move sound plays only when the hover state changes, not on every frame spent
                // over the button.
                if (overButton != overBack)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                    overBack = overButton;
                }

                // A click counts only on the frame the left button goes from released to pressed.
                if (input.CurrentMouseState.LeftButton == ButtonState.Pressed &&
                   input.LastMouseState.LeftButton == ButtonState.Released)
                {
                    if (overBack)
                    {
                        endGameResults.Visible = false;
                        GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Cancel);
                    }
                }
                // Cancel here only hides the overlay. base.HandleInput is not reached in this
                // branch, so it cannot also trigger OnCancel.
                if (input.MenuCancel)
                    endGameResults.Visible = false;
            }
            else
            {
                // Only idle at the lobby if we're actually in a network session.
                if (networkSession != null && networkSession.LocalGamers.Count > 0)
                {
                    // The ready toggle works only in private matches; public matches ready up
                    // through the countdown.
                    if (!endGameResults.Visible && input.MarkReady && PrivateMatch)
                    {
                        MarkReady();
                    }

                    // The scoreboard can be reopened with Y once results have been loaded.
                    if (!endGameResults.Visible && endGameResults.IsLoaded && input.YButton)
                    {
                        endGameResults.Visible = true;
                    }


                    if (PrivateMatch == true &&networkSession.LocalGamers[0].IsHost && networkSession.SessionType != NetworkSessionType.Local)
                    {
                        if (input.MenuLeft)
                            Column2Selected = false;
                        else if (input.MenuRight)
                            Column2Selected = true;
                    }
                    else
                    {
                        // Without the private-host controls, focus is fixed: the settings column
                        // in single player and the player list otherwise.
                        Column2Selected = SinglePlayer;
                    }


                    //PlayerStats
                    if (networkSession.LocalGamers[0].IsHost && PrivateMatch && Column2Selected)
                    {
                        // Settings-editing branch. The mouse or keys move OptionsIndex, a select
                        // or click cycles the highlighted value, and Start and Back buttons are
                        // hit-tested.
                        bool IndexSelected = false;
                        int mouseOverIndex = GetIndexMouseOver(input);
                        bool overIndex = false;
                        // Hovering counts only while the game window is active. It moves the
                        // highlight only if the mouse has moved since the last keyboard move.
                        if (mouseOverIndex > -1 && GlobalShare.Game.IsActive)
                        {
                            overIndex = true;
                            if (mouseOverIndex != OptionsIndex && lastItemChangeMousePos != mp)
                            {
                                OptionsIndex = mouseOverIndex;
                                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                            }
                        }

                        if (overIndex && input.CurrentMouseState.LeftButton == ButtonState.Pressed &&
                                   input.LastMouseState.LeftButton == ButtonState.Released)
                        {
                            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select);
                            IndexSelected = true;
                        }

                        bool over = false;
                        // This local shadows the overStart field. The field is updated only when
                        // the two differ, which also plays the move sound.
                        bool overStart = false;
                        Rectangle back = new Rectangle(380, 575, 66, 27);
                        // Hit box matching the Start label, which Draw places at 364 + 15 + 130 +
                        // 15 = 524 on the x axis.
                        Rectangle start = new Rectangle(525, 575, 72, 27);
                        if (mp.X >= back.X && mp.X <= back.Right &&
                                         mp.Y >= back.Y && mp.Y <= back.Bottom)
                        {
                            over = true;
                        }
                        if (mp.X >= start.X && mp.X <= start.Right &&
                                 mp.Y >= start.Y && mp.Y <= start.Bottom)
                        {
                            overStart = true;
                        }

                        if (over != overBack)
                        {
                            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                            overBack = over;
                        }
                        if (overStart != this.overStart)
                        {
                            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                            this.overStart = overStart;
                        }

                        if (input.CurrentMouseState.LeftButton == ButtonState.Pressed &&
                               input.LastMouseState.LeftButton == ButtonState.Released)
                        {
                            // Clicking Start toggles ready, and clicking Back leaves the lobby.
                            // Start is tested first, though the boxes do not overlap.
                            if (overStart)
                            {
                                MarkReady();
                                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select);
                            }
                            else if (overBack)
                            {
                                ExitLobby();
                                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Cancel);
                            }
                        }



                        // Up and down wrap around the rows. With 4 options, up from 0 goes to 3
                        // and down from 3 goes to 0. Each move records the mouse position for the
                        // hover rule.
                        if (input.MenuUp)
                        {
                            OptionsIndex--;
                            if (OptionsIndex < 0)
                                OptionsIndex = Options.Count - 1;
                            lastItemChangeMousePos = mp;
                            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                        }

                        if (input.MenuDown)
                        {
                            OptionsIndex++;
                            if (OptionsIndex > Options.Count - 1)
                                OptionsIndex = 0;
                            lastItemChangeMousePos = mp;
                            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                        }

                        // A select press or a click on a row advances that row's value by one and
                        // wraps. SetProperties then publishes the change to the session.
                        if (input.MenuSelect || IndexSelected)
                        {
                            switch (OptionsIndex)
                            {
                                case 0:

                                    // Cycles through the three modes. It also resets the score
                                    // index to the new mode's default, since the old index may be
                                    // past the end of the new mode's list.
                                    world.GameTypeIndex += 1;

                                    if (world.GameTypeIndex >= GameModes.Count)
                                    {
                                        world.GameTypeIndex = 0;
                                    }
                                    switch ((GameType)world.GameTypeIndex)
                                    {
                                        case GameType.Deathmatch: world.ScoreLimitIndex = Settings.DefaultDeathmatchScoreIndex; break;
                                        case GameType.TeamDeathmatch: world.ScoreLimitIndex = Settings.DefaultTeamDeathmatchScoreIndex; break;
                                        case GameType.CaptureTheFlag: world.ScoreLimitIndex = Settings.DefaultCtfScoreIndex; break;
                                    }
                                    break;
                                case 1:
                                    world.MapIndex += 1;
                                    if (world.MapIndex >= world.MapNames.Count)
                                    {
                                        world.MapIndex = 0;
                                    }
                                    break;
                                case 2:

                                    // The wrap limit comes from the list of the current mode. In
                                    // Deathmatch, index 5 plus 1 is 6, the list's count, so it
                                    // becomes 0.
                                    world.ScoreLimitIndex += 1;
                                    //always reset if max scores change
                                    switch ((GameType)world.GameTypeIndex)
                                    {
                                        case GameType.Deathmatch:
                                            if (world.ScoreLimitIndex >= DeathmatchScoreLimits.Count)
                                            {
                                                world.ScoreLimitIndex = 0;
                                            }
                                            break;
                                        case GameType.TeamDeathmatch:
                                            if (world.ScoreLimitIndex >= TeamDeathmatchScoreLimits.Count)
                                            {
                                                world.ScoreLimitIndex = 0;
                                            }
                                            break;
                                        case GameType.CaptureTheFlag:
                                            if (world.ScoreLimitIndex >= CtfScoreLimits.Count)
                                            {
                                                world.ScoreLimitIndex = 0;
                                            }
                                            break;
                                    }
                                    break;
                                case 3:
                                    // Five time limits: index 4 plus 1 wraps to 0.
                                    world.TimeLimitIndex += 1;
                                    if (world.TimeLimitIndex >= TimeLimits.Count)
                                    {
                                        world.TimeLimitIndex = 0;
                                    }
                                    break;

                                case 4:
                                    // Eight bot counts: index 7 plus 1 wraps to 0.
                                    world.BotLimitIndex += 1;
                                    if (world.BotLimitIndex >= BotList.Count)
                                    {
                                        world.BotLimitIndex = 0;
                                    }
                                    break;

                                case 5:
                                    // The skill is cycled through its int value. Index 3 plus 1 is
                                    // 4, the list's count, so it wraps to 0, and the value is cast
                                    // back.
                                    int botSkilldex = (int)world.BotSkill + 1;
                                    if (botSkilldex >= BotSkill.Count)
                                    {
                                        botSkilldex = 0;
                                    }
                                    world.BotSkill = (botSkill)botSkilldex;
                                    break;
                            }
                            SetProperties();
                        }

                    }
                    else
                    {
                        // Player-list branch. Up and down wrap over AllGamers, for example up from
                        // 0 with 3 gamers gives 2.
                        if (input.MenuUp)
                        {
                            selectedNetworkGamer--;
                            if (selectedNetworkGamer < 0)
                                selectedNetworkGamer = networkSession.AllGamers.Count - 1;

                            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                        }

                        if (input.MenuDown)
                        {
                            selectedNetworkGamer++;
                            if (selectedNetworkGamer > networkSession.AllGamers.Count - 1)
                                selectedNetworkGamer = 0;
                            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                        }
                        if (input.MenuSelect)
                        {
                            // The index is checked again before the gamer menu opens, because
                            // gamers may have left since it was chosen.
                            if (selectedNetworkGamer < networkSession.AllGamers.Count
                                && selectedNetworkGamer >= 0)
                            {
                                ScreenManager.AddScreen(GamerMenu);
                            }
                        }

                    }
                }

                // Base implementation of HandleInput checks whether the back button was pressed.
                base.HandleInput(input);
            }


        }

        /// <summary>
        /// Hit-tests the settings rows and returns the first row under the mouse, or -1. Row i's
        /// rectangle starts at x 560 and is 250 wide. Its top is 270 + (int)(i·0.62·LineSpacing −
        /// LineSpacing/2), and its height is the scaled text height. With LineSpacing 40, row 1's
        /// top is 270 + (int)(24.8 − 20) = 274.
        /// </summary>
        private int GetIndexMouseOver(InputState input)
        {
            Vector2 position = new Vector2(560, 270);
            Vector2 mpos = new Vector2(input.CurrentMouseState.X, input.CurrentMouseState.Y);
            int LineSpace = ScreenManager.Font.LineSpacing / 2;
            for (int i = 0; i < Options.Count; i++)
            {
                // Scale here is the inherited member, not the 0.62 local that Draw uses. It only
                // sets the rectangle height.
                Vector2 size = ScreenManager.Font.MeasureString(Options[i]) * Scale * 1;
                float middle = ScreenManager.Font.LineSpacing * 0.62f;

                Rectangle rect = new Rectangle((int)position.X, (int)position.Y + (int)(i * middle - LineSpace), 250, (int)size.Y);
                if (mpos.X >= rect.X && mpos.X <= rect.Right &&
                        mpos.Y >= rect.Y && mpos.Y <= rect.Bottom)
                {
                    return i;
                }

            }
            return -1;
        }

        /// <summary>
        /// Returns at once on clients. The host writes the World's four shared indices, then bot
        /// values for local sessions or version and match type for online ones. Slot 6 is written
        /// from whether the World is initialized.
        /// </summary>
        private void SetProperties()
        {
            if (!networkSession.IsHost)
                return;

            networkSession.SessionProperties[(int)SessionNetworkIndex.GameType] = world.GameTypeIndex;
            networkSession.SessionProperties[(int)SessionNetworkIndex.MapIndex] = world.MapIndex;
            networkSession.SessionProperties[(int)SessionNetworkIndex.TimeLimit] = world.TimeLimitIndex;
            networkSession.SessionProperties[(int)SessionNetworkIndex.ScoreLimit] = world.ScoreLimitIndex;

            if (Local)
            {
                networkSession.SessionProperties[(int)SessionNetworkIndex.BotLimit] = world.BotLimitIndex;
                networkSession.SessionProperties[(int)SessionNetworkIndex.BotSkill] = (int)world.BotSkill;

            }
            else
            {
                networkSession.SessionProperties[(int)SessionNetworkIndex.GameVersion] = Settings.version;
                
                if (PrivateMatch)
                    networkSession.SessionProperties[(int)SessionNetworkIndex.MatchType] = 1;
                else
                    networkSession.SessionProperties[(int)SessionNetworkIndex.MatchType] = 0;
            }
            networkSession.SessionProperties[6] = world.Initialized ? 1 : 0;
        }

        /// <summary>
        /// Left empty so that selecting the base menu's single blank entry does nothing.
        /// </summary>
        protected override void OnSelectEntry(int entryIndex)
        {
        }

        #endregion



        /// <summary>
        /// Unsubscribes the session events on the first exit only, while the session still exists.
        /// ExitLobby calls this before it disposes the session.
        /// </summary>
        public override void ExitScreen()
        {
            if (!IsExiting && networkSession != null)
            {
                // Unregister event handlers.
                networkSession.GamerJoined -= gamerJoinedHandler;
                networkSession.GameStarted -= gameStartedHandler;
                networkSession.SessionEnded -= sessionEndedHandler;
                networkSession.GamerLeft -= gamerLeftHandler;
                networkSession.GameEnded -= gameEndedHandler;
            }

            base.ExitScreen();
        }


        /// <summary>
        /// Draws the gameplay screen.
        /// </summary>
        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            // TransitionAlpha runs from 0 to 255, so this gives a 0-to-1 fade factor used for
            // every color below.
            float alpha = TransitionAlpha / 255.0f;

            if (!ManagerDisposed)
                spritebatch.Draw(greenDestroyer, new Vector2(80, 130), null, new Color(255, 255, 255, alpha * .8f), 0.0f, Vector2.Zero, 1.2f, SpriteEffects.None, 0f);

            GraphicUtil.DrawRectangle(spritebatch, new Rectangle(0, 229, 1280, 380), new Color(.5f, .5f, .5f, alpha * .3f));
            GraphicUtil.RectangleDrawer.Draw(spritebatch, new Rectangle(0, 229, 1280, 380), new Color(0, 0, 0, alpha * .5f));
            int botHeight = 570;

            Color color = new Color(.78f, .78f, .78f, alpha);

            //Top Bar
            GraphicUtil.DrawRectangle(spritebatch, new Rectangle(0, 160, 1280, 65), new Color(0, 0, 0, alpha * .3f));
            GraphicUtil.RectangleDrawer.Draw(spritebatch, new Rectangle(0, 160, 1280, 65), new Color(0, 0, 0, alpha * .5f));

            // The screen title is drawn with a one-pixel black offset copy underneath as a shadow.
            Vector2 position = new Vector2(350, 155);
            if (!Local)
                position = new Vector2(200, 155);

            spritebatch.DrawString(ScreenManager.Font, name, new Vector2(position.X - 1, position.Y + 1), new Color(0, 0, 0, alpha), 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            spritebatch.DrawString(ScreenManager.Font, name, position, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

            // While the stat screen is active, the middle content fades out as that screen fades
            // in. At full alpha it is skipped entirely.
            if (GlobalShare.StatScreen.IsActive)
                alpha = 1 - (GlobalShare.StatScreen.TransitionAlpha / 255.0f);
            if (alpha > 0)
            {
                Color dropShadow = new Color(0, 0, 0, .5f * alpha);

                // Draw each menu entry in turn.
                Color fore = Color.Gray * alpha;

                Vector2 position2 = new Vector2(630, 260);

                if (Local)
                {
                    position2.X = 390;
                }


                float Scale = 0.62F;

                float maxx = 360;
                // Each row draws its orange label at the left and its value right-aligned to
                // position2.X + 360: the value's x is that edge minus its scaled width.
                for (int i = 0; i < Options.Count; i++)
                {
                    Color fore2 = new Color(1, 1, 1, alpha);
                    fore2.R = Color.GhostWhite.R;
                    fore2.G = Color.GhostWhite.G;
                    fore2.B = Color.GhostWhite.B;

                    if (i == OptionsIndex && networkSession != null && networkSession.IsHost && PrivateMatch && Column2Selected)
                    {
                        // The sine term runs from 0 to 2. Dividing by π gives a blend factor from
                        // 0 to about 0.64, so the highlighted value pulses between the highlight
                        // color and grey. The edit icon is drawn on that row only when Manager is
                        // loaded.
                        float time = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6) + 1;
                        float scale = time / (float)Math.PI;
                        fore2 = Color.Lerp(ColorScheme.GUIHighLightColor,
                        new Color(.78f, .78f, .78f, alpha), scale);
                        if (!ManagerDisposed)
                            EditIcon.Draw(spritebatch, new Vector2(position2.X + maxx - 80, position2.Y + 23), new Color(255, 255, 255, alpha), 0);
                       
                    }
                    spritebatch.DrawString(ScreenManager.Font, Options[i],
                        position2, new Color(.9f, .4f, .32f, alpha), 0F, Vector2.Zero, Scale, SpriteEffects.None, 1F);

                    // Values are read through the World's indices, so nothing but labels is drawn
                    // while no World exists.
                    if (world != null)
                    {
                        switch (i)
                        {
                            case 0:
                                Vector2 rTextsizeValue = ScreenManager.Font.MeasureString(GameModes[world.GameTypeIndex]);

                                rTextsizeValue *= Scale;
                                spritebatch.DrawString(ScreenManager.Font,
                                              GameModes[world.GameTypeIndex],
                                              new Vector2(position2.X + maxx - rTextsizeValue.X, position2.Y), fore2, 0F, Vector2.Zero, Scale, SpriteEffects.None, 1F);
                                break;
                            case 1:
                                rTextsizeValue = ScreenManager.Font.MeasureString(world.MapNames[world.MapIndex]);

                                rTextsizeValue *= Scale;
                                spritebatch.DrawString(ScreenManager.Font,
                                              world.MapNames[world.MapIndex], new Vector2(position2.X + maxx - rTextsizeValue.X, position2.Y), fore2, 0F, Vector2.Zero, Scale, SpriteEffects.None, 1F);
                                break;
                            case 2:

                                // The score string is chosen from the list of the current mode,
                                // using the same index that HandleInput wraps for that mode.
                                scoreLimitString = string.Empty;

                                switch ((GameType)world.GameTypeIndex)
                                {
                                    case GameType.Deathmatch:
                                        scoreLimitString = DeathmatchScoreLimits[world.ScoreLimitIndex];
                                        break;
                                    case GameType.TeamDeathmatch:
                                        scoreLimitString = TeamDeathmatchScoreLimits[world.ScoreLimitIndex];
                                        break;
                                    case GameType.CaptureTheFlag:
                                        scoreLimitString = CtfScoreLimits[world.ScoreLimitIndex];
                                        break;
                                }

                                rTextsizeValue = ScreenManager.Font.MeasureString(scoreLimitString);
                                rTextsizeValue *= Scale;
                                spritebatch.DrawString(ScreenManager.Font, scoreLimitString, new Vector2(position2.X + maxx - rTextsizeValue.X, position2.Y), fore2, 0F, Vector2.Zero, Scale, SpriteEffects.None, 1F);
                                break;
                            case 3:
                                rTextsizeValue = ScreenManager.Font.MeasureString(TimeLimits[world.TimeLimitIndex]);
                                rTextsizeValue *= Scale;
                                spritebatch.DrawString(ScreenManager.Font, TimeLimits[world.TimeLimitIndex],
                                             new Vector2(position2.X + maxx - rTextsizeValue.X, position2.Y), fore2, 0F, Vector2.Zero, Scale, SpriteEffects.None, 1F);
                                break;
                            case 4:
                                rTextsizeValue = ScreenManager.Font.MeasureString(BotList[world.BotLimitIndex]);
                                rTextsizeValue *= Scale;

                                spritebatch.DrawString(ScreenManager.Font, BotList[world.BotLimitIndex], new Vector2(position2.X + maxx - rTextsizeValue.X, position2.Y), fore2, 0F, Vector2.Zero, Scale, SpriteEffects.None, 1F);
                                break;
                            case 5:
                                rTextsizeValue = ScreenManager.Font.MeasureString(BotSkill[(int)world.BotSkill]);
                                rTextsizeValue *= Scale;

                                spritebatch.DrawString(ScreenManager.Font, BotSkill[(int)world.BotSkill], new Vector2(position2.X + maxx - rTextsizeValue.X, position2.Y), fore2, 0F, Vector2.Zero, Scale, SpriteEffects.None, 1F);
                                break;
                        }
                    }

                    // Rows are spaced by 0.62 times the font line spacing, the same step
                    // GetIndexMouseOver uses.
                    position2.Y += ScreenManager.Font.LineSpacing * 0.62F;
                }

                // The player list appears only in online sessions. Its header is drawn twice, one
                // pixel apart, for a shadow.
                if (!Local && networkSession != null)
                {
                    Vector2 pos = new Vector2(200, 240);
                    spritebatch.DrawString(ScreenManager.Font, "Players", new Vector2(pos.X + 4, pos.Y - 9), new Color(0, 0, 0, alpha), 0F, Vector2.Zero, 0.6F, SpriteEffects.None, 1F);
                    spritebatch.DrawString(ScreenManager.Font, "Players", new Vector2(pos.X + 5, pos.Y - 10), new Color(.8f, .8f, .8f, alpha), 0F, Vector2.Zero, 0.6F, SpriteEffects.None, 1F);
                    spritebatch.Draw(menuTexture, new Vector2(pos.X + 3, pos.Y + 33), srcmenuTexture, dropShadow);

                    pos.Y += 35;
                    pos.X += 15;



                    for (int i = 0; i < networkSession.AllGamers.Count; i++)
                    {
                        Rectangle srcreadyRectangle = new Rectangle(0, 0, 32, 32);

                        NetworkGamer gamer = networkSession.AllGamers[i];

                        // The selection bar marks selectedNetworkGamer except while a private host
                        // is editing the settings column.
                        if (i == selectedNetworkGamer && (!networkSession.LocalGamers[0].IsHost || !(PrivateMatch && Column2Selected)))
                        {
                            selectionTexture.Draw(spritebatch, new Vector2(pos.X + 200, pos.Y + 18), new Color(0, 0, 0, alpha), 0f);
                            
                        }

                        // The ready decal holds two 32-pixel cells, not-ready at 0 and ready at
                        // 32, offset by the decal's position in its texture.
                        if (gamer.IsReady) srcreadyRectangle.X = 32;
                        srcreadyRectangle.X += srcreadyTexture.X;
                        srcreadyRectangle.Y += srcreadyTexture.Y;
                        int offsetForText = 0;
                        // Ready icons appear only in private matches, and there the name and icons
                        // shift right by 20 pixels to make room.
                        if (PrivateMatch)
                        {
                            offsetForText = 20;
                            spritebatch.Draw(readyTexture, new Vector2(pos.X - 5, pos.Y + 4), srcreadyRectangle,  new Color(255, 255, 255, alpha), 0.0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
                        }

                        Color tagColor = new Color(255, 255, 255, alpha);
                        if (gamer.IsLocal)
                        {
                            tagColor.R = ColorScheme.GUIHighLightColor.R;
                            tagColor.G = ColorScheme.GUIHighLightColor.G;
                            tagColor.B = ColorScheme.GUIHighLightColor.B;
                        }
                        spritebatch.DrawString(ScreenManager.Font, gamer.Gamertag, new Vector2(pos.X + 15 + offsetForText, pos.Y), tagColor, 0f, Vector2.Zero, 0.45f, SpriteEffects.None, 1f);
                        // For gamers with voice: muted shows the speaker with a red X, talking
                        // shows the full speaker, and silent shows the narrower speaker at 30%
                        // opacity.
                        if (gamer.HasVoice)
                        {
                            if (gamer.IsMutedByLocalUser)
                            {
                                spritebatch.Draw(SpeakerIcon, new Vector2(pos.X - 3 + offsetForText, pos.Y + 8) ,srcRectSpeakerOn, new Color(255, 255, 255, alpha));
                                RedXIcon.Draw(spritebatch, new Vector2(pos.X - 3 + offsetForText, pos.Y + 8));
                            }
                            else if (gamer.IsTalking)
                            {
                                spritebatch.Draw(SpeakerIcon, new Vector2(pos.X - 3 + offsetForText, pos.Y + 8), srcRectSpeakerOn, new Color(255, 255, 255, alpha));
                            }
                            else
                            {
                                 spritebatch.Draw(SpeakerIcon, new Vector2(pos.X - 3 + offsetForText, pos.Y + 8), srcRectSpeakerOff, new Color(255, 255, 255, .3f * alpha));
                            }
                        }

                        // Rank icon and rank number come from the gamer's PlayerData and are
                        // skipped when Tag is empty. The number is built in the shared button
                        // builder, which is cleared first.
                        if (networkSession.AllGamers[i].Tag != null)
                        {
                            GraphicUtil.DrawRank(spritebatch, new Vector2(pos.X + 345 + offsetForText, pos.Y + 16), ((PlayerData)networkSession.AllGamers[i].Tag).Rank);

                            GraphicUtil.Buttonbuilder.Clear();
                            Discord.Utility.AppendWithoutGarbage(GraphicUtil.Buttonbuilder, ((PlayerData)networkSession.AllGamers[i].Tag).Rank);
                            Color textCol = new Color(.8f, .8f, .8f, alpha);
                            spritebatch.DrawString(ScreenManager.Font, GraphicUtil.Buttonbuilder, new Vector2(pos.X + 357 + offsetForText, pos.Y), textCol, 0f, Vector2.Zero, 0.45f, SpriteEffects.None, 1f);
                        }

                        pos.Y += 30;


                    }
                }

                // The status text is drawn with its own center as origin, so it is centered on x
                // 800.
                Vector2 size1 = ScreenManager.Font.MeasureString(directions);
                Vector2 ScreenCenter = size1 / 2;
                if (!PrivateMatch)
                {
                    spritebatch.DrawString(ScreenManager.Font, directions, new Vector2(800, botHeight - 30), new Color(255, 255, 255, alpha), 0f, ScreenCenter, 0.5f, SpriteEffects.None, 1f);
                    // The countdown shows the whole seconds left, truncated, so 4.7 shows as 4. It
                    // is placed to the right of the status text.
                    if (countdown)
                    {
                        if(world == null)
                        {
                            countdown = false;
                        }
                        else
                        {
                            CountDownBuilder.Clear();
                            Discord.Utility.AppendWithoutGarbage(CountDownBuilder, (int)world.GameStartCountDown);
                            spritebatch.DrawString(ScreenManager.Font, CountDownBuilder, new Vector2(610 + size1.X, botHeight - 30), new Color(255, 255, 255, alpha), 0f, ScreenCenter, 0.5f, SpriteEffects.None, 1f);
                        }
                    }
                }


            }

            //Bottom Bar;
            alpha = TransitionAlpha / 255.0f;
            GraphicUtil.DrawRectangle(spritebatch, new Rectangle(0, botHeight, 1280, 40), new Color(0, 0, 0, alpha * .8f));
            GraphicUtil.RectangleDrawer.Draw(spritebatch, new Rectangle(0, botHeight, 1280, 40), new Color(0, 0, 0, alpha * .8f));

            if (networkSession != null)
            {
                // Prompts are laid out left to right from x 364. Each button is followed 15 pixels
                // later by its label, and each next prompt starts 130 further. While results are
                // visible, Back moves 120 left and the other prompts are replaced by the results
                // panel.
                float offset = 314f;
                offset += 50f;
                GraphicUtil.DrawButton(spritebatch, new Vector2(offset - (endGameResults.Visible ? 120 : 0), botHeight + 19), Buttons.B, 0.4f);

                offset += 15f;
                Color Bcol = Color.White;
                if (overBack) Bcol = Color.Red;
                spritebatch.DrawString(ScreenManager.Font, BackString, new Vector2(offset - (endGameResults.Visible ? 120 : 0), botHeight + 1), Bcol, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);

                if(endGameResults.Visible)
                {
                    endGameResults.Draw(spritebatch);
                }
                else
                {
                    if (PrivateMatch)
                    {
                        offset += 130f;
                        GraphicUtil.DrawButton(spritebatch, new Vector2(offset, botHeight + 19), Buttons.X, 0.4f);

                        offset += 15f;
                        Color Scol = Color.White;
                        if (overStart) Scol = Color.Red;
                        spritebatch.DrawString(ScreenManager.Font, StartString, new Vector2(offset, botHeight + 1), Scol, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
                    }

                    // && binds first, so Edit shows for a host in the settings column or for any
                    // single-player session. Everyone else sees the Player Options prompt.
                    if (networkSession.IsHost && Column2Selected ||SinglePlayer)
                    {
                        offset += 130f;
                        
                        GraphicUtil.DrawButton(spritebatch, new Vector2(offset, botHeight + 19), Buttons.A, 0.4f);

                        offset += 15f;
                        spritebatch.DrawString(ScreenManager.Font, EditString, new Vector2(offset, botHeight + 1), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
                    }
                    else
                    {
                        offset += 130f;
                        GraphicUtil.DrawButton(spritebatch, new Vector2(offset, botHeight + 19), Buttons.A, 0.4f);

                        //Stats Menu
                        offset += 15f;
                        spritebatch.DrawString(ScreenManager.Font, PlayerStatString, new Vector2(offset, botHeight + 1), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
                        // The extra 85 pixels allow for the longer Player Options label before the
                        // Scoreboard prompt.
                        offset += 85;
                    }

                    if (endGameResults.IsLoaded)
                    {
                        offset += 130f;
                        
                        GraphicUtil.DrawButton(spritebatch, new Vector2(offset, botHeight + 19), Buttons.Y, 0.4f);
                        //End Game Results

                        offset += 15f;
                        spritebatch.DrawString(ScreenManager.Font, ResultString, new Vector2(offset, botHeight + 1), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
                    }
                }
            }

            base.Draw(spritebatch, gameTime);
        }

        /// <summary>
        /// Single player leaves at once; online play first asks for confirmation. A cancel that
        /// arrives while already exiting calls ExitLobby directly.
        /// </summary>
        protected override void OnCancel()
        {
            if(!IsExiting)
            {
            if (SinglePlayer)
                 ExitLobby();
            else
            {
                MessageBoxScreen messageBox = new MessageBoxScreen("Quit Current Match?");
                messageBox.Accepted += messageBox_Accepted;
                ScreenManager.AddScreen(messageBox);
            }
            }else
            {
                ExitLobby();
            }
        }
        void messageBox_Accepted(object sender, EventArgs e)
        {
            ExitLobby();
        }

        /// <summary>
        /// Leaves the lobby first, then shows the error's full text in the debug font on a message
        /// box.
        /// </summary>
        public void ExitLobby(Exception error)
        {
            ExitLobby();
            MessageBoxScreen messageBox = new MessageBoxScreen(" :(   error:" + error.ToString());
            messageBox.Font = GlobalShare.DebugFont;
            ScreenManager.AddScreen(messageBox);
        }

        /// <summary>
        /// Exits this screen, disposes the World and ends the session. It then moves the background
        /// and main menu to the top of the stack, creating either one if it is missing. They are
        /// added background first so the menu sits above it.
        /// </summary>
        public void ExitLobby()
        {
            ExitScreen();

            if (world != null)
            {
                world.Dispose();
                world = null;
                WorldEnabled = false;
            }

            if (networkSession != null)
            {
                EndNetworkSession();

            }

            GC.Collect();

            //Find if Current Background
            BackgroundScreen background = null;
            MainMenuScreen mmenu = null;
            // If several background or main menu screens exist, the last one in the list is the
            // one reused.
            for (int i = 0; i < ScreenManager.screens.Count; i++)
            {
                GameScreen sc = ScreenManager.screens[i];
                if (sc is BackgroundScreen) background = sc as BackgroundScreen;
                else if (sc is MainMenuScreen) mmenu = sc as MainMenuScreen;
            }

            if (background != null)
            {
                ScreenManager.screens.Remove(background);

            }
            else { background = new BackgroundScreen(); }

            if (mmenu != null)
            {
                ScreenManager.screens.Remove(mmenu);

            }
            else { mmenu = new MainMenuScreen(); }

            ScreenManager.AddScreen(background);
            ScreenManager.AddScreen(mmenu);
            GC.Collect();
        }
        #region Game Events

        /// <summary>
        /// A session that ends for any reason returns the player to the main menu.
        /// </summary>
        void networkSession_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            ExitLobby();
        }

        /// <summary>
        /// Only the host with a World generates it, and then marks slot 6 as 1 in the session
        /// properties.
        /// </summary>
        void networkSession_GameStarted(object sender, GameStartedEventArgs e)
        {
            if (networkSession != null)
            {
                if (networkSession.IsHost && world != null)
                {
                    //Generate a random start position for each player
                    world.GenerateWorld();



                    networkSession.SessionProperties[6] = 1;
                }
            }
        }
        #endregion

        #region Network Events



        /// <summary>
        /// The host reopens the session for migration and joining and clears slot 6. It resets a
        /// public online match's type to 0 and republishes. Every player's ReadyToSpawn is then
        /// cleared, and the local level is sent to all gamers.
        /// </summary>
        void networkSession_GameEnded(object sender, GameEndedEventArgs e)
        {
            if (networkSession.IsHost)
            {
                networkSession.SessionProperties[6] = 0;
                networkSession.AllowHostMigration = true;
                networkSession.AllowJoinInProgress = true;
                if (!PrivateMatch && !Local)
                    networkSession.SessionProperties[(int)SessionNetworkIndex.MatchType] = 0; 
                SetProperties();
            }

            for (int i = 0; i < networkSession.AllGamers.Count; i++)
            {
                PlayerData player = networkSession.AllGamers[i].Tag as PlayerData;
                if (player != null)
                {
                    player.ReadyToSpawn = false;
                }
            }

            // Leading byte 24 followed by one level byte, sent reliably and in order to everyone.
            packetWriter.Write((byte)24);
            byte Level;
            // A public player match reports the online level; every other case reports the offline
            // level.
            if (OnLive && !PrivateMatch)
                Level = GlobalShare.LocalPlayer.OnlineStats.Level;
            else
                Level = GlobalShare.LocalPlayer.OfflineStats.Level;
            packetWriter.Write(Level);

            networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
        }


        /// <summary>
        /// When a local gamer joins, the host publishes its settings, and a World copies each
        /// published setting, keeping its own value for any property that is still null. The
        /// joiner's PlayerData is then set up; the level packet goes to remote joiners, and the
        /// host also notifies a remote gamer who joins a running game.
        /// </summary>
        void networkSession_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            if (e.Gamer.IsLocal)
            {
                if(e.Gamer.IsHost)
                    SetProperties();
                // When a local player joins, set a property storing their index.
                if (world != null)
                {
                    world.GameTypeIndex = (networkSession.SessionProperties[(int)SessionNetworkIndex.GameType] != null)?
                        networkSession.SessionProperties[(int)SessionNetworkIndex.GameType].Value: world.GameTypeIndex;

                    world.MapIndex = (networkSession.SessionProperties[(int)SessionNetworkIndex.MapIndex] != null) ?
                        networkSession.SessionProperties[(int)SessionNetworkIndex.MapIndex].Value : world.MapIndex;
                    world.ScoreLimitIndex = (networkSession.SessionProperties[(int)SessionNetworkIndex.ScoreLimit] != null) ?
                        networkSession.SessionProperties[(int)SessionNetworkIndex.ScoreLimit].Value : world.ScoreLimitIndex;
                    world.TimeLimitIndex = (networkSession.SessionProperties[(int)SessionNetworkIndex.TimeLimit] != null) ?
                        networkSession.SessionProperties[(int)SessionNetworkIndex.TimeLimit].Value : world.TimeLimitIndex;

                    if (Local)
                    {
                        world.BotLimitIndex = (networkSession.SessionProperties[(int)SessionNetworkIndex.BotLimit] != null) ?
                            networkSession.SessionProperties[(int)SessionNetworkIndex.BotLimit].Value : world.BotLimitIndex;
                        world.BotSkill = (networkSession.SessionProperties[(int)SessionNetworkIndex.BotSkill] != null) ?
                            (botSkill)networkSession.SessionProperties[(int)SessionNetworkIndex.BotSkill].Value : world.BotSkill;
                        
                    }
                }
            }

            for (int i = 0; i < networkSession.AllGamers.Count; i++)
            {
                // The loop finds the joiner's position, and i is later used to read its gamertag
                // for a mid-game spawn.
                if (networkSession.AllGamers[i] == e.Gamer)
                {

                    PlayerData player = null;

                    // A cached PlayerData is reused and rebound to the new gamer. Otherwise a
                    // local gamer gets the shared local player, ranked by online level in public
                    // player matches and by offline level otherwise. A remote gamer gets a new
                    // PlayerData with no team.
                    if(playerDataCache.Count>0)
                    {
                        player = playerDataCache.Dequeue();

                        player.UpdateData(e.Gamer.Gamertag,e.Gamer);

                    }else{
                        if (e.Gamer.IsLocal)
                        {
                            player = GlobalShare.LocalPlayer;
                            if(OnLive && !PrivateMatch)
                                player.Rank = player.OnlineStats.Level;
                            else                                    
                                player.Rank = player.OfflineStats.Level; 
                        }else{
                        player = new PlayerData(false, e.Gamer.Gamertag);
                        player.Gamer = e.Gamer;
                        player.Team = Team.None;
                        }
                    }

                    e.Gamer.Tag = player;

                    // Mid-game joins by remote gamers are given the Red team and a soldier. The
                    // soldier's score and deaths are cleared, it is marked ready to spawn and a
                    // join alert is shown.
                    if (world.Initialized&&networkSession.Host.Session.SessionState==NetworkSessionState.Playing)
                    {
                        //Spawning....
                        if (!e.Gamer.IsLocal)
                        {
                            player.Team = Team.Red;

                            // A new soldier is built when the cache is empty, so the Dequeue below
                            // always has one to take.
                            if (world.SoldierCache.Count == 0)
                            {
                                Soldier Soldier = new Soldier(false);
                                Soldier.LoadCollisions();
                                world.SoldierCache.Enqueue(Soldier);
                            }
                            player.Soldier = world.SoldierCache.Dequeue();
                            player.Soldier.PlayerData = player;

                            player.ReadyToSpawn = true;
                            player.Soldier.Score =0;
                            player.Soldier.Deaths = 0;
                            player.GamerTag = networkSession.AllGamers[i].Gamertag;
                            if (GlobalShare.HUD != null)
                                GlobalShare.HUD.AlertSystem.AddJoinLeaveAlert(true, player);
                        }
                    }
                }
            }

            // In public matches a join before play starts raises the countdown to at least 5
            // seconds. For example 2.3 becomes 5, while 7 stays 7.
            if (!PrivateMatch)
            {
                // Each new player restarts the countdown, to give everyone
                // a chance to join before it expires.
                if(world !=null )
                {
                    if (!(networkSession.Host.Session.SessionState == NetworkSessionState.Playing))
                    {
                        if (world.GameStartCountDown < 5)
                            world.GameStartCountDown = 5;
                    }
                }
            }

            if (networkSession.LocalGamers[0].IsHost && networkSession.LocalGamers[0].Session.SessionState != NetworkSessionState.Playing &&
                (world.GameType == GameType.CaptureTheFlag || world.GameType == GameType.TeamDeathmatch))
            {
                TeamsBalanced = true;
            }
            else
            {
                TeamsBalanced = true;
            }

            if (!e.Gamer.IsLocal)
            {
                // The same level packet as at game end, sent so the new remote gamer learns this
                // player's level.
                packetWriter.Write((byte)24);
                byte Level;
                if (OnLive && !PrivateMatch)
                    Level = GlobalShare.LocalPlayer.OnlineStats.Level;
                else
                    Level = GlobalShare.LocalPlayer.OfflineStats.Level;
                packetWriter.Write(Level);

                networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
            }


            // Leading byte 4, sent only to a remote gamer who joined while the host's session is
            // playing.
            if (!e.Gamer.IsLocal  && networkSession.LocalGamers[0].IsHost 
                && networkSession.Host.Session.SessionState==NetworkSessionState.Playing)
            {
                packetWriter.Write((byte)4);
                networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder, e.Gamer);
            }
        }

        #endregion

        /// <summary>
        /// Disposes the cached PlayerData objects and the session if it is not already disposed,
        /// then clears the session field. It unloads and disposes Manager if still loaded, then
        /// releases the World and writer through Dispose(true) and suppresses the finalizer.
        /// </summary>
        public void Dispose()
        {
             while(playerDataCache.Count > 0)
                 playerDataCache.Dequeue().Dispose();

            if (networkSession != null && !networkSession.IsDisposed)
            {
                networkSession.Dispose();
            }
            networkSession = null;
            if (!ManagerDisposed)
            {
                Manager.Unload();
                Manager.Dispose();
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, so Dispose(bool) frees nothing on this path.
        /// </summary>
        ~LobbyScreen()
        {
            Dispose(false);
        }

        /// <summary>
        /// When disposing, it frees the World and closes the packet writer under a lock on this
        /// object. Both fields are nulled, so a repeated call skips them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this)
                {
                    if (world != null)
                    {
                        world.Dispose();
                        world = null;
                    }

                    if (packetWriter != null)
                    {
                        packetWriter.Close();
                        packetWriter = null;
                    }
                }
            }
        }

        #region Implement IAsyncResult
        /// <summary>
        /// Minimal IAsyncResult members: AsyncState and AsyncWaitHandle are always null.
        /// IsCompleted is settable, and GamerMenu_Accepted clears it before showing the busy
        /// screen.
        /// </summary>
        public object AsyncState
        {
            get { return null; }
        }
        public WaitHandle AsyncWaitHandle
        {
            get { return null; }
        }
        public bool CompletedSynchronously { get; set; }
        public bool IsCompleted { get; set; }
        #endregion
    }
}
