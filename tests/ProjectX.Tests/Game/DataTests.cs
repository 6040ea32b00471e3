/*
 * Checks that the shipped content loads through the game's own loaders. It covers fonts, textures,
 * curves, sounds, music and shaders under content managers with different roots. For each map it
 * checks bounds, spawns, collision bodies, terrain, flags, props and the waypoint graph. It also
 * covers decal prefabs and bot names, skeletons with their weapon attachments and animations, and
 * particle effects and audio cues. Every test runs inside the shared GameFixture game, whose
 * GlobalShare statics (SharedContent, AudioEngine, MapContent, Layers) the tests read or assign.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Discord;
using Discord.Collisions;
using Discord.Graphics;
using Discord.Particles;
using Discord.Pathfinding;
using Discord.SkeletalAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using ProjectX;
using ProjectX.Gameplay.Entity;
using ProjectX.Gameplay.Soldier;
using ProjectX.Graphics;
using Xunit;

namespace ProjectX.Tests.Game
{
    /// <summary>
    /// The shipped data and art, read through the game's own loaders and content managers.
    /// </summary>
    [Collection("Game")]
    public class DataTests
    {
        readonly GameFixture g;

        public DataTests(GameFixture fixture)
        {
            g = fixture;
            // xUnit builds a new instance for each test, so every test here starts from an active
            // main menu whatever the previous test left on screen.
            g.ToMainMenu();
        }

        [Fact]
        public void EveryAssetNameLoadsThroughTheManagerTheCodeUses()
        {
            // The managers differ only in root, so each asset is loaded with the path it was
            // written with. slashRoot is rooted at "Content/", noRoot needs the full "Content/..."
            // path, and audio is rooted at "Content/Audio".
            ContentManager shared = GlobalShare.SharedContent;
            var slashRoot = new ContentManager(g.Game.Services, "Content/");
            var noRoot = new ContentManager(g.Game.Services);
            var audio = new ContentManager(g.Game.Services, "Content/Audio");
            // Names spelled with a backslash or a doubled slash ("Fonts\\bank20", "Fonts//bank27")
            // are loaded as written, next to their plain forms, so each spelling must resolve.
            foreach (string font in new[] { "Fonts/MenuFont1", "Fonts/MenuFont72", "Fonts/bank20", "Fonts\\bank20", "Fonts/bank27",
                         "Fonts//bank27", "Fonts/bank32", "Fonts/diagnosticFont", "Textures/HUD/xboxControllerSpriteFont",
                         "Fonts\\tre23", "Fonts\\tre32" })
                shared.Load<SpriteFont>(font);
            noRoot.Load<SpriteFont>("Content/Fonts/MenuFont1");
            foreach (string texture in new[] { "Textures/blank", "Textures/save", "Textures/saveShadow", "Textures/Menus/gamelogo",
                         "Textures/botwar", "Textures/HUD/blood", "Textures/HUD/blackBar1", "Textures/HUD/blackBar2",
                         "Textures/misc/whitePixel", "Textures/misc/PieEffect", "Textures/misc/circle", "particles/texture1",
                         "Textures/Entity/flagPole", "Textures/Entity/redflag", "Textures/Entity/greenflag", "Textures/Entity/flagBase",
                         "Textures/Scope", "Textures/Skeletons/grenade", "Textures/redDot", "Textures/Skeletons/red_grunt",
                         "Textures/Skeletons/green_grunt", "Textures/Skeletons/red_striker", "Textures/Skeletons/green_striker",
                         "Textures/Skeletons/red_destroyer", "Textures/Skeletons/green_destroyer" })
                shared.Load<Texture2D>(texture);
            foreach (string texture in new[] { "Textures/Entity/pack", "Textures/Menus/menuBackdrop", "Textures/Menus/editIcon",
                         "Textures/Menus/greenDestroyer" })
                slashRoot.Load<Texture2D>(texture);
            noRoot.Load<Texture2D>("Content/Textures/Menus/team");
            noRoot.Load<Texture2D>("Content/Textures/Menus/sidepanel");
            slashRoot.Load<Curve>("Xml/Curve-Desat");
            audio.Load<Curve>("Data/Falloff");
            audio.Load<SoundEffect>("Sounds/silence");
            shared.Load<Song>("Music/theme");

            // Setting each named parameter makes the test fail if the compiled shader lacks that
            // name or takes a different type.
            Effect cinema = shared.Load<Effect>("Shaders/Cinema");
            foreach (string name in new[] { "Color", "Monochrome", "time", "Brightness", "Contrast" })
                cinema.Parameters[name].SetValue(0.5f);
            cinema.Parameters["ViewSize"].SetValue(new Vector2(1280, 720));
            Effect pie = shared.Load<Effect>("effects/pie");
            pie.Parameters["g_color"].SetValue(Vector4.One);
            pie.Parameters["g_fTimer01"].SetValue(0.5f);
            // Applying the first pass puts the pie effect on the graphics device, which goes
            // beyond loading it.
            pie.Techniques[0].Passes[0].Apply();
            shared.Load<Effect>("Shaders/desaturate");
        }

        [Fact]
        public void EachMapLoadsWithSpawnsBasesBodiesTerrainAndAConnectedWaypointGraph()
        {
            // Assert.Equal compares sequences in order, so the loader must return exactly these
            // three names in this order.
            Assert.Equal(new[] { "Bridge", "Complex", "Trainyard" }, Loader.LoadMapNames());
            // The map loaders below run with MapContent rooted at "Content/"; the test leaves it
            // set.
            GlobalShare.MapContent = new ContentManager(g.Game.Services, "Content/");
            foreach (string map in Loader.LoadMapNames())
            {
                Rectangle bounds = Loader.LoadWorldBounds(map);
                Assert.True(bounds.Width > 0 && bounds.Height > 0);
                List<SpawnPoint> spawns = Loader.LoadSpawnPoints(map);
                Assert.Contains(spawns, s => s.Team == Team.Red);
                Assert.Contains(spawns, s => s.Team == Team.Green);

                var engine = new CollisionEngine();
                engine.Initialize(bounds);
                var fg = new List<TerrainLayer>();
                var mid = new List<TerrainLayer>();
                var bg = new List<TerrainLayer>();
                List<Body> bodies = Loader.LoadCollisions(map, fg, mid, bg);
                Assert.Contains(bodies, b => b.Polygons[0].Type == CollisionCatagory.Wall);
                Assert.Contains(bodies, b => b.Polygons[0].Type == CollisionCatagory.Ladder);
                // A one-way body whose first polygon has the platform bit, tested by casting
                // PolygonChecker.Platform32 to CollisionCatagory and masking.
                Assert.Contains(bodies, b => b.OneWay && (b.Polygons[0].Type & (CollisionCatagory)PolygonChecker.Platform32) != 0);
                foreach (Material m in new[] { Material.Concrete, Material.Dirt, Material.Metal, Material.Wood, Material.Glass })
                    Assert.Contains(bodies, b => b.Material == m);
                // Indexing the first midground layer and its first terrain fails the test if the
                // loader produced none.
                Assert.True(mid[0].Terrain[0].NumTriangles > 0);
                Assert.NotEmpty(bg[0].Terrain);

                // Layers exist only while the flags and props load, then are cleared to null. The
                // camera is sized 1280x720 and bounded by the map.
                GlobalShare.Layers = new Layers(new Camera2DwCull(new Vector2(1280, 720), Vector2.Zero, 0, 1, 1, 0.2f, 0.5f, 1.5f, bounds, 0.13f));
                var red = new FlagBase(Team.Red);
                var green = new FlagBase(Team.Green);
                Loader.LoadCTF(map, red, green);
                // The red base must lie to the left of the green one.
                Assert.True(red.Position.X < green.Position.X);
                Loader.LoadProps(map, new List<QuadLayer>(), new List<QuadLayer>(), new List<QuadLayer>(), GlobalShare.Layers);
                GlobalShare.Layers = null;

                Assert.True(Loader.LoadWaypoints(map, out var points, out var edges));
                // No waypoint lies inside a body, and a soldier following an edge over a crate, the
                // glass or a ladder's foot jumps.
                List<Polygon> solid = engine.Bodies.SelectMany(b => b.Polygons).ToList();
                // A point is inside a polygon when it is on the inner side of every edge, that is
                // when each edge normal dotted with (point minus that edge's world vertex) is
                // negative. Example: a square from (0,0) to (10,10) with outward normals and
                // p=(5,5); the bottom edge gives (0,-1)·(5,5) = -5, and all four are negative, so
                // p is inside.
                foreach (WayPoint p in points.Values)
                    Assert.False(solid.Any(poly => Enumerable.Range(0, poly.Vertices.Count).All(i =>
                        Vector2.Dot(poly.Normals[i], p.Position - poly._body.GetWorldPoint(poly.Vertices[i])) < 0)),
                        map + " waypoint " + p.ID + " lies inside a body");
                // Obstacles are ladders, glass bodies and wooden walls; every map must have
                // exactly five.
                var obstacles = solid.Where(poly => poly.Type == CollisionCatagory.Ladder || poly._body.Material == Material.Glass
                    || poly.Type == CollisionCatagory.Wall && poly._body.Material == Material.Wood).ToList();
                Assert.Equal(5, obstacles.Count);
                foreach (WayEdge e in edges.Values)
                {
                    Vector2 a = e.WayPoint1.Position, b = e.WayPoint2.Position;
                    // An edge crosses an obstacle when its x span strictly contains the obstacle's
                    // box and the box overlaps the band from Soldier.HalfHeight above the higher
                    // end to 80 below the lower end. Example: ends (0,500) and (300,500) against a
                    // box spanning x 100..150, y 420..520 counts. Both TypeA and TypeB must then
                    // carry Jump.
                    if (obstacles.Any(o => Math.Min(a.X, b.X) < o.Aabb.LowerBound.X && Math.Max(a.X, b.X) > o.Aabb.UpperBound.X
                            && o.Aabb.LowerBound.Y < Math.Max(a.Y, b.Y) + 80 && o.Aabb.UpperBound.Y > Math.Min(a.Y, b.Y) - Soldier.HalfHeight))
                        Assert.True((e.TypeA & e.TypeB & WayEdgeType.Jump) != 0, map + " edge " + e.Name + " crosses an obstacle without a jump");
                }
                WayEdge any = edges.Values.First();
                // The key built with the endpoint ids in reversed order must find the very same
                // edge object.
                Assert.Same(edges[WayEdge.Hash(any.WayPoint2.ID, any.WayPoint1.ID)], any);
                // Splits each TypeA and TypeB value into its single set flags, so combined values
                // still count toward every flag they contain.
                var lib = new HashSet<WayEdgeType>(edges.Values.SelectMany(e => new[] { e.TypeA, e.TypeB })
                    .SelectMany(t => Enum.GetValues<WayEdgeType>().Where(f => f != 0 && (t & f) == f)));
                foreach (WayEdgeType flag in new[] { WayEdgeType.KillFloor, WayEdgeType.Team1, WayEdgeType.Team2,
                             WayEdgeType.DefensiveLeft, WayEdgeType.DefensiveRight, WayEdgeType.Jump, WayEdgeType.Cover })
                    Assert.Contains(flag, lib);
                // Depth-first walk over Neighbors from the first point. The graph is connected
                // only if every point id is reached.
                var reached = new HashSet<uint> { points.Keys.First() };
                var open = new Stack<WayPoint>(new[] { points.Values.First() });
                while (open.Count > 0)
                    foreach (WayPoint n in open.Pop().Neighbors)
                        if (reached.Add(n.ID))
                            open.Push(n);
                Assert.Equal(points.Count, reached.Count);
                // Every spawn must have a waypoint within 400 units.
                foreach (SpawnPoint s in spawns)
                    Assert.Contains(points.Values, p => Vector2.Distance(p.Position, s.Position) < 400);
                engine.Dispose();
            }
            // An unknown map name throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => Loader.LoadWorldBounds("NoSuchMap"));
        }

        [Fact]
        public void PrefabsResolveToTheirTextureAndRectangleAndAnUnknownOneIsNamed()
        {
            // The skull prefab resolves to a 32x32 source rectangle at the texture's origin. The
            // speaker prefab's rectangle must fit inside its texture.
            Sprite skull = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "skull");
            Assert.Equal(new Rectangle(0, 0, 32, 32), skull.SourceRect);
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "speaker", out Rectangle src, out Texture2D tex);
            Assert.True(tex.Width >= src.Right && tex.Height >= src.Bottom);
            // An unknown prefab throws KeyNotFoundException, and its message must contain the name
            // asked for.
            var error = Assert.Throws<KeyNotFoundException>(() => Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "nope"));
            Assert.Contains("nope", error.Message);
            var easy = new List<string>(); var medium = new List<string>(); var hard = new List<string>();
            Loader.LoadBotNames(easy, medium, hard);
            // Each difficulty list needs at least seven distinct names; duplicates do not count.
            Assert.All(new[] { easy, medium, hard }, names => Assert.True(names.Distinct().Count() >= 7));
        }

        [Fact]
        public void SkeletonsCarryTheWeaponsAndEveryAnimationOpens()
        {
            // The weapons each soldier kind's skeleton file must carry, keyed by the kind in
            // "skeleton_<kind>.sk".
            var weapons = new Dictionary<string, string[]>
            {
                ["striker"] = new[] { "sniper", "Glock", "Glock2" },
                ["grunt"] = new[] { "ak", "colt" },
                ["destroyer"] = new[] { "shotgun", "deagle" },
            };
            foreach (var kind in weapons)
            {
                Skeleton skeleton = xml.OpenSkeleton(GlobalShare.SharedContent, Utility.GetXMLPath("Content/Skeletons/skeleton_" + kind.Key + ".sk"));
                foreach (BoneType type in new[] { BoneType.RightHand, BoneType.RShoulder, BoneType.LeftHand, BoneType.Head, BoneType.TorsoBack,
                             BoneType.LowerLegRight, BoneType.UpperLegRight, BoneType.LowerLegLeft, BoneType.UpperLegLeft })
                    Assert.NotNull(skeleton.RootBone.GetChild(type));
                foreach (string gun in kind.Value)
                {
                    // Each weapon attachment needs Hand, Holster and LHand mount points, and its
                    // own skeleton with muzzle, Unknown_11 and plate bones.
                    Attachment a = skeleton.GetAttachment(gun);
                    Assert.NotNull(a.GetMountPoint("Hand"));
                    Assert.NotNull(a.GetMountPoint("Holster"));
                    Assert.NotNull(a.GetMountPoint("LHand"));
                    foreach (BoneType type in new[] { BoneType.Muzzle, BoneType.Unknown_11, BoneType.Plate })
                        Assert.NotNull(a.Skeleton1.RootBone.GetChild(type));
                    // Animations whose file names start with these prefixes are opened against
                    // every weapon skeleton. All others are opened against the soldier skeleton
                    // below. The two prefix lists must stay identical, or an animation is opened
                    // against the wrong skeleton or not at all.
                    foreach (string path in Directory.GetFiles(Utility.GetXMLPath("Content/Animations"), "*.an"))
                        if (new[] { "colt_spin", "glock_chamber", "m60_", "ak_reload" }.Any(Path.GetFileName(path).StartsWith))
                            xml.OpenAnimation(a.Skeleton1, path);
                }
                foreach (string path in Directory.GetFiles(Utility.GetXMLPath("Content/Animations"), "*.an"))
                    if (!new[] { "colt_spin", "glock_chamber", "m60_", "ak_reload" }.Any(Path.GetFileName(path).StartsWith))
                        xml.OpenAnimation(skeleton, path);
            }
        }

        [Fact]
        public void EveryParticleEffectAndEveryCueTheCodeNamesResolves()
        {
            // TextureDefinition.Load runs before the particle effects initialize and before the
            // texture lookups below.
            TextureDefinition.Load();
            // Each ParticleEffectType name must have its own XML file under Content/particles that
            // yields at least one particle system.
            foreach (string name in Enum.GetNames<ParticleEffectType>())
            {
                ParticleEffect effect = ParticleEffect.Load(Utility.GetDirectory() + "//Content/particles/" + name + ".xml");
                effect.Initialize(GlobalShare.SharedContent);
                Assert.NotEmpty(effect.ParticleSystems);
            }
            Assert.NotNull(TextureDefinition.GetTexture("texture1", "shell"));
            Assert.NotNull(TextureDefinition.GetTexture("texture1", "particle"));

            // Collects every public static string field of SoundEffects plus the weapon cue names.
            // Each is actually played, and a null cue fails with that cue's name as the message.
            var cues = typeof(SoundEffects).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(null))
                .Concat(new[] { "Whitenoise", "M4_Fire", "m4_burst", "M4_Slide_Out", "M4_Slide_In", "M4_Chamber", "HK45_Dryfire",
                    "HK45_Fire", "Revolver_Dryfire", "Revolver_Fire", "Revolver_Open", "Revolver_Close", "Autoglock_Dryfire",
                    "Autoglock_Fire", "Autoglock_Slide_Out", "Autoglock_Slide_In", "Autoglock_Chamber", "LMG_Dryfire", "LMG_Fire",
                    "LMG_Chain", "Sniper_Dryfire", "Sniper_Fire", "Sniper_BoltAction" });
            foreach (string cue in cues)
                Assert.True(GlobalShare.AudioEngine.PlayCue(cue) != null, cue);
        }
    }
}
