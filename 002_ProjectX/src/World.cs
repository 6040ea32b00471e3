/*
 * Runs one networked match of a 2D team shooter on XNA: the World builds the map, soldiers, bots,
 * flags, particles and render resources, then each frame drains incoming packets, advances the
 * simulation and renders the scene. Update calls ProcessPackets first, and a WorldSetup or
 * WorldSetupInProgress packet triggers Initialize followed by InitializedFinished; only after that
 * does UpdateWorldStates run, and Draw returns early until the initialized flag is set. Every
 * packet starts with a PacketTypes byte, is built in the shared PacketWriter and is read from the
 * shared PacketReader, and spawn requests go to the session host, which answers with spawn
 * positions and can assign teams. Update and Dispose serialize on the instance lock, while
 * Initialize, Draw and a thread-pool task that advances particles and layers serialize on a
 * separate locker object. Many collaborators are published through GlobalShare so other components
 * can reach them, and Dispose clears them again.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Media;

using Discord.Collisions;
using Discord.Graphics;
using Discord.Runtime;
using Discord.Particles;
using Discord.SkeletalAnimation;

using ProjectX.Gameplay.Entity;
using ProjectX.Gameplay.Soldier;
using ProjectX.Weapons;
using ProjectX.ScreenManagment;
using ProjectX.ScreenManagment.Screens;
using ProjectX.Entity.AI;
using ProjectX.Graphics;
using ProjectX.Graphics.GUI;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using ProjectX.Graphics.Debris;
using ProjectX.Gameplay;
using ProjectX.Audio;

namespace ProjectX
{
    /// <summary>
    /// Owns the match state for one network session; it is constructed with a session and a lobby,
    /// brought up through the setup packet path, and torn down through Dispose, which also removes
    /// the screens that use it.
    /// </summary>
    public class World : IDisposable
    {
		public const int MaximumPlayers = 8;
		/// <summary>
		/// The first byte of every packet is one of these values, written with a byte cast and read
		/// back through the same cast in ProcessPackets, so every peer must share this numbering;
		/// the entries without explicit numbers continue from 20 for PlayerStats up to 26 for
		/// SwithTeam.
		/// </summary>
		public enum PacketTypes : byte
		{
			PlayerData = 0,
			SoldierData = 1,
			SolderHealthScore = 2,

			WorldSetup = 3,
			WorldSetupInProgress = 4,
			WorldData = 5,

			SoldierInput = 6,
			SoldierDeath = 7,

			SpawnRequest = 8,
			Spawn = 9,
			SpawnData = 10,
			SpawnPositon = 11,

			GameWon = 12,
			SuddenDeath = 13,

			Flag = 14,

			Pack = 15,
			GetWorldData = 16,

			RequestParty = 17,
			SetParty = 18,
			TeamData = 19,

			PlayerStats,
			GetPlayerStats,
            WorldTimeRequest,
            WorldTime,
			Rank,
			ReadyToSpawn,
			SwithTeam,
        }
        /// <summary>
        /// Reset together with gameWon and winnerIndex whenever a setup packet starts loading;
        /// readable and writable through GameExited.
        /// </summary>
        private bool gameExited = false;
        private bool gameWon = false;
        private bool initialized = false;
        /// <summary>
        /// Stays -1 until a GameWon packet arrives; that handler replaces a received -1 with 0
        /// before using it.
        /// </summary>
        private int winnerIndex = -1;
        /// <summary>
        /// Filled only in Deathmatch, from the bool that follows the winner index in the GameWon
        /// packet; it tells whether that index refers to AImanager.AiUnits rather than to
        /// NetworkSession.AllGamers.
        /// </summary>
        public bool WinnerWasBot = false;
        private Texture2D bloodTexture;
        private PrimitiveBatch primativeBatch;

        /// <summary>
        /// Frame counter that paces network sends: Initialize sets it to 1 and UpdateWorldStates
        /// increments it after every simulated frame, wrapping from 61 back to 1, so it cycles
        /// through 1 to 60 and the modulo tests fire at fixed points of that cycle.
        /// </summary>
        public int SyncTick = 0;
        /// <summary>
        /// Makes the host broadcast its match clock just once per match, when less than a minute
        /// remains; Initialize clears it.
        /// </summary>
        private bool oneMinWarning = false;
        public bool IsPrivate = false;
        public bool IsDisposed = false;
        /// <summary>
        /// Shared by every receive: ProcessPackets loads each incoming packet into it with
        /// ReceiveData, and the handlers it calls read their fields from it in the exact order the
        /// sender wrote them.
        /// </summary>
        public PacketReader PacketReader = new PacketReader();
        /// <summary>
        /// Shared by every send: each method writes a type byte and its fields into it and finishes
        /// with SendData, so a method must not start writing while another packet is still being
        /// built in it.
        /// </summary>
        public PacketWriter PacketWriter = new PacketWriter();
        public WorldType WorldType = WorldType.SinglePlayer;
        /// <summary>
        /// Match clock in seconds, advanced by Update only while the world is initialized and
        /// playing or won; non-host peers overwrite it from WorldTime packets, and the host
        /// compares it with MaxTime for the one-minute warning.
        /// </summary>
        public float TotalElapsedTime = 0.0f;

        /// <summary>
        /// Holds pre-built soldiers with collisions loaded, one for each empty player slot in a
        /// multiplayer world; Initialize enqueues MaximumPlayers minus the current gamer count, for
        /// example 5 soldiers when 3 gamers are present.
        /// </summary>
        public Queue<Soldier> SoldierCache = new Queue<Soldier>();

        public AIManager AImanager;
        public ClassSelection ClassSelection;
        public PlayerStatPanel PlayerStatPanel;

        public FlagBase FlagBaseBlue;
        public FlagBase FlagBaseRed;

        public Flag FlagGreen;
        public Flag FlagRed;

        public GameType GameType;
        private DebugView _skeletonDebug;

        public int WinningScore = 0;
        public float MaxTime;
        public bool SuddenDeath = false;

        /// <summary>
        /// Set once every gamer with PlayerData reports ReadyToSpawn; nothing in this class sets it
        /// back to false, so the waiting phase happens once per World.
        /// </summary>
        private bool AllUsersReady = false;
        /// <summary>
        /// Set when the world was entered through WorldSetupInProgress; it makes
        /// InitializedFinished ask the host for world data and lets WorldData packets be applied.
        /// </summary>
        private bool GameInProgress = false;

        /// <summary>
        /// Lock shared by Initialize, Draw and the thread-pool task UpdatePartThread, so particles
        /// and layers are not advanced by the task while they are being built or drawn; Update and
        /// Dispose lock on the instance itself instead.
        /// </summary>
        private object locker = new object();

        private DebrisManagment _debrisManagement;
        private Layers _layers;

        /// <summary>
        /// Accumulates the elapsed time passed to DrawCinema and feeds the cinema shader's time
        /// parameter; this class never resets it.
        /// </summary>
        private float _cinemaElapsed;

        /// <summary>
        /// Points at the render target holding the finished scene: Draw sets it to sceneTarget,
        /// DrawCinema switches it to cinemaTarget, and the final copy to the fullscreen target
        /// reads whichever it holds.
        /// </summary>
        private RenderTarget2D _outputTarget;
        private RenderTarget2D bloomTarget;
        private RenderTarget2D cinemaTarget;
        private Effect cinematicEffect;
        private Effect desatEffect;
        private BloomComponent bloomComponent;
        private RenderTarget2D sceneTarget;

        // Sound
		public ProjectX.Audio.Cue Ambience;
		public ProjectX.Audio.Cue Music;

        public ScoreScreen ScoreScreen;

		/// <summary>
		/// Loaded per map; the two index lists hold positions in SpawnPoints for Red and Green
		/// spawns, and a spawn point of any other team is in neither list. The host builds them in
		/// GenerateWorld and other peers in Initialize.
		/// </summary>
		public List<SpawnPoint> SpawnPoints;
		public List<int> RedTeamSpawnIndexs;
		public List<int> GreenTeamSpawnIndexs;

        HUD hud;

        /// <summary>
        /// Scratch lists that SendPlayerTeams and BalanceTeams use to sort gamers by team; both
        /// methods clear them before use.
        /// </summary>
        List<NetworkGamer> redTeam = new List<NetworkGamer>();
        List<NetworkGamer> greenTeam = new List<NetworkGamer>();

		public XPTracker XpTracker;

		GameTime GametimeEmpty = new GameTime();
        /// <summary>
        /// screenColor is the color amount handed to the cinema shader; while the local soldier is
        /// dead or the game is won, DrawCinema moves it toward finalScreenColor, which stays 1.0.
        /// </summary>
        float finalScreenColor = 1.0f;
        float screenColor = 0.0f;

       

        /// <summary>
        /// Maps the local soldier's Life to a color amount that DrawCinema divides by 100.
        /// </summary>
        private Curve _desatCurve;

        /// <summary>
        /// Filled by Loader.LoadCollisions in Initialize and drawn in background, mid, foreground
        /// order by Draw; the QuadLayer lists below are filled by Loader.LoadProps in the same way.
        /// </summary>
        private List<TerrainLayer> backgroundTerrain;
        private List<TerrainLayer> midTerrain;
        private List<TerrainLayer> foregroundTerrain;

		private List<QuadLayer> backgroundLayers;
        private List<QuadLayer> MidLayers;
        private List<QuadLayer> foregroundLayers;

        private EffectParameter _colorEffectParameter;
        private EffectParameter _monochromeEffectParameter;
        private EffectParameter _timeEffectParameter;
        private EffectParameter _brightnessEffectParameter;
        private EffectParameter _contrastEffectParameter;

        private BasicEffect _terrainEffect;
        private BasicEffect _spriteBatchEffect;
        /// <summary>
        /// Created in Initialize. DrawTerrain uses its first state for opaque layers and its second
        /// for alpha or additive ones; the states named Mid also replace the stencil value with 1
        /// on every pixel they draw, which the decal state then tests.
        /// </summary>
        private DepthStencilState _terrainDepthBufferState;
        private DepthStencilState _terrainDepthBufferState2;
        private DepthStencilState terrainDepthBufferStateMid;
        private DepthStencilState terrainDepthBufferStateMid2;
        private DepthStencilState DecalsDepthBufferStateMid;
        private DepthStencilState propDepthBufferState;
        /// <summary>
        /// Alpha-tested effect for prop layers marked AlphaTest; Initialize sets it to discard
        /// pixels whose alpha is 45 or less.
        /// </summary>
        private AlphaTestEffect PropAlphaEffect;

         LobbyScreen lobbyScreen;
         LoadingScreen loadingScreen;

        /// <summary>
        /// Builds only what does not depend on the chosen map: shared content, render targets, the
        /// cinema and desaturation effects, bloom, the collision engine and the helper managers;
        /// map data, soldiers and GPU states come later in Initialize. It registers itself as
        /// GlobalShare.world before creating AIManager, ClassSelection and the other helpers.
        /// </summary>
        public World(GraphicsDevice graphicsDevice,
            NetworkSession networkSession, bool privateMatch,
            ScreenManager screenManager,
            LobbyScreen lobby)
        {
            lobbyScreen = lobby;
            // A fresh content manager per World; Dispose(true) unloads and disposes it and clears
            // GlobalShare.MapContent.
            GlobalShare.MapContent = new ContentManager(GlobalShare.Game.Services, "Content/");
            TextureDefinition.Load();

            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            if (networkSession == null)
                throw new ArgumentNullException("networkSession");

            NetworkSession = networkSession;
            IsPrivate = privateMatch;

            primativeBatch = new PrimitiveBatch(graphicsDevice);

            bloodTexture = GlobalShare.SharedContent.Load<Texture2D>("Textures/HUD/blood");
            cinematicEffect = GlobalShare.SharedContent.Load<Effect>("Shaders/Cinema");
            desatEffect = GlobalShare.SharedContent.Load<Effect>("Shaders/desaturate");
            // Main scene target at native resolution; it carries a Depth24Stencil8 buffer because
            // Draw relies on depth testing and on stencil values to place decals.
            sceneTarget = new RenderTarget2D(GlobalShare.GraphicsDevice, GlobalShare.NativeResolution.X,
                    GlobalShare.NativeResolution.Y, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

            cinemaTarget = new RenderTarget2D(GlobalShare.GraphicsDevice, GlobalShare.NativeResolution.X,
                GlobalShare.NativeResolution.Y);

            // Effect parameters are looked up once here and reused by DrawCinema every frame.
            _colorEffectParameter = cinematicEffect.Parameters["Color"];
            _monochromeEffectParameter = cinematicEffect.Parameters["Monochrome"];
            _timeEffectParameter = cinematicEffect.Parameters["time"];
            _brightnessEffectParameter = cinematicEffect.Parameters["Brightness"];
            _contrastEffectParameter = cinematicEffect.Parameters["Contrast"];
            cinematicEffect.Parameters["ViewSize"].SetValue(new Vector2(1280, 720));

            _desatCurve = GlobalShare.MapContent.Load<Curve>("Xml/Curve-Desat");

            bloomTarget = new RenderTarget2D(GlobalShare.GraphicsDevice, GlobalShare.NativeResolution.X,
                GlobalShare.NativeResolution.Y);

			bloomComponent = new BloomComponent(GlobalShare.Game);
			bloomComponent.Settings = BloomSettings.PresetSettings[5];
			bloomComponent.Initialize();

            // MapNames must be loaded before MapName is read, since that property throws when the
            // list is null or MapIndex is out of range.
            MapNames = Loader.LoadMapNames();

            CollisionEngine = new CollisionEngine();

            // Published globally here; Dispose disposes the engine and clears this reference.
            GlobalShare.CollisionEngine = CollisionEngine;

            // The Camera field has not been set at this point, so this instance receives its
            // current value; Initialize creates the camera and replaces _layers with one built on
            // it.
            _layers = new Layers(Camera);

			GlobalShare.world = this;
            AImanager = new AIManager();
            ClassSelection = new ClassSelection(this,screenManager);
            PlayerStatPanel = new PlayerStatPanel(screenManager);
			XpTracker = new XPTracker();
        }

        /// <summary>
        /// Host-side map preparation: loads spawn points for MapName, sorts their indexes by team,
        /// then broadcasts a WorldSetup packet that makes receiving peers start loading through
        /// ProcessPackets.
        /// </summary>
        public void GenerateWorld()
        {
            SpawnPoints = Loader.LoadSpawnPoints(MapName);

            RedTeamSpawnIndexs = new List<int>();
            GreenTeamSpawnIndexs = new List<int>();
            
            // Example: spawn teams Green, Red, None, Green give GreenTeamSpawnIndexs {0, 3} and
            // RedTeamSpawnIndexs {1}; the None spawn can still be chosen by GetSpawn in
            // Deathmatch, which scans all points.
            for (int a = 0; a < SpawnPoints.Count; a++)
            {
                if (SpawnPoints[a].Team == Team.Green)
                    GreenTeamSpawnIndexs.Add(a);
                else if (SpawnPoints[a].Team == Team.Red)
                    RedTeamSpawnIndexs.Add(a);
            }

			if (NetworkSession != null &&
				NetworkSession.LocalGamers.Count > 0)
             {              
                 PacketWriter.Write((byte)PacketTypes.WorldSetup);
				 NetworkSession.LocalGamers[0].SendData(PacketWriter,SendDataOptions.ReliableInOrder);
             }
        }

        /// <summary>
        /// Answers a GetWorldData request with one packet to networkGamer alone: the team it should
        /// join, flag and team score data for the current game type, and a record for every other
        /// gamer. The field order here must match the WorldData case in ProcessPackets, which
        /// applies it only when GameInProgress is set on the receiver.
        /// </summary>
        public void SendWorldData(NetworkGamer networkGamer)
        {
            if (NetworkSession != null &&
              NetworkSession.LocalGamers.Count > 0)
            {
                PacketWriter.Write((byte)PacketTypes.WorldData);
                //
                // Calulate Team this this player will be on
                // 
                Team team = Team.None;

                int redNum = 0;
                int greenNum = 0;

                // Counts the other gamers by team; anyone not Red, including Team.None, is counted
                // as Green. In Deathmatch both counts stay 0.
                if (this.GameType != GameType.Deathmatch)
                {
                    for (int a = 0; a < MaximumPlayers; a++)
                    {
                        if (a < NetworkSession.AllGamers.Count)
                        {
                            if (NetworkSession.AllGamers[a] != networkGamer)
                            {
                                PlayerData data = NetworkSession.AllGamers[a].Tag as PlayerData;

                                if (data.Team == Team.Red)
                                    redNum++;
                                else
                                    greenNum++;
                            }
                        }
                    }
                }

                // The newcomer goes to the smaller side, with ties going to Red: 3 Red against 2
                // Green gives Green, 2 against 2 gives Red. In Deathmatch this yields Red every
                // time.
                if (redNum > greenNum)
                    team = Team.Green;
                else
                    team = Team.Red;

                PacketWriter.Write((byte)team);

                // Capture the flag sends both flags' states before the scores; team deathmatch
                // sends only the scores and Deathmatch sends neither.
                if (this.GameType == GameType.CaptureTheFlag)
                {
                    SendFlagData(FlagRed);
                    SendFlagData(FlagGreen);

                    // Scores are shifted by 100 so negative scores fit in an unsigned byte, and
                    // the reader subtracts 100 again. Example: a score of -4 is sent as 96 and
                    // read back as -4; values outside -100 to 155 wrap in the cast.
                    PacketWriter.Write((byte)(ProjectX.Gameplay.RulesEngine.GreenScore + 100));
                    PacketWriter.Write((byte)(ProjectX.Gameplay.RulesEngine.RedScore + 100));
                }
                else if (this.GameType == GameType.TeamDeathmatch)
                {
                    PacketWriter.Write((byte)(ProjectX.Gameplay.RulesEngine.GreenScore + 100));
                    PacketWriter.Write((byte)(ProjectX.Gameplay.RulesEngine.RedScore + 100));
                }
                  


                // Per-gamer record: gamer Id, score plus 100, deaths, team and party, one byte
                // each. The receiver stops reading at the end of the stream, so no record count is
                // sent.
                for (int a = 0; a < NetworkSession.AllGamers.Count; a++)
                {
                    NetworkGamer gamer = NetworkSession.AllGamers[a];

                    if (networkGamer == gamer)
                        continue;

                    PlayerData data = gamer.Tag as PlayerData;
   
                    PacketWriter.Write(gamer.Id);
                    PacketWriter.Write((byte)(data.Soldier.Score + 100));
                    PacketWriter.Write((byte)data.Soldier.Deaths);
                    PacketWriter.Write((byte)data.Team);
                    PacketWriter.Write((byte)data.MyParty);
             
                }
                // Sent reliably and in order to the requesting gamer only.
                NetworkSession.LocalGamers[0].SendData(PacketWriter
                    , SendDataOptions.ReliableInOrder, networkGamer);
            }           

        }
        /// <summary>
        /// Appends one flag's state to a WorldData packet, with a layout that depends on the state
        /// group: a single byte for MovingToBase or Flying, a byte plus the carrier's player index
        /// for Transitioning or EnRoute, and for any other state two bytes followed by the packed
        /// position. Flag.ReadFlagDataInProgress on the receiver must decode these same layouts.
        /// </summary>
        private void SendFlagData(Flag flag)
        {
            if (flag.State == FlagState.MovingToBase ||
                flag.State == FlagState.Flying)
            {
                PacketWriter.Write((byte)4);
            }
            else if (flag.State == FlagState.Transitioning ||
                flag.State == FlagState.EnRoute)
            {
                PacketWriter.Write((byte)0);
                // GetPlayerIndex returns -1 when the carrier's PlayerData is not attached to any
                // gamer, and the byte cast turns that into 255.
                PacketWriter.Write((byte)GetPlayerIndex(flag.Carrier.PlayerData));
            }
            else
            {
                // The position is lowered by 3 units on Y and packed as two half-precision floats
                // in one 32-bit value.
                HalfVector2 flagPos = new HalfVector2(new Vector2(flag.Position.X,flag.Position.Y-3.0f));
                PacketWriter.Write((byte)1);
                PacketWriter.Write((byte)0);
                PacketWriter.Write(flagPos.PackedValue);
            }
        }

        /// <summary>
        /// Builds the map-dependent world under locker: match limits, score screen, soldiers,
        /// music, camera, GPU states, terrain, props, particles, flags, projectiles, cached
        /// soldiers and bots. ProcessPackets calls it on a setup packet and then calls
        /// InitializedFinished; MapName, GameType, the limit indexes and the session must be set
        /// before then.
        /// </summary>
        public void Initialize()
        {     
            SuddenDeath = false;

            lock (locker)
            {
                TotalElapsedTime = 0.0f;

                // Peers other than the host ask the host for its clock; the WorldTime reply
                // overwrites TotalElapsedTime, which was just reset to 0.
                if (!NetworkSession.IsHost)
                {
                    PacketWriter.Write((byte)World.PacketTypes.WorldTimeRequest);
					NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder, NetworkSession.Host);
                }
                    

                //Setup ClassSelect Screen
                ClassSelection.Visible = true;

                //Setup Winning score and time
                switch (this.GameType)
                {
                    case GameType.Deathmatch:
                        // Each game type maps ScoreLimitIndex through its own table; for example
                        // index 2 means 20 in Deathmatch, 30 in team deathmatch and 5 in capture
                        // the flag. An index outside a table leaves WinningScore unchanged.
                        switch (ScoreLimitIndex)
                        {
                            case 0: this.WinningScore = 5; break;
                            case 1: this.WinningScore = 10; break;
                            case 2: this.WinningScore = 20; break;
                            case 3: this.WinningScore = 30; break;
                            case 4: this.WinningScore = 50; break;
                            case 5: this.WinningScore = 100; break;
                        }
                        break;
                    case GameType.TeamDeathmatch:
                        switch (ScoreLimitIndex)
                        {
                            case 0: this.WinningScore = 10; break;
                            case 1: this.WinningScore = 20; break;
                            case 2: this.WinningScore = 30; break;
                            case 3: this.WinningScore = 40; break;
                            case 4: this.WinningScore = 50; break;
                            case 5: this.WinningScore = 75; break;
                            case 6: this.WinningScore = 100; break;
                        }
                        break;
                    case GameType.CaptureTheFlag:
                        switch (ScoreLimitIndex)
                        {
                            case 0: this.WinningScore = 1; break;
                            case 1: this.WinningScore = 3; break;
                            case 2: this.WinningScore = 5; break;
                            case 3: this.WinningScore = 10; break;
                        }
                        break;
                }

                // Indexes 0 to 3 give 5, 10, 15 or 20 minutes in seconds, so index 1 is 600; index
                // 4 uses float.MaxValue, which keeps MaxTime minus TotalElapsedTime far above 60
                // so the one-minute warning never fires.
                switch (TimeLimitIndex)
                {
                    case 0: this.MaxTime = 5.0f * 60.0f; break;
                    case 1: this.MaxTime = 10.0f * 60.0f; break;
                    case 2: this.MaxTime = 15.0f * 60.0f; break;
                    case 3: this.MaxTime = 20.0f * 60.0f; break;
                    case 4: this.MaxTime = float.MaxValue; break;
                }

				// Team modes get a TeamScoreSCreen; both branches reset the static team scores in
				// RulesEngine so a previous match does not carry over.
				if (this.GameType == GameType.Deathmatch)
				{
					ScoreScreen = new ScoreScreen(this, NetworkSession);
                    RulesEngine.RedScore = 0;
                    RulesEngine.GreenScore = 0;
				}
				else
				{
					ScoreScreen = new TeamScoreSCreen(this, NetworkSession);
                    RulesEngine.RedScore = 0;
                    RulesEngine.GreenScore = 0;
				}

                PlayerStatPanel.Player = GlobalShare.LocalPlayer;

                //Setup XP tracker
                XpTracker.Initialize(GlobalShare.LocalPlayer, NetworkSession.SessionType,IsPrivate);
                AABB worldBoundBox;

                //Load Solider Manager
                for (int a = 0; a < MaximumPlayers; a++)
                {
                    if (a < NetworkSession.AllGamers.Count)
                    {

                        PlayerData data = NetworkSession.AllGamers[a].Tag as PlayerData;
                        if (data != null)
                        {
                            data.InitializeSolider();
                        }

                    }
                }
                // The HUD needs GlobalShare.LocalPlayer.Soldier, which the loop above created when
                // the local gamer had PlayerData.
                hud = new HUD(GlobalShare.LocalPlayer.Soldier);

                #region Music
                // The ambience cue starts on every Initialize; the music cue is chosen by map
                // name, with Trainyard music for any unlisted map, and is stopped right away when
                // the player has turned game music off. UpdateWorldStates later restarts or stops
                // it as that setting changes.
                Ambience = GlobalShare.AudioEngine.PlayCue("Whitenoise");

                switch (this.MapName)
                {
                    case "Bridge":
                        Music = GlobalShare.AudioEngine.PlayCue(SoundEffects.Music_Bridge);
                        break;
                    case "Trainyard":
                        Music = GlobalShare.AudioEngine.PlayCue(SoundEffects.Music_Trainyard);
                        break;
                    case "Complex":
                        Music = GlobalShare.AudioEngine.PlayCue(SoundEffects.Music_Complex);
                        break;
                    default:
                        Music = GlobalShare.AudioEngine.PlayCue(SoundEffects.Music_Trainyard);
                        break;
                }
                if (!GlobalShare.UserMusic)
                    Music.Stop();

                #endregion

                // World bounds feed both the camera and the collision engine's bounding box below,
                // so they must be loaded before either.
                GlobalShare.WorldBounds = Loader.LoadWorldBounds(this.MapName);

                // The host built the spawn lists in GenerateWorld; other peers build them here the
                // same way, so spawn indexes carried in packets resolve against lists built
                // identically.
                if (!NetworkSession.IsHost)
                {
					SpawnPoints = Loader.LoadSpawnPoints(MapName);

					RedTeamSpawnIndexs = new List<int>();
					GreenTeamSpawnIndexs = new List<int>();

					for (int a = 0; a < SpawnPoints.Count; a++)
					{
						if (SpawnPoints[a].Team == Team.Green)
							GreenTeamSpawnIndexs.Add(a);
						else if (SpawnPoints[a].Team == Team.Red)
							RedTeamSpawnIndexs.Add(a);
					}
                }


                // The camera is sized to the native resolution and limited to the loaded world
                // bounds; _layers and GlobalShare.Camera are then rebuilt around it, replacing the
                // layers created in the constructor.
                Camera = new Camera2DwCull(new Vector2(GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Vector2.Zero, 0.0f, 1, 1.0f, 0.2f, 0.5f, 1.5f, GlobalShare.WorldBounds,Settings.CameraSmoothingSpeed);
                _layers = new Layers(Camera);

				GlobalShare.Camera = Camera;
				// Positional audio is heard from the local soldier's position.
				GlobalShare.AudioEngine.SetListener(GlobalShare.LocalPlayer.Soldier);
              
                worldBoundBox = new AABB();
                worldBoundBox.LowerBound = new Vector2(GlobalShare.WorldBounds.Left, GlobalShare.WorldBounds.Top);
                worldBoundBox.UpperBound = new Vector2(GlobalShare.WorldBounds.Right, GlobalShare.WorldBounds.Bottom);
                
                // Depth and stencil states for Draw. The first two differ only in depth writes;
                // the Mid pair adds a stencil test that always passes and writes 1 on every drawn
                // pixel.
                _terrainDepthBufferState = new DepthStencilState();
                _terrainDepthBufferState.DepthBufferEnable = true;
                _terrainDepthBufferState.DepthBufferWriteEnable = true;
                
                _terrainDepthBufferState2 = new DepthStencilState();
                _terrainDepthBufferState2.DepthBufferEnable = true;
                _terrainDepthBufferState2.DepthBufferWriteEnable = false;

                terrainDepthBufferStateMid = new DepthStencilState();
                terrainDepthBufferStateMid.DepthBufferEnable = true;
                terrainDepthBufferStateMid.DepthBufferWriteEnable = true;
                terrainDepthBufferStateMid.StencilEnable = true;
                terrainDepthBufferStateMid.StencilFunction = CompareFunction.Always;
                terrainDepthBufferStateMid.StencilPass = StencilOperation.Replace;
                terrainDepthBufferStateMid.ReferenceStencil = 1;

                terrainDepthBufferStateMid2 = new DepthStencilState();
                terrainDepthBufferStateMid2.DepthBufferEnable = true;
                terrainDepthBufferStateMid2.DepthBufferWriteEnable = false;
                terrainDepthBufferStateMid2.StencilEnable = true;
                terrainDepthBufferStateMid2.StencilFunction = CompareFunction.Always;
                terrainDepthBufferStateMid2.StencilPass = StencilOperation.Replace;
                terrainDepthBufferStateMid2.ReferenceStencil = 1;

                // Decal state: passes only where the stencil already holds 1, that is where mid or
                // foreground terrain was drawn since the last stencil clear, and it does not write
                // depth.
                DecalsDepthBufferStateMid = new DepthStencilState();
                DecalsDepthBufferStateMid.DepthBufferEnable = true;
                DecalsDepthBufferStateMid.DepthBufferWriteEnable = false;
                DecalsDepthBufferStateMid.StencilEnable = true;
                DecalsDepthBufferStateMid.StencilFunction = CompareFunction.Equal;
                DecalsDepthBufferStateMid.StencilPass = StencilOperation.Replace;
                DecalsDepthBufferStateMid.ReferenceStencil = 1;


                // Props are depth tested but do not write depth, so overlapping props do not hide
                // one another through the depth buffer.
                propDepthBufferState = new DepthStencilState();
                propDepthBufferState.DepthBufferEnable = true;
                propDepthBufferState.DepthBufferWriteEnable = false;

                PropAlphaEffect = new AlphaTestEffect(GlobalShare.GraphicsDevice);
                PropAlphaEffect.VertexColorEnabled = false;
                PropAlphaEffect.DiffuseColor = Color.White.ToVector3();
                PropAlphaEffect.AlphaFunction = CompareFunction.Greater;
                PropAlphaEffect.ReferenceAlpha = 45;
                PropAlphaEffect.World = Matrix.Identity;


                backgroundTerrain = new List<TerrainLayer>();
                midTerrain = new List<TerrainLayer>();
                foregroundTerrain = new List<TerrainLayer>();

                _terrainEffect = new BasicEffect(GlobalShare.GraphicsDevice);
                _terrainEffect.TextureEnabled = true;
                _terrainEffect.DiffuseColor = Color.White.ToVector3();
                _terrainEffect.Alpha = 1.0f;
                _terrainEffect.World = Matrix.Identity;

                _spriteBatchEffect = new BasicEffect(GlobalShare.GraphicsDevice);
                _spriteBatchEffect.TextureEnabled = true;
                _spriteBatchEffect.VertexColorEnabled = true;
                _spriteBatchEffect.World = Matrix.Identity;

                // LoadCollisions also fills the three terrain lists passed to it, so they must
                // exist before this call; the collision engine is initialized with the world box
                // first.
                CollisionEngine.Initialize(worldBoundBox);
                CollisionEngine.LoadLevel(Loader.LoadCollisions(this.MapName,
                    foregroundTerrain, midTerrain, backgroundTerrain));

                foregroundLayers = new List<QuadLayer>();
                MidLayers = new List<QuadLayer>();
				backgroundLayers = new List<QuadLayer>();

				// Fills the three prop lists and registers props with _layers; LoadContent then
				// loads the layer assets for the map before the layers are published globally.
				Loader.LoadProps(this.MapName,foregroundLayers, MidLayers, backgroundLayers,_layers);

				_layers.LoadContent(GlobalShare.SharedContent,MapName);
				GlobalShare.Layers = _layers;

                ParticleEffectManager1 = new ParticleEffectManager(GlobalShare.SharedContent,Camera);

				// Registers one particle effect per ParticleEffectType name, reading its
				// definition from Content/particles/<name>.xml under the game directory, then
				// applies the map's particle constants.
				string[] names = Discord.Utility.GetNames(typeof(ParticleEffectType));
				foreach (string name in names)
				{
					ParticleEffectManager1.RegisterParticleEffect((ParticleEffectType)Enum.Parse(typeof(ParticleEffectType), name, true),
					  Discord.Utility.GetDirectory() + "//Content/particles/" + name + ".xml", 2);
				}
				GlobalShare.ParticleEffectManager1 = ParticleEffectManager1;
				ParticleEffectManager1.LoadConstants(Loader.LoadParticles(this.MapName));

                // Work item queued on the thread pool every simulated frame; see UpdatePartThread.
                Task = new TaskFunction(UpdatePartThread);

                // Flags and their bases are created only in capture the flag; FlagRed and
                // FlagGreen stay null in the other modes.
                if (this.GameType == GameType.CaptureTheFlag)
                {
                    FlagBaseRed = new FlagBase(Team.Red);
                    FlagBaseBlue = new FlagBase(Team.Green);

                    Loader.LoadCTF(this.MapName, FlagBaseRed, FlagBaseBlue);

                    FlagRed = new Flag(this, Team.Red, FlagBaseRed);
                    FlagGreen = new Flag(this, Team.Green, FlagBaseBlue);
                }

                this.ProjectileManager = new ProjectileManager();
                GlobalShare.ProjectileManager = this.ProjectileManager;

                // Second soldier pass over all slots: gamers get a soldier if still missing,
                // collisions loaded, score and deaths zeroed and the gamertag copied; in a
                // multiplayer world each empty slot instead adds an unspawned soldier to
                // SoldierCache.
                for (int a = 0; a < MaximumPlayers; a++)
                {
                    if (a < NetworkSession.AllGamers.Count)
                    {

                        PlayerData data = NetworkSession.AllGamers[a].Tag as PlayerData;
                        if (data != null)
                        {
                            if (data.Soldier == null)
                            {
                                data.InitializeSolider();
                            }
                            data.Soldier.LoadCollisions();

                            data.Soldier.Score = 0;
                            data.Soldier.Deaths = 0;

                            data.GamerTag = NetworkSession.AllGamers[a].Gamertag;
                        }

                    }
                    else
                    {
                        if (WorldType == WorldType.MultiPlayer)
                        {

                            Soldier soldier = new Soldier(false);
                            soldier.LoadCollisions();
                            soldier.HasSpawnedIntial = false;
                            SoldierCache.Enqueue(soldier);
                        }
                    }
                }
                // Bots are added only in a single-player world, only when AImanager.InitializeAI
                // succeeds for this map, and not in a system link session; BotLimitIndex is used
                // directly as the bot count.
                if (this.WorldType == WorldType.SinglePlayer)
                {
                    if (AImanager.InitializeAI(MapName, SpawnPoints, GlobalShare.LocalPlayer.Soldier))
                    {
                        if (NetworkSession.SessionType != NetworkSessionType.SystemLink)
                        {
                            Team bTeam = GlobalShare.LocalPlayer.Team;

                            for (int j = 0; j < BotLimitIndex; j++)
                            {

                                if (this.GameType == GameType.TeamDeathmatch
                                    || this.GameType == GameType.CaptureTheFlag)
                                {                                    
                                    // Bot teams alternate starting from the side opposite the
                                    // local player: a Green player with 3 bots gives Red, Green,
                                    // Red, and a player with no team starts the sequence at Red.
                                    // The team is also written to AiUnits[j], the entry at the
                                    // loop counter's position.
                                    if (bTeam == Team.None)
                                        bTeam = Team.Red;
                                    else if (bTeam == Team.Red)
                                        bTeam = Team.Green;
                                    else
                                        bTeam = Team.Red;

                                    AImanager.AddBot(bTeam);

                                    AImanager.AiUnits[j].PlayerData.Team = bTeam;
                                }
                                else
                                {                                    
                                    AImanager.AddBot(false);
                                }
                            }
                        }
                    }
                        
                }              

                _debrisManagement = new DebrisManagment(20, GlobalShare.SharedContent);

                // Starting at 1 means the first simulated frame is not a multiple of 6, 12 or 30,
                // so no input or state packet goes out on it.
                SyncTick = 1;
                oneMinWarning = false;

                // One synchronous camera and layer update gives the first drawn frame valid
                // positions before the thread-pool task takes over layer updates.
                this.Camera.Update(new GameTime(), 1.0f);
                _layers.PreThreadUpdate();
                _layers.ThreadUpdate(1.0f);
            }
        }

        public void RemoveGamer(PlayerData data)
        {
                      
        }
		
		/// <summary>
		/// Completion handler with the thread-pool signature; ProcessPackets calls it directly with
		/// a null task and null error right after Initialize. On success it swaps the lobby screens
		/// for a GameplayScreen, sets team voice routing, marks the world initialized and tells
		/// peers this player is ready; on an error it leaves the lobby with that exception.
		/// </summary>
		void InitializedFinished(Task task, Exception error)
		{
			if (error == null)
			{
				// Walks the screen list from the top down so removing a screen does not shift the
				// entries still to be visited. Lobby screens are kept with their images unloaded;
				// other screens are removed unless marked AlwaysTop.
				for (int a = GlobalShare.ScreenManager.screens.Count - 1; a > -1; a--)
				{
					if (GlobalShare.ScreenManager.screens[a] is LobbyScreen)
					{
						LobbyScreen screen = GlobalShare.ScreenManager.screens[a] as LobbyScreen;
						if (!screen.ManagerDisposed)
							screen.UnloadImages();
					}
					else
					{
						if (!GlobalShare.ScreenManager.screens[a].AlwaysTop)
							GlobalShare.ScreenManager.RemoveScreen(GlobalShare.ScreenManager.screens[a]);
					}
				}


                

				GameplayScreen screenLoad = new GameplayScreen(NetworkSession, this);
				screenLoad.ScreenManager = GlobalShare.ScreenManager;
                GlobalShare.ScreenManager.AddScreen(screenLoad);

                // In team modes the local gamer sends voice only to teammates; the PlayerData
                // packet handler makes the same choice again whenever a gamer's data arrives.
                if (this.GameType == GameType.TeamDeathmatch ||
                    this.GameType == GameType.CaptureTheFlag)
                {
                    foreach (NetworkGamer gamer in NetworkSession.RemoteGamers)
                    {
                        PlayerData data = gamer.Tag as PlayerData;
                        if (data != null)
                        {
                            if (data.Team != GlobalShare.LocalPlayer.Team)
                            {
                                NetworkSession.LocalGamers[0].EnableSendVoice(gamer, false);
                            }
                            else
                            {
                                NetworkSession.LocalGamers[0].EnableSendVoice(gamer, true);
                            }
                        }
                    }
                }

				System.GC.Collect();
				// Setting initialized here, after Initialize has run, is what lets Update and Draw
				// start working on the world and lets gameplay packets through in ProcessPackets.
				initialized = true;

				GlobalShare.LocalPlayer.ReadyToSpawn = true;

				// A late joiner asks the host for scores, teams and flag states; the reply arrives
				// as a WorldData packet.
				if (GameInProgress)
				{
					PacketWriter.Write((byte)World.PacketTypes.GetWorldData);
					NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder, NetworkSession.Host);
				}

				// Broadcast so every peer sets ReadyToSpawn for this gamer, which the waiting
				// phase in UpdateWorldStates checks before anyone may spawn.
				PacketWriter.Write((byte)World.PacketTypes.ReadyToSpawn);
				NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder);
			}
			else
			{
				lobbyScreen.ExitLobby(error);
			}
		}

        private void UpdateCamera(GameTime gameTime, float Eplased)
        {

            Camera.Update(gameTime,Eplased);
        }
      
        /// <summary>
        /// Body of the thread-pool task: advances particles and layers by the value stored in
        /// _ThreadSafeElapsed while holding locker, so Draw, which takes the same lock, does not
        /// render them mid-update.
        /// </summary>
        void UpdatePartThread()
        {
            lock (locker)
            {
				ParticleEffectManager1.Update(_ThreadSafeElapsed);
				_layers.ThreadUpdate(_ThreadSafeElapsed);
            }
        }
        /// <summary>
        /// One simulated frame, in a fixed order: layers are cleared and prepared on this thread
        /// before the background task is queued; host rules, bots and the local soldier run next;
        /// then the ready wait or spawning, deaths, remote smoothing, network sends, flags,
        /// projectiles, camera, collisions and UI; SyncTick advances last.
        /// </summary>
        private void UpdateWorldStates(GameTime gameTime, float elapsedTime, bool paused)
        {

            //
            //Update Layers
            //

            _layers.Clear();
			// Copied into a field because the queued task takes no parameters; the task reads this
			// value when it runs.
			_ThreadSafeElapsed = elapsedTime;
			GlobalShare.ParticleEffectManager1.UpdatePre();
            _layers.PreThreadUpdate();

			GlobalShare.ThreadPoolComponent.AddTask(Task, null, null);

			GlobalShare.InGame = true;

            // Only the host evaluates match rules and, once, announces its clock when under a
            // minute remains. Example: with a 5-minute limit the warning fires on the first frame
            // after 240 seconds.
            if (NetworkSession.IsHost && !GameWon)
            {
                RulesEngine.UpdateMatch(this.GameType, this);
                if (!oneMinWarning)
                {
                    if (MaxTime - TotalElapsedTime < 60f)
                    {
                        oneMinWarning = true;
                        PacketWriter.Write((byte)PacketTypes.WorldTime);
                        HalfSingle time = new HalfSingle(TotalElapsedTime);
                        PacketWriter.Write(time.PackedValue);
                        NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder);
                    }
                }

            }

            AImanager.Update(elapsedTime);

			#region Update Local Soldier

            // Input is read only when not paused, yet the active local soldier still goes through
            // SendLocalPlayerInput each frame, so a paused multiplayer player keeps being
            // simulated. The per-class time counters rise by one per frame, not by seconds.
            if (GlobalShare.LocalPlayer.Soldier.Active && !GameWon)
            {
                if (!paused)
                    GlobalShare.LocalPlayer.Soldier.UpdateInput();

                this.SendLocalPlayerInput();

                switch (GlobalShare.LocalPlayer.Soldier.Type)
                {
                    case SoldierType.Striker: GlobalShare.LocalPlayer.MatchStats.TimeStriker++; break;
                    case SoldierType.Grunt: GlobalShare.LocalPlayer.MatchStats.TimeGrunt++; break;
                    case SoldierType.Destroyer: GlobalShare.LocalPlayer.MatchStats.TimeDestroyer++; break;
                }
            }
            else
            {
                // A dead soldier or a finished match gets an empty input so the local soldier
                // receives no commands.
                GlobalShare.LocalPlayer.Soldier.Input = new SoldierInput();
            }

            GlobalShare.LocalPlayer.Soldier.UpdateLocal(elapsedTime);
			#endregion

			// Update XP Tracker
			XpTracker.Update(elapsedTime);
            

            #region Wait until all player get loaded into world
            // Until every gamer with PlayerData is ready, the class screen is put in its waiting
            // state and the camera zooms out and drifts 0.1 units right per frame. A gamer whose
            // Tag is not PlayerData does not hold up the start.
            if (AllUsersReady == false)
            {
                ClassSelection.WaitingForPlayers = true;
				Camera.TargetZoom = 0.5f;
                Camera.Position += new Vector2(0.1f, 0.0f);
                bool ready = true;
                for (int a = 0; a < NetworkSession.AllGamers.Count; a++)
                {
                    NetworkGamer gamer = NetworkSession.AllGamers[a];
                    //Check to see if all users are read to spawn into the world
                    PlayerData data = gamer.Tag as PlayerData;
                    if (data != null)
                    {
                        if (data.ReadyToSpawn == false)
                        {
                            ready = false;
                            break;
                        }
                    }
                }
                AllUsersReady = ready;
            }
            else
            #endregion
            {
				// After all players are ready the host opens the session to late joiners and host
				// migration; the test on AllowJoinInProgress keeps this from repeating while that
				// stays set.
				if (NetworkSession.IsHost && !NetworkSession.AllowJoinInProgress)
				{
					NetworkSession.AllowJoinInProgress = true;
					NetworkSession.AllowHostMigration = true;

                    if (!IsPrivate)
                        NetworkSession.SessionProperties[5] = 0;
				}

                // While the class screen is up or the local soldier has never spawned,
                // ClassSelection is updated; when it reports Ready, a SpawnRequest goes to the
                // host and the state moves to Requested.
                if (ClassSelection.Visible || !GlobalShare.LocalPlayer.Soldier.HasSpawnedIntial)
                {
                    #region Check to See if Local player wants to Spawn in as Soldiers
                    ClassSelection.WaitingForPlayers = false;
                    ClassSelection.Update(elapsedTime);
                    if (ClassSelection.State == SpawnState.Ready)
                    {
						// Remembered so that a host change while waiting for the Spawn reply can
						// be detected below.
						LastKnownHost = NetworkSession.Host;
                        //Ask the host for a spawn posistion                        
                        PacketWriter.Write((byte)World.PacketTypes.SpawnRequest);

						// Player index and chosen class share one byte, four bits each, so both
						// must lie in 0 to 15; with at most 8 players the index fits. The team
						// follows as a bool, true for Red.
						int data = 0;
						Discord.Utility.AddToBitfield(ref data, 4, GetPlayerIndex(GlobalShare.LocalPlayer));
                        Discord.Utility.AddToBitfield(ref data, 4, ClassSelection.SelectedIndex);
						
						PacketWriter.Write((byte)data);

						if (GlobalShare.LocalPlayer.Team == Team.Red)
							PacketWriter.Write(true);
						else
							PacketWriter.Write(false);

						NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder, NetworkSession.Host);

						ClassSelection.State = SpawnState.Requested;
						ClassSelection.Visible = false;
					}
					#endregion
                }
                if (ClassSelection.State == SpawnState.Requested)
                {
					// If the host changed after the request was sent, the state returns to Ready
					// so the request can be sent again, now to the new host.
					if (LastKnownHost != NetworkSession.Host)
					{
						ClassSelection.State = SpawnState.Ready;
					}
                }
            }

			// A local soldier with no life left dies here, naming its last attacker, and the death
			// is broadcast. The class screen is re-armed with 2.0 unless the match is capture the
			// flag in sudden death.
			if (GlobalShare.LocalPlayer.Soldier.Life <= 0 && GlobalShare.LocalPlayer.Soldier.Active)
            {
                GlobalShare.LocalPlayer.Soldier.Die(GlobalShare.LocalPlayer.Soldier.LastDamagedBy,false);
                SendLocalSoldierDeath();
                if (this.GameType != GameType.CaptureTheFlag || !GlobalShare.world.SuddenDeath)
                    ClassSelection.Init(2.0f, GlobalShare.LocalPlayer.Soldier);
            }

            // Remote soldiers get their latency updated and their networked state applied by
            // FinalizeState every frame.
            for (int a = 0; a < NetworkSession.RemoteGamers.Count; a++)
            {
                NetworkGamer gamer = NetworkSession.RemoteGamers[a];

                if (gamer.IsLocal)
                    continue;

                PlayerData data = gamer.Tag as PlayerData;
                if (data != null)
                {
                    if (data.Soldier != null)
                    {
                        data.Soldier.Latency = gamer.RoundtripTime.Milliseconds;
                        data.FinalizeState(elapsedTime);
                    }
                }
            }

            #region Send Soldier Network Stream
			if (GlobalShare.LocalPlayer.Soldier.Active)
            {
                // State and position go out on ticks 12, 24, 36, 48 and 60, and health, score and
                // weapons on ticks 30 and 60, only while the local soldier is active.
                if (SyncTick % 12 == 0)
                    SendLocalSoldierData(gameTime);
                if (SyncTick % 30 == 0)
                    SendLocalSoldierScoreHealthData();
            }
            #endregion

            // The host decides flag state for both flags, each given the opposite flag; every peer
            // then updates both.
            if (this.GameType == GameType.CaptureTheFlag)
            {
                if (NetworkSession.IsHost)
                {
                    FlagRed.UpdateHostState(FlagGreen);
					FlagGreen.UpdateHostState(FlagRed);
                }
				FlagRed.Update(elapsedTime);
                FlagGreen.Update(elapsedTime);
            }

            this.ProjectileManager.Update(elapsedTime);

            UpdateCamera(gameTime,elapsedTime);
            CollisionEngine.Update();
            ScoreScreen.Update(elapsedTime);
            hud.Update(elapsedTime);
            _debrisManagement.Update(elapsedTime);

            // Increment then wrap: after tick 60 the counter returns to 1, so each send cycle is
            // 60 frames long.
            SyncTick++;

            if (SyncTick > 60)
                SyncTick = 1;

            // Keeps music in line with the user setting: restarted when enabled and not playing,
            // stopped once the game is won or when disabled while playing.
            if (GlobalShare.UserMusic && Music.State != SoundState.Playing && !gameWon)
                Music.Play();
            else if (gameWon || (!GlobalShare.UserMusic && Music.State == SoundState.Playing))
                Music.Stop();

            if (NetworkSession.SessionType == NetworkSessionType.Local)
				PresenceHelper.UpdatePresence(GamerPresenceMode.InGame);
            else
                if (NetworkSession.SessionType == NetworkSessionType.SystemLink)
                    PresenceHelper.UpdatePresence(GamerPresenceMode.InSystemLink);
                else
					PresenceHelper.UpdatePresence(GamerPresenceMode.InParty);

           
        }
        /// <summary>
        /// Per-frame entry point, serialized with Dispose on the instance lock and skipped after
        /// disposal. Packets are processed on every call, even before initialization, because a
        /// setup packet is what starts loading; the world itself advances only once initialized and
        /// while the session is playing or the game has been won.
        /// </summary>
        public void Update(GameTime gameTime, float elapsedTime,bool paused)
        {
            lock (this)
            {
                if (IsDisposed)
                    return;

                this.ProcessPackets(gameTime);                
                if (initialized && (NetworkSession.SessionState == NetworkSessionState.Playing || gameWon == true))
                {
                    TotalElapsedTime += elapsedTime;

                    // A multiplayer world keeps simulating while paused; a paused single-player
                    // game updates only the camera.
                    if (!paused || WorldType == WorldType.MultiPlayer)           
                        UpdateWorldStates(gameTime,elapsedTime,paused);
                    else
                        this.UpdateCamera(gameTime, elapsedTime);
                }
            }

        }
		/// <summary>
		/// Linear search of AllGamers comparing each Tag by reference; returns the slot index used
		/// in spawn and death packets, or -1 when data is not attached to any gamer.
		/// </summary>
		public int GetPlayerIndex(PlayerData data)
		{			
			for (int a = 0; a < NetworkSession.AllGamers.Count; a++)
			{
                if (NetworkSession.AllGamers[a].Tag == data)
					return a;
			}

			return -1;
		}
		
		/// <summary>
		/// Folds this frame's local input into NetworkInput, which accumulates across frames until
		/// SendLocalPlayerInput sends and resets it. Sticks and fire seed take the latest values;
		/// held actions such as crouch, jump and sniper mode are set if pressed on any frame;
		/// one-shot actions are set only if they were not set in the last sent input.
		/// </summary>
		private void SetNetworkInput()
		{
			GlobalShare.LocalPlayer.Soldier.NetworkInput.LeftStick = GlobalShare.LocalPlayer.Soldier.Input.LeftStick;
			GlobalShare.LocalPlayer.Soldier.NetworkInput.RightStick = GlobalShare.LocalPlayer.Soldier.Input.RightStick;
			GlobalShare.LocalPlayer.Soldier.NetworkInput.Fire_Seed = GlobalShare.LocalPlayer.Soldier.Input.Fire_Seed;

			if (GlobalShare.LocalPlayer.Soldier.Input.IsCrouching)
				GlobalShare.LocalPlayer.Soldier.NetworkInput.IsCrouching = true;

			// The SAW and Autoglock send fire as held; other weapons send it only as a new press
			// relative to the last sent input, so a held trigger is sent once.
			if (GlobalShare.LocalPlayer.Soldier.WeaponManager.SelectedWeapon.WeaponType == WeaponType.SAW || 
                GlobalShare.LocalPlayer.Soldier.WeaponManager.SelectedWeapon.WeaponType == WeaponType.Autoglock)
			{
				if (GlobalShare.LocalPlayer.Soldier.Input.IsFiring)
					GlobalShare.LocalPlayer.Soldier.NetworkInput.IsFiring = true;
			}
			else
			{
				if (GlobalShare.LocalPlayer.Soldier.Input.IsFiring && !GlobalShare.LocalPlayer.Soldier.LastNetworkInput.IsFiring)
					GlobalShare.LocalPlayer.Soldier.NetworkInput.IsFiring = true;
			}

			if (GlobalShare.LocalPlayer.Soldier.Input.IsJumping)
				GlobalShare.LocalPlayer.Soldier.NetworkInput.IsJumping = true;

			if (GlobalShare.LocalPlayer.Soldier.Input.IsMeleeAttack && !GlobalShare.LocalPlayer.Soldier.LastNetworkInput.IsMeleeAttack)
				GlobalShare.LocalPlayer.Soldier.NetworkInput.IsMeleeAttack = true;

			if (GlobalShare.LocalPlayer.Soldier.Input.IsReloading && !GlobalShare.LocalPlayer.Soldier.LastNetworkInput.IsReloading)
				GlobalShare.LocalPlayer.Soldier.NetworkInput.IsReloading = true;

			if (GlobalShare.LocalPlayer.Soldier.Input.IsSniperMode)
				GlobalShare.LocalPlayer.Soldier.NetworkInput.IsSniperMode = true;

			if (GlobalShare.LocalPlayer.Soldier.Input.IsSwitchingWeapon && !GlobalShare.LocalPlayer.Soldier.LastNetworkInput.IsSwitchingWeapon)
				GlobalShare.LocalPlayer.Soldier.NetworkInput.IsSwitchingWeapon = true;

			if (GlobalShare.LocalPlayer.Soldier.Input.IsThrowingItem)
				GlobalShare.LocalPlayer.Soldier.NetworkInput.IsThrowingItem = true;

			if (GlobalShare.LocalPlayer.Soldier.Input.IsRolling && !GlobalShare.LocalPlayer.Soldier.LastNetworkInput.IsRolling)
				GlobalShare.LocalPlayer.Soldier.NetworkInput.IsRolling = true;

		}
        /// <summary>
        /// Sends the accumulated input on ticks that are multiples of 6. On ticks 12, 24, 36, 48
        /// and 60 every remote gamer gets it; on ticks 6, 18, 30, 42 and 54 gamers whose soldier is
        /// not visible or whose round trip exceeds 200 ms are skipped. Each recipient gets its own
        /// packet.
        /// </summary>
        private void SendLocalPlayerInput()
        {
            if (NetworkSession != null  &&
                NetworkSession.LocalGamers.Count > 0)
            {
				SetNetworkInput();

                bool forced = SyncTick % 6 == 0;

                if (forced)
                {
                    for (int a = 0; a < NetworkSession.RemoteGamers.Count; a++)
                    {
                        NetworkGamer gamer = NetworkSession.RemoteGamers[a];

                        PlayerData data = gamer.Tag as PlayerData;

                        if (data != null)
                        {
                            // Example: on tick 18 a gamer with a 250 ms round trip is skipped,
                            // while on tick 24 the same gamer is sent the input.
                            if (forced && SyncTick % 12 != 0)
                            {
                                if (((!data.Soldier.Visible) || (gamer.RoundtripTime.TotalMilliseconds > 200)))
                                    continue;
                            }
                            GlobalShare.LocalPlayer.Soldier.NetworkInput.Serialize(PacketWriter);
                            // Sniper mode appends the crosshair world position as a packed half
                            // vector; the SoldierInput handler reads it only when the flag is set,
                            // so flag and payload must travel together.
                            if (GlobalShare.LocalPlayer.Soldier.NetworkInput.IsSniperMode)
                            {
                                HalfVector2 h = new HalfVector2(GlobalShare.LocalPlayer.Soldier.CrossHairPositionWorld);
                                PacketWriter.Write(h.PackedValue);
                            }
                            NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.InOrder, gamer);
                        }

                    }
                    // After sending, the sent input becomes the reference for one-shot detection
                    // and a new empty input starts accumulating; this happens even if every gamer
                    // was skipped.
                    GlobalShare.LocalPlayer.Soldier.LastNetworkInput = GlobalShare.LocalPlayer.Soldier.NetworkInput;
                    GlobalShare.LocalPlayer.Soldier.NetworkInput = new SoldierInput();
                }
            }
        }
        /// <summary>
        /// Sends life, score and weapon state to each remote gamer in turn, building a separate
        /// packet per gamer in the shared writer.
        /// </summary>
        private void SendLocalSoldierScoreHealthData()
        {
            if (NetworkSession != null
                && NetworkSession.LocalGamers.Count > 0)
            {
                if (GlobalShare.LocalPlayer != null &&
                    GlobalShare.LocalPlayer.Soldier != null &&
                    GlobalShare.LocalPlayer.Soldier.StateMachine != null)
                {
                    for (int a = 0; a < NetworkSession.RemoteGamers.Count; a++)
                    {
                        NetworkGamer gamer = NetworkSession.RemoteGamers[a];

                        PacketWriter.Write((byte)World.PacketTypes.SolderHealthScore);
                        // Life travels as a byte and score as a signed byte, which limits the
                        // score to -128 to 127 on the wire.
                        PacketWriter.Write((byte)GlobalShare.LocalPlayer.Soldier.Life);
                        PacketWriter.Write((sbyte)GlobalShare.LocalPlayer.Soldier.Score);

                        GlobalShare.LocalPlayer.Soldier.WeaponManager.WritePacket(PacketWriter);
                        NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.InOrder, gamer);
                    }
                }
            }
        }
        /// <summary>
        /// Reads a SolderHealthScore packet: for a known active soldier the values are applied,
        /// otherwise the same fields are read and discarded.
        /// </summary>
        private void UpdateSoldierHealthScoreData(NetworkGamer sender, GameTime gameTime)
        {
            if (sender != null)
            {
                PlayerData data = sender.Tag as PlayerData;

                if (data != null &&
                    data.Soldier != null &&
                    data.Soldier.Active)
                {
                    data.Soldier.Life = PacketReader.ReadByte();
                    data.Soldier.Score = PacketReader.ReadSByte();
                    data.Soldier.WeaponManager.ReadPacket(PacketReader);
                }
                else
                {
                    //Skip input
                    PacketReader.ReadByte(); 
                    // These discarded reads must consume the same fields the live branch takes, so
                    // they have to change whenever WeaponManager.ReadPacket changes what it reads.
                    PacketReader.ReadSByte();
                    PacketReader.ReadByte();
                    PacketReader.ReadBoolean(); 
                    PacketReader.ReadUInt16(); 
                    PacketReader.ReadUInt16(); 
                }
            }
        }
        /// <summary>
        /// Sends state, predicted position and aim to each remote gamer in turn; a separate packet
        /// per gamer is needed because the prediction depends on that gamer's latency.
        /// </summary>
        private void SendLocalSoldierData(GameTime gameTime)
        {
            if (NetworkSession != null
                && NetworkSession.LocalGamers.Count > 0)
            {
                if (GlobalShare.LocalPlayer != null &&
                    GlobalShare.LocalPlayer.Soldier != null &&
                    GlobalShare.LocalPlayer.Soldier.StateMachine != null)
                {
					for (int a = 0; a < NetworkSession.RemoteGamers.Count; a++)
					{
						NetworkGamer gamer = NetworkSession.RemoteGamers[a];

						PacketWriter.Write((byte)World.PacketTypes.SoldierData);
                        PacketWriter.Write((byte)GlobalShare.LocalPlayer.Soldier.StateMachine.CurrentState.State);

                        // Half the round trip stands for the one-way delay: with a 120 ms round
                        // trip the position is predicted 0.06 seconds ahead.
                        float secondsAhead = (float)gamer.RoundtripTime.TotalSeconds / 2.0f;
																		
						Vector2 predict = Vector2.Zero;
				
						predict = GlobalShare.LocalPlayer.Soldier.PredictPosition(
							GlobalShare.LocalPlayer.Soldier.StateMachine.CurrentState,
							GlobalShare.LocalPlayer.Soldier.Position,
							secondsAhead, (float)gameTime.ElapsedGameTime.TotalSeconds);
                        // Half-precision packing loses resolution as coordinates grow: between
                        // 2048 and 4096 the step is 2 units.
                        HalfVector2 Position = new HalfVector2(GlobalShare.LocalPlayer.Soldier.Position + predict);

                        PacketWriter.Write(Position.PackedValue);

						float rads = Discord.Utility.Vector2ToRadians(GlobalShare.LocalPlayer.Soldier.AimVector);
						// Aim angle quantized to 256 steps per full turn: π/2 radians becomes 64,
						// and UpdateSoldierData turns 64 back into π/2. One step is about 0.0245
						// radians.
						PacketWriter.Write((byte)((rads * 256f) / 6.2831855f));

						NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.InOrder, gamer);
					}
                }
            }
        }

		/// <summary>
		/// Broadcasts the local soldier's death together with the slot index of the soldier that
		/// last damaged it.
		/// </summary>
		private void SendLocalSoldierDeath()
		{
			if (NetworkSession != null
				&& NetworkSession.LocalGamers.Count > 0)
			{
                LocalNetworkGamer currentGamer = NetworkSession.LocalGamers[0];
				PlayerData data = currentGamer.Tag as PlayerData;
                if (data != null && data.Soldier != null)
				{
					PacketWriter.Write((byte)World.PacketTypes.SoldierDeath);

                    //Write ID
					int index = -1;
                    Soldier lastdamagedBy = data.Soldier.LastDamagedBy;
					if (lastdamagedBy != null)
					{
						for (int a = 0; a < NetworkSession.AllGamers.Count; a++)
						{
							PlayerData dat = NetworkSession.AllGamers[a].Tag as PlayerData;
							if (dat != null && dat.Soldier != null)
							{
								if (dat.Soldier == lastdamagedBy)
								{
									index = a;
									break;
								}
							}
						}
					}
					// When no gamer's soldier matches, index stays -1 and is sent as 255;
					// KillSoldier treats any index outside AllGamers as no player and falls back
					// to an AI attacker.
					PacketWriter.Write((byte)index);

                    currentGamer.SendData(PacketWriter, SendDataOptions.ReliableInOrder);
				}
			}
		}

        #region File Loaders
        /// <summary>
        /// Copies input to output in 4096-byte chunks until Read returns 0 or less. Example: a
        /// 10000-byte stream is copied as 4096, 4096 and 1808 bytes. Neither stream is closed or
        /// rewound.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            const int bufferSize = 4096;
            byte[] buffer = new byte[bufferSize];

            while (true)
            {
                int bytesRead = input.Read(buffer, 0, buffer.Length);
                if (bytesRead <= 0)
                    return;

                output.Write(buffer, 0, bytesRead);
            }
		}
		#endregion

        /// <summary>
        /// Assigns every gamer to Red or Green at random, evens out the sides by moving random
        /// gamers across, then broadcasts a TeamData packet with each gamer's Id and team.
        /// </summary>
        public void SendPlayerTeams()
        {
            //Split Teams half way
            redTeam.Clear();
            greenTeam.Clear();
            for (int a = 0; a < NetworkSession.AllGamers.Count; a++)
            {
                NetworkGamer gamer = NetworkSession.AllGamers[a];
                PlayerData data = gamer.Tag as PlayerData;

                // RandomBetween(0, 1000) above 500 puts the gamer on Green, otherwise Red.
                int rand = Discord.Utility.RandomBetween(0,1000);
                if (rand > 500 )
                {
                    greenTeam.Add(gamer);
                    data.Team = Team.Green;
                    
                }
                else
                {
                    redTeam.Add(gamer);
                    data.Team = Team.Red;                   
                }                          
            }
            // When Red is no larger than Green, random Green gamers move to Red while Green is
            // larger. Example with 5 gamers split 1 Red and 4 Green: 2/3, then 3/2, then stop.
            if (redTeam.Count - 1 < greenTeam.Count)
            {
				while ((greenTeam.Count - 1 >= redTeam.Count) && greenTeam.Count > 0)
                {
					int Index = Discord.Utility.RandomBetween(0, greenTeam.Count);
					NetworkGamer greenGamer = greenTeam[Index];
					PlayerData greenGamerData = greenGamer.Tag as PlayerData;

					greenGamerData.Team = Team.Red;

					redTeam.Add(greenGamer);
					greenTeam.RemoveAt(Index);
                }
            }
            else
            {
                int noTeamIndex = 0;
                while ((redTeam.Count - 1 >= greenTeam.Count) && noTeamIndex < redTeam.Count)
                {
                    NetworkGamer noTeamGamer = redTeam[noTeamIndex];
                    PlayerData noTeamData = noTeamGamer.Tag as PlayerData;

                    if (noTeamData.Team == Team.None)
                    {
                        redTeam.RemoveAt(noTeamIndex);
                        noTeamData.Team = Team.Green;
                        greenTeam.Add(noTeamGamer);
                    }
                    else
                    {
                        noTeamIndex++;
                    }
                }

				// When Red is larger, random Red gamers move to Green while Red is larger. Example
				// with 4 Red and 1 Green: 3/2, then 2/3, then stop; with an odd count the extra
				// gamer can end up on either side.
				while ((redTeam.Count - 1 >= greenTeam.Count) && redTeam.Count > 0)
                {
					int Index = Discord.Utility.RandomBetween(0, redTeam.Count);
					NetworkGamer redGamer = redTeam[Index];
					PlayerData redGamerData = redGamer.Tag as PlayerData;

					redGamerData.Team = Team.Green;

					greenTeam.Add(redGamer);
					redTeam.RemoveAt(Index);
                }
            }
           
            redTeam.Clear();
            greenTeam.Clear();

			// Gamers without PlayerData are left out; the TeamData handler reads Id and team pairs
			// until the packet ends.
			PacketWriter.Write((byte)World.PacketTypes.TeamData);

            for (int a = 0; a < NetworkSession.AllGamers.Count; a++)
			{
				NetworkGamer gamer = NetworkSession.AllGamers[a];
				PlayerData data= gamer.Tag as PlayerData;
				if (data != null)
				{
					PacketWriter.Write(gamer.Id);
					PacketWriter.Write((byte)data.Team);
				}
			}

			NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder);
        }

        /// <summary>
        /// Returns true whenever the session has more than two gamers; team sizes are not
        /// inspected.
        /// </summary>
        public bool AreTeamsBalanced()
        {
			return NetworkSession.AllGamers.Count > 2;
        }
        /// <summary>
        /// Drains every packet waiting for the first local gamer, one per ReceiveData call, and
        /// dispatches on the leading type byte. Soldier data, health, input, spawn, death, flag and
        /// pack packets are ignored until initialized is set; the other types are handled at any
        /// time.
        /// </summary>
        void ProcessPackets(GameTime gameTime)
        {
			NetworkGamer sender = null;
            while (NetworkSession != null 
                && NetworkSession.LocalGamers.Count > 0 
                && NetworkSession.LocalGamers[0].IsDataAvailable)
            {
                NetworkSession.LocalGamers[0].ReceiveData(PacketReader, out sender);

                // An empty packet is skipped without reading.
                if (PacketReader.Length > 0)
                {
                    World.PacketTypes type = (World.PacketTypes)PacketReader.ReadByte();

					switch (type)
                    {
						case World.PacketTypes.PlayerData:
							{
								// A PlayerData packet updates the sender's data, then refreshes
								// voice routing in team modes and asks the score screen to
								// refresh.
								PlayerData data = UpdatePlayerData(sender);
								if (this.GameType == GameType.TeamDeathmatch || this.GameType == GameType.CaptureTheFlag)
								{
									if (data.Team == GlobalShare.LocalPlayer.Team)
										NetworkSession.LocalGamers[0].EnableSendVoice(sender, true);
									else
									{
										NetworkSession.LocalGamers[0].EnableSendVoice(sender, false);
									}
								}
                                if (ScoreScreen != null)
                                {
                                    ScoreScreen.ScheduleRefresh();
                                }
							}
							break;

						case World.PacketTypes.WorldSetup:
							{
								// Loading starts once: nothing in this class clears loading
								// afterwards, so a repeated setup packet is ignored. Flags from a
								// previous match are reset, then Initialize and
								// InitializedFinished run synchronously on this thread.
								if (!Initialized && !loading)
								{
									loadingScreen = LoadingScreen.Load(GlobalShare.ScreenManager, MapName, true);
									gameWon = false;
									winnerIndex = -1;
									gameExited = false;
									loading = true;
									System.GC.Collect();
									Initialize();

									InitializedFinished(null, null);

								}
							}
							break;

						case World.PacketTypes.TeamData:
							{
								int read = 0;
								// Each record is a gamer Id byte and a team byte; reading stops
								// after AllGamers.Count + 1 records or at the end of the packet,
								// and an Id not in the session is read and ignored.
								while (read <= NetworkSession.AllGamers.Count && PacketReader.Position < PacketReader.Length)
								{
									byte id = PacketReader.ReadByte();
									Team teamx = (Team)PacketReader.ReadByte();
									for (int a = 0; a < NetworkSession.AllGamers.Count; a++)
									{
										NetworkGamer gamer = NetworkSession.AllGamers[a];
										if (gamer.Id == id)
										{
											PlayerData data = gamer.Tag as PlayerData;
											data.Team = teamx;
										}
									}
									read++;
								}
							}
							break;

						case World.PacketTypes.WorldSetupInProgress:
							{
								if (!Initialized && !loading)
								{

                                    // Same as WorldSetup, but marks the game as already in
                                    // progress, which makes InitializedFinished request world
                                    // data.
                                    loadingScreen = LoadingScreen.Load(GlobalShare.ScreenManager, MapName, true); GameInProgress = true;
									gameWon = false;
									winnerIndex = -1;
									gameExited = false;
									loading = true;
									System.GC.Collect();
									Initialize();

									InitializedFinished(null, null);

								}
							}
							break;
						case World.PacketTypes.GetWorldData:
							{
								SendWorldData(sender);
							}
							break;
						case World.PacketTypes.SuddenDeath:
							SuddenDeath = true;
							break;
						case World.PacketTypes.SoldierData:
							{
								if (!initialized)
									break;
								// State packets without a known sender are dropped.
								if (sender != null)
								{
									UpdateSoldierData(sender, gameTime);
								}
							}
							break;
						case World.PacketTypes.RequestParty:
							{
							}
							break;
						case World.PacketTypes.SetParty:
							{

                                if (sender != null)
                                {
									// Gamer Id and party number, one byte each; the first gamer
									// with that Id is updated.
									int gamer = PacketReader.ReadByte();
									int party = PacketReader.ReadByte();
									
									for (int a = 0; a < NetworkSession.AllGamers.Count; a++)
									{
										NetworkGamer gamerx = NetworkSession.AllGamers[a];
                                        if (gamerx.Id == gamer)
                                        {
                                            PlayerData data2 = gamerx.Tag as PlayerData;
											data2.MyParty = party;
											break;
                                        }
                                    }
                                }
							}
							break;
						case World.PacketTypes.SolderHealthScore:
							{                         
								if (!initialized)
									break;
								if (sender != null)
								{
									// Packets from local gamers are not applied to their own
									// soldiers.
									if (!sender.IsLocal)
									{
										UpdateSoldierHealthScoreData(sender, gameTime);
									}
								}
							}
							break;
						case World.PacketTypes.SoldierInput:
							{
								if (!initialized)
									break;

                                if (sender != null)
								{
									if (!sender.IsLocal)
									{
										PlayerData data = sender.Tag as PlayerData;
										if (data != null)
										{
											if (data.Soldier != null)
											{
												if (data.Soldier.Active)
												{
													// The input is applied only to an active soldier;
													// for an inactive one the packet is left unread.
													data.Soldier.Input = new SoldierInput(PacketReader);
													if (data.Soldier.Input.IsSniperMode)
													{
														uint packedSight = PacketReader.ReadUInt32();
														HalfVector2 hv = new HalfVector2();
														hv.PackedValue = packedSight;
														Vector2 sightPos = hv.ToVector2();
														data.Soldier.CrossHairPositionWorld = sightPos;
													}
												}
                                            }
                                            
										}
									}
								}
							}
							break;
						case World.PacketTypes.SpawnRequest:
							{
								if (!initialized)
									break;
								SendSpawnMessage();
							}
							break;
						case World.PacketTypes.Spawn:
							{
								if (!initialized)
									break;
								SpawnSoldier();
							}
							break;

						case World.PacketTypes.SpawnData:
							{
								if (!initialized)
									break;
								SendFirstSpawnData(sender);
							}
							break;

						case World.PacketTypes.SpawnPositon:
							{
								if (!initialized)
									break;
								SpawnSoldierPosition();
							}
							break;

						// Marks the sender ready; the waiting phase in UpdateWorldStates ends once
						// every gamer is ready.
						case PacketTypes.ReadyToSpawn:
							{
								PlayerData data = sender.Tag as PlayerData;
								if (data != null)
								{
									data.ReadyToSpawn = true;
								}

							}
							break;
						case World.PacketTypes.SoldierDeath:
							{
								if (!initialized)
									break;
								KillSoldier(sender);
							}
							break;
						case World.PacketTypes.Flag:
							{
								if (!initialized)
									break;

								// The first byte selects which flag reads the rest of the packet;
								// a team byte other than Red or Green leaves it unread.
								Team flagTeam = (Team)PacketReader.ReadByte();

								if (flagTeam == Team.Red)
									FlagRed.ReadFlagData(PacketReader);
								else if (flagTeam == Team.Green)
									FlagGreen.ReadFlagData(PacketReader);
							}
							break;
						case World.PacketTypes.Pack:
							{
								if (!initialized)
									break;

								PlayerData data = sender.Tag as PlayerData;
								Soldier sol = data.Soldier;

								// An index inside AllGamers names the soldier that receives the
								// sender's pack reward; any larger index, such as 255, removes the
								// pack instead.
								int index = PacketReader.ReadByte();
								if (index < NetworkSession.AllGamers.Count)
								{
									PlayerData playerData = NetworkSession.AllGamers[index].Tag as PlayerData;
									Soldier recipitent = playerData.Soldier;
									sol.Pack.GiveReward(recipitent);
								}
								else
								{
									sol.Pack.Kill();
								}
							}
							break;
						case World.PacketTypes.GameWon:
							{
								// Ends the match locally: packs are disabled, end results shown,
								// ambience and music stopped after the match-over cue, winners
								// flagged and match statistics recorded; the host also ends the
								// session game.
								gameWon = true;
								ScoreScreen.ShowEndResults();
								for (int a = 0; a < NetworkSession.AllGamers.Count; a++)
									(NetworkSession.AllGamers[a].Tag as PlayerData).Soldier.Pack.Enabled = false;

								winnerIndex = PacketReader.ReadInt32();

								if (winnerIndex == -1)
									winnerIndex = 0;

                                GlobalShare.AudioEngine.PlayCue(SoundEffects.HUD_Match_Over);
                                KillSound();

                                if (this.GameType == GameType.TeamDeathmatch || this.GameType == GameType.CaptureTheFlag)
                                {
                                    // In team modes the index carries a Team value; every gamer
                                    // and bot on that team is marked a winner.
                                    Team winTeam = (Team)(byte)winnerIndex;

                                    for (int i = 0; i < NetworkSession.AllGamers.Count; i++)
                                    {
                                        PlayerData dataSoldier = NetworkSession.AllGamers[i].Tag as PlayerData;
                                        if (dataSoldier != null && dataSoldier.Soldier != null)
                                        {
                                            if (dataSoldier.Team == winTeam)
                                                dataSoldier.Soldier.IsWinner = true;
                                        }                                        
                                    }

                                    for (int a = 0; a < AImanager.AiUnits.Count; a++)
                                    {
                                        if (AImanager.AiUnits[a].PlayerData.Team == winTeam)
                                            AImanager.AiUnits[a].IsWinner = true;
                                    }

									// Win or loss is counted in team modes only for a
									// single-player world with more than one soldier, or a
									// multiplayer world that is public or has more than one gamer.
									// A win also grants 200 XP.
									if ((WorldType == WorldType.SinglePlayer && AImanager.Soldiers.Count > 1) || (WorldType != WorldType.SinglePlayer && (IsPrivate == false || NetworkSession.AllGamers.Count > 1)))
									{
										if (GlobalShare.LocalPlayer.Team == winTeam)
										{                                            
	                                        GlobalShare.LocalPlayer.MatchStats.MatchesWon++;
	                                        GlobalShare.world.XpTracker.AddXP(XPType.MatchWin, 200, GlobalShare.LocalPlayer.Soldier.Position);
	                                    }
	                                    else
	                                        GlobalShare.LocalPlayer.MatchStats.MatchesLost++;
									}
                                }
                                else
                                {
                                    // In Deathmatch a bool follows: true means winnerIndex refers
                                    // to AImanager.AiUnits, false to AllGamers. The local player
                                    // records a loss unless its own soldier is the winner.
                                    WinnerWasBot = PacketReader.ReadBoolean();

                                     
                                    bool countedWin = false;
                                    if (!WinnerWasBot)
                                    {
                                        PlayerData data = winnerIndex >= 0 && winnerIndex < NetworkSession.AllGamers.Count && NetworkSession.AllGamers[winnerIndex] != null ? NetworkSession.AllGamers[winnerIndex].Tag as PlayerData : null;
                                        if (data != null && data.Soldier != null)
                                        {
                                            data.Soldier.IsWinner = true;
                                            if (data.Soldier.IsLocal)
                                            {
                                                GlobalShare.LocalPlayer.MatchStats.MatchesWon++;
                                                GlobalShare.world.XpTracker.AddXP(XPType.MatchWin, 200, GlobalShare.LocalPlayer.Soldier.Position);

                                                countedWin = true;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        if (winnerIndex >= 0 && winnerIndex < AImanager.AiUnits.Count)
                                            AImanager.AiUnits[winnerIndex].IsWinner = true;
                                    }
                                    if (!countedWin)
                                        GlobalShare.LocalPlayer.MatchStats.MatchesLost++;
                                }

                                // Match stats are copied into the player's stored stats for this
                                // session type, and sniper mode is turned off.
                                GlobalShare.LocalPlayer.CloneMatchToStats(NetworkSession.SessionType, IsPrivate, false);

                                if (GlobalShare.LocalPlayer.Soldier.IsSniping)
                                    GlobalShare.LocalPlayer.Soldier.IsSniping = false;

								// Only the host ends the game, and only while the session is still
								// in the Playing state.
								if (NetworkSession.IsHost && NetworkSession.SessionState == NetworkSessionState.Playing)
								{
                                    NetworkSession.EndGame();
								}
							}
							break;
						case World.PacketTypes.PlayerStats:
							{
								// Replies to the sender with this player's serialized stats.
								GlobalShare.LocalPlayer.SerializeStats(NetworkSession, IsPrivate, PacketWriter);
								NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder, sender);
							}
							break;
						case World.PacketTypes.GetPlayerStats:
							{
								PlayerData data = sender.Tag as PlayerData;
								if (data != null)
                                {
                                    data.DeserializeStats(NetworkSession, IsPrivate, PacketReader);
                                }
                                // The lobby is marked completed after the sender's stats have been
                                // read, or right away when the sender has no PlayerData.
                                lobbyScreen.IsCompleted = true;
							}
							break;

						case PacketTypes.WorldTimeRequest:
							{
								// The clock travels as a half-precision float, which loses
								// resolution as time grows: between 512 and 1024 seconds it moves
								// in steps of 0.5 seconds.
								PacketWriter.Write((byte)PacketTypes.WorldTime);
								HalfSingle time = new HalfSingle(TotalElapsedTime);
								PacketWriter.Write(time.PackedValue);
								NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder, sender);
							}
							break;
						case World.PacketTypes.WorldTime:
							HalfSingle t = new HalfSingle();
							t.PackedValue = PacketReader.ReadUInt16();
							TotalElapsedTime = t.ToSingle();
							break;
						case World.PacketTypes.WorldData:
							{
								// Only a late joiner applies world data. The field order mirrors
								// SendWorldData: own team, flag states in capture the flag, the
								// two team scores each stored minus 100 in team modes, then
								// per-gamer records.
								if (GameInProgress)
								{
									GlobalShare.LocalPlayer.Team = (Team)PacketReader.ReadByte();


									if (this.GameType == GameType.CaptureTheFlag)
									{
										FlagRed.ReadFlagDataInProgress(PacketReader);
										FlagGreen.ReadFlagDataInProgress(PacketReader);
									}
									if (this.GameType == GameType.TeamDeathmatch || this.GameType == GameType.CaptureTheFlag)
									{
										RulesEngine.GreenScore = PacketReader.ReadByte() - 100;
										RulesEngine.RedScore = PacketReader.ReadByte() - 100;
									}


									for (int a = 0; a < NetworkSession.AllGamers.Count; a++)
									{
										NetworkGamer gamer = null;

										// Records are read until the packet ends or one has been
										// processed per session gamer.
										if (PacketReader.BaseStream.Position < PacketReader.BaseStream.Length)
										{
											byte id = PacketReader.ReadByte();
											for (int g = 0; g < NetworkSession.AllGamers.Count; g++)
											{
												if (NetworkSession.AllGamers[g].Id == id)
													gamer = NetworkSession.AllGamers[g];
											}
											if (gamer != null && !gamer.IsLocal)
											{
												PlayerData data = gamer.Tag as PlayerData;
												int score = PacketReader.ReadByte();
												data.Soldier.Score = score - 100;
												data.Soldier.Deaths = PacketReader.ReadByte();
												data.Team = (Team)PacketReader.ReadByte();
												data.MyParty = PacketReader.ReadByte();
											}
										}
										else
											break;
									}

                                    ScoreScreen.ScheduleRefresh();

								    // The late joiner then broadcasts its own PlayerData and a
								    // GetWorldData request.
								    PlayerData localPlayerData = NetworkSession.LocalGamers[0].Tag as PlayerData;
								    if (localPlayerData != null)
								    {
                                        PacketWriter.Write((byte)PacketTypes.PlayerData);
                                        localPlayerData.Serialize(PacketWriter);
                                        NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder);
								    }

									PacketWriter.Write((byte)World.PacketTypes.GetWorldData);
									NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder);


								}
							}
							break;
						case World.PacketTypes.Rank:
							{
								PlayerData data = sender.Tag as PlayerData;
								if (data != null)
								{
									data.Rank = PacketReader.ReadByte();
								}
							}
							break;

						case World.PacketTypes.SwithTeam:
							{
								// Gamer Id and new team. For the matching gamer the team is set
								// even before initialization; after it the score screen refreshes,
								// the soldier is killed with the second argument true, and a local
								// gamer gets a side-switch alert.
								byte gamerID = PacketReader.ReadByte();
								Team gamerTeam = (Team)PacketReader.ReadByte();

								for (int a = 0; a < NetworkSession.AllGamers.Count; a++)
								{
									NetworkGamer gg = NetworkSession.AllGamers[a];
									if (gg.Id == gamerID)
									{
										PlayerData dataX = gg.Tag as PlayerData;
										dataX.Team = gamerTeam;

                                        if (!initialized)
                                            break;

                                        ScoreScreen.ScheduleRefresh();

                                        if (dataX.Soldier != null)
											dataX.Soldier.Die(dataX.Soldier.LastDamagedBy,true);

										if (gg.IsLocal)										
											GlobalShare.HUD.AlertSystem.AddGenericAlert("Switching Sides");

										break;
									}
								}
							}
							break;
                    }

                }
            }

        }      
		/// <summary>
		/// When one team has more members, one random member moves to the other team, the change is
		/// broadcast as a SwithTeam packet and a Spawn message for the moved gamer follows. At most
		/// one gamer moves per call, and sessions with fewer than two gamers are left alone.
		/// </summary>
		public void BalanceTeams()
		{
			redTeam.Clear();
			greenTeam.Clear();
            if (NetworkSession.AllGamers.Count < 2)
                return;

			for (int a = 0; a < NetworkSession.AllGamers.Count; a++)
			{
				NetworkGamer gamer = NetworkSession.AllGamers[a];
				PlayerData data = gamer.Tag as PlayerData;

				if (data.Team == Team.Red)
				{
					redTeam.Add(gamer);
					
				}
				else if (data.Team == Team.Green)
				{
					greenTeam.Add(gamer);

				}
			}

			// Example: 3 Red and 2 Green moves one Red gamer to Green, giving 2 Red and 3 Green.
			if (redTeam.Count - 1 >= greenTeam.Count)
			{
                int world = Discord.Utility.RandomBetween(0,redTeam.Count);
                PacketWriter.Write((byte)World.PacketTypes.SwithTeam);
				NetworkGamer altGamer = redTeam[world];
				PlayerData altGamerdata = altGamer.Tag as PlayerData;
				if (altGamerdata != null)
				{
					altGamerdata.Team = Team.Green;
					
					PacketWriter.Write(altGamer.Id);
					PacketWriter.Write((byte)altGamerdata.Team);
				}
				else
				{
					return;
				}

				NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder);

				this.SendSpawnMessage(altGamerdata);
			}
			else if (greenTeam.Count - 1 >= redTeam.Count)
			{
                int world = Discord.Utility.RandomBetween(0, greenTeam.Count);
				PacketWriter.Write((byte)World.PacketTypes.SwithTeam);
				NetworkGamer altGamer = greenTeam[world];				
				PlayerData altGamerdata = altGamer.Tag as PlayerData;
				if(altGamerdata != null)
				{
					altGamerdata.Team = Team.Red;

					PacketWriter.Write(altGamer.Id);
					PacketWriter.Write((byte)altGamerdata.Team);					
				}
				else
				{
					return;
				}

				NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder);

				this.SendSpawnMessage(altGamerdata);
			}
			redTeam.Clear();
			greenTeam.Clear();
		}
		/// <summary>
		/// Picks the spawn point whose nearest soldier, among all gamers' soldiers and all AI
		/// soldiers, is farthest away. Example: nearest-soldier distances of 10, 40 and 25 choose
		/// index 1. With no soldiers at all the first spawn wins, and ties keep the earlier index.
		/// </summary>
		public int GetSpawn()
		{
			
			int bestSpawn = 0;
			float bestSpawnDistance = 0;
			for (int a = 0; a < SpawnPoints.Count; a++)
			{
				float closestDistance = float.MaxValue;
				for (int b = 0; b < NetworkSession.AllGamers.Count; b++)
				{
					PlayerData soldierData = NetworkSession.AllGamers[b].Tag as PlayerData;

					float dist = Vector2.Distance(SpawnPoints[a].Position, soldierData.Soldier.Position);
					if (dist < closestDistance)
					{
						closestDistance = dist;
					}
				}
				for (int b = 0; b < AImanager.Soldiers.Count; b++)
				{
					Soldier soldier = AImanager.Soldiers[b];

					float dist = Vector2.Distance(SpawnPoints[a].Position, soldier.Position);
					if (dist < closestDistance)
					{
						closestDistance = dist;
					}
				}
				     
				if (closestDistance > bestSpawnDistance)
				{
					
					bestSpawnDistance = closestDistance;
					bestSpawn = a;
				}
			}
			return bestSpawn;
		}
		/// <summary>
		/// Spawn for a given player, used after a team switch: broadcasts a Spawn packet with the
		/// player's index and current class in one byte and a random spawn index from that player's
		/// team list.
		/// </summary>
		void SendSpawnMessage(PlayerData data)
		{
			if (data != null)
			{
				if (data.Soldier != null)
				{
					int index = GetPlayerIndex(data);
					int bFiled = 0;

					PacketWriter.Write((byte)World.PacketTypes.Spawn);
					Discord.Utility.AddToBitfield(ref bFiled, 4, index);
					Discord.Utility.AddToBitfield(ref bFiled, 4, (int)data.Soldier.Type);
					PacketWriter.Write((byte)bFiled);

					int count = 0;
                    if (data.Team == Team.Green)
                    {
                        count = GreenTeamSpawnIndexs.Count;
						// With one spawn that entry is used; with more, an entry chosen by
						// RandomBetween(0, Count - 1) is taken. The index travels as a byte, so it
						// must be below 256.
						int spawn = count > 1 ? GreenTeamSpawnIndexs[Discord.Utility.RandomBetween(0, GreenTeamSpawnIndexs.Count - 1)] : GreenTeamSpawnIndexs[0];
                        PacketWriter.Write((byte)spawn);
                    }
                    else
                    {
                        count = RedTeamSpawnIndexs.Count;
						int spawn = count > 1 ? RedTeamSpawnIndexs[Discord.Utility.RandomBetween(0, RedTeamSpawnIndexs.Count - 1)] : RedTeamSpawnIndexs[0];
                        PacketWriter.Write((byte)spawn);
                    }
					NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder);
				}
			}
		}
		/// <summary>
		/// Host handler for a SpawnRequest: reads the packed player index and class, drops an
		/// out-of-range index, and broadcasts a Spawn packet with the same byte, a spawn index and,
		/// in Deathmatch, the team flag.
		/// </summary>
		void SendSpawnMessage()
		{
			// The first 4-bit value read is kept as data and the second as the player index, while
			// the requester added its index first and its class second; SpawnSoldier reads the
			// rebroadcast byte the same way and uses the first value as the class.
			int b = PacketReader.ReadByte();
			int data = (byte)Discord.Utility.ReadIntFromBitfield(ref b, 4);

			int index = Discord.Utility.ReadIntFromBitfield(ref b, 4);

			if (index < 0 || index >= NetworkSession.AllGamers.Count)
				return;

			PacketWriter.Write((byte)World.PacketTypes.Spawn);
			// The byte is rebuilt by adding index and then class, the same order the requester
			// used.
			Discord.Utility.AddToBitfield(ref b, 4, index);
			Discord.Utility.AddToBitfield(ref b, 4, data);

			PacketWriter.Write((byte)b);

			// The requester's team bool is read in every mode because it is the next field in the
			// packet, although only Deathmatch uses it.
			bool redTeam = PacketReader.ReadBoolean();

            // Deathmatch picks the spawn farthest from everyone with GetSpawn and echoes the team
            // flag so peers set the team; team modes pick a random spawn from the player's team
            // list and send no team.
            if (this.GameType == GameType.Deathmatch)
            {
                PacketWriter.Write((byte)GetSpawn());

                PlayerData gameData = NetworkSession.AllGamers[index].Tag as PlayerData;

                if (redTeam)
                    gameData.Team = Team.Red;
                else
                    gameData.Team = Team.Green;

                PacketWriter.Write(redTeam);
            }
            else
            {
                PlayerData gameData = NetworkSession.AllGamers[index].Tag as PlayerData;
                int count = 0;
                if (gameData.Team == Team.Green)
                {
                    count = GreenTeamSpawnIndexs.Count;
                    int spawn = count > 1 ? GreenTeamSpawnIndexs[Discord.Utility.RandomBetween(0,GreenTeamSpawnIndexs.Count - 1)] : GreenTeamSpawnIndexs[0];
                    PacketWriter.Write((byte)spawn);
                }
                else
                {
                    count = RedTeamSpawnIndexs.Count;
					int spawn = count > 1 ? RedTeamSpawnIndexs[Discord.Utility.RandomBetween(0, RedTeamSpawnIndexs.Count - 1)] : RedTeamSpawnIndexs[0];
                    PacketWriter.Write((byte)spawn);
                }
            }


            NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder);
		}
		/// <summary>
		/// Answers a SpawnData packet by telling the asking gamer where the live local soldier is:
		/// index and class in one byte, the packed position and, in Deathmatch, the team flag. A
		/// dead local soldier answers with ReadyToSpawn instead.
		/// </summary>
		void SendFirstSpawnData(NetworkGamer gamer)
		{
			if (GlobalShare.LocalPlayer.Soldier.Life > 0)
			{
				int bfield = 0;

				int dataX = ClassSelection.SelectedIndex;
				bool teamRed = GlobalShare.LocalPlayer.Team == Team.Red;

				int index = GetPlayerIndex(GlobalShare.LocalPlayer);
				PacketWriter.Write((byte)World.PacketTypes.SpawnData);
				Discord.Utility.AddToBitfield(ref bfield, 4, index);
				Discord.Utility.AddToBitfield(ref bfield, 4, dataX);
				PacketWriter.Write((byte)bfield);

				HalfVector2 h2 = new HalfVector2(GlobalShare.LocalPlayer.Soldier.Position);
				PacketWriter.Write(h2.PackedValue);

				if (this.GameType == GameType.Deathmatch)
				{
					PlayerData gameData = NetworkSession.AllGamers[index].Tag as PlayerData;

					if (teamRed)
						gameData.Team = Team.Red;
					else
						gameData.Team = Team.Green;

					PacketWriter.Write(teamRed);
				}

				NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder, gamer);
			}
			else
			{
				PacketWriter.Write((byte)World.PacketTypes.ReadyToSpawn);
				NetworkSession.LocalGamers[0].SendData(PacketWriter, SendDataOptions.ReliableInOrder, gamer);
			}			
		}
		/// <summary>
		/// Applies a SpawnPositon packet: marks the gamer ready, sets its position copies to the
		/// received point, initializes the soldier there with the sent class, and points the camera
		/// at it for a local gamer.
		/// </summary>
		void SpawnSoldierPosition()
		{
			int bfield = PacketReader.ReadByte();

			// The class is read before the index, the reverse of the order SendFirstSpawnData
			// added them.
			int type = Discord.Utility.ReadIntFromBitfield(ref bfield, 4);
			int index = Discord.Utility.ReadIntFromBitfield(ref bfield, 4);

			if(index < NetworkSession.AllGamers.Count)
			{
				NetworkGamer gamer = NetworkSession.AllGamers[index];
				PlayerData data = gamer.Tag as PlayerData;

				if(data != null && data.Soldier != null)
				{
					data.ReadyToSpawn = true;

					uint pos = PacketReader.ReadUInt32();
					HalfVector2 h2 = new HalfVector2();
					h2.PackedValue = pos;

					if (this.GameType == GameType.Deathmatch)
					{
						bool teamRed = PacketReader.ReadBoolean();
						if (teamRed)
							data.Team = Team.Red;
						else
							data.Team = Team.Green;
					}

                    // All three position copies are set so display, simulation and actual position
                    // agree at the spawn point.
                    data.displayState.Position = h2.ToVector2();
                    data.simulationState.Position = h2.ToVector2();
                    data.ActualPosition = h2.ToVector2();

					data.Soldier.Initialize((SoldierType)type, h2.ToVector2());
					data.Soldier.IsInvincible = false;
					data.Soldier.HasSpawnedIntial = true;
					if (gamer.IsLocal)
						Camera.TrackingPoly = data.Soldier.CameraPosition;
				}
			}
		}
        /// <summary>
        /// Applies a Spawn packet: unpacks class and player index, reads the spawn index and, in
        /// Deathmatch, the team flag, then places and initializes that player's soldier at the
        /// spawn point. Any exception while handling it makes the lobby exit with that exception.
        /// </summary>
        void SpawnSoldier()
        {
			try
			{
				int b = PacketReader.ReadByte();
				int data = (byte)Discord.Utility.ReadIntFromBitfield(ref b, 4);

				int index = Discord.Utility.ReadIntFromBitfield(ref b, 4);

				if (index < NetworkSession.AllGamers.Count)
				{
					NetworkGamer gamer = NetworkSession.AllGamers[index];
					PlayerData gameData = gamer.Tag as PlayerData;

					if (gameData != null && gameData.Soldier != null)
					{
						int spawn = PacketReader.ReadByte();

						if (this.GameType == GameType.Deathmatch)
						{
							bool teamRed = PacketReader.ReadBoolean();
							if (teamRed)
								gameData.Team = Team.Red;
							else
								gameData.Team = Team.Green;
						}

						// A spawn index outside SpawnPoints leaves the soldier where it was.
						if (spawn < SpawnPoints.Count)
						{
							gameData.displayState.Position = SpawnPoints[spawn].Position;
							gameData.simulationState.Position = SpawnPoints[spawn].Position;
							gameData.ActualPosition = gameData.simulationState.Position;
							gameData.Soldier.Initialize((SoldierType)data, SpawnPoints[spawn].Position);
							gameData.Soldier.HasSpawnedIntial = true;
							if (gamer.IsLocal)
								Camera.TrackingPoly = gameData.Soldier.CameraPosition;
						}
					}
				}
			}
			catch (Exception ex)
			{
				lobbyScreen.ExitLobby(ex);
			}

        }
        /// <summary>
        /// Applies a SoldierDeath packet to the sender's active soldier. An index inside AllGamers
        /// names the killer's soldier; otherwise an AI unit already recorded as last attacker is
        /// kept, and anything else gives a death with no killer.
        /// </summary>
        void KillSoldier(NetworkGamer sender)
        {
            if (sender != null)
            {
                PlayerData data = sender.Tag as PlayerData;

                if (data != null && data.Soldier != null && data.Soldier.Active)
                {
					PlayerData LastPlayerDamagedBy = null;
					Soldier LastSoldierDamagedBy = null;

					int index = PacketReader.ReadByte();
					if(index >= 0 && index < NetworkSession.AllGamers.Count)
					{
						LastPlayerDamagedBy = NetworkSession.AllGamers[index].Tag as PlayerData;

						LastSoldierDamagedBy = LastPlayerDamagedBy != null ? LastPlayerDamagedBy.Soldier : null;
					}
					else if(data.Soldier.LastDamagedBy != null && data.Soldier.LastDamagedBy is AIUnit)
					{
						LastSoldierDamagedBy = data.Soldier.LastDamagedBy;
					}
					data.Soldier.Die(LastSoldierDamagedBy,false);
                }
            }
        }

        /// <summary>
        /// Deserializes the sender's PlayerData from the current packet and returns whatever the
        /// Tag held as PlayerData; returns null without reading when there is no sender or no local
        /// gamer.
        /// </summary>
        PlayerData UpdatePlayerData(NetworkGamer sender)
        {
            if (NetworkSession != null &&
               NetworkSession.LocalGamers.Count > 0 &&
               sender != null)
            {
                PlayerData data = sender.Tag as PlayerData;

                if (data != null)
                    data.Deserialize(PacketReader);

                return data;
            }
            return null;
        }

        /// <summary>
        /// Update the Soldier Network data at each new network data packet.
        /// The position arrives as a half vector and the aim as a single byte angle.
        /// </summary>
        void UpdateSoldierData(NetworkGamer sender, GameTime gameTime)
        {
            if (sender != null)
            {
                PlayerData data = sender.Tag as PlayerData;

                if (data != null &&
                    data.Soldier != null
                    && !sender.IsLocal)
                {

                    // The state byte is read for every remote sender with a soldier; position and
                    // aim follow only when that soldier is active.
                    Soldier_State state = (Soldier_State)PacketReader.ReadByte();

                    if (data.Soldier.Active)
                    {
                        HalfVector2 Position = new HalfVector2();

                        Position.PackedValue = PacketReader.ReadUInt32();

						// The old display state is kept as previousState before the new network
						// position becomes the simulation target.
						data.previousState = data.displayState;

                        data.ActualPosition = Position.ToVector2();
                        data.simulationState.Position = data.ActualPosition;

                        // The remote state machine is forced only on transitions into or out of
                        // Climbing and out of Falling, and the soldier snaps to the received
                        // position in those cases; other states keep being simulated locally.
                        if ((data.Soldier.StateMachine.CurrentState.State == Soldier_State.Falling && state != Soldier_State.Falling) ||
                            (state == Soldier_State.Climbing && data.Soldier.StateMachine.CurrentState.State != Soldier_State.Climbing) ||
                            (state != Soldier_State.Climbing && data.Soldier.StateMachine.CurrentState.State == Soldier_State.Climbing))
                        {
                            data.Soldier.StateMachine.ChangeState(state);
                            data.Soldier.Position = data.ActualPosition;
                        }
                        // CurrentSmoothing is reset to 1.0 on every received update.
                        data.CurrentSmoothing = 1.0f;
						  
					    // Inverse of the aim packing in SendLocalSoldierData: byte 128 gives π
					    // radians.
					    data.simulationState.Aim = Discord.Utility.RadiansToVector2((PacketReader.ReadByte() * 6.2831855f) / 256f);                           
				    }
                }
            }
        }

		/// <summary>
		/// Offsets only the X position of the terrain view by the layer's factor: with camera X
		/// 1000 and value 0.5 the layer is viewed from X 500. Y and zoom follow the camera
		/// unchanged.
		/// </summary>
		private	void SetParalax(float value)
		{
			//change view with paralax by position offset
			float position = Camera.Position.X * value;

			_terrainEffect.View = Matrix.CreateLookAt(new Vector3(position, Camera.Position.Y, -100),
						new Vector3(position, Camera.Position.Y, -1), Vector3.Up)
						* Matrix.CreateScale(Camera.Zoom);
		}
		/// <summary>
		/// Restores the terrain view to the camera and copies it to the prop alpha effect.
		/// </summary>
		private void ResetViewMatrix()
		{
			_terrainEffect.View = Matrix.CreateLookAt(new Vector3(Camera.Position.X, Camera.Position.Y, -100),
				new Vector3(Camera.Position.X, Camera.Position.Y, -1), Vector3.Up) * Matrix.CreateScale(Camera.Zoom);

            PropAlphaEffect.View = _terrainEffect.View;
        }
        /// <summary>
        /// Draws prop layers from the last in the list to the first. Parallax layers shift the
        /// terrain view and set ResetMatrix, which is shared by ref with the other draw calls so
        /// the next non-parallax layer restores the camera view only when needed.
        /// </summary>
        private void DrawPropLayer(List<QuadLayer> Layer, ref bool ResetMatrix, float elapsedTime, DepthStencilState AlphaStencil, DepthStencilState Normal)
        {
			GlobalShare.GraphicsDevice.DepthStencilState = AlphaStencil;
			GlobalShare.GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;

			for (int c = Layer.Count - 1; c > -1; c--)
			{
                if (Layer[c].Parallax)
                {
                    SetParalax(Layer[c].ParalaxValue);
                    ResetMatrix = true;
                }
                else if (ResetMatrix) // do it only if needed
                {
                    ResetMatrix = false;
                    ResetViewMatrix();

                }

                // Alpha-tested layers use the AlphaStencil state and PropAlphaEffect; other layers
                // use Normal and the terrain effect.
                if (Layer[c].AlphaTest)
                {
                    GlobalShare.GraphicsDevice.DepthStencilState = AlphaStencil;
                }
                else
                {
                    GlobalShare.GraphicsDevice.DepthStencilState = Normal;
                }
                if (Layer[c].Addative)
                    GlobalShare.GraphicsDevice.BlendState = BlendState.Additive;
                else
                    GlobalShare.GraphicsDevice.BlendState = BlendState.AlphaBlend;


                for (int a = 0; a < Layer[c].Quads.Count; a++)
                {
                    GlobalShare.GraphicsDevice.SetVertexBuffer(Layer[c].Quads[a].Buffer);

                    if (Layer[c].AlphaTest)
                    {
                        PropAlphaEffect.Texture = Layer[c].Quads[a].Texture;
                        foreach (EffectPass pass in PropAlphaEffect.CurrentTechnique.Passes)
                        {
                            pass.Apply();
                            GlobalShare.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, Layer[c].Quads[a].NumTriangles);
                        }
                    }
                    else
                    {
                        _terrainEffect.Texture = Layer[c].Quads[a].Texture;
                        foreach (EffectPass pass in _terrainEffect.CurrentTechnique.Passes)
                        {
                            pass.Apply();
                            GlobalShare.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, Layer[c].Quads[a].NumTriangles);
                        }
                    }
                }
                //Process Animated Quads Here
                for (int p = 0; p < Layer[c].AnimatedQuads.Count; p++)
                {
                    // Animated quads advance their animation here, once per draw call, and are
                    // drawn from user vertices as two triangles each.
                    Layer[c].AnimatedQuads[p].UpdateAnimation(elapsedTime);

                    //draw animated props here!
                    if (Layer[c].AlphaTest)
                    {
                        PropAlphaEffect.Texture = Layer[c].AnimatedQuads[p].Texture;
                        foreach (EffectPass pass in PropAlphaEffect.CurrentTechnique.Passes)
                        {
                            pass.Apply();
                            GlobalShare.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList,
                                       Layer[c].AnimatedQuads[p].AnimationVertices, 0, 2);
                        }
                    }
                    else
                    {
                        _terrainEffect.Texture = Layer[c].AnimatedQuads[p].Texture;
                        foreach (EffectPass pass in _terrainEffect.CurrentTechnique.Passes)
                        {
                            pass.Apply();
                            GlobalShare.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList,
                                       Layer[c].AnimatedQuads[p].AnimationVertices, 0, 2);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Draws terrain layers in list order with wrapping sampling; alpha or additive layers use
        /// stencil2 and the others stencil1. The blend state is left NonPremultiplied afterwards.
        /// </summary>
        private void DrawTerrain(List<TerrainLayer> Layer,ref bool ResetMatrix, DepthStencilState stencil1,DepthStencilState stencil2)
        {
			GlobalShare.GraphicsDevice.DepthStencilState = stencil1;
			GlobalShare.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
			for (int c = 0; c < Layer.Count; c++)
			{
                if (Layer[c].Alpha || Layer[c].Additive)
                    GlobalShare.GraphicsDevice.DepthStencilState = stencil2;
                else
                    GlobalShare.GraphicsDevice.DepthStencilState = stencil1;

                if (Layer[c].Additive)
                    GlobalShare.GraphicsDevice.BlendState = BlendState.Additive;
                else
                    GlobalShare.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

                for (int a = 0; a < Layer[c].Terrain.Count; a++)
                {
                    _terrainEffect.Texture = Layer[c].Terrain[a].Texture;
                    GlobalShare.GraphicsDevice.SetVertexBuffer(Layer[c].Terrain[a].Buffer);

                    foreach (EffectPass pass in _terrainEffect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        GlobalShare.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, Layer[c].Terrain[a].NumTriangles);
                    }
                }

            }
			GlobalShare.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
		}
        /// <summary>
        /// Renders the world into sceneTarget in three bands, background, mid and foreground, each
        /// drawing terrain, props and sprite layers, then runs the cinema pass and copies the
        /// result to the fullscreen target, where blood and HUD are drawn on top. Runs under
        /// locker, so it waits for the thread-pool particle and layer update.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, float elapsedTime, GameTime gameTime)
        {
            if (!initialized || IsDisposed)
                return;

            lock (locker)
            {
				GlobalShare.GraphicsDevice.SetRenderTarget(sceneTarget);
				GlobalShare.GraphicsDevice.Clear(Color.DarkGray);
				// The stencil is cleared to 0 so decals match only terrain drawn in this frame; it
				// is cleared again after the mid band so foreground decals match only foreground
				// terrain.
				GlobalShare.GraphicsDevice.Clear(ClearOptions.Stencil, Color.Black, 0, 0);
				_outputTarget = sceneTarget;

                // Terrain, prop and sprite effects share one projection and view, so all three
                // kinds of geometry line up in the same camera space.
                _terrainEffect.Projection = Matrix.CreateOrthographic(-Camera.Size.X, -Camera.Size.Y, -1000.0f, 1000.0f);
                _terrainEffect.View = Matrix.CreateLookAt(new Vector3(Camera.Position.X, Camera.Position.Y, -100),
                    new Vector3(Camera.Position.X, Camera.Position.Y, -1), Vector3.Up) * Matrix.CreateScale(Camera.Zoom);


                PropAlphaEffect.Projection = _terrainEffect.Projection;
                PropAlphaEffect.View = _terrainEffect.View;


                _spriteBatchEffect.Projection = _terrainEffect.Projection;
                _spriteBatchEffect.View = _terrainEffect.View;

                // ResetMatrix records whether a parallax layer left the view shifted; viewOffset
                // is passed by ref through the debris and layer draws.
                bool ResetMatrix = false;
                float viewOffset =0f;
				#region Draw Background
                // Background terrain writes depth for opaque layers and not for alpha or additive
                // ones, and stamps no stencil.
                DrawTerrain(backgroundTerrain, ref ResetMatrix, _terrainDepthBufferState, _terrainDepthBufferState2);

				DrawPropLayer(backgroundLayers,ref ResetMatrix, elapsedTime, propDepthBufferState, propDepthBufferState);

				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, DepthStencilState.DepthRead, RasterizerState.CullNone, _spriteBatchEffect);

				_layers.DrawBackGroundLayer(spriteBatch);
				ParticleEffectManager1.DrawBack(spriteBatch, elapsedTime);

                spriteBatch.End();

                if (ParticleEffectManager1.HasBackAdditive)
                {
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, DepthStencilState.DepthRead, null, _spriteBatchEffect);
                    ParticleEffectManager1.DrawAdditiveBack(spriteBatch, elapsedTime);
                    spriteBatch.End();
                }

                #endregion

                #region Draw Mid
                // Opaque mid terrain stamps stencil 1 through terrainDepthBufferStateMid; alpha or
                // additive mid layers use _terrainDepthBufferState and stamp nothing.
                DrawTerrain(midTerrain,ref ResetMatrix, terrainDepthBufferStateMid, _terrainDepthBufferState);

                // Mid decals, drawn with the Equal stencil test, appear only on pixels the mid
                // terrain just stamped with 1.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, DecalsDepthBufferStateMid, null, _spriteBatchEffect);
                GlobalShare.Layers.DrawStencilsBackGround(spriteBatch);
                spriteBatch.End();

                DrawPropLayer(MidLayers, ref ResetMatrix, elapsedTime, terrainDepthBufferStateMid2, propDepthBufferState);

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, DepthStencilState.DepthRead, null, _spriteBatchEffect);

				_debrisManagement.Draw(spriteBatch, ref viewOffset);
                                
                if (this.GameType == GameType.CaptureTheFlag)
                {
                    FlagRed.Draw(spriteBatch, elapsedTime);
					FlagGreen.Draw(spriteBatch, elapsedTime);
                }
				_layers.DrawForground(spriteBatch, elapsedTime,ref viewOffset);
				this.ProjectileManager.Draw(spriteBatch);                
				AImanager.Draw(spriteBatch); 
				DrawPacks(spriteBatch);

				spriteBatch.End();

				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, DepthStencilState.DepthRead, null, _spriteBatchEffect);
				_layers.DrawAdditive(spriteBatch,elapsedTime,gameTime);
				this.ProjectileManager.DrawAdditive(spriteBatch);
				GlobalShare.LocalPlayer.Soldier.InfoDisplay.DrawAdditive(spriteBatch, GlobalShare.LocalPlayer.Soldier, elapsedTime, gameTime);

               
				spriteBatch.End();
				GlobalShare.GraphicsDevice.Clear(ClearOptions.Stencil, Color.Black, 0, 0);

                #endregion                

				#region Draw Foreground
                // Foreground terrain reuses the Mid stencil state, stamping 1 again after the
                // clear for the foreground decals.
                DrawTerrain(foregroundTerrain,ref ResetMatrix, terrainDepthBufferStateMid, terrainDepthBufferStateMid2);

                DrawPropLayer(foregroundLayers,ref ResetMatrix, elapsedTime, terrainDepthBufferStateMid2, propDepthBufferState);

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, DecalsDepthBufferStateMid, null, _spriteBatchEffect);
                GlobalShare.Layers.DrawStencilsForGround(spriteBatch);
                spriteBatch.End();

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, DepthStencilState.DepthRead, null, _spriteBatchEffect);
                _layers.DrawBackGround(ParticleEffectManager1,spriteBatch,elapsedTime,ref viewOffset);                 
                _layers.DrawForGroundLayer(spriteBatch);

                spriteBatch.End();

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
				this.XpTracker.Draw(spriteBatch);                
				hud.DrawPickupMessages(spriteBatch);
				spriteBatch.End();

                // The cinema pass reads sceneTarget and leaves its output in cinemaTarget,
                // switching _outputTarget to it.
                DrawCinema(spriteBatch,elapsedTime);


				// Everything after this copy is drawn at the fullscreen target, so the blood
				// overlay and HUD do not go through the cinema shader.
				GlobalShare.GraphicsDevice.SetRenderTarget(GlobalShare.fullscreenRenderTarget);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
                spriteBatch.Draw(_outputTarget, new Rectangle(0, 0, _outputTarget.Width, _outputTarget.Height), Color.White);
                spriteBatch.End();
                
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

				// The blood overlay's alpha follows the local soldier's BloodEffectAlpha and is
				// skipped at 0.
				if (GlobalShare.LocalPlayer.Soldier.BloodEffectAlpha > 0.0f)
					spriteBatch.Draw(bloodTexture, Vector2.Zero, new Color(1.0f, 1.0f, 1.0f, GlobalShare.LocalPlayer.Soldier.BloodEffectAlpha));

				// HUD rendering in ScreenResolution		

				if (!GameWon)
                {
                    // While the match runs, a living player sees the weapon HUD and score screen,
                    // and a dead one the class screen or, if open, the score screen; the main HUD
                    // and alerts show only while the score screen is hidden. After a win only the
                    // score screen is drawn.
                    if (GlobalShare.LocalPlayer.Soldier.Active)
                    {
                        #region Draw HUD


						GlobalShare.LocalPlayer.Soldier.WeaponManager.DrawHud(spriteBatch);
						ScoreScreen.Draw(spriteBatch);

                        #endregion
                    }
                    else if (!GlobalShare.LocalPlayer.Soldier.Active)
                    {
                        if (!ScoreScreen.Visible)
                        {
                            ClassSelection.Draw(spriteBatch, elapsedTime);
                        }
                        else
                        {
                            ScoreScreen.Draw(spriteBatch);
                        }
                    }

                    if (!ScoreScreen.Visible)
                    {
                        hud.Draw(spriteBatch);                    
                        hud.DrawAlerts(spriteBatch);
                    }

                    PlayerStatPanel.Draw(spriteBatch, elapsedTime);
                }
                else
                {
                    ScoreScreen.Draw(spriteBatch);
                }

                spriteBatch.End();
				
                hud.DrawPie(spriteBatch);

                #region Additive Final
                if (GameWon)
                {
                    if (ScoreScreen.Visible)
                    {
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                        ScoreScreen.DrawAdditive(spriteBatch);
                        spriteBatch.End();
                    }
                }
                #endregion

                #endregion
            }
		}

		/// <summary>
		/// Bots' packs are drawn only in a local session; every gamer's pack is drawn afterwards.
		/// </summary>
		private void DrawPacks(SpriteBatch sb)
		{
			if(NetworkSession.SessionType == NetworkSessionType.Local)
			for (int a = 0; a < this.AImanager.AiUnits.Count; a++)
				this.AImanager.AiUnits[a].Pack.Draw(sb);

			for (int a = 0; a < NetworkSession.AllGamers.Count; a++)
			{
				Soldier soldier = (NetworkSession.AllGamers[a].Tag as PlayerData).Soldier;
				soldier.Pack.Draw(sb);
			}
		}
		
		/// <summary>
		/// Applies the cinematic shader: while the local soldier lives and the game is not won, the
		/// color amount comes from the desaturation curve at its Life divided by 100; otherwise
		/// LinearClimb moves it toward finalScreenColor with a step of 0.1. Monochrome gets the
		/// complement, so a color of 0.8 gives 0.2.
		/// </summary>
		private void DrawCinema(SpriteBatch sb, float elapsedTime)
		{
			_cinemaElapsed += elapsedTime;

            GlobalShare.GraphicsDevice.SetRenderTarget(cinemaTarget);

			if (!GameWon && GlobalShare.LocalPlayer.Soldier.Active && GlobalShare.LocalPlayer.Soldier.Life > 0)
				screenColor = _desatCurve.Evaluate(GlobalShare.LocalPlayer.Soldier.Life) / 100.0f;
			else
			{
				Discord.Utility.LinearClimb(ref screenColor, ref finalScreenColor,0.1f);
			}

			float MonoChrome = 1.0f - screenColor;

			_colorEffectParameter.SetValue(screenColor);    // Gray
			_monochromeEffectParameter.SetValue(MonoChrome);     // Color
			_brightnessEffectParameter.SetValue(GlobalShare.ComputedBrightness);
			_contrastEffectParameter.SetValue(GlobalShare.ComputedContrast);
			_timeEffectParameter.SetValue(_cinemaElapsed);

			sb.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, cinematicEffect);
			sb.Draw(sceneTarget, new Rectangle(0, 0, sceneTarget.Width, sceneTarget.Height), Color.White);
			sb.End();

			_outputTarget = cinemaTarget;
		}

        #region Dispose Stuff
        /// <summary>
        /// Marks the world disposed before taking the instance lock, so an Update waiting on that
        /// lock returns as soon as it gets it. It then removes gameplay, game menu, options and
        /// overscan screens, releases the resources Initialize created if it ran, clears the global
        /// references and hands off to Dispose(true).
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            lock (this)
            {
                #region Kill all screens with World Resource
                // Matching screens are collected first and removed afterwards, because removing
                // them during the scan would change the list being indexed.
                List<GameScreen> GameScreens = new List<GameScreen>();
                for (int a = 0; a < GlobalShare.ScreenManager.screens.Count; a++)
                {
                    if (GlobalShare.ScreenManager.screens[a] is GameplayScreen)
                    {
                        GameplayScreen screen = GlobalShare.ScreenManager.screens[a] as GameplayScreen;
                        GameScreens.Add(screen);
                    }
                    else if (GlobalShare.ScreenManager.screens[a] is GameMenuScreen)
                    {
                        GameMenuScreen screen = GlobalShare.ScreenManager.screens[a] as GameMenuScreen;
                        GameScreens.Add(screen);
                    }
                    else if (GlobalShare.ScreenManager.screens[a] is OptionsScreen)
                    {
                        OptionsScreen screen = GlobalShare.ScreenManager.screens[a] as OptionsScreen;
                        GameScreens.Add(screen);
                    }
                    else if (GlobalShare.ScreenManager.screens[a] is OverscanAdjusterScreen)
                    {
                        OverscanAdjusterScreen screen = GlobalShare.ScreenManager.screens[a] as OverscanAdjusterScreen;
                        GameScreens.Add(screen);
                    }

                }

                foreach (GameScreen screen in GameScreens)
                {
                    screen.UnloadContent();
                    GlobalShare.ScreenManager.RemoveScreen(screen);

                    if (screen is IDisposable)
                    {
                        IDisposable screenD = screen as IDisposable;
                        screenD.Dispose();
                    }
                }
                #endregion

                // Layers, effects, depth states, render targets, particles, flags and the score
                // screen exist only after Initialize, so they are released only when initialized
                // is set.
                if (initialized)
                {
                    #region Dispose Data in World
                    foreach (TerrainLayer layer in backgroundTerrain)
                    {
                        layer.Dispose();
                    }
                    foreach (TerrainLayer layer in midTerrain)
                    {
                        layer.Dispose();
                    }
                    foreach (TerrainLayer layer in foregroundTerrain)
                    {
                        layer.Dispose();
                    }

                    foreach (QuadLayer layer in backgroundLayers)
                    {
                        layer.Dispose();
                    }
                    foreach (QuadLayer layer in MidLayers)
                    {
                        layer.Dispose();
                    }
                    foreach (QuadLayer layer in foregroundLayers)
                    {
                        layer.Dispose();
                    }

                    _colorEffectParameter = null;
                    _monochromeEffectParameter = null;
                    _timeEffectParameter = null;
                    _brightnessEffectParameter = null;
                    _contrastEffectParameter = null;

                    _terrainEffect.Dispose();
                    _spriteBatchEffect.Dispose();
                    PropAlphaEffect.Dispose();
                    
         
                   
                    _terrainDepthBufferState.Dispose();
                    _terrainDepthBufferState2.Dispose();

                    terrainDepthBufferStateMid.Dispose();
                    terrainDepthBufferStateMid2.Dispose();

                    DecalsDepthBufferStateMid.Dispose();
                    propDepthBufferState.Dispose();

                    bloomComponent.Dispose();
                    bloomTarget.Dispose();
                    cinemaTarget.Dispose();

                    if (_outputTarget != null)
                        _outputTarget.Dispose();

                    sceneTarget.Dispose();

                    GlobalShare.ParticleEffectManager1.Dispose();

                    #endregion


                    #region Dispose WorldEvents
                    if (PacketReader != null)
                    {
                        PacketReader.Close();
                        PacketReader.Dispose();
                    }

                    if (Music != null)
                    {
                        if (Music.State == SoundState.Playing)
                            Music.Stop();
                        Music = null;
                    }
                    if (Ambience != null)
                    {
                        if (Ambience.State == SoundState.Playing)
                            Ambience.Stop();
                        Ambience = null;
                    }

                    if (FlagRed != null)
                        FlagRed.Dispose();
                    if (FlagGreen != null)
                        FlagGreen.Dispose();

                    ScoreScreen.Dispose();
                    ScoreScreen = null;

                    GlobalShare.ThreadPoolComponent.DeliverComplete();
                    #endregion
                }

             
                lobbyScreen = null;

                


                // The collision engine, camera, layers and managers published in GlobalShare are
                // cleared so other components no longer reach this world, and the local soldier is
                // disposed as well.
                CollisionEngine.Dispose();
                GlobalShare.CollisionEngine = null;

                GlobalShare.Layers = null;
                GlobalShare.ParticleEffectManager1 = null;
                GlobalShare.Camera = null;
                GlobalShare.Camera = null;
                GlobalShare.world = null;
                 GlobalShare.HUD = null;
                GlobalShare.ProjectileManager = null;

				if (GlobalShare.LocalPlayer != null)
				{
					if (GlobalShare.LocalPlayer.Soldier != null)
					{
						GlobalShare.LocalPlayer.Soldier.Dispose();
						GlobalShare.LocalPlayer.Soldier = null;
					}
				}

                Task = null;

                AImanager.Dispose();
            }

            // Closing the packet reader and writer and unloading the map content runs through the
            // bool overload; finalization is then suppressed.
            Dispose(true);
            GC.SuppressFinalize(this);
            
        }
        /// <summary>
        /// Finalizer path: calls Dispose(false), which releases nothing.
        /// </summary>
        ~World()
        {
            Dispose(false);
        }
        /// <summary>
        /// Only the disposing path releases anything: reader, writer and the map content manager,
        /// under the instance lock.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this)
                {
                    if (PacketReader != null)
                    {
                        PacketReader.Close();
                        PacketReader = null;
                    }
                    if (PacketWriter != null)
                    {
                        PacketWriter.Close();
                        PacketWriter = null;
                    }
                    GlobalShare.MapContent.Unload();
                    GlobalShare.MapContent.Dispose();
                    GlobalShare.MapContent = null;
                }
            }
        }
        #endregion

        private int gameTypeIndex = Settings.DefaultGameIndex;

        /// <summary>
        /// Setting the index also sets GameType by casting it, so the two stay consistent.
        /// </summary>
        public int GameTypeIndex
        {
            get { return gameTypeIndex; }
            set 
            {
                gameTypeIndex = value;
                this.GameType = (GameType)gameTypeIndex;
               
            }
        }
        public int MapIndex = Settings.DefaultMapIndex;
        public int ScoreLimitIndex = Settings.DefaultCtfScoreIndex; 
        public int TimeLimitIndex = Settings.DefaultTimeLimitIndex;
        public int BotLimitIndex = Settings.DefaultBots;
        public double GameStartCountDown = 15.0d;
        public botSkill BotSkill = botSkill.medium;

        /// <summary>
        /// Throws when MapNames is missing or MapIndex is outside it; GenerateWorld, Initialize and
        /// the setup packet handlers all read it.
        /// </summary>
        public string MapName
        {
            get
            {
                if (MapNames != null && MapIndex >= 0 && MapIndex < MapNames.Count)
                    return MapNames[MapIndex];
                else
                    throw new Exception("Invalid map index!");
            }
        }
        public bool Initialized
        {
            get { return initialized; }
        }
        public bool GameWon
        {
            get { return gameWon; }
            set { gameWon = value; }
        }
		public int WinnerIndex
        {
			get { return winnerIndex; }
        }
        public bool GameExited
        {
            get { return gameExited; }
            set { gameExited = value; }
        }
        public NetworkSession NetworkSession { get; private set; }

        public ProjectileManager ProjectileManager { get; private set; }

		private TaskFunction Task;
		private float _ThreadSafeElapsed;
		private NetworkGamer LastKnownHost;
		private TaskComplete TaskInitializedComplete;
        public List<string> MapNames;
        public Camera2DwCull Camera;
        public CollisionEngine CollisionEngine;
        public ParticleEffectManager ParticleEffectManager1;

        private bool loading = false;

        /// <summary>
        /// Stops the ambience and music cues when they exist; the GameWon handler calls it right
        /// after playing the match-over cue.
        /// </summary>
        internal void KillSound()
        {
            if (Ambience != null)
                Ambience.Stop();
            if (Music != null)
                Music.Stop();
        }
	}
}
