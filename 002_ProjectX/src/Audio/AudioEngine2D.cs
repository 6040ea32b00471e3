/*
 * Loads sound categories and pooled cues from two XML files under Content/Audio/Data and plays
 * them on request. LoadContent must run before any PlayCue. Categories load before cues because
 * each cue copies its category settings at load time. Each cue name owns a CuePool of pre-built
 * Cue objects, one per allowed simultaneous instance, whose clips hold SoundEffectInstances
 * created up front from a shared SoundEffect cache. Update, called each frame, lets every pool
 * step its active cues and reclaim finished ones, while PlayCue takes a free cue from the named
 * pool and starts it, positioned when an emitter is given.
 */
using Discord;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using ProjectX.Gameplay.Soldier;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace ProjectX.Audio
{
    public class AudioEngine2D
    {
        /// <summary>
        /// The content root is Content/Audio, so asset paths from the XML and the "Data/" curve
        /// names resolve beneath it.
        /// </summary>
        ContentManager content;
        public Soldier Listener; 
        /// <summary>
        /// Cue names in load order; Update walks this list by index to reach every pool in Cues, so
        /// the two must stay in step.
        /// </summary>
        List<string> CueNames;
        /// <summary>
        /// Loaded SoundEffects keyed by their XML Path; a path used by several clips or cues is
        /// loaded once and shared, while each clip gets its own instance.
        /// </summary>
        public Dictionary<string, SoundEffect> Sounds=new Dictionary<string, SoundEffect>();
        Dictionary<Category, CategorySettings> Categories; 
        readonly string CueNodeString = "Cues"; 
        readonly string ClipNodeStirng = "Clip";
        readonly string SoundEffectNodeString = "SoundEffect"; 
        string CatgoriesNodeString = "Categories"; 
        Dictionary<string, CuePool> Cues;
        /// <summary>
        /// Maps a pan value in -1..1 to a softened value: inputs near the centre are pulled inward
        /// (0.5 gives 0.4) while the ends stay at -1 and 1.
        /// </summary>
        public readonly Curve NewPanCurve;
        /// <summary>
        /// Running counts kept by LoadCues: one per SoundEffectInstance created, and maxInstances
        /// per cue.
        /// </summary>
        int totalSoundEffectInstancesCreated;
        int totalCuesCreated;
        
        public AudioEngine2D(ProjectXGame game)
        {
            content = new ContentManager(game.Services, "Content/Audio");
            CueNames = new List<string>(); 
            Categories = new Dictionary<Category, CategorySettings>();
            Cues = new Dictionary<string, CuePool>();
            NewPanCurve = new Curve();
            NewPanCurve.Keys.Add(new CurveKey(-1.0f, -1.0f));
            NewPanCurve.Keys.Add(new CurveKey(-0.5f, -0.4f)); 
            NewPanCurve.Keys.Add(new CurveKey(0.0f, 0.0f));
            NewPanCurve.Keys.Add(new CurveKey(0.5f, 0.4f)); 
            NewPanCurve.Keys.Add(new CurveKey(1.0f, 1.0f));
            // Without this call the keys keep their default tangents; SetTangents gives each one
            // slopes from its neighbours so values between keys change smoothly.
            SetTangents(NewPanCurve);
        }

        public void SetListener(Soldier soldier)
        {
            Listener = soldier;
        }
        
        public void LoadContent()
        {
            // Order matters: LoadCues looks up each cue's category in Categories, which throws for
            // a category not yet loaded.
            LoadCategories();
            LoadCues();
        }       
        
        private void LoadCategories()
        {
            string xmlpath = Utility.GetXMLPath("Content/Audio/Data/Categories.xml");
            XmlReader reader = XmlReader.Create(xmlpath);
            // Skips to the Categories element; every element after it, up to its end tag, is read
            // as one category entry.
            reader.ReadToFollowing(CatgoriesNodeString);
         
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == CatgoriesNodeString)
                    break; 

                if (reader.NodeType != XmlNodeType.Element) continue;

                // Enum.Parse with ignoreCase false, so the Name attribute must match a Category
                // member exactly, case included; an unknown or missing name throws.
                Category c = (Category)Enum.Parse(typeof(Category), reader.GetAttribute("Name"), false);
                CategorySettings settings = new CategorySettings();
                settings.Category = c;
                // Convert.ToInt32 returns 0 for a missing attribute, so a category without
                // MaxDistance gets 0.
                settings.MaxDistance = Convert.ToInt32(reader.GetAttribute("MaxDistance"));

                string curveName = reader.GetAttribute("Curve");
                // The curve is optional and settings.Curve stays null without it; the name is
                // loaded as Data/<name> relative to Content/Audio.
                if (!string.IsNullOrEmpty(curveName))
                    settings.Curve = content.Load<Curve>("Data/"+curveName);

                // A category listed twice throws on Add.
                Categories.Add(c, settings);
            }
        }

        private void LoadCues()
        {
            string xmlpath = Utility.GetXMLPath("Content/Audio/Data/Cues.xml");
            XmlReader reader = XmlReader.Create(xmlpath);
            reader.ReadToFollowing(CueNodeString);

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == CueNodeString)
                    break;

                if (reader.NodeType != XmlNodeType.Element) continue;

                // One Cue object per allowed simultaneous instance; the pool later hands these out
                // and never creates more.
                List<Cue> curCues = new List<Cue>();
                string cueName = reader.GetAttribute("Name");
                // int.Parse throws when MaxInstances is missing; zero creates no Cue objects for
                // this name.
                int maxInstances = int.Parse(reader.GetAttribute("MaxInstances"));
                Category category = (Category)Enum.Parse(typeof(Category),
                reader.GetAttribute("Category"), false);
                bool loop = bool.Parse(reader.GetAttribute("Loop"));
                
                for (int i = 0; i < maxInstances; i++)
                {
                    Cue cue = new Cue();
                    cue.Name = cueName;
                    cue.MaxInstances = maxInstances;
                    // Every instance holds the same CategorySettings object from the dictionary,
                    // not a copy.
                    cue.CategorySettings = GetCategorySettings(category);
                    cue.IsLoop = loop;

                    curCues.Add(cue);
                }

                while (reader.Read())
                {
                    // Each Clip element becomes one layer on every instance of this cue:
                    // maxInstances Clip objects with the same volume and pitch ranges, one per
                    // Cue.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == ClipNodeStirng)
                    {
                        List<Clip> cueClips = new List<Clip>();
                        for (int i = 0; i < maxInstances; i++)
                        {
                            Clip clip = new Clip();
                            clip.MinVolume = float.Parse(reader.GetAttribute("MinVolume"),
                            CultureInfo.InvariantCulture);
                            clip.MaxVolume = float.Parse(reader.GetAttribute("MaxVolume"),
                            CultureInfo.InvariantCulture);
                            clip.MinPitch = float.Parse(reader.GetAttribute("MinPitch"),
                            CultureInfo.InvariantCulture);
                            clip.MaxPitch = float.Parse(reader.GetAttribute("MaxPitch"),
                            CultureInfo.InvariantCulture);

                            cueClips.Add(clip); 
                        }

                        // Bit of a bodge here to deal with variations
                        List<string> variations = new List<string>();
                        // Collects SoundEffect children up to the first end tag, normally the
                        // Clip's own; their paths are the variations for this layer.
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element && reader.Name == SoundEffectNodeString)
                            {
                                string path = reader.GetAttribute("Path");
                                variations.Add(path);
                                if (!Sounds.ContainsKey(path))
                                    Sounds.Add(path, content.Load<SoundEffect>(path));
                            }
                            if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                break;
                            }
                        }

                        // Spreads variations round-robin over the instances: with 4 instances and
                        // 3 variations the instances get variations 0, 1, 2, 0. With no
                        // SoundEffect children, variations is empty and variations[0] throws.
                        int j = 0;
                        for (int i = 0; i < cueClips.Count; i++)
                        {
                            cueClips[i].SoundInstance = Sounds[variations[j]].CreateInstance();
                            // Looping is set on the SoundEffectInstance itself, from the cue's
                            // Loop attribute.
                            cueClips[i].SoundInstance.IsLooped = loop;
                            j++;
                            if (j >= variations.Count) j = 0; 
                            totalSoundEffectInstancesCreated++;
                        }

                        // Clip i goes to cue i, so each Cue ends with one clip per Clip element,
                        // in document order.
                        for (int i = 0; i < curCues.Count; i++)
                            curCues[i].Clips.Add(cueClips[i]);
                    }

                    // Ends this cue at its closing tag; the outer loop then moves on to the next
                    // Cue element.
                    if(reader.NodeType == XmlNodeType.EndElement && reader.Name == "Cue")
                    {
                        break;
                    }
                }

                totalCuesCreated += maxInstances;
                // A duplicate cue name throws here.
                Cues.Add(cueName, new CuePool(curCues, maxInstances, category));
                CueNames.Add(cueName);
            }
        }      
        
        public void Update()
        {
            // Indexes CueNames up to the dictionary's count; both are filled together in LoadCues.
            for (int i = 0; i < Cues.Count; i++)
            {
                CuePool cuePool = Cues[CueNames[i]];
                cuePool.Update();
            }
        }

        public CategorySettings GetCategorySettings(Category cat)
        {
            // Throws KeyNotFoundException for a category absent from Categories.xml.
            return Categories[cat];
        }

        public Cue PlayCue(string cueName)
        {
            // No emitter, so the cue plays without a position.
            return PlayCue(cueName, null, false, 0f);
        }

        public Cue PlayCue(string cueName, IAudioEmitter source)
        {
            return PlayCue(cueName, source, false, 0f);
        }

        public Cue PlayCue(string cueName, IAudioEmitter source, float fadeInSpeed)
        {
            // Fades in at fadeInSpeed; the other overloads pass doFadeIn false.
            return PlayCue(cueName, source, true, fadeInSpeed);
        }

        private Cue PlayCue(string cueName, IAudioEmitter source, 
        bool doFadeIn, float fadeInSpeed)
        {
            // An unknown name returns null rather than throwing, as does a pool that refuses or
            // has no free instance, so callers must check for null.
            if (!Cues.ContainsKey(cueName)) return null;
            Cue cue = Cues[cueName].GetInstance(source);
            if (cue == null) return null; 
            // With a source the cue plays relative to the emitter; without one the plain Play is
            // used.
            if (source == null)
                cue.Play();
            else
                cue.Play(source, doFadeIn, fadeInSpeed); 
            return cue;
        }

        /// <summary>
        /// Sets each key's tangents from its neighbours, and the first and last keys stand in for
        /// their own missing neighbour. Only Position and Value are read, and this never changes
        /// them, so updating keys in order does not affect later ones.
        /// </summary>
        private void SetTangents(Curve curve)
        {
            CurveKey prev, cur, next;
            int prevID, curID, nextID;
            
            for (int i = 0; i < curve.Keys.Count; i++)
            {
                prevID = i - 1;
                if (prevID < 0) prevID = i;
                
                curID = i; 
                
                nextID = i + 1;
                if (nextID == curve.Keys.Count) nextID = i;

                prev = curve.Keys[prevID];
                cur = curve.Keys[curID];
                next = curve.Keys[nextID];

                SetCurveKeyTangent(ref prev, ref cur, ref next); 
                curve.Keys[curID] = cur;
            }
        }

        private static void SetCurveKeyTangent(ref CurveKey prev, 
        ref CurveKey cur, ref CurveKey next)
        {
            // Slope across the neighbour span, scaled by each side's width. For the key at 0 in
            // NewPanCurve, dx = 1 and dy = 0.8, so both tangents are 0.4. For the first key prev
            // is itself: dx = 0.5, dy = 0.6, TangentIn = 0, TangentOut = 0.6.
            float dx = next.Position - prev.Position;
            float dy = next.Value - prev.Value;

            // A flat span gets flat tangents instead of scaling a near-zero rise.
            if (Math.Abs(dy) < float.Epsilon)
            {
                cur.TangentIn = 0;
                cur.TangentOut = 0;
            }
            else
            {
                cur.TangentIn = dy * (cur.Position - prev.Position) / dx;
                cur.TangentOut = dy * (next.Position - cur.Position) / dx;
            }
        }

        /// <summary>
        /// Fixed set of Cue objects for one cue name, which PoolList splits into active and free
        /// instances.
        /// </summary>
        private class CuePool
        {
            public PoolList<Cue> InnerInstancePool;
            int MaxSounds; 
            Category Category;

            /// <summary>
            /// Reused each Update to hold finished nodes; they are released only after the walk, so
            /// Actives is not changed while it is being traversed.
            /// </summary>
            List<LinkedListNode<Cue>> RemoveList = new List<LinkedListNode<Cue>>();

            public CuePool(List<Cue> cues, int maxCues, Category cat)
            {
                InnerInstancePool = new PoolList<Cue>();
                // Fill the inner pool with the existing instances 
                for (int i = 0; i < maxCues; i++)
                    InnerInstancePool.AddToPool(cues[i]);
                
                MaxSounds = maxCues; 
                this.Category = cat; 
            }

            /// <summary>
            /// Soldier and Weapon cues from any emitter other than the local player's soldier are
            /// refused once MaxSounds - 1 instances are active, which keeps the last slot for the
            /// local player. With MaxInstances 4, other soldiers can have at most 3 playing.
            /// </summary>
            public Cue GetInstance(IAudioEmitter source)
            {
                if((Category == Category.Soldier || Category == Category.Weapon) 
                    && source != GlobalShare.LocalPlayer.Soldier 
                    && (InnerInstancePool.Actives.Count >= (MaxSounds -1))) 
                    return null;

                return InnerInstancePool.GetNextAvailable();
            }

            public void Update()
            {
                for (LinkedListNode<Cue> node = InnerInstancePool.Actives.First;
                node != null; node = node.Next)
                {
                    // A Cue whose Update returns true goes back to the free pool.
                    if (node.Value.Update())
                        RemoveList.Add(node);
                }

                for (int i = 0; i < RemoveList.Count; i++)
                    InnerInstancePool.MakeUnusedAt(RemoveList[i]); 
                
                RemoveList.Clear(); 
            }
        }
    }

    /// <summary>
    /// Per-category playback settings read from Categories.xml and shared by reference with every
    /// Cue of that category.
    /// </summary>
    public class CategorySettings
    {
        public Category Category;
        public int MaxDistance;
        public Curve Curve;

        public CategorySettings() { }
    }
}
