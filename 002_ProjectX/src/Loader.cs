using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Discord;
using Discord.Collisions;
using Discord.Graphics;
using Discord.Particles;
using Discord.Pathfinding;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectX.Gameplay.Entity;
using ProjectX.Graphics;

namespace ProjectX
{
    /// <summary>
    /// Reads the game data beside the executable: the decal and sprite prefabs
    /// (Content/Data/prefabs.xml), the bot names (Content/Data/botnames.xml) and one file per map
    /// (Content/Maps/&lt;name&gt;.xml). Numbers use the invariant culture.
    ///
    /// A map file is a &lt;map&gt; holding: &lt;bounds x y width height/&gt;; &lt;spawn team x y/&gt;;
    /// &lt;base team x y/&gt; for capture the flag; &lt;body&gt; elements with &lt;v x y/&gt; vertices (a
    /// convex polygon in world space, wound like the game's own polygons), a collision type
    /// (CollisionCatagory names), material and oneway, and optionally a terrain texture and
    /// layer (fg, mid or bg) that fill it; &lt;props layer parallax alphaTest additive&gt; holding
    /// &lt;prop prefab x y scale/&gt;; &lt;background prefab type parallax x y vx vy layer scale/&gt;;
    /// &lt;particle effect x y background/&gt;; &lt;waypoint id x y/&gt; and &lt;edge a b typeA typeB
    /// weightA weightB/&gt;, where typeA is the edge's type when left from a.
    /// </summary>
    public static class Loader
    {
        static Dictionary<string, Prop> prefabs;
        static readonly Dictionary<string, XmlElement> maps = new Dictionary<string, XmlElement>();

        static float F(XmlElement e, string name, float fallback = 0)
        {
            string value = e.GetAttribute(name);
            return value.Length == 0 ? fallback : float.Parse(value, CultureInfo.InvariantCulture);
        }

        static bool B(XmlElement e, string name)
        {
            return e.GetAttribute(name) == "true";
        }

        static Vector2 XY(XmlElement e)
        {
            return new Vector2(F(e, "x"), F(e, "y"));
        }

        static T Parse<T>(string value, T fallback) where T : struct
        {
            return value.Length == 0 ? fallback : (T)Enum.Parse(typeof(T), value);
        }

        static IEnumerable<XmlElement> Children(XmlElement e, string name)
        {
            return e.ChildNodes.OfType<XmlElement>().Where(c => c.Name == name);
        }

        static List<Vector2> Vertices(XmlElement e)
        {
            return Children(e, "v").Select(XY).ToList();
        }

        static XmlElement Map(string map)
        {
            XmlElement root;
            if (!maps.TryGetValue(map, out root))
            {
                var doc = new XmlDocument();
                doc.Load(Utility.GetXMLPath("Content/Maps/" + map + ".xml"));
                root = doc.DocumentElement;
                maps[map] = root;
            }
            return root;
        }

        static Prop Prefab(string name)
        {
            if (prefabs == null)
            {
                var loaded = new Dictionary<string, Prop>();
                var doc = new XmlDocument();
                doc.Load(Utility.GetXMLPath("Content/Data/prefabs.xml"));
                foreach (XmlElement e in Children(doc.DocumentElement, "prefab"))
                {
                    var prop = new Prop
                    {
                        Name = e.GetAttribute("name"),
                        TextureName = e.GetAttribute("texture"),
                        SrcRect = new Rectangle((int)F(e, "x"), (int)F(e, "y"), (int)F(e, "w"), (int)F(e, "h")),
                        CollisionType = Parse(e.GetAttribute("collision"), CollisionCatagory.None),
                        Material = Parse(e.GetAttribute("material"), Material.Concrete),
                        CollisionVerts = Vertices(e),
                        Animated = B(e, "animated"),
                        TotalFrames = (int)F(e, "frames", 1),
                        FramesPerRow = (int)F(e, "framesPerRow", 1),
                        FramesPerSecond = (int)F(e, "fps", 1),
                    };
                    loaded.Add(prop.Name, prop);
                }
                prefabs = loaded;
            }
            Prop prefab;
            if (!prefabs.TryGetValue(name, out prefab))
                throw new KeyNotFoundException("No prefab named \"" + name + "\" in Content/Data/prefabs.xml");
            return prefab;
        }

        /// <summary>
        /// A new sprite of the prefab's region, centred on its middle.
        /// </summary>
        public static Sprite LoadTextureFromDecalPrefab(ContentManager content, string name)
        {
            Prop prefab = Prefab(name);
            return new Sprite(content.Load<Texture2D>(prefab.TextureName), prefab.SrcRect);
        }

        public static void LoadTextureFromDecalPrefab(ContentManager content, string name, out Rectangle src, out Texture2D tex)
        {
            Prop prefab = Prefab(name);
            src = prefab.SrcRect;
            tex = content.Load<Texture2D>(prefab.TextureName);
        }

        /// <summary>
        /// The maps present, in name order, so every peer lists them alike.
        /// </summary>
        public static List<string> LoadMapNames()
        {
            return Directory.GetFiles(Utility.GetXMLPath("Content/Maps"), "*.xml")
                .Select(Path.GetFileNameWithoutExtension)
                .OrderBy(n => n, StringComparer.Ordinal)
                .ToList();
        }

        public static Rectangle LoadWorldBounds(string map)
        {
            XmlElement b = Map(map)["bounds"];
            return new Rectangle((int)F(b, "x"), (int)F(b, "y"), (int)F(b, "width"), (int)F(b, "height"));
        }

        public static List<SpawnPoint> LoadSpawnPoints(string map)
        {
            return Children(Map(map), "spawn")
                .Select(e => new SpawnPoint(XY(e), Parse(e.GetAttribute("team"), Team.None)))
                .ToList();
        }

        static TerrainLayer LayerOf(string layer, List<TerrainLayer> fg, List<TerrainLayer> mid, List<TerrainLayer> bg)
        {
            List<TerrainLayer> list = layer == "fg" ? fg : layer == "bg" ? bg : mid;
            if (list.Count == 0)
                list.Add(new TerrainLayer());
            return list[0];
        }

        /// <summary>
        /// A static body placed at the centre of its world-space vertices, which its polygon holds
        /// relative to that centre, as the game reads a body's position.
        /// </summary>
        static Body StaticBody(List<Vector2> verts, CollisionCatagory type, Material material)
        {
            Vector2 centre = verts.Aggregate(Vector2.Zero, (sum, v) => sum + v) / verts.Count;
            var body = new Body { IsStatic = true, Material = material, Position = centre };
            body.SetPolygon(verts.Select(v => v - centre).ToList()).Type = type;
            return body;
        }

        /// <summary>
        /// Builds the map's static bodies, and fills the terrain layers with the textured ones.
        /// </summary>
        public static List<Body> LoadCollisions(string map, List<TerrainLayer> fg, List<TerrainLayer> mid, List<TerrainLayer> bg)
        {
            var bodies = new List<Body>();
            foreach (XmlElement e in Children(Map(map), "body"))
            {
                List<Vector2> verts = Vertices(e);
                if (e.HasAttribute("type"))
                {
                    Body body = StaticBody(verts, Parse(e.GetAttribute("type"), CollisionCatagory.None),
                        Parse(e.GetAttribute("material"), Material.Concrete));
                    body.OneWay = B(e, "oneway");
                    bodies.Add(body);
                }
                if (e.HasAttribute("texture"))
                {
                    Texture2D texture = GlobalShare.MapContent.Load<Texture2D>(e.GetAttribute("texture"));
                    LayerOf(e.GetAttribute("layer"), fg, mid, bg).Terrain
                        .Add(TexturedMesh.FromPolygon(GlobalShare.GraphicsDevice, texture, verts));
                }
            }
            return bodies;
        }

        /// <summary>
        /// Fills the prop layers (props with a collision shape also get a static body) and adds
        /// the background sprites to the layers.
        /// </summary>
        public static void LoadProps(string map, List<QuadLayer> fg, List<QuadLayer> mid, List<QuadLayer> bg, Layers layers)
        {
            XmlElement root = Map(map);
            foreach (XmlElement group in Children(root, "props"))
            {
                var quadLayer = new QuadLayer
                {
                    ParalaxValue = F(group, "parallax", 1),
                    AlphaTest = B(group, "alphaTest"),
                    Addative = B(group, "additive"),
                };
                quadLayer.Parallax = quadLayer.ParalaxValue != 1;
                string layer = group.GetAttribute("layer");
                (layer == "fg" ? fg : layer == "bg" ? bg : mid).Add(quadLayer);

                foreach (XmlElement e in Children(group, "prop"))
                {
                    Prop prefab = Prefab(e.GetAttribute("prefab"));
                    Texture2D texture = GlobalShare.MapContent.Load<Texture2D>(prefab.TextureName);
                    Vector2 centre = XY(e);
                    float scale = F(e, "scale", 1);
                    var size = new Vector2(prefab.SrcRect.Width, prefab.SrcRect.Height) * scale;
                    if (prefab.Animated)
                        quadLayer.AnimatedQuads.Add(new AnimatedQuad(texture, centre, size, prefab.SrcRect,
                            prefab.TotalFrames, prefab.FramesPerRow, prefab.FramesPerSecond));
                    else
                        quadLayer.Quads.Add(new TexturedMesh(GlobalShare.GraphicsDevice, texture,
                            TexturedMesh.Quad(centre, size, prefab.SrcRect, texture)));

                    if (prefab.CollisionVerts.Count > 2)
                        StaticBody(prefab.CollisionVerts.Select(v => v * scale + centre).ToList(), prefab.CollisionType, prefab.Material);
                }
            }

            foreach (XmlElement e in Children(root, "background"))
            {
                Sprite sprite = LoadTextureFromDecalPrefab(GlobalShare.SharedContent, e.GetAttribute("prefab"));
                float scale = F(e, "scale", 1);
                sprite.ScaleXY = new Vector2(scale, scale);
                sprite.Position = XY(e);
                layers.CenteredBacks.Add(new BackgroundLayer
                {
                    sprite = sprite,
                    BackType = Parse(e.GetAttribute("type"), BackLayerType.Center),
                    ParallaxValue = F(e, "parallax", 1),
                    Offset = XY(e),
                    Velocity = new Vector2(F(e, "vx"), F(e, "vy")),
                    layer = F(e, "layer", 3),
                });
            }
        }

        /// <summary>
        /// The map's ambient effects, loaded, placed and ready to run.
        /// </summary>
        public static List<ParticleEffect> LoadParticles(string map)
        {
            var effects = new List<ParticleEffect>();
            foreach (XmlElement e in Children(Map(map), "particle"))
            {
                ParticleEffect effect = ParticleEffect.Load(Utility.GetXMLPath("Content/particles/" + e.GetAttribute("effect") + ".xml"));
                effect.Initialize(GlobalShare.SharedContent);
                effect.Position = XY(e);
                effect.Background = B(e, "background");
                effects.Add(effect);
            }
            return effects;
        }

        public static void LoadCTF(string map, FlagBase red, FlagBase green)
        {
            foreach (XmlElement e in Children(Map(map), "base"))
                (Parse(e.GetAttribute("team"), Team.None) == Team.Red ? red : green).SetPosition(XY(e));
        }

        /// <summary>
        /// The bots' waypoint graph: points by id, and edges keyed by WayEdge.Hash of their ends.
        /// Returns false for a map without waypoints.
        /// </summary>
        public static bool LoadWaypoints(string level, out Dictionary<uint, WayPoint> points, out Dictionary<uint, WayEdge> edges)
        {
            points = new Dictionary<uint, WayPoint>();
            edges = new Dictionary<uint, WayEdge>();
            XmlElement root = Map(level);
            foreach (XmlElement e in Children(root, "waypoint"))
            {
                uint id = uint.Parse(e.GetAttribute("id"));
                points.Add(id, new WayPoint(id, XY(e)));
            }
            foreach (XmlElement e in Children(root, "edge"))
            {
                WayPoint a = points[uint.Parse(e.GetAttribute("a"))];
                WayPoint b = points[uint.Parse(e.GetAttribute("b"))];
                var edge = new WayEdge(a, b)
                {
                    Distance = Math.Max(1, (int)Vector2.Distance(a.Position, b.Position)),
                    TypeA = Parse(e.GetAttribute("typeA"), WayEdgeType.none),
                    TypeB = Parse(e.GetAttribute("typeB"), WayEdgeType.none),
                    weight1 = (int)F(e, "weightA"),
                    weight2 = (int)F(e, "weightB"),
                };
                edges.Add(WayEdge.Hash(a.ID, b.ID), edge);
                a.Neighbors.Add(b);
                b.Neighbors.Add(a);
            }
            return points.Count > 0;
        }

        public static void LoadBotNames(List<string> easy, List<string> medium, List<string> hard)
        {
            var doc = new XmlDocument();
            doc.Load(Utility.GetXMLPath("Content/Data/botnames.xml"));
            foreach (XmlElement e in Children(doc.DocumentElement, "bot"))
            {
                string skill = e.GetAttribute("skill");
                (skill == "easy" ? easy : skill == "hard" ? hard : medium).Add(e.GetAttribute("name"));
            }
        }
    }
}
