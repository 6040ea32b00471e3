/*
 * Keeps per-player multiplayer data: each PlayerData links a network gamer to a Soldier, holds the
 * states used to pull a remote soldier's shown position toward network updates, and sends team,
 * party, rank and lifetime stats over the session. FinalizeState advances the remote soldier, then
 * either snaps it to ActualPosition or blends it with simulationState using a CurrentSmoothing
 * weight that decays each call. PredictState moves simulationState ahead by running the soldier
 * forward and then rolling it back. PlayerStats holds the lifetime counters, saves and loads them
 * one value per line through the save device, and converts between XP and level. After a match,
 * MatchStats is copied into the online or offline stats, chosen by session type and privacy.
 */
using System;
using System.Text;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using ProjectX.Gameplay.Soldier;
using ProjectX.Gameplay.Soldier.States;




namespace ProjectX
{
    #region PlayerData Class
    public class PlayerData : IComparable<PlayerData>, IDisposable
    {
        #region Public Variables
        public static int PartyID = 1;  // 0 = no party, others = different party ID
        /// <summary>
        /// Sent as a single byte by Serialize, so only 0 to 255 survive a round trip.
        /// </summary>
        public int MyParty = 0;
        public bool ReadyToSpawn = false;

        /// <summary>
        /// simulationState is moved by PredictState and ApplySmoothing. displayState is the blend
        /// that FinalizeState writes to the soldier. Only the Aim of previousState is used here.
        /// </summary>
        public NetworkState simulationState;
        public NetworkState previousState;
        public NetworkState displayState;

        public Soldier Soldier;
        public Team Team;

        public Vector2 GamerTagOrigin;
        public string GamerTag;             // may be gamertag or windows account name

        /// <summary>
        /// Blend weight in ApplySmoothing: at 1 the shown position stays on the soldier, and at 0
        /// it equals simulationState. FinalizeState lowers it by smoothingDecay on each call and
        /// clamps it at 0.
        /// </summary>
        public float CurrentSmoothing;
        public int Rank = 0;

        /// <summary>
        /// These buffers are cleared and reused by UpdateData, not reallocated.
        /// </summary>
        public StringBuilder LatencyText;
        public StringBuilder ScoreText;
        public StringBuilder RankText;
        public StringBuilder Deaths;

        /// <summary>
        /// Created in the constructor only for local players. For remote players, DeserializeStats
        /// creates OnlineStats and OfflineStats when they are first needed.
        /// </summary>
        public PlayerStats MatchStats;
        public PlayerStats LastGoodStats;   // equal to Online or Offline stats, whichever is used by the match being played
        public PlayerStats OnlineStats;
        public PlayerStats OfflineStats;

        /// <summary>
        /// Snap target used by FinalizeState when the soldier comes back from death or is more than
        /// 200 units from it.
        /// </summary>
        public Vector2 ActualPosition;
        #endregion
        #region Private Variables
        private bool IsLocal;
        private bool HasBeenInitialized;

        public NetworkGamer Gamer;

        /// <summary>
        /// Goes up by 1 on each FinalizeState call, so it counts calls, not seconds.
        /// </summary>
        private float lastPacketSent;
        /// <summary>
        /// FinalizeState sets this to 1/20 before every use, so the starting 1/14 never applies.
        /// From a weight of 1, smoothing runs out after about 20 calls.
        /// </summary>
        private float smoothingDecay = 1f / 14f;

        /// <summary>
        /// Soldier position taken just before UpdateRemote. ApplySmoothing uses it to get this
        /// call's movement while the soldier is hidden.
        /// </summary>
        private Vector2 lastposition;
        /// <summary>
        /// Set once the soldier is seen dead or uninitialized. It stays set until the soldier is
        /// alive again, which causes one snap to ActualPosition.
        /// </summary>
        private bool Dead = false;
        #endregion

        #region Constructors
        /// <summary>
        /// A local player gets all four stats objects at once. For a remote player they stay null
        /// until DeserializeStats.
        /// </summary>
        public PlayerData(bool isLocal, string gamerTag)
        {
            GamerTag = gamerTag;
            IsLocal = isLocal;

            LatencyText = new StringBuilder();
            ScoreText = new StringBuilder();
            RankText = new StringBuilder();
            Deaths = new StringBuilder();

            if (isLocal)
            {
                MatchStats = new PlayerStats();
                LastGoodStats = new PlayerStats();
                OnlineStats = new PlayerStats();
                OfflineStats = new PlayerStats();
            }
            
            ReadyToSpawn = false; 
        }

        /// <summary>
        /// Remote-only constructor; it creates no stats objects.
        /// </summary>
        public PlayerData(string gamerTag)
        {
            GamerTag = gamerTag;
            IsLocal = false;

            LatencyText = new StringBuilder();
            ScoreText = new StringBuilder();
            RankText = new StringBuilder();
            Deaths = new StringBuilder();

            ReadyToSpawn = false;
        }

        /// <summary>
        /// Reuses this instance for another remote gamer. It resets the identity and text buffers
        /// but leaves Soldier and stats as they are.
        /// </summary>
        public void UpdateData(string gamerTag, NetworkGamer gamer)
        {
            IsLocal = false;
            GamerTag = gamerTag;

            LatencyText.Clear();
            ScoreText.Clear();
            RankText.Clear();
            Deaths.Clear();

            Gamer = gamer;

            ReadyToSpawn = false;
        }
        #endregion

        /// <summary>
        /// Must run before CompareTo, FinalizeState or PredictState, because each of them
        /// dereferences Soldier. HasBeenInitialized controls whether Dispose releases the soldier.
        /// </summary>
        public void InitializeSolider()
        {
            Soldier = new Soldier(this, IsLocal);
            HasBeenInitialized = true;
        }

        /// <summary>
        /// Sorts ascending by score, and ties are broken by deaths with the sign flipped. Example:
        /// both players have score 5, with 2 and 4 deaths. 2.CompareTo(4) gives -1, which becomes
        /// 1, so the player with 2 deaths counts as greater. Both soldiers must exist.
        /// </summary>
        public int CompareTo(PlayerData other)
        {
            int r;
            r = Soldier.Score.CompareTo(other.Soldier.Score);
            if (r == 0)
            {
                // equal - compare deaths
                r = Soldier.Deaths.CompareTo(other.Soldier.Deaths);
                r = -r;         // deaths are inverted; high: good.  low:bad
            }
            return (r);
        }

        #region FinalizeState - Predict or Interpolate Position
        /// <summary>
        /// Returns early if the soldier has no state machine, but only after the counter and decay
        /// are set. Otherwise it runs UpdateRemote, then snaps or smooths the position, then
        /// carries the aim change into simulationState.
        /// </summary>
        public void FinalizeState(float elapsedTime)
        {
            lastPacketSent += 1f;
            smoothingDecay = 1f / 20;

            if (Soldier.StateMachine == null)
                return;

            // Latches only. Clearing Dead is left to the snap branch below.
            if ((Soldier.StateMachine.CurrentState.State == Soldier_State.Dead || Soldier.Initialized == false) && Dead == false)
            {
                Dead = true;
            }

            // Measured before UpdateRemote moves the soldier. Example: the soldier is at (0,0) and
            // ActualPosition is (150,150). The distance is about 212, which is over 200, so it
            // snaps.
            bool WarpTime = Vector2.Distance(Soldier.Position, ActualPosition) > 200f;

            // Must be read before UpdateRemote; otherwise the movement that ApplySmoothing uses
            // would be zero.
            lastposition = Soldier.Position;
            Soldier.UpdateRemote(elapsedTime);

            // We have To adjust last position
            if ((Soldier.StateMachine.CurrentState.State != Soldier_State.Dead && Soldier.Initialized && Dead) || WarpTime)
            {
                // Clearing here makes a revival snap only once, so later calls go back to
                // smoothing.
                Dead = false;
                Soldier.Position = ActualPosition;
            }
            else
            {
                // Clamp the amount of smoothing in case of long delays.
                CurrentSmoothing -= smoothingDecay;
                if (CurrentSmoothing < 0)
                {
                    CurrentSmoothing = 0;
                }

                // With decay 1/20, a weight of 1 goes 0.95, 0.90 and so on. The blend path then
                // runs until it reaches about 0.
                if (CurrentSmoothing > 0f)
                {
                    ApplySmoothing(elapsedTime);
                }
                else
                {
                    // Once smoothing is used up, the soldier follows simulationState exactly.
                    displayState = simulationState;
                    Soldier.Position = displayState.Position;
                }
            }
            // Runs on both paths. The gap between the soldier's aim and the shown aim is added to
            // the simulated aim. previousState.Aim keeps the soldier's aim for the next blend in
            // ApplySmoothing.
            Vector2 predictedaim = Soldier.AimVector - displayState.Aim;
            simulationState.Aim += predictedaim;    
            previousState.Aim = Soldier.AimVector;
        }

        /// <summary>
        /// Only called while CurrentSmoothing is above 0. It first moves simulationState forward
        /// one step, then blends it with the soldier's current position.
        /// </summary>
        void ApplySmoothing(float elapsedTime)
        {
            if (Soldier.Visible)
            {
                // Sanity check - although raw movement prediction should be quite accurate, the client and
                // server predictions are not guaranteed to always be perfectly synchronized, particularly
                // in harsh network environments such as extreme packet loss. If the client and server were
                // not into an exactly identical state, a small error would be injected into their positions
                // every time the server sent another packetized correction.
                simulationState.Velocity = Soldier.PredictPosition(Soldier.StateMachine.CurrentState, simulationState.Position, elapsedTime, elapsedTime);
                // The value from PredictPosition is used as this step's displacement, not as an
                // absolute position.
                simulationState.Position += simulationState.Velocity;
            }
            else
            {
                // A hidden soldier is not extrapolated. The simulation copies the movement
                // UpdateRemote gave the soldier on this call.
                simulationState.Position += Soldier.Position - lastposition;
                simulationState.Velocity = Soldier.Position - lastposition;
            }

            // Example: simulation at (100,0), soldier at (0,0) and smoothing 0.25 give (75,0). A
            // lower weight moves the result closer to the simulation.
            displayState.Position = Vector2.Lerp(
                                                 simulationState.Position,
                                                 Soldier.Position,
                                                 CurrentSmoothing);

            Soldier.Position = displayState.Position;

            // Uses the same weight as the position, blending the simulated aim toward the aim
            // saved on the last FinalizeState.
            displayState.Aim = Vector2.Lerp(simulationState.Aim,
                                            previousState.Aim,
                                            CurrentSmoothing);
        }
        #endregion

        /// <summary>
        /// Runs the soldier forward by ticks steps of 0.0167 seconds, adds the distance moved to
        /// simulationState.Position, then restores the soldier's position, velocity and state.
        /// Example: 2.5 gives two full steps and then 0.5 × 0.0167. A value of exactly 2 gives two
        /// steps. Any value between 0 and 1 still runs one full step. Zero or a negative value runs
        /// nothing.
        /// </summary>
        public void PredictState(float ticks)
        {
            Vector2 pos = Soldier.Position;
            Vector2 lastvel = Soldier.LastVelocity;
            PState state = Soldier.StateMachine.CurrentState;

            // Saved before stepping so that LoadState can undo any changes the steps make inside
            // the state.
            state.SaveState();
            while (ticks > 0f)
            {
                Soldier.UpdateRemote(0.0167f);

                ticks--;

                if (ticks < 1.0f)
                {
                    if (ticks > 0f)
                        Soldier.UpdateRemote(ticks * 0.0167f);
                    break;
                }
            }

            // force state reversion, but try not to execute any teardown or startup code in the state
            if (!(Soldier.StateMachine.CurrentState == state))
            {
                Soldier.StateMachine.ChangeState(state);
            }
            // Runs even when the state did not change, so data inside the state is always rolled
            // back.
            state.LoadState();
            
            Vector2 predictedMovement = Soldier.Position - pos;
            simulationState.Position += predictedMovement;
            // Restoring these limits the prediction to simulationState; the visible soldier does
            // not move.
            Soldier.Position = pos;
            Soldier.LastVelocity = lastvel;
        }



        #region Serialize & Deserialize PlayerData info across network
        /// <summary>
        /// Reads three bytes in the same order Serialize writes them: Team, MyParty, Rank.
        /// </summary>
        public void Deserialize(PacketReader packetReader)
        {
            if (packetReader == null)
            {
                throw new ArgumentNullException("packetReader");
            }

            Team = (Team)packetReader.ReadByte();
            MyParty = packetReader.ReadByte();
            Rank = packetReader.ReadByte();
        }

        /// <summary>
        /// Each value is cast to a byte, so it must fit in 0 to 255 to arrive unchanged.
        /// </summary>
        public void Serialize(PacketWriter packetWriter)
        {
            if (packetWriter == null)
            {
                throw new ArgumentNullException("packetWriter");
            }

            packetWriter.Write((byte)Team);
            packetWriter.Write((byte)MyParty);
            packetWriter.Write((byte)Rank);
        }

        /// <summary>
        /// Uses OnlineStats only for a public PlayerMatch session and OfflineStats otherwise, the
        /// same rule SerializeStats uses. It reads from Level onward, so the leading byte written
        /// by SerializeStats must already be consumed.
        /// </summary>
        public void DeserializeStats(NetworkSession session, bool isprivate, PacketReader packetReader)
        {
            if (packetReader == null)
            {
                throw new ArgumentNullException("packetReader");
            }

            // Remote players reach this point without stats objects.
            if (OnlineStats == null) OnlineStats = new PlayerStats();
            if (OfflineStats == null) OfflineStats = new PlayerStats();

            PlayerStats pst = OfflineStats;
            if (session.SessionType == NetworkSessionType.PlayerMatch && !isprivate) pst = OnlineStats;

            pst.Level = packetReader.ReadByte();
            pst.XP = packetReader.ReadUInt32();
            pst.TimeStriker = packetReader.ReadUInt64();
            pst.TimeGrunt = packetReader.ReadUInt64();
            pst.TimeDestroyer = packetReader.ReadUInt64();
            pst.Kills = packetReader.ReadUInt32();
            pst.Deaths = packetReader.ReadUInt32();
            pst.Suicides = packetReader.ReadUInt32();
            pst.ShotsFired = packetReader.ReadUInt64();
            pst.ShotsHitBody = packetReader.ReadUInt64();
            pst.ShotsHitHead = packetReader.ReadUInt64();
            pst.PacksCollected = packetReader.ReadUInt32();
            pst.FlagsCaptured = packetReader.ReadUInt32();
            pst.BasesDefended = packetReader.ReadUInt32();
            pst.MatchesWon = packetReader.ReadUInt32();
            pst.MatchesLost = packetReader.ReadUInt32();
            pst.MatchesAbandoned = packetReader.ReadUInt32();
        }

        public void SerializeStats(NetworkSession session, bool isprivate, PacketWriter packetWriter)
        {
            if (packetWriter == null)
            {
                throw new ArgumentNullException("packetWriter");
            }

            PlayerStats pst = OfflineStats;
            if (session.SessionType == NetworkSessionType.PlayerMatch && !isprivate) pst = OnlineStats;

            // A marker byte written before the fields; DeserializeStats does not read it.
            packetWriter.Write((byte)21);
            packetWriter.Write(pst.Level);
            packetWriter.Write(pst.XP);
            packetWriter.Write(pst.TimeStriker);
            packetWriter.Write(pst.TimeGrunt);
            packetWriter.Write(pst.TimeDestroyer);
            packetWriter.Write(pst.Kills);
            packetWriter.Write(pst.Deaths);
            packetWriter.Write(pst.Suicides);
            packetWriter.Write(pst.ShotsFired);
            packetWriter.Write(pst.ShotsHitBody);
            packetWriter.Write(pst.ShotsHitHead);
            packetWriter.Write(pst.PacksCollected);
            packetWriter.Write(pst.FlagsCaptured);
            packetWriter.Write(pst.BasesDefended);
            packetWriter.Write(pst.MatchesWon);
            packetWriter.Write(pst.MatchesLost);
            packetWriter.Write(pst.MatchesAbandoned);
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Gamer is always cleared. The soldier is disposed only if InitializeSolider ran, and
        /// resetting the flag keeps a second Dispose from disposing it again.
        /// </summary>
        public void Dispose()
        {
            Gamer = null;

            if (HasBeenInitialized)
            {
                HasBeenInitialized = false;

                if (Soldier != null)
                    Soldier.Dispose();
            }
        }
        #endregion

        #region Update Stats From Match

        /// <summary>
        /// Copies every field into a new instance, including FileName and Online, so saving the
        /// copy writes to the same file as the source.
        /// </summary>
        internal PlayerStats CloneStats(PlayerStats source)
        {
            PlayerStats newst = new PlayerStats();
            newst.Online = source.Online;
            newst.FileName = source.FileName;
            newst.Level = source.Level;
            newst.XP = source.XP;
            newst.TimeStriker = source.TimeStriker;
            newst.TimeGrunt = source.TimeGrunt;
            newst.TimeDestroyer = source.TimeDestroyer;
            newst.Kills = source.Kills;
            newst.Deaths = source.Deaths;
            newst.Suicides = source.Suicides;
            newst.ShotsFired = source.ShotsFired;
            newst.ShotsHitBody = source.ShotsHitBody;
            newst.ShotsHitHead = source.ShotsHitHead;
            newst.PacksCollected = source.PacksCollected;
            newst.FlagsCaptured = source.FlagsCaptured;
            newst.BasesDefended = source.BasesDefended;
            newst.MatchesWon = source.MatchesWon;
            newst.MatchesLost = source.MatchesLost;
            newst.MatchesAbandoned = source.MatchesAbandoned;

            return (newst);
        }

        /// <summary>
        /// An abandon skips the match results and only increments the abandon count.
        /// </summary>
        internal void CloneMatchToStats(NetworkSessionType networkSessionType, bool isPrivate, bool isAbandon)
        {
            if (isAbandon)
            {
                RecordAbandon();
                return;
            }

            if (networkSessionType == NetworkSessionType.PlayerMatch && !isPrivate)
                CloneMatchToStats(OnlineStats);
            else
                CloneMatchToStats(OfflineStats);
        }

        /// <summary>
        /// Overwrites every counter in the target with the MatchStats value rather than adding to
        /// it, then saves. FileName and Online stay as they are, so the target's own file is
        /// written.
        /// </summary>
        private void CloneMatchToStats(PlayerStats stats)
        {
            stats.Level = MatchStats.Level;
            stats.XP = MatchStats.XP;
            stats.TimeStriker = MatchStats.TimeStriker;
            stats.TimeGrunt = MatchStats.TimeGrunt;
            stats.TimeDestroyer = MatchStats.TimeDestroyer;
            stats.Kills = MatchStats.Kills;
            stats.Deaths = MatchStats.Deaths;
            stats.Suicides = MatchStats.Suicides;
            stats.ShotsFired = MatchStats.ShotsFired;
            stats.ShotsHitBody = MatchStats.ShotsHitBody;
            stats.ShotsHitHead = MatchStats.ShotsHitHead;
            stats.PacksCollected = MatchStats.PacksCollected;
            stats.FlagsCaptured = MatchStats.FlagsCaptured;
            stats.BasesDefended = MatchStats.BasesDefended;
            stats.MatchesWon = MatchStats.MatchesWon;
            stats.MatchesLost = MatchStats.MatchesLost;
            stats.MatchesAbandoned = MatchStats.MatchesAbandoned;
            stats.Save();
        }

        /// <summary>
        /// Increments the count, saves it, then replaces the online or offline reference with
        /// LastGoodStats, so the two fields then share one object.
        /// </summary>
        private void RecordAbandon()
        {
            if (LastGoodStats == null) return;       // this player may have not been updated yet
            LastGoodStats.MatchesAbandoned++;
            LastGoodStats.Save();
            if (LastGoodStats.Online) OnlineStats = LastGoodStats;
            else OfflineStats = LastGoodStats;
        }
        #endregion
    }
    #endregion
    #region PlayerStats
    /// <summary>
    /// Lifetime counters for one player. FileName and Online choose the save file and are not
    /// stored inside it.
    /// </summary>
    public class PlayerStats
    {
        #region storage variables
        public string FileName;
        public bool Online;
        public byte Level;
        public uint XP;
        public ulong TimeStriker;
        public ulong TimeGrunt;
        public ulong TimeDestroyer;
        public uint Kills;
        public uint Deaths;
        public uint Suicides;
        public ulong ShotsFired;
        public ulong ShotsHitBody;
        public ulong ShotsHitHead;
        public uint PacksCollected;
        public uint FlagsCaptured;
        public uint BasesDefended;
        public uint MatchesWon;
        public uint MatchesLost;
        public uint MatchesAbandoned;
        #endregion
        #region properties

        /// <summary>
        /// Example: at Level 0 with XP 10, GetXpForLevel(1) is 27, so 17 remain. The subtraction is
        /// unsigned, so XP above the cost wraps to a large value.
        /// </summary>
        public uint XPTilNextLevel { get { return GetXpForLevel(Level + 1u) - XP; } }
        public ulong TimeTotal { get { return TimeStriker + TimeGrunt + TimeDestroyer; } }

        /// <summary>
        /// Ties go to the first match in the order Striker, Grunt, Destroyer; with all times at
        /// zero the result is Striker.
        /// </summary>
        public SoldierType FavoriteClass
        {
            get
            {
                if (TimeStriker >= TimeGrunt && TimeStriker >= TimeDestroyer) return SoldierType.Striker;
                if (TimeGrunt >= TimeStriker && TimeGrunt >= TimeDestroyer) return SoldierType.Grunt;
                if (TimeDestroyer >= TimeStriker && TimeDestroyer >= TimeGrunt) return SoldierType.Destroyer;
                return (SoldierType.Grunt); // default

            }
        }

        public long DeathsAndSuicides { get { return Deaths + Suicides; } }
        /// <summary>
        /// With no deaths or suicides the result is 1. Otherwise it is rounded to two places: 7
        /// kills over 3 gives 2.33.
        /// </summary>
        public float KillDeathRatio { get { if (DeathsAndSuicides == 0) return 1f; return (float)Math.Round(((float)Kills / DeathsAndSuicides), 2); } }
        /// <summary>
        /// Counts body and head hits together. Example: 40 hits from 120 shots gives 0.33; with no
        /// shots fired the result is 1.
        /// </summary>
        public float Accuracy { get { if (ShotsFired == 0) return 1f; return (float)Math.Round(((float)(ShotsHitBody + ShotsHitHead) / ShotsFired), 2); } }
        #endregion

        #region storage functions

        /// <summary>
        /// Writes 17 values, one per line, in the order Load parses them. Nothing is written if the
        /// storage device is removed, and any exception is swallowed, so a failed save goes
        /// unreported.
        /// </summary>
        public void Save()
        {
            try
            {
                if (!GlobalShare.StorageDeviceRemoved)
                {
                    GlobalShare.MyPCSaveDevice.Save(GlobalShare.containerName, FileName, stream =>
                    {
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            writer.WriteLine(Level);
                            writer.WriteLine(XP);
                            writer.WriteLine(TimeStriker);
                            writer.WriteLine(TimeGrunt);
                            writer.WriteLine(TimeDestroyer);
                            writer.WriteLine(Kills);
                            writer.WriteLine(Deaths);
                            writer.WriteLine(Suicides);
                            writer.WriteLine(ShotsFired);
                            writer.WriteLine(ShotsHitBody);
                            writer.WriteLine(ShotsHitHead);
                            writer.WriteLine(PacksCollected);
                            writer.WriteLine(FlagsCaptured);
                            writer.WriteLine(BasesDefended);
                            writer.WriteLine(MatchesWon);
                            writer.WriteLine(MatchesLost);
                            writer.WriteLine(MatchesAbandoned);
                        }
                    });
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Adds (n+2)³ for n from 1 to targetLevel. Level 0 costs 0, level 1 costs 27, level 2
        /// costs 91, and level 3 costs 216.
        /// </summary>
        public static uint GetXpForLevel(uint targetLevel)                        // Return the overall cost to have at least these many points
        {

            uint k = 2;
            uint tot = 0;
            for (uint n = 1; n <= targetLevel; n++)
            {
                tot += (n + k) * (n + k) * (n + k);
            }
            return (tot);
        }

        /// <summary>
        /// Tests levels 0 to 49 for the range [cost(L), cost(L+1)) that holds xp. Example: 100 lies
        /// in [91,216), giving level 2. Anything past level 49's range returns 50.
        /// </summary>
        public static uint GetLevelForXp(uint xp)
        {

            uint TargetLevel = 0;
            while (TargetLevel < 50)
            {

                uint test = GetXpForLevel(TargetLevel);
                uint next = GetXpForLevel(TargetLevel + 1);
                if (xp >= test && xp < next) return TargetLevel;
                TargetLevel++;
            }
            // if you got here, its max level
            return (TargetLevel);
        }

        /// <summary>
        /// Starts from a zeroed instance with the file name picked by the online flag. If the
        /// device is removed or the file is missing, all counters stay zero. If parsing fails, the
        /// fields read before the failure keep their values and the rest stay zero.
        /// </summary>
        public static PlayerStats Load(bool online)
        {
            PlayerStats stats = new PlayerStats();
            stats.FileName = online ? GlobalShare.fileName_onlineStats : GlobalShare.fileName_offlineStats;
            stats.Online = online;
            try
            {
                if (!GlobalShare.StorageDeviceRemoved)
                {
                    if (GlobalShare.MyPCSaveDevice.FileExists(GlobalShare.containerName, stats.FileName))
                    {
                        GlobalShare.MyPCSaveDevice.Load(GlobalShare.containerName, stats.FileName, stream =>
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                stats.Level = byte.Parse(reader.ReadLine());
                                stats.XP = uint.Parse(reader.ReadLine());
                                stats.TimeStriker = ulong.Parse(reader.ReadLine());
                                stats.TimeGrunt = ulong.Parse(reader.ReadLine());
                                stats.TimeDestroyer = ulong.Parse(reader.ReadLine());
                                stats.Kills = uint.Parse(reader.ReadLine());
                                stats.Deaths = uint.Parse(reader.ReadLine());
                                stats.Suicides = uint.Parse(reader.ReadLine());
                                stats.ShotsFired = ulong.Parse(reader.ReadLine());
                                stats.ShotsHitBody = ulong.Parse(reader.ReadLine());
                                stats.ShotsHitHead = ulong.Parse(reader.ReadLine());
                                stats.PacksCollected = uint.Parse(reader.ReadLine());
                                stats.FlagsCaptured = uint.Parse(reader.ReadLine());
                                stats.BasesDefended = uint.Parse(reader.ReadLine());
                                stats.MatchesWon = uint.Parse(reader.ReadLine());
                                stats.MatchesLost = uint.Parse(reader.ReadLine());
                                stats.MatchesAbandoned = uint.Parse(reader.ReadLine());
                            }
                        });
                    }
                }
            }
            catch
            {

            }
            return (stats);
        }
        #endregion
    }
    #endregion
}
