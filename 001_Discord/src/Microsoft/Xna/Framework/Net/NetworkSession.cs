/*
 * Models a game session in local state. The public constructor builds a Local session that holds
 * every signed-in gamer as a local host, and the Create overloads reach it through BeginCreate and
 * EndCreate. Host-only changes, such as session properties and gamer slots, are encoded as int
 * command words into the shared UserPacketBuffer under its lock. StartGame and EndGame switch
 * between lobby and playing directly and raise their events. Disposal zeroes kernelHandle, which
 * IsDisposed reports and which makes the host-only writers throw. Gamers are kept in separate
 * collections for all, local, remote and previous gamers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
	public sealed class NetworkSession : IDisposable
	{
		private bool allowHostMigration;

		private bool allowJoinInProgress;

		private GamerCollection<NetworkGamer> allGamers = new GamerCollection<NetworkGamer>();

		private int bytesPerSecondReceived;

		private int bytesPerSecondSent;

		private static NetworkSession currentlyUpdatingSession;

		public EventHandler<GameEndedEventArgs> GameEnded;

		/// <summary>
		/// Backing delegate for the GamerJoined event; because it is public, code that adds a
		/// handler to it directly skips the replay done in the event's add accessor.
		/// </summary>
		public EventHandler<GamerJoinedEventArgs> gamerJoined;

		public EventHandler<GamerLeftEventArgs> GamerLeft;

		public EventHandler<GameStartedEventArgs> GameStarted;

		private NetworkGamer host;

		public EventHandler<HostChangedEventArgs> HostChanged;

		/// <summary>
		/// Starting capacity in bytes of packetBuffer; writers call Grow whenever a command would
		/// run past TotalSize.
		/// </summary>
		private const int initialPacketBufferSize = 16384;

		public static EventHandler<InviteAcceptedEventArgs> InviteAccepted;

		private bool isHost;

		/// <summary>
		/// Nonzero while the session is live: the public constructor sets it to 1 and Dispose sets
		/// it to 0, which IsDisposed and the host-only writers check.
		/// </summary>
		private uint kernelHandle;

		private GamerCollection<LocalNetworkGamer> localGamers = new GamerCollection<LocalNetworkGamer>();

		private int maxGamers;

		public const int MaxPreviousGamers = 100;

		/// <summary>
		/// Upper bound enforced by the MaxGamers setter.
		/// </summary>
		public const int MaxSupportedGamers = 31;

		private NetworkSimulator networkSimulator = new NetworkSimulator();

		private UserPacketBuffer packetBuffer = new UserPacketBuffer(initialPacketBufferSize, true);

		/// <summary>
		/// Holds an invite that arrived while InviteAccepted had no handler; a later invite
		/// overwrites it.
		/// </summary>
		private static InviteAcceptedEventArgs pendingInviteAccepted;

		/// <summary>
		/// Deferred callbacks, run in FIFO order by RaiseUpdateEvents.
		/// </summary>
		private Queue<NetworkSession.PendingEvent> pendingEvents = new Queue<NetworkSession.PendingEvent>();

		private int privateGamerSlots;

		private GamerCollection<NetworkGamer> previousGamers = new GamerCollection<NetworkGamer>();

		private GamerCollection<NetworkGamer> remoteGamers = new GamerCollection<NetworkGamer>();

		public EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

		private NetworkSessionProperties sessionProperties;

		private NetworkSessionState sessionState;

		private NetworkSessionType sessionType;

		/// <summary>
		/// Builds a Local session with one gamer slot and this machine as host. Each signed-in
		/// gamer becomes a LocalNetworkGamer flagged IsHost and IsLocal, with id 0 and
		/// PlayerIndex.One, and is added to both localGamers and allGamers.
		/// </summary>
		public NetworkSession()
		{
			this.kernelHandle = 1u;
			this.sessionType = NetworkSessionType.Local;
			this.maxGamers = 1;
			this.privateGamerSlots = 0;
			this.sessionProperties = new NetworkSessionProperties();
			this.isHost = true;
			foreach (SignedInGamer g in Gamer.SignedInGamers)
			{
				NetworkGamerState state = NetworkGamerState.IsHost;
				state |= NetworkGamerState.IsLocal;

				LocalNetworkGamer localNetworkGamer = new LocalNetworkGamer(this, 0u, state, 0, g.InternalIndex, g.Gamertag, PlayerIndex.One);
				this.localGamers.Insert(localNetworkGamer);
				this.allGamers.Insert(localNetworkGamer);
			}
			// Reads the first local gamer, so at least one gamer must be signed in when this runs.
			this.host = this.localGamers[0];
		}

		static NetworkSession()
		{
		}

		/// <summary>
		/// Stores the given settings without adding any gamers; a null sessionProperties throws
		/// before any field is set.
		/// </summary>
		private NetworkSession(uint kernelHandle, NetworkSessionType sessionType, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, bool isHost)
		{
			if (sessionProperties == null)
			{
				throw new ArgumentNullException("sessionProperties");
			}
			this.kernelHandle = kernelHandle;
			this.sessionType = sessionType;
			this.maxGamers = maxGamers;
			this.privateGamerSlots = privateGamerSlots;
			this.sessionProperties = sessionProperties;
			this.isHost = isHost;
		}

		public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
		{
			return null;
		}

		/// <summary>
		/// Each new subscriber is called at once for every gamer already in allGamers, so a late
		/// subscriber still sees the full roster. For example, subscribing to a session with two
		/// gamers invokes the handler twice before add returns. Subscribers that were already
		/// attached are not called again.
		/// </summary>
		public event EventHandler<GamerJoinedEventArgs> GamerJoined
		{
			add
			{
				this.gamerJoined = (EventHandler<GamerJoinedEventArgs>)Delegate.Combine(this.gamerJoined, value);
				foreach (NetworkGamer networkGamer in this.allGamers)
				{
					if (value != null)
					{
						value(this, new GamerJoinedEventArgs(networkGamer));
					}
				}
			}
			remove
			{
				this.gamerJoined = (EventHandler<GamerJoinedEventArgs>)Delegate.Remove(this.gamerJoined, value);
			}
		}

		public void AddLocalGamer(SignedInGamer gamer)
		{
		}

		public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, AsyncCallback callback, object asyncState)
		{
			return NetworkSession.BeginCreate(sessionType, -1, 0, maxLocalGamers, maxGamers, 0, null, callback, asyncState);
		}

		/// <summary>
		/// Derives the host and user mask from the given gamers and fixes maxLocalGamers at 4; the
		/// other public overloads pass host -1 and mask 0 instead.
		/// </summary>
		public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
		{
			int hostGamer;
			int userMask;
			NetworkSession.GetLocalGamers(localGamers, out hostGamer, out userMask);
			return NetworkSession.BeginCreate(sessionType, hostGamer, userMask, 4, maxGamers, privateGamerSlots, sessionProperties, callback, asyncState);
		}

		public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
		{
			return NetworkSession.BeginCreate(sessionType, -1, 0, maxLocalGamers, maxGamers, privateGamerSlots, sessionProperties, callback, asyncState);
		}

		/// <summary>
		/// Returns an already completed FinishedSpoof, so EndCreate can follow immediately.
		/// </summary>
		private static IAsyncResult BeginCreate(NetworkSessionType sessionType, int hostGamer, int userMask, int maxLocalGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
		{
			return new FinishedSpoof();
		}

		public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
		{
			int hostGamer;
			int userMask;
			NetworkSession.GetLocalGamers(localGamers, out hostGamer, out userMask);
			return NetworkSession.BeginFind(sessionType, hostGamer, userMask, 4, searchProperties, callback, asyncState);
		}

		public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
		{
			return NetworkSession.BeginFind(sessionType, -1, 0, maxLocalGamers, searchProperties, callback, asyncState);
		}

		private static IAsyncResult BeginFind(NetworkSessionType sessionType, int hostGamer, int userMask, int maxLocalGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
		{
			return null;
		}

		public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
		{
			return null;
		}

		public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object asyncState)
		{
			int hostGamer;
			int userMask;
			NetworkSession.GetLocalGamers(localGamers, out hostGamer, out userMask);
			return NetworkSession.BeginJoinInvited(userMask, 4, callback, asyncState);
		}

		public static IAsyncResult BeginJoinInvited(int maxLocalGamers, AsyncCallback callback, object asyncState)
		{
			return NetworkSession.BeginJoinInvited(0, maxLocalGamers, callback, asyncState);
		}

		private static IAsyncResult BeginJoinInvited(int userMask, int maxLocalGamers, AsyncCallback callback, object asyncState)
		{
			return null;
		}

		/// <summary>
		/// Returns fixed counts, so the MaxGamers and PrivateGamerSlots setters always treat one
		/// public slot and one private slot as occupied.
		/// </summary>
		private void CountFullGamerSlots(out int fullPublicSlots, out int fullPrivateSlots)
		{
			fullPrivateSlots = 1;
			fullPublicSlots = 1;
		}

		/// <summary>
		/// Synchronous form that begins and ends the creation in one call; the other Create, Join
		/// and JoinInvited wrappers follow the same pattern.
		/// </summary>
		public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
		{
			return NetworkSession.EndCreate(NetworkSession.BeginCreate(sessionType, maxLocalGamers, maxGamers, null, null));
		}

		public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
		{
			return NetworkSession.EndCreate(NetworkSession.BeginCreate(sessionType, localGamers, maxGamers, privateGamerSlots, sessionProperties, null, null));
		}

		public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
		{
			return NetworkSession.EndCreate(NetworkSession.BeginCreate(sessionType, maxLocalGamers, maxGamers, privateGamerSlots, sessionProperties, null, null));
		}

		/// <summary>
		/// Standard dispose pattern: once Dispose(true) has run, the finalizer is suppressed so
		/// that Dispose(false) does not run later.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			this.kernelHandle = 0u;
		}

		/// <summary>
		/// Ignores the async result and returns a session built by the public constructor, with the
		/// signed-in gamers as local hosts.
		/// </summary>
		public static NetworkSession EndCreate(IAsyncResult result)
		{
			NetworkSession networkSession = new NetworkSession();
			return new NetworkSession();
		}

		public void EndGame()
		{
			this.WriteTransitionCommand(SessionInputCommand.EndGame, NetworkSessionState.Playing);
		}

		public static NetworkSession EndJoin(IAsyncResult result)
		{
			return null;
		}

		public static NetworkSession EndJoinInvited(IAsyncResult result)
		{
			return null;
		}

		~NetworkSession()
		{
			this.Dispose(false);
		}

		public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
		{
			return null;
		}

		public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties)
		{
			return null;
		}

		/// <summary>
		/// Linear scan of allGamers that returns the first gamer whose Id matches, or null if none
		/// does. Because the public constructor gives every local gamer id 0, a lookup of 0 returns
		/// the first of them.
		/// </summary>
		public NetworkGamer FindGamerById(byte gamerId)
		{
			int count = this.allGamers.Count;
			for (int i = 0; i < count; i++)
			{
				NetworkGamer networkGamer = this.allGamers[i];
				if (networkGamer.Id == gamerId)
				{
					return networkGamer;
				}
			}
			return null;
		}

		/// <summary>
		/// The first gamer's player index becomes hostGamer, and each gamer sets bit (1 &lt;&lt;
		/// index) in userMask. For gamers at PlayerIndex.Two and PlayerIndex.Four (values 1 and 3),
		/// hostGamer is 1 and userMask is 2 | 8 = 10. A null sequence, a null or disposed gamer, or
		/// an empty sequence throws.
		/// </summary>
		private static void GetLocalGamers(IEnumerable<SignedInGamer> localGamers, out int hostGamer, out int userMask)
		{
			hostGamer = -1;
			userMask = 0;
			if (localGamers == null)
			{
				throw new ArgumentNullException("localGamers");
			}
			foreach (SignedInGamer signedInGamer in localGamers)
			{
				if (signedInGamer == null)
				{
					throw new Exception();
				}
				if (signedInGamer.IsDisposed)
				{
					throw new Exception();
				}
				int playerIndex = (int)signedInGamer.PlayerIndex;
				if (hostGamer < 0)
				{
					hostGamer = playerIndex;
				}
				userMask |= 1 << playerIndex;
			}
			if (hostGamer < 0)
			{
				throw new Exception();
			}
		}

		public static NetworkSession Join(AvailableNetworkSession availableSession)
		{
			return NetworkSession.EndJoin(NetworkSession.BeginJoin(availableSession, null, null));
		}

		public static NetworkSession JoinInvited(IEnumerable<SignedInGamer> localGamers)
		{
			return NetworkSession.EndJoinInvited(NetworkSession.BeginJoinInvited(localGamers, null, null));
		}

		public static NetworkSession JoinInvited(int maxLocalGamers)
		{
			return NetworkSession.EndJoinInvited(NetworkSession.BeginJoinInvited(maxLocalGamers, null, null));
		}

		/// <summary>
		/// Lower bound for MaxGamers: a Local session may hold one gamer, and every other session
		/// type needs two.
		/// </summary>
		private static int MinSupportedGamers(NetworkSessionType sessionType)
		{
			if (sessionType == NetworkSessionType.Local)
			{
				return 1;
			}
			return 2;
		}

		/// <summary>
		/// Forwards an accepted invite to InviteAccepted with a null sender; if no handler is
		/// attached, the invite is parked in pendingInviteAccepted.
		/// </summary>
		private static void OnInviteAccepted(object sender, InviteAcceptedEventArgs invite)
		{
			// Copied to a local so that the null check and the call use the same delegate, even if
			// the static field changes between them.
			EventHandler<InviteAcceptedEventArgs> inviteAccepted = NetworkSession.InviteAccepted;
			if (inviteAccepted != null)
			{
				inviteAccepted(null, invite);
			}
			else
			{
				NetworkSession.pendingInviteAccepted = invite;
			}
		}

		private unsafe void ProcessGamerJoined(ref byte* readData)
		{
		}

		private unsafe void ProcessGamerLeft(ref byte* readData)
		{
		}

		private unsafe void ProcessHostChanged(ref byte* readData)
		{
		}

		private unsafe void ProcessReceivedData(ref byte* readData)
		{
		}

		private unsafe void ProcessSessionPropertyChanged(ref byte* readData)
		{
		}

		private unsafe void ProcessStateChanged(ref byte* readData)
		{
		}

		private unsafe void ProcessUpdateNetworkStats(ref byte* readData)
		{
		}

		private void ProcessUpdateResults(int outputDataSize)
		{
		}

		private unsafe void ProcessUpdateSessionInfo(ref byte* readData)
		{
		}

		/// <summary>
		/// Runs queued events oldest first; because Count is checked again on each pass, an event
		/// queued by a running handler also runs before the loop ends.
		/// </summary>
		private void RaiseUpdateEvents()
		{
			while (this.pendingEvents.Count > 0)
			{
				this.pendingEvents.Dequeue()();
			}
		}

		public void ResetReady()
		{
		}

		private void SendAllowCommand(SessionInputCommand command, bool value)
		{
		}

		/// <summary>
		/// Host-only hook that runs before a session property changes. It throws when the session
		/// is disposed or is not the host, and it writes a command only when the value actually
		/// changes.
		/// </summary>
		private unsafe void sessionProperties_PropertyChanging(int propertyIndex, int? newValue)
		{
			if (this.kernelHandle == 0u)
			{
				throw new Exception();
			}
			if (!this.isHost)
			{
				throw new Exception();
			}
			int? currentValue = this.sessionProperties[propertyIndex];
			// Nullable equality: two nulls count as equal, and null never equals a set value, even
			// 0, because HasValue must match as well.
			if (!(newValue.GetValueOrDefault() == currentValue.GetValueOrDefault() & newValue.HasValue == currentValue.HasValue))
			{
				// Counts the words that follow the command word: the index and a presence flag,
				// plus the value when one is set.
				int fieldCount = (newValue != null) ? 3 : 2;
				UserPacketBuffer userPacketBuffer = this.packetBuffer;
				lock (userPacketBuffer)
				{
					// Worked sizes: setting property 2 to 5 appends 16 bytes (11, 2, 1, 5), and
					// clearing it appends 12 bytes (11, 2, 0).
					int requiredSize = userPacketBuffer.CurrentSize + 4 + 4 * fieldCount;
					if (requiredSize > userPacketBuffer.TotalSize)
					{
						userPacketBuffer.Grow(requiredSize);
					}
					// The pointer is read after any Grow, so the writes go to the buffer at its
					// new size; each write lands at CurrentSize, which then advances by 4.
					byte* ptr = (byte*)(void*)userPacketBuffer.Data.MappedPointer;
					*(int*)(ptr + userPacketBuffer.CurrentSize) = 11;
					userPacketBuffer.CurrentSize += 4;
					*(int*)(ptr + userPacketBuffer.CurrentSize) = propertyIndex;
					userPacketBuffer.CurrentSize += 4;
					if (newValue != null)
					{
						*(int*)(ptr + userPacketBuffer.CurrentSize) = 1;
						userPacketBuffer.CurrentSize += 4;
						*(int*)(ptr + userPacketBuffer.CurrentSize) = newValue.Value;
						userPacketBuffer.CurrentSize += 4;
					}
					else
					{
						*(int*)(ptr + userPacketBuffer.CurrentSize) = 0;
						userPacketBuffer.CurrentSize += 4;
					}
				}
			}
		}

		/// <summary>
		/// Appends command word 8, then the new maximum and the new private slot count, 12 bytes in
		/// all, and then updates the local fields. The disposed and host checks come first, so a
		/// rejected call leaves both the buffer and the fields unchanged.
		/// </summary>
		private unsafe void SetGamerSlots(int newMaxGamers, int newPrivateGamerSlots)
		{
			if (this.kernelHandle == 0u)
			{
				throw new Exception();
			}
			if (!this.isHost)
			{
				throw new Exception();
			}
			UserPacketBuffer userPacketBuffer = this.packetBuffer;
			lock (userPacketBuffer)
			{
				int requiredSize = userPacketBuffer.CurrentSize + 4 + 8;
				if (requiredSize > userPacketBuffer.TotalSize)
				{
					userPacketBuffer.Grow(requiredSize);
				}
				byte* ptr = (byte*)(void*)userPacketBuffer.Data.MappedPointer;
				*(int*)(ptr + userPacketBuffer.CurrentSize) = 8;
				userPacketBuffer.CurrentSize += 4;
				*(int*)(ptr + userPacketBuffer.CurrentSize) = newMaxGamers;
				userPacketBuffer.CurrentSize += 4;
				*(int*)(ptr + userPacketBuffer.CurrentSize) = newPrivateGamerSlots;
				userPacketBuffer.CurrentSize += 4;
			}
			this.maxGamers = newMaxGamers;
			this.privateGamerSlots = newPrivateGamerSlots;
		}

		public void StartGame()
		{
			this.WriteTransitionCommand(SessionInputCommand.StartGame, NetworkSessionState.Lobby);
		}

		public void Update()
		{
		}

		/// <summary>
		/// Switches sessionState and raises the matching event on the calling thread without
		/// writing to the packet buffer; any other command does nothing.
		/// </summary>
		private void WriteTransitionCommand(SessionInputCommand command, NetworkSessionState requiredState)
		{
			switch (command)
			{
				case SessionInputCommand.StartGame:
					this.sessionState = NetworkSessionState.Playing;
					// The null-conditional call lets the state change even when no handler is
					// attached.
					this.GameStarted?.Invoke(this, new GameStartedEventArgs());
					break;

				case SessionInputCommand.EndGame:
					// Returning to the lobby clears IsReady on allGamers entries, one for each
					// local gamer counted from the start, so IsEveryoneReady turns false until
					// those gamers are ready again.
					this.sessionState = NetworkSessionState.Lobby;
					{
						for (int i = 0; i < this.localGamers.Count; i++)
						{
							this.allGamers[i].IsReady = false;
						}
						this.GameEnded?.Invoke(this, new GameEndedEventArgs());
						break;
					}
				default:
					break;
			}
		}

		public GamerCollection<NetworkGamer> AllGamers => this.allGamers;

		public bool AllowHostMigration
		{
			get
			{
				return this.allowHostMigration;
			}
			// Only a real change sends the command and stores the value; assigning the current
			// value does nothing.
			set
			{
				if (value != this.allowHostMigration)
				{
					this.SendAllowCommand(SessionInputCommand.SetHostMigration, value);
					this.allowHostMigration = value;
				}
			}
		}

		public bool AllowJoinInProgress
		{
			get
			{
				return this.allowJoinInProgress;
			}
			// A Ranked session rejects a change, but assigning the value it already has returns
			// before that check and does not throw.
			set
			{
				if (value != this.allowJoinInProgress)
				{
					if (this.sessionType == NetworkSessionType.Ranked)
					{
						throw new Exception();
					}
					this.SendAllowCommand(SessionInputCommand.SetJoinInProgress, value);
					this.allowJoinInProgress = value;
				}
			}
		}

		public int BytesPerSecondReceived => this.bytesPerSecondReceived;

		public int BytesPerSecondSent => this.bytesPerSecondSent;

		public NetworkGamer Host => this.host;

		public bool IsDisposed => this.kernelHandle == 0u;

		/// <summary>
		/// An empty session reports false; otherwise the loop stops at the first gamer that is not
		/// ready.
		/// </summary>
		public bool IsEveryoneReady
		{
			get
			{
				int count = this.allGamers.Count;
				bool result;
				if (count == 0)
				{
					result = false;
				}
				else
				{
					for (int i = 0; i < count; i++)
					{
						NetworkGamer networkGamer = this.allGamers[i];
						if (!networkGamer.IsReady)
						{
							return false;
						}
					}
					result = true;
				}
				return result;
			}
		}

		public bool IsHost => this.isHost;

		public GamerCollection<LocalNetworkGamer> LocalGamers => this.localGamers;

		public int MaxGamers
		{
			get
			{
				return this.maxGamers;
			}
			// Accepted values are at least MinSupportedGamers, at most 31, and no fewer than the
			// one counted public slot plus privateGamerSlots. For a non-Local session with 2
			// private slots, 3 through 31 pass; any other value throws ArgumentOutOfRangeException
			// before anything is written.
			set
			{
				if (value != this.maxGamers)
				{
					int fullPublicSlots;
					int fullPrivateSlots;
					this.CountFullGamerSlots(out fullPublicSlots, out fullPrivateSlots);
					if (value < NetworkSession.MinSupportedGamers(this.sessionType) || value > NetworkSession.MaxSupportedGamers || value < fullPublicSlots + this.privateGamerSlots)
					{
						throw new ArgumentOutOfRangeException("value");
					}
					this.SetGamerSlots(value, this.privateGamerSlots);
				}
			}
		}

		internal NetworkSimulator NetworkSimulator => this.networkSimulator;

		internal UserPacketBuffer PacketBuffer => this.packetBuffer;

		public GamerCollection<NetworkGamer> PreviousGamers => this.previousGamers;

		public int PrivateGamerSlots
		{
			get
			{
				return this.privateGamerSlots;
			}
			// The value must lie between the one counted private slot and maxGamers minus the one
			// counted public slot; with maxGamers 8 that range is 1 through 7. The public
			// constructor's maxGamers of 1 leaves no valid range, so any change on such a session
			// throws.
			set
			{
				if (value != this.privateGamerSlots)
				{
					int fullPublicSlots;
					int fullPrivateSlots;
					this.CountFullGamerSlots(out fullPublicSlots, out fullPrivateSlots);
					if (value < fullPrivateSlots || value > this.maxGamers - fullPublicSlots)
					{
						throw new ArgumentOutOfRangeException("value");
					}
					this.SetGamerSlots(this.maxGamers, value);
				}
			}
		}

		public GamerCollection<NetworkGamer> RemoteGamers => this.remoteGamers;

		public NetworkSessionProperties SessionProperties => this.sessionProperties;

		public NetworkSessionState SessionState => this.sessionState;

		public NetworkSessionType SessionType => this.sessionType;

		/// <summary>
		/// Both simulation settings pass straight through to the NetworkSimulator owned by this
		/// session.
		/// </summary>
		public TimeSpan SimulatedLatency
		{
			get
			{
				return this.networkSimulator.SimulatedLatency;
			}
			set
			{
				this.networkSimulator.SimulatedLatency = value;
			}
		}

		public float SimulatedPacketLoss
		{
			get
			{
				return this.networkSimulator.SimulatedPacketLoss;
			}
			set
			{
				this.networkSimulator.SimulatedPacketLoss = value;
			}
		}

		/// <summary>
		/// Shape of the callbacks queued in pendingEvents: they take no arguments and return
		/// nothing.
		/// </summary>
		private delegate void PendingEvent();
	}
}
