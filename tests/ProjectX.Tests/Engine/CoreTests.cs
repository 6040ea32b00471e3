/*
 * Checks engine helpers one by one with fixed inputs and traced numbers. The helpers are a thread
 * pool, bitfield packing, integer and seeded randoms, angle wrapping, number-to-text formatting, a
 * recycling pool and the culling camera. The tests share no state, except that the integer random
 * draws are not seeded.
 */
using System.Collections.Generic;
using System.Text;
using Discord;
using Discord.Graphics;
using Microsoft.Xna.Framework;
using Xunit;

namespace ProjectX.Tests.Engine
{
    public class CoreTests
    {
        [Fact]
        public void APoolTaskStillRunningIsWaitedForByTheNextFramesUpdate()
        {
            var pool = new Discord.Runtime.ThreadPoolComponent(null);
            bool done = false;
            // The task sleeps 200 ms, and done is already true when Update returns, so Update must
            // wait for the unfinished task.
            pool.AddTask(() => { System.Threading.Thread.Sleep(200); done = true; }, null, null);
            pool.Update(new GameTime());
            Assert.True(done);
        }

        [Fact]
        public void BitfieldReadsBackLastInFirstOut()
        {
            // As the soldier input packs its stick: X then Y, read back Y first.
            int field = 0;
            // Nine is packed into 4 bits, then 3 into 4 bits, then a flag. Reads come back in
            // reverse order, and after the last read the field is 0 again.
            Utility.AddToBitfield(ref field, 4, 9);
            Utility.AddToBitfield(ref field, 4, 3);
            Utility.AddToBitfield(ref field, true);
            Assert.True(Utility.ReadBoolFromBitfield(ref field));
            Assert.Equal(3, Utility.ReadIntFromBitfield(ref field, 4));
            Assert.Equal(9, Utility.ReadIntFromBitfield(ref field, 4));
            Assert.Equal(0, field);
        }

        [Fact]
        public void IntRandomExcludesUpperBoundSoCountIsAValidIndex()
        {
            var seen = new HashSet<int>();
            // Over 2000 draws from (0, 3), only 0, 1 and 2 appear, so the upper bound is never
            // returned.
            for (int i = 0; i < 2000; i++)
                seen.Add(Utility.RandomBetween(0, 3));
            Assert.Equal(new HashSet<int> { 0, 1, 2 }, seen);
            // Equal bounds return the lower bound.
            Assert.Equal(0, Utility.RandomBetween(0, 0));
        }

        [Fact]
        public void SeededRandomReplaysOnAnotherPeer()
        {
            var shooter = new FastRandom(2000);
            // The seed is read before the draw. Calling Reinitialise with it on another instance
            // replays the same float.
            uint seed = shooter.Seed;
            float a = Utility.RandomBetween(shooter, -1, 1);
            var peer = new FastRandom(5);
            peer.Reinitialise(seed);
            Assert.Equal(a, Utility.RandomBetween(peer, -1, 1));
            // A seed of 0 is not kept as 0.
            Assert.NotEqual(0u, new FastRandom(0).Seed);
        }

        [Fact]
        public void AnglesWrapForThePacketByteAndTheShortestTurn()
        {
            // (0, -1) maps to 3π/2, so angles come back in 0..2π rather than as negatives.
            Assert.Equal(3 * MathHelper.PiOver2, Utility.Vector2ToRadians(new Vector2(0, -1)), 4);
            // 2π - 0.1 minus 0.1 is 2π - 0.2, which wraps to -0.2.
            Assert.Equal(-0.2f, Utility.FAngleDiff(MathHelper.TwoPi - 0.1f, 0.1f, false), 4);
            // π + 0.1 comes back as 0.1.
            Assert.Equal(0.1f, Utility.HalfWrapAngle(MathHelper.Pi + 0.1f), 4);
            // Easing toward a target across the wrap goes the short way and snaps at the end.
            Assert.True(Utility.TurnTo(3.1f, -3.1f, 0.5f) > 3.1f);
            // A current value within a small distance of the target snaps to exactly 1.
            Assert.Equal(1f, Utility.TurnTo(1.0005f, 1f, 0.05f));
        }

        [Fact]
        public void NumbersAppendWithoutGarbageInTheirFormats()
        {
            var sb = new StringBuilder();
            sb.AppendWithoutGarbage(-407);
            sb.Append(' ');
            sb.AppendWithoutGarbage(2.06f, 1);
            sb.Append(' ');
            Utility.TwoDigitFormat(sb, 3);
            // -407 keeps its sign, 2.06 at one decimal rounds to 2.1, and 3 is padded to 03.
            Assert.Equal("-407 2.1 03", sb.ToString());
            var digits = new List<char>();
            // Digits come out lowest first, so 120 gives '0', '2', '1'.
            Utility.IntToCharList(digits, 120);
            Assert.Equal(new[] { '0', '2', '1' }, digits);
        }

        [Fact]
        public void PoolReusesReturnedItemsAndRecyclesTheOldestWhenFull()
        {
            // Items come out in the order added. With both items in use, the third call hands back
            // "a", the oldest.
            var pool = new PoolList<string>();
            pool.AddToPool("a");
            pool.AddToPool("b");
            Assert.Equal("a", pool.GetNextAvailable());
            Assert.Equal("b", pool.GetNextAvailable());
            Assert.Equal("a", pool.GetNextAvailable());
            // Freeing the first active node leaves one active item, and the next call hands out
            // "b".
            pool.MakeUnusedAt(pool.Actives.First);
            Assert.Single(pool.Actives);
            Assert.Equal("b", pool.GetNextAvailable());
        }

        [Fact]
        public void CameraMapsWorldToScreenAndStaysInsideTheWorld()
        {
            // The view is 1280 by 720 at zoom 1, and the world bounds are 4000 by 2000.
            var camera = new Camera2DwCull(new Vector2(1280, 720), Vector2.Zero, 0, 1, 1, 0.2f, 0.5f, 1.5f,
                new Rectangle(0, 0, 4000, 2000), 0.13f);
            camera.SetPosition(new Vector2(1000, 1000));
            // The camera position lands at the centre of the screen.
            Assert.Equal(new Vector2(640, 360), camera.WorldToScreen(new Vector2(1000, 1000)));
            // The view's top-left is the camera position minus half the screen: 1000 - 640 = 360
            // and 1000 - 360 = 640.
            Assert.Equal(new Rectangle(360, 640, 1280, 720), camera.ViewPort);
            camera.Zoom = 2;
            // At zoom 2, the offset (50, 25) from the camera doubles to (100, 50) from the screen
            // centre, giving (740, 410).
            Assert.Equal(new Vector2(740, 410), camera.WorldToScreen(new Vector2(1050, 1025)));

            camera.Zoom = 1;
            camera.TrackingPoly = new CameraPosition { Position = new Vector2(-500, 5000), Clamp = true };
            camera.Update(new GameTime(), 1 / 60f);
            // With Clamp set, the target (-500, 5000) is held inside the world: x stops at half
            // the width, 640, and y at 2000 - 360 = 1640.
            Assert.Equal(new Vector2(640, 1640), camera.Position);
        }
    }
}
