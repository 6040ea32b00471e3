/*
 * Turns XML skeleton and animation files into Skeleton and Animation objects. Load parses each
 * path once and keeps the XmlDocument for the life of the process, so later opens of the same path
 * reuse it and never reread the file. OpenSkeleton builds the owner bone tree through ReadSkeleton
 * and ReadBone, then gives each attachment its own skeleton on the owner's texture and links its
 * mount points to owner bones found by id. OpenAnimation must be given an already built skeleton,
 * because ReadTransition resolves every keyed bone by id in it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Discord.SkeletalAnimation
{
    /// <summary>
    /// Reads skeleton (.sk) and animation (.an) files.
    ///
    /// A skeleton file is a &lt;skeleton texture="asset"&gt; holding one root &lt;bone&gt; (id 0)
    /// whose children are nested as Bone.Save writes them, then any number of
    /// &lt;attachment name=".."&gt; elements, each with &lt;mount name=".." bone="owner bone id"/&gt;
    /// entries and a root &lt;bone&gt; of its own.
    ///
    /// An animation file is an &lt;animation ticksPerFrame=".." frames=".." playType=".."&gt; holding
    /// &lt;frame index=".."&gt; elements, each with the &lt;bone&gt; transitions that
    /// BoneTransition.Save writes. Frames without an element have no keys.
    /// </summary>
    public static class xml
    {
        /// <summary>
        /// Keyed by the exact path string, so two spellings of one file are parsed and cached
        /// separately; nothing here removes entries.
        /// </summary>
        static readonly Dictionary<string, XmlDocument> Documents = new Dictionary<string, XmlDocument>();

        static XmlDocument Load(string path)
        {
            XmlDocument doc;
            // The lock covers both the lookup and the parse, so concurrent loads run one at a time
            // and a path is never parsed twice.
            lock (Documents)
            {
                if (!Documents.TryGetValue(path, out doc))
                {
                    doc = new XmlDocument();
                    doc.Load(path);
                    Documents[path] = doc;
                }
            }
            return doc;
        }

        static float Float(XmlElement e, string name)
        {
            // Invariant culture makes "1.5" parse the same under any locale; a missing attribute
            // yields an empty string, which makes float.Parse throw.
            return float.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture);
        }

        static Vector2 ParseVector2(string text)
        {
            // Expects "x,y": "3.5,-2" gives (3.5, -2). Extra parts are ignored, and a single part
            // throws IndexOutOfRangeException.
            string[] parts = text.Split(',');
            return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture),
                float.Parse(parts[1], CultureInfo.InvariantCulture));
        }

        static Rectangle ParseRectangle(string text)
        {
            string[] p = text.Split(',');
            // Expects "x,y,width,height" as integers, parsed with the current culture.
            return new Rectangle(int.Parse(p[0]), int.Parse(p[1]), int.Parse(p[2]), int.Parse(p[3]));
        }

        public static Skeleton OpenSkeleton(ContentManager content, string path)
        {
            XmlElement root = Load(path).DocumentElement;
            string textureName = root.GetAttribute("texture");
            Skeleton skeleton = ReadSkeleton(content.Load<Texture2D>(textureName), root["bone"]);
            skeleton.TextureName = textureName;
            skeleton.Name = Path.GetFileNameWithoutExtension(path);

            foreach (XmlElement a in root.GetElementsByTagName("attachment"))
            {
                var attachment = new Attachment(a.GetAttribute("name"), skeleton,
                    ReadSkeleton(skeleton.Texture, a["bone"]));
                foreach (XmlElement m in a.GetElementsByTagName("mount"))
                {
                    int id = int.Parse(m.GetAttribute("bone"));
                    // Mount ids are looked up in the owner's bone tree, not in the attachment's
                    // own skeleton.
                    Bone anchor = skeleton.RootBone.GetChild(id);
                    if (anchor == null)
                        throw new InvalidDataException(path + ": no bone " + id + " for mount " + m.GetAttribute("name"));
                    attachment.AddMountPoint(new MountPoint(m.GetAttribute("name"), anchor));
                }
                skeleton.AddAttachment(attachment);
            }

            skeleton.SortDrawList();
            return skeleton;
        }

        static Skeleton ReadSkeleton(Texture2D texture, XmlElement rootElement)
        {
            var skeleton = new Skeleton(texture);
            var bones = new List<Bone>();
            Bone root = skeleton.RootBone;
            // ReadBone reads "pos" only for the children it creates, so the root's position has to
            // be set here.
            root.Position = ParseVector2(rootElement.GetAttribute("pos"));
            ReadBone(skeleton, root, rootElement, bones);
            // Forces the root to id 0 whatever the file says.
            root.Id = 0;
            // Runs only after ReadBone has created and filled every bone, so each bone's children
            // are already in place.
            foreach (Bone b in bones)
                b.CalcSegment();
            root.SaveDefaults(root);
            return skeleton;
        }

        static void ReadBone(Skeleton skeleton, Bone bone, XmlElement e, List<Bone> bones)
        {
            bone.Id = int.Parse(e.GetAttribute("id"));
            bone.RotationOffset = Float(e, "rotOffset");
            bone.DefaultRotation = Float(e, "rot");
            bone.Rotation = bone.DefaultRotation;
            bone.Rectangle = ParseRectangle(e.GetAttribute("rec"));
            bone.Origin = ParseVector2(e.GetAttribute("Origin"));
            bone.SegmentLength = Float(e, "SegmentLength");
            bone.LayerDepth = Float(e, "LayerDepth");
            bone.Locked = bool.Parse(e.GetAttribute("Locked"));
            // Enum.Parse is case-sensitive and also accepts a number; "Ejection" and "Unknown_11"
            // give the same value, as do "Clip" and "Plate".
            bone.BoneType1 = (BoneType)Enum.Parse(typeof(BoneType), e.GetAttribute("BoneType"));
            bone.HasTexture = bool.Parse(e.GetAttribute("HasTexture"));
            bones.Add(bone);

            // Only direct child elements are walked and the recursion handles deeper levels, so
            // the bones list is in depth-first document order with each parent before its
            // children.
            foreach (XmlNode node in e.ChildNodes)
            {
                var child = node as XmlElement;
                if (child == null || child.Name != "bone")
                    continue;
                var childBone = new Bone(skeleton, ParseVector2(child.GetAttribute("pos")));
                bone.AddChild(childBone);
                ReadBone(skeleton, childBone, child, bones);
            }
        }

        public static Animation OpenAnimation(Skeleton skeleton, string path)
        {
            XmlElement root = Load(path).DocumentElement;
            float ticksPerFrame = Float(root, "ticksPerFrame");
            int frames = int.Parse(root.GetAttribute("frames"));
            var playType = root.HasAttribute("playType")
                ? (AnimationPlayType)Enum.Parse(typeof(AnimationPlayType), root.GetAttribute("playType"))
                : AnimationPlayType.Loop;

            // Every frame gets a list, so frames without a frame element end up with an empty one.
            var lists = new BoneTrnsitionList[frames];
            for (int i = 0; i < frames; i++)
                lists[i] = new BoneTrnsitionList();

            foreach (XmlElement frame in root.GetElementsByTagName("frame"))
            {
                // The index must be 0..frames-1 or indexing throws; two elements with the same
                // index add to one list.
                BoneTrnsitionList list = lists[int.Parse(frame.GetAttribute("index"))];
                foreach (XmlElement b in frame.GetElementsByTagName("bone"))
                    list.Add(ReadTransition(skeleton, b, path));
            }

            // Each frame stores the last keyed frame at or before it, and frames before the first
            // key point to 0. With 5 frames keyed at 1 and 3: 0, 1, 1, 3, 3.
            int previous = 0;
            for (int i = 0; i < frames; i++)
            {
                if (lists[i].Count > 0)
                    previous = i;
                lists[i].PreviousBoneList = previous;
            }

            return new Animation(skeleton, ref lists, ticksPerFrame, frames, playType) { FileName = path };
        }

        static BoneTransition ReadTransition(Skeleton skeleton, XmlElement e, string path)
        {
            int id = int.Parse(e.GetAttribute("boneID"));
            // An id missing from the skeleton stops the whole load with the file's path in the
            // message.
            Bone bone = skeleton.RootBone.GetChild(id);
            if (bone == null)
                throw new InvalidDataException(path + ": no bone " + id);
            float totalTicks = Float(e, "totalTicks");
            var transition = new BoneTransition(bone, totalTicks);
            XmlElement part;
            // Segment, rotation and position parts are each optional; any that are absent leave
            // that transition property unset.
            if ((part = e["segment"]) != null)
                transition.SegmentTranstion1 = new SegmentTransition(Float(part, "first"), Float(part, "last"), totalTicks, 1);
            if ((part = e["rotation"]) != null)
                transition.RotationTranstion1 = new RotationTransition(Float(part, "first"), Float(part, "last"), totalTicks);
            if ((part = e["position"]) != null)
                transition.PositionTranstion1 = new PositionTransition(ParseVector2(part.GetAttribute("first")),
                    ParseVector2(part.GetAttribute("last")), totalTicks);
            return transition;
        }
    }
}
