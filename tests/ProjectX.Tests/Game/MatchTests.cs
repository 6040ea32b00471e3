/*
 * Drives the one shared running game through each match type, using the fixture's key feeding and
 * frame stepping. Each test starts a match through the main menu and the lobby, then changes
 * world, rules or soldier state directly, often through private members by reflection. It then
 * waits, a bounded number of frames, for the game to react. Tests end either by quitting to the
 * lobby or by a match end that returns there, so the next test can reach the main menu again.
 */
using System.Linq;
using System.Reflection;
using Discord.Collisions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ProjectX;
using ProjectX.Entity.AI;
using ProjectX.Gameplay;
using ProjectX.Gameplay.Soldier;
using ProjectX.Graphics;
using ProjectX.Weapons;
using Discord.Particles;
using ProjectX.ScreenManagment;
using ProjectX.ScreenManagment.Screens;
using Xunit;

namespace ProjectX.Tests.Game
{
    /// <summary>
    /// The collection gives every test the same GameFixture, and with test parallelization turned
    /// off the tests run one at a time against that one game, each starting from wherever the last
    /// left it.
    /// </summary>
    [Collection("Game")]
    public class MatchTests
    {
        readonly GameFixture g;

        public MatchTests(GameFixture fixture)
        {
            g = fixture;
        }

        /// <summary>
        /// Reads the lobby's private OptionsIndex, the setting row now highlighted, so Set can tell
        /// when Down has reached the wanted row.
        /// </summary>
        int LobbyOption(LobbyScreen lobby)
        {
            return (int)typeof(LobbyScreen).GetField("OptionsIndex", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lobby);
        }

        /// <summary>
        /// Main menu, Play, then in the lobby the arrow keys pick a setting and Enter steps it.
        /// </summary>
        void Set(LobbyScreen lobby, int option, System.Func<bool> done)
        {
            // Only Down is pressed, so the loop stops when a Down press lands the highlight on the
            // given row.
            while (LobbyOption(lobby) != option)
                g.Press(Keys.Down);
            // Each Enter steps the setting one value on. The loop stops as soon as the wanted
            // value shows, and the assert fails if eight presses never reach it.
            for (int i = 0; i < 8 && !done(); i++)
                g.Press(Keys.Enter);
            Assert.True(done());
        }

        /// <summary>
        /// Leaves the game in a running match with the local soldier active, whichever screen it
        /// started on.
        /// </summary>
        World StartMatch(GameType type, string map, int bots)
        {
            g.ToMainMenu();
            // Entry 0 of the main menu is Play.
            g.Choose(0);
            g.Until(() => g.Top is LobbyScreen && g.Top.ScreenState == ScreenState.Active);
            var lobby = (LobbyScreen)g.Top;
            // The world is read once here, and the lambdas below check its fields as Enter steps
            // the lobby settings.
            World world = GlobalShare.world;
            // Rows 0, 1 and 4 are the ones whose values the conditions check: game type, map and
            // bot limit index.
            Set(lobby, 0, () => world.GameType == type);
            Set(lobby, 1, () => world.MapName == map);
            Set(lobby, 4, () => world.BotLimitIndex == bots);
            // X starts the match from the lobby.
            g.Press(Keys.X);
            g.Until(() => g.Find<GameplayScreen>() != null && world.Initialized, 1200);
            // Enter is pressed until the soldier becomes active. Each try is 20 frames plus the
            // four of a press, so 40 tries allow up to 960 frames.
            for (int i = 0; i < 40 && !GlobalShare.LocalPlayer.Soldier.Active; i++)
            {
                g.Frames(20);
                g.Press(Keys.Enter);
            }
            Assert.True(GlobalShare.LocalPlayer.Soldier.Active);
            return world;
        }

        /// <summary>
        /// The mouse is read against the screen's centre, and each move to one side turns the
        /// aim that way. The first step lets the skeleton catch up with a soldier just placed.
        /// </summary>
        void Face(Soldier me, Facing facing)
        {
            // One update with no keys, so the skeleton catches up before the mouse is read.
            g.Hold(1);
            int moves = 0;
            do
            {
                // x 1200 lies right of the centre and x 80 left of it.
                Mouse.SetPosition(facing == Facing.Right ? 1200 : 80, 360);
                g.Hold(1);
            } while (me.FacingDirection != facing && ++moves < 3);
            Assert.Equal(facing, me.FacingDirection);
        }

        [Fact]
        public void DeathmatchOnBridgePlaysWithBotsAndEndsOnTheScoreLimit()
        {
            // Bot limit index 7, so the bots' waypoint walking can be watched.
            World world = StartMatch(GameType.Deathmatch, "Bridge", 7);
            // The hills scroll by their own speed, not with the camera.
            BackgroundLayer hills = GlobalShare.Layers.CenteredBacks.First(b => b.BackType == BackLayerType.Scroller);
            float hillsX = hills.sprite.Position.X;
            g.Frames(30);
            // Over 30 frames the hills must move by 1 to 12 pixels, whatever the camera does.
            Assert.InRange(hills.sprite.Position.X - hillsX, 1, 12);
            g.Until(() => world.AImanager.AiUnits.Any(bot => bot.Active && bot.Current != null), 600);
            // A snapshot of each bot's waypoint, so a later change of waypoint shows that the bot
            // walked.
            var firstNodes = world.AImanager.AiUnits.ToDictionary(bot => bot, bot => bot.Current);
            // The bots walk the waypoint graph: one of them reaches another waypoint.
            g.Until(() => world.AImanager.AiUnits.Any(bot => bot.Active && bot.Current != null && bot.Current != firstNodes[bot]), 1200);
            // Saved stats before the win, to compare with those written after the match.
            PlayerStats before = PlayerStats.Load(false);
            // Setting the local score to the winning score makes the rules end the match.
            GlobalShare.LocalPlayer.Soldier.Score = world.WinningScore;
            g.Until(() => world.GameWon);
            g.Until(() => g.Top is LobbyScreen && g.Top.ScreenState == ScreenState.Active, 1800);
            PlayerStats after = PlayerStats.Load(false);
            // A win adds exactly one to MatchesWon and some XP to the saved stats.
            Assert.Equal(before.MatchesWon + 1, after.MatchesWon);
            Assert.True(after.XP > before.XP);
        }

        [Fact]
        public void TeamDeathmatchOnComplexShowsScoresStatsAndPauseAndEndsOnTheTimeLimit()
        {
            World world = StartMatch(GameType.TeamDeathmatch, "Complex", 7);
            // Tab held for 5 steps shows the score screen, and two frames after release it is
            // hidden.
            g.Hold(5, Keys.Tab);
            Assert.True(world.ScoreScreen.Visible);
            g.Frames(2);
            Assert.False(world.ScoreScreen.Visible);
            // P shows the player stat panel.
            g.Hold(5, Keys.P);
            Assert.True(world.PlayerStatPanel.Visible);
            g.Frames(2);
            g.Press(Keys.Escape);
            g.Until(() => g.Top is GameMenuScreen && g.Top.ScreenState == ScreenState.Active);
            // Entry 0 of the pause menu goes back to the match.
            g.Choose(0);
            g.Until(() => g.Top is GameplayScreen);
            Assert.True(GlobalShare.StatScreen.ShowBar);
            // Red leads 1 to 0 when time runs out, so the time limit ends the match with a winner
            // instead of the sudden death a tie brings.
            RulesEngine.RedScore = 1;
            RulesEngine.GreenScore = 0;
            world.TotalElapsedTime = world.MaxTime + 1;
            g.Until(() => world.GameWon);
            g.Until(() => g.Top is LobbyScreen && g.Top.ScreenState == ScreenState.Active, 1800);
        }

        [Fact]
        public void CaptureTheFlagOnTrainyardCapturesGoesToSuddenDeathOnATieAndEndsOnTheScoreLimit()
        {
            World world = StartMatch(GameType.CaptureTheFlag, "Trainyard", 0);
            Soldier me = GlobalShare.LocalPlayer.Soldier;
            // The team decides which flag is the enemy's and which base is home, and a non-red
            // player gets the green flag and the blue base.
            bool red = GlobalShare.LocalPlayer.Team == Team.Red;
            Flag enemyFlag = red ? world.FlagGreen : world.FlagRed;
            FlagBase home = red ? world.FlagBaseRed : world.FlagBaseBlue;
            int score = RulesEngine.GetScore(GlobalShare.LocalPlayer.Team);

            // A flag dropped where the soldier stood comes to rest with its pole on the ground.
            g.Until(() => me.IsOnGround, 300);
            Vector2 stood = me.Position;
            // The soldier is moved away, above his own base, so he doesn't touch the dropped flag,
            // which he would pick up by standing on it.
            me.Position = home.Position - new Vector2(0, 80);
            // Drop(Vector2) is private and overloaded, so it is picked by its parameter type.
            typeof(Flag).GetMethod("Drop", BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(Vector2) })
                .Invoke(enemyFlag, new object[] { stood });
            g.Until(() => (bool)typeof(Flag).GetField("onGround", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(enemyFlag), 120);
            float pole = (float)typeof(Flag).GetField("halfHeight", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(enemyFlag);
            // The soldier's feet were at stood.Y + HalfHeight, and the flag's centre plus its half
            // height must land on that same Y, to whole pixels.
            Assert.Equal(stood.Y + Soldier.HalfHeight, enemyFlag.Position.Y + pole, 0);

            // The soldier is put on the flag every frame until it names him as its carrier.
            g.Until(() => { me.Position = enemyFlag.Position; return enemyFlag.Carrier == me; }, 300);
            Assert.Equal(FlagState.EnRoute, enemyFlag.State);
            // The soldier is held above home every frame until his team's score goes up by one.
            g.Until(() => { me.Position = home.Position - new Vector2(0, 80); return RulesEngine.GetScore(GlobalShare.LocalPlayer.Team) == score + 1; }, 300);
            g.Until(() => enemyFlag.State == FlagState.Flying, 300);

            // A tie when time runs out is sudden death; the score limit then ends the match.
            RulesEngine.RedScore = RulesEngine.GreenScore = 1;
            world.TotalElapsedTime = world.MaxTime + 1;
            // Play allows 1 s, which is 60 update steps, for the tie at the time limit to turn
            // into sudden death.
            g.Play(() => world.SuddenDeath, 1);
            Assert.False(world.GameWon);
            // Red is raised to the winning score whichever team the player is on, and that ends
            // the match.
            RulesEngine.RedScore = world.WinningScore;
            g.Until(() => world.GameWon, 60);
            g.Until(() => g.Top is LobbyScreen && g.Top.ScreenState == ScreenState.Active, 1800);
        }

        [Fact]
        public void InCaptureTheFlagABotTakesTheEnemyFlagWhileThePlayerIdles()
        {
            World world = StartMatch(GameType.CaptureTheFlag, "Complex", 7);
            // Up to 480 s of play, 28800 update steps without drawing, with no keys held, until
            // any bot carries either flag.
            g.Play(() => world.FlagRed.Carrier is AIUnit || world.FlagGreen.Carrier is AIUnit, 480);
            g.QuitMatch();
        }

        [Fact]
        public void AKilledBotCountsForItsKillerDropsAPackAndRespawns()
        {
            // Bot limit index 1, so there is a bot to kill.
            World world = StartMatch(GameType.Deathmatch, "Complex", 1);
            Soldier me = GlobalShare.LocalPlayer.Soldier;
            g.Until(() => world.AImanager.AiUnits.Any(b => b.Active && b.Life > 0), 600);
            var bot = world.AImanager.AiUnits.First(b => b.Active && b.Life > 0);
            int score = me.Score;
            uint kills = GlobalShare.LocalPlayer.MatchStats.Kills;
            uint packs = GlobalShare.LocalPlayer.MatchStats.PacksCollected;
            // Life is set to 50 so the pack's effect can be checked: after pickup the soldier must
            // be at 75.
            me.Life = 50;
            // Soldier.Damage is private. 200 bullet damage dealt to the bot, with the local
            // soldier as the one who dealt it, kills the bot and credits its killer.
            typeof(Soldier).GetMethod("Damage", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(bot, new object[] { me, DamageType.Bullet, 200f });
            g.Until(() => me.Score == score + 1, 120);
            Assert.Equal(kills + 1, GlobalShare.LocalPlayer.MatchStats.Kills);
            // The dead bot's pack is out, ready to be picked up.
            Assert.True(bot.Pack.Enabled);
            g.Until(() =>
            {
                // The soldier is put on the pack every frame until the pickup counts.
                me.Position = bot.Pack.Position;
                return GlobalShare.LocalPlayer.MatchStats.PacksCollected == packs + 1;
            }, 300);
            Assert.Equal(75, me.Life);
            // The grenade check below needs a respawned bot that can take damage again.
            g.Until(() => bot.Active && bot.Life > 0 && !bot.IsInvincible, 900);

            // A grenade held until it goes off also hurts the soldier beside its owner.
            me.Life = 10000;
            // Life is raised to 10000 so the blast can't kill the player. The bot is kept 60 px on
            // the side the soldier faces while G stays held for up to 5 s.
            g.Play(() =>
            {
                bot.Position = me.Position + new Vector2(me.FacingDirection == Facing.Right ? 60 : -60, 0);
                return bot.Life < 100;
            }, 5, Keys.G);
            g.QuitMatch();
        }

        [Fact]
        public void TheSoldierWalksJumpsFiresSwitchesWeaponsReloadsAndThrowsAGrenadeFromTheKeyboard()
        {
            StartMatch(GameType.Deathmatch, "Bridge", 0);
            Soldier me = GlobalShare.LocalPlayer.Soldier;
            g.Until(() => me.IsOnGround, 300);
            // The soldier faces right, so holding D walks him forward.
            Face(me, Facing.Right);
            float x = me.Position.X;
            // 40 steps with D held must carry him more than 20 px right.
            g.Hold(40, Keys.D);
            Assert.True(me.Position.X > x + 20);
            g.Frames(20);
            // Space held for 6 steps must lift him off the ground within 30 frames, and he must
            // land within 300.
            g.Hold(6, Keys.Space);
            g.Until(() => !me.IsOnGround, 30);
            g.Until(() => me.IsOnGround, 300);
            var first = me.WeaponManager.SelectedWeapon;

            // A rifle round flashes at the muzzle.
            Assert.IsType<WeaponAk47>(first);
            g.Until(() => first.State == WeaponState.Ready, 300);
            g.Frames(20);
            // Fire is called directly, and the particle manager's private request cache then shows
            // what the shot asked for.
            first.Fire(false);
            var requests = ((System.Collections.IEnumerable)typeof(ParticleEffectManager).GetField("RequestCache", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(GlobalShare.ParticleEffectManager1)).Cast<object>().Select(r => (ParticleEffectType)r.GetType().GetField("EffectType").GetValue(r)).ToList();
            Assert.Contains(ParticleEffectType.MuzzleFlash, requests);
            // With no bots there is no one to bleed, so only the flash is expected.
            Assert.DoesNotContain(ParticleEffectType.Blood, requests);

            // Holes come from the hit surface's own textures: wood, concrete and metal, in load order.
            var materials = new[] { Material.Wood, Material.Concrete, Material.Metal };
            // The holes are put far off the map at y -9000 and x -9000, -8900 and -8800, so they
            // can be picked out by Y and sorted by X back into wood, concrete, metal.
            for (int i = 0; i < materials.Length; i++)
                GlobalShare.Layers.AddBulletHole(new Vector2(-9000 + 100 * i, -9000), Vector2.UnitX, materials[i]);
            g.Frames(2);
            var holes = ((System.Collections.IEnumerable)typeof(Layers).GetField("BulletHoleLocations", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(GlobalShare.Layers)).Cast<object>().Select(h => new
                {
                    Position = (Vector2)h.GetType().GetField("Position").GetValue(h),
                    Sprite = (int)h.GetType().GetField("Sprite").GetValue(h),
                }).Where(h => h.Position.Y == -9000).OrderBy(h => h.Position.X).Select(h => h.Sprite).ToList();
            Assert.Equal(3, holes.Count);
            // The sprite ranges are 0 to 4 for wood, 5 to 8 for concrete and 9 to 11 for metal.
            Assert.InRange(holes[0], 0, 4);
            Assert.InRange(holes[1], 5, 8);
            Assert.InRange(holes[2], 9, 11);

            // Q switches to another weapon, and the next steps wait until it is ready.
            g.Press(Keys.Q);
            g.Until(() => me.WeaponManager.SelectedWeapon != first, 300);
            g.Until(() => me.WeaponManager.SelectedWeapon.State == ProjectX.Weapons.WeaponState.Ready, 300);
            // One round left, so R starts a reload that must go to Reloading and then back to
            // Ready.
            me.WeaponManager.SelectedWeapon.Ammo = 1;
            g.Hold(3, Keys.R);
            g.Until(() => me.WeaponManager.SelectedWeapon.State == ProjectX.Weapons.WeaponState.Reloading, 30);
            g.Until(() => me.WeaponManager.SelectedWeapon.State == ProjectX.Weapons.WeaponState.Ready, 600);
            int grenades = me.WeaponManager.Grenades;
            // G held for 20 steps throws one grenade.
            g.Hold(20, Keys.G);
            g.Until(() => me.WeaponManager.Grenades == grenades - 1, 300);
            g.QuitMatch();
        }

        /// <summary>
        /// The first of the loaded map's polygons that matches.
        /// </summary>
        Polygon MapPolygon(System.Func<Polygon, bool> match)
        {
            // Looks at every polygon of every level body. First throws if none matches.
            return GlobalShare.CollisionEngine.LevelBodies.SelectMany(b => b.Polygons).First(match);
        }

        [Fact]
        public void ASoldierWalkingRightPastTheLadderFootIsNotPushedBack()
        {
            StartMatch(GameType.Deathmatch, "Bridge", 0);
            Soldier me = GlobalShare.LocalPlayer.Soldier;
            Polygon ladder = MapPolygon(p => p.Type == CollisionCatagory.Ladder);
            // The Y at which the soldier's feet rest on the ladder's lower end.
            float foot = ladder.Aabb.UpperBound.Y - Soldier.HalfHeight;
            // Started 60 px left of the ladder so he settles on the ground first.
            me.Position = new Vector2(ladder.Aabb.LowerBound.X - 60, foot);
            g.Until(() => me.IsOnGround, 120);
            Face(me, Facing.Right);
            // Overlapping the ladder's foot, left of its middle, as when the soldier steps off it.
            me.Position = new Vector2((ladder.Aabb.LowerBound.X + ladder.Aabb.UpperBound.X) / 2 - 10, foot);
            g.Hold(30, Keys.D);
            // After 30 steps with D held he must be past the ladder's right edge.
            Assert.True(me.Position.X > ladder.Aabb.UpperBound.X, "held at x=" + me.Position.X);
            g.QuitMatch();
        }

        [Fact]
        public void TheSoldierClimbsTheLadderDropsThroughThePlatformAndTakesFallDamage()
        {
            StartMatch(GameType.Deathmatch, "Bridge", 0);
            Soldier me = GlobalShare.LocalPlayer.Soldier;
            Polygon platform = MapPolygon(p => p._body.OneWay);
            Polygon ladder = MapPolygon(p => p.Type == CollisionCatagory.Ladder);
            // Placed over the middle of the one-way body, 100 px above its top, so he falls onto
            // it.
            me.Position = new Vector2(platform._body.Position.X, platform.Aabb.LowerBound.Y - Soldier.HalfHeight - 100);
            g.Until(() => me.IsOnGround && me.StandingBody != null && me.StandingBody.OneWay, 120);
            // Down held alone first, then down with jump, drops him through the one-way platform.
            g.Hold(10, Keys.S);
            g.Hold(4, Keys.S, Keys.Space);
            // He must end below the platform's bottom edge and then land.
            g.Until(() => me.Position.Y > platform.Aabb.UpperBound.Y, 120);
            g.Until(() => me.IsOnGround, 300);

            int life = me.Life;
            // He is placed at (1000, 100) and left to fall, and the landing must cost life.
            me.Position = new Vector2(1000, 100);
            g.Until(() => !me.IsOnGround, 30);
            g.Until(() => me.IsOnGround, 300);
            Assert.True(me.Life < life);
            // 18 px right of the ladder's right edge, at the height of the ladder's lower end.
            var at = new Vector2(ladder.Aabb.UpperBound.X + 18, ladder.Aabb.UpperBound.Y - Soldier.HalfHeight);
            me.Position = at;
            g.Until(() => me.IsOnGround, 120);
            Face(me, Facing.Left);
            // Facing the ladder, A and W are held for up to 2 s, until he is climbing and at least
            // 30 px above where he started.
            g.Play(() => me.StateMachine.CurrentState.State == Soldier_State.Climbing && me.Position.Y < at.Y - 30, 2, Keys.A, Keys.W);

            g.QuitMatch();
        }
    }
}
