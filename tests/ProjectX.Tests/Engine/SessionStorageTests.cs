using System;
using System.IO;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace ProjectX.Tests.Engine
{
    public class SessionStorageTests
    {
        [Fact]
        public void LocalSessionStartsInLobbyAndLoopsBroadcastsBackToTheSender()
        {
            // A local session created through the Begin and End pair starts in Lobby, with the one
            // local gamer as its host.
            NetworkSession session = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.Local,
                Gamer.SignedInGamers, 8, 0, new NetworkSessionProperties(), null, null));
            Assert.Equal(NetworkSessionState.Lobby, session.SessionState);
            Assert.False(session.IsDisposed);
            LocalNetworkGamer me = session.LocalGamers[0];
            Assert.Same(me, session.Host);
            // The signed-in collection returns the same profile for every index, so index Two's
            // gamertag matches the local gamer's.
            Assert.Equal(Gamer.SignedInGamers[PlayerIndex.Two].Gamertag, me.Gamertag);

            var writer = new PacketWriter();
            writer.Write((byte)7);
            writer.Write(1234);
            // The first packet is one byte plus a 4-byte int, which is the 5 bytes read back
            // below.
            me.SendData(writer, SendDataOptions.ReliableInOrder);
            // The writer is reused, and the second packet reads back as 1 byte, so sending is
            // expected to empty the writer.
            writer.Write(true);
            me.SendData(writer, SendDataOptions.InOrder, session.Host);

            var reader = new PacketReader();
            Assert.True(me.IsDataAvailable);
            // Both the broadcast and the send to the host come back to this gamer, which is named
            // as the sender.
            me.ReceiveData(reader, out NetworkGamer sender);
            Assert.Same(me, sender);
            Assert.Equal(5, reader.Length);
            Assert.Equal(7, reader.ReadByte());
            Assert.Equal(1234, reader.ReadInt32());
            me.ReceiveData(reader, out sender);
            Assert.Equal(1, reader.Length);
            Assert.True(reader.ReadBoolean());
            // After both packets are read, no data is left.
            Assert.False(me.IsDataAvailable);
            session.Dispose();
            Assert.True(session.IsDisposed);
        }

        [Fact]
        public void ReadyStartAndEndMoveTheStateAndRaiseEvents()
        {
            // A session built directly already holds a local gamer at index 0, and that gamer is
            // not ready.
            var session = new NetworkSession();
            int started = 0, ended = 0;
            session.GameStarted += (s, e) => started++;
            session.GameEnded += (s, e) => ended++;
            Assert.False(session.IsEveryoneReady);
            session.LocalGamers[0].IsReady = true;
            Assert.True(session.IsEveryoneReady);

            session.StartGame();
            Assert.Equal(NetworkSessionState.Playing, session.SessionState);
            // Ending the game returns to Lobby and clears each local gamer's ready flag, which is
            // checked below.
            session.EndGame();
            Assert.Equal(NetworkSessionState.Lobby, session.SessionState);
            Assert.Equal(1, started);
            Assert.Equal(1, ended);
            Assert.False(session.LocalGamers[0].IsReady);

            int joined = 0;
            // Subscribing raises GamerJoined at once for the gamer already present, so the count
            // is 1 without anyone joining.
            session.GamerJoined += (s, e) => joined++;
            Assert.Equal(1, joined);
        }

        [Fact]
        public void SaveDeviceWritesReadsAndTellsWhetherAFileExists()
        {
            // The old value is kept so finally can restore it for later tests.
            string root = Directory.CreateTempSubdirectory().FullName;
            string previous = Environment.GetEnvironmentVariable("PROJECTX_SAVE_DIR");
            Environment.SetEnvironmentVariable("PROJECTX_SAVE_DIR", root);
            try
            {
                // The constructor reads the variable, so the device root is fixed at this point,
                // as Root/Game.
                var device = new PCSaveDevice("Game");
                Assert.False(device.FileExists("Save", "options"));
                // Save creates the Save folder before writing, so the first save needs no setup.
                device.Save("Save", "options", s => { using (var w = new StreamWriter(s)) w.WriteLine("True"); });
                Assert.True(device.FileExists("Save", "options"));
                string line = null;
                device.Load("Save", "options", s => { using (var r = new StreamReader(s)) line = r.ReadLine(); });
                Assert.Equal("True", line);
                // Opening the missing file throws and Load swallows it, so the throwing callback
                // never runs and the test goes on.
                device.Load("Save", "missing", s => throw new InvalidOperationException());

                var player = new PlayerSaveDevice(PlayerIndex.One);
                bool selected = false, changed = false;
                player.DeviceSelected += (s, e) => selected = true;
                Microsoft.Xna.Framework.Storage.StorageDevice.DeviceChanged += (s, e) => changed = true;
                // PromptForDevice only sets a flag; the next Update selects and creates the folder
                // and raises DeviceSelected.
                player.PromptForDevice();
                player.Update(new GameTime());
                Assert.True(selected && player.IsReady);
                // Deleting the root makes IsReady false. The next Update then reports the
                // disconnect and raises StorageDevice.DeviceChanged.
                Directory.Delete(root, true);
                player.Update(new GameTime());
                Assert.True(changed);
                Assert.False(player.IsReady);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PROJECTX_SAVE_DIR", previous);
                // The test body may already have deleted the folder, so the delete runs only if it
                // still exists.
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }
    }
}
