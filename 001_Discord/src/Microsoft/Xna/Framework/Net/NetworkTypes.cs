/*
 * Provides session, gamer and packet types under the XNA networking namespace that deliver data
 * only within this process. A PacketWriter collects bytes in a memory stream; a
 * LocalNetworkGamer's SendData takes those bytes as one array and queues it, with the sender, in
 * the inbox of each local gamer it targets. ReceiveData takes the oldest queued packet, loads it
 * into a PacketReader, and reports who sent it. Voice and round-trip members return fixed values.
 * Gamer lists and available-session lists can only be read from outside this assembly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked,
    }

    /// <summary>
    /// A new session is in the lobby.
    /// </summary>
    public enum NetworkSessionState
    {
        Lobby,
        Playing,
    }

    public enum NetworkSessionEndReason
    {
        ClientSignedOut,
        HostEndedSession,
        RemovedByHost,
        Disconnected,
    }

    /// <summary>
    /// Delivery options; a local session delivers every packet, in order.
    /// </summary>
    public enum SendDataOptions
    {
        None,
        Reliable,
        InOrder,
        ReliableInOrder,
    }

    /// <summary>
    /// Both bits may be set, so a local host has the value 3; the NetworkGamer constructor tests
    /// each bit on its own.
    /// </summary>
    [Flags]
    public enum NetworkGamerState
    {
        IsHost = 1,
        IsLocal = 2,
    }

    internal enum SessionInputCommand
    {
        StartGame,
        EndGame,
        SetHostMigration,
        SetJoinInProgress,
    }

    public class GameEndedEventArgs : EventArgs
    {
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    /// <summary>
    /// A read-only list of gamers.
    /// </summary>
    public class GamerCollection<T> : IEnumerable<T> where T : Gamer
    {
        /// <summary>
        /// Insert only appends, so gamers keep the order in which they were added.
        /// </summary>
        readonly List<T> _gamers = new List<T>();

        public int Count
        {
            get { return _gamers.Count; }
        }

        public T this[int index]
        {
            get { return _gamers[index]; }
        }

        internal void Insert(T gamer)
        {
            _gamers.Add(gamer);
        }

        /// <summary>
        /// Returning the struct enumerator lets a foreach over this collection run without boxing
        /// an enumerator.
        /// </summary>
        public List<T>.Enumerator GetEnumerator()
        {
            return _gamers.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return _gamers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _gamers.GetEnumerator();
        }
    }

    /// <summary>
    /// Eight and more integer slots that describe a session.
    /// </summary>
    public class NetworkSessionProperties
    {
        /// <summary>
        /// There are sixteen slots, numbered 0 to 15; any other index throws, and null means the
        /// slot has no value.
        /// </summary>
        readonly int?[] _values = new int?[16];

        public int? this[int index]
        {
            get { return _values[index]; }
            set { _values[index] = value; }
        }
    }

    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(NetworkSession session, byte id, int internalIndex, string gamertag, NetworkGamerState state)
        {
            Session = session;
            Id = id;
            InternalIndex = internalIndex;
            Gamertag = gamertag;
            IsHost = (state & NetworkGamerState.IsHost) != 0;
            IsLocal = (state & NetworkGamerState.IsLocal) != 0;
        }

        public NetworkSession Session { get; private set; }
        public byte Id { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsLocal { get; private set; }
        public bool IsReady { get; internal set; }
        /// <summary>
        /// Voice, muting and round-trip time are not tracked here: these members always return
        /// false or zero.
        /// </summary>
        public bool HasVoice
        {
            get { return false; }
        }
        public bool IsTalking
        {
            get { return false; }
        }
        public bool IsMutedByLocalUser
        {
            get { return false; }
        }
        public TimeSpan RoundtripTime
        {
            get { return TimeSpan.Zero; }
        }
        public bool HasLeftSession { get; internal set; }
        internal int InternalIndex { get; private set; }
    }

    /// <summary>
    /// A gamer on this machine. Data sent to everyone reaches every local gamer of the session,
    /// the sender included; data sent to a local recipient reaches that gamer. Each gamer
    /// receives its packets in the order they were sent.
    /// </summary>
    public class LocalNetworkGamer : NetworkGamer
    {
        /// <summary>
        /// Each entry pairs the packet's bytes with the gamer that sent them, so ReceiveData can
        /// report the sender.
        /// </summary>
        readonly Queue<KeyValuePair<byte[], NetworkGamer>> _inbox = new Queue<KeyValuePair<byte[], NetworkGamer>>();

        internal LocalNetworkGamer(NetworkSession session, uint gamerKey, NetworkGamerState state, byte id,
            int internalIndex, string gamertag, PlayerIndex playerIndex)
            : base(session, id, internalIndex, gamertag, state)
        {
            SignedInGamer = Gamer.SignedInGamers[playerIndex];
        }

        public SignedInGamer SignedInGamer { get; private set; }

        /// <summary>
        /// Hides the base property so that a local gamer's ready flag can be set from outside this
        /// assembly.
        /// </summary>
        public new bool IsReady
        {
            get { return base.IsReady; }
            set { base.IsReady = value; }
        }

        public bool IsDataAvailable
        {
            get { return _inbox.Count > 0; }
        }

        public void SendData(PacketWriter data, SendDataOptions options)
        {
            // Taking the packet empties the writer, so it can be refilled for the next send. The
            // same array is queued for every recipient.
            byte[] packet = data.TakePacket();
            // Any gamer that is not a LocalNetworkGamer fails the cast and gets nothing.
            foreach (NetworkGamer gamer in Session.AllGamers)
                (gamer as LocalNetworkGamer)?._inbox.Enqueue(new KeyValuePair<byte[], NetworkGamer>(packet, this));
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            // The writer is emptied even when the recipient is not local and the packet is
            // dropped.
            byte[] packet = data.TakePacket();
            (recipient as LocalNetworkGamer)?._inbox.Enqueue(new KeyValuePair<byte[], NetworkGamer>(packet, this));
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            // Dequeue throws if the inbox is empty, so check IsDataAvailable first.
            var packet = _inbox.Dequeue();
            data.Fill(packet.Key);
            sender = packet.Value;
            // The length in bytes of the packet just loaded into the reader.
            return packet.Key.Length;
        }

        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }
    }

    /// <summary>
    /// Writes a packet; SendData takes what was written and leaves the writer empty.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        internal byte[] TakePacket()
        {
            // Flush first, so any bytes the BinaryWriter still holds reach the stream before
            // ToArray copies it.
            Flush();
            var stream = (MemoryStream)BaseStream;
            byte[] packet = stream.ToArray();
            // Setting the length to zero also brings the position back to 0, so the next write
            // starts a fresh packet.
            stream.SetLength(0);
            return packet;
        }
    }

    /// <summary>
    /// Reads the packet ReceiveData last put in it, from the start.
    /// </summary>
    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public int Length
        {
            // The stream's long length is cast to int.
            get { return (int)BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        internal void Fill(byte[] packet)
        {
            var stream = (MemoryStream)BaseStream;
            // Truncate before writing, or a shorter packet would leave the tail of the previous,
            // longer one to be read.
            stream.SetLength(0);
            stream.Write(packet, 0, packet.Length);
            stream.Position = 0;
        }
    }

    public class QualityOfService
    {
        public TimeSpan AverageRoundtripTime { get; internal set; }
    }

    public class AvailableNetworkSession
    {
        public NetworkSessionProperties SessionProperties { get; internal set; }
        public QualityOfService QualityOfService { get; internal set; }
    }

    public class AvailableNetworkSessionCollection : IEnumerable<AvailableNetworkSession>
    {
        readonly List<AvailableNetworkSession> _sessions = new List<AvailableNetworkSession>();

        public int Count
        {
            get { return _sessions.Count; }
        }

        public AvailableNetworkSession this[int index]
        {
            get { return _sessions[index]; }
        }

        public IEnumerator<AvailableNetworkSession> GetEnumerator()
        {
            return _sessions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class NetworkSimulator
    {
        public TimeSpan SimulatedLatency { get; set; }
        public float SimulatedPacketLoss { get; set; }
    }

    /// <summary>
    /// Unmanaged memory that session commands are written into.
    /// </summary>
    internal class UserPacketBuffer
    {
        internal struct Mapping
        {
            public IntPtr MappedPointer;
        }

        public Mapping Data;

        public UserPacketBuffer(int size, bool unused)
        {
            // The memory is unmanaged, so the garbage collector does not free it.
            Data.MappedPointer = Marshal.AllocHGlobal(size);
            TotalSize = size;
        }

        /// <summary>
        /// Grow does not change CurrentSize; whoever writes into the buffer keeps track of it.
        /// </summary>
        public int CurrentSize { get; set; }
        public int TotalSize { get; private set; }

        public void Grow(int size)
        {
            // Reallocation can move the block, so any MappedPointer copied out earlier is stale
            // afterwards; the existing contents are kept up to the smaller of the old and new
            // sizes.
            Data.MappedPointer = Marshal.ReAllocHGlobal(Data.MappedPointer, size);
            TotalSize = size;
        }
    }
}
