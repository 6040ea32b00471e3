/*
 * Holds a group of particle systems that move, update, draw and stop as one effect, and reads and
 * writes that group as an XML file. Initialize sorts the systems into alpha-blended and additive
 * draw lists and turns the effect on, and Update turns it off again once no system reports itself
 * still running. The Draw overloads either filter systems by a given blend state or walk the
 * prebuilt lists, so Initialize must run before the list-based Draw and DrawAddative calls have
 * anything to draw. Load walks an XmlReader by hand through nested helpers that each consume up to
 * their own closing tag, and Save builds an XmlDocument with the same tag names and writes it
 * back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Xml;
using Discord.Collisions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Discord.Particles
{
    /// <summary>
    /// Owns its particle systems; Clone, Reset, Stop, Update and the Position setter all act on
    /// every system in the collection in index order.
    /// </summary>
    public class ParticleEffect
    {
        #region Variables

        /// <summary>
        /// Passed into each system's Update, so a system can tell whether the effect is currently
        /// on screen.
        /// </summary>
        public bool IsVisible = false;
        public bool IsinActiveList = false;

        /// <summary>
        /// Readonly, so the collection object itself is never replaced; Clone and Load fill it
        /// through the ParticleSystems property.
        /// </summary>
        private readonly Collection<ParticleSystem> particleSystems = new Collection<ParticleSystem>();

        /// <summary>
        /// Backing field for Active; the Draw methods read it directly and return early while it is
        /// false.
        /// </summary>
        bool active;
        public bool Constant = false;
        public bool Background = false;

        private string name;
        private Vector2 position;

        #endregion

        #region Public Properties

        /// <summary>
        /// A fixed square 1000 units wide centred on the effect's position. For example, a position
        /// of (200, 300) gives a lower bound of (-300, -200) and an upper bound of (700, 800).
        /// </summary>
        public AABB BoundingBox => new AABB {LowerBound = new Vector2(position.X - 500, position.Y - 500), UpperBound = new Vector2(position.X + 500, position.Y + 500)};

        public bool Active
        {
            get => active;
            set => active = value;
        }

        /// <summary>
        /// Filled only by Initialize, from each system's BlendMode. A system using NonPremultiplied
        /// lands in neither list and is drawn only through the Draw(SpriteBatch, BlendState)
        /// overload.
        /// </summary>
        List<ParticleSystem> DrawAdditive = new List<ParticleSystem>();
        List<ParticleSystem> DrawNormal = new List<ParticleSystem>();
        /// <summary>
        /// Both flags stay false until Initialize has run, because only Initialize adds to the draw
        /// lists.
        /// </summary>
        public bool HasAdditive => DrawAdditive.Count > 0;

        public bool HasNormal => DrawNormal.Count > 0;

        /// <summary>
        /// The copy gets the name, the position and a clone of each system, but not the draw lists
        /// or the active flag. It therefore draws nothing from the list-based Draw methods until
        /// Initialize is called on it.
        /// </summary>
        public ParticleEffect Clone(bool curves)
        {
            var pe = new ParticleEffect();
            pe.name = name;
            pe.position = position;
            // Adds to the public collection after the position has been copied, so the Position
            // setter never pushes the effect's position onto these clones.
            for (var i = 0; i < particleSystems.Count; i++) pe.ParticleSystems.Add(particleSystems[i].Clone(curves));

            return pe;
        }

        #endregion

        #region  Initialize

        /// <summary>
        /// Initializes each system with the content manager and then files it under its blend
        /// state. Each call appends again, so calling it twice puts every system in its draw list
        /// twice.
        /// </summary>
        public virtual void Initialize(ContentManager content)
        {
            for (var i = 0; i < particleSystems.Count; i++)
            {
                particleSystems[i].Initialize(content);

                // Compares against the shared BlendState instances, so a system only joins a list
                // if it holds exactly BlendState.AlphaBlend or BlendState.Additive.
                if (particleSystems[i].BlendMode == BlendState.AlphaBlend)
                    DrawNormal.Add(particleSystems[i]);
                else if (particleSystems[i].BlendMode == BlendState.Additive) DrawAdditive.Add(particleSystems[i]);
            }

            // Set after all systems are prepared, so the effect starts drawing on the next Draw
            // call.
            Active = true;
        }

        #endregion

        #region Reset

        /// <summary>
        /// The parameterless form always passes true.
        /// </summary>
        public virtual void Reset()
        {
            Reset(true);
        }

        /// <summary>
        /// Passes the flag through to every system and then marks the effect active, even if it had
        /// been stopped immediately before.
        /// </summary>
        public virtual void Reset(bool clear)
        {
            for (var i = 0; i < particleSystems.Count; i++) particleSystems[i].Reset(clear);

            //reset the effect status
            Active = true;
        }

        /// <summary>
        /// True as soon as any one system has TimeRemaining above zero. It returns false for an
        /// effect with no systems.
        /// </summary>
        public bool TimeRemains()
        {
            for (var i = 0; i < particleSystems.Count; i++)
                if (particleSystems[i].TimeRemaining > 0)
                    return true;

            return false;
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// The effect's Active ends up as the OR of the results of its systems' Update calls, so an
        /// effect with no systems becomes inactive on its first update.
        /// </summary>
        public virtual void Update(float elapsedTime)
        {
            //assume all particle systems are dead
            Active = false;

            //update all active particle systems in this effect
            for (var i = 0; i < particleSystems.Count; i++)
            {
                //if no particle system is still active after its update then we know this effect is completely dead
                if (particleSystems[i].Active)
                {
                    // Systems that are already inactive are skipped, and their result is not
                    // counted.
                    if (particleSystems[i].Update(elapsedTime, IsVisible)) Active = true;
                }
            }
        }

        /// <summary>
        /// Draws only the systems whose BlendMode is the given state. A caller can batch all
        /// effects per blend state by calling this once per state with a SpriteBatch begun in that
        /// state.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch, BlendState blendMode)
        {
            // Reads the field rather than the property; an inactive effect draws nothing.
            if (!active) return;
            //since each system has different batching settings we want to group them accordingly. All those with the same blendstate will be grouped and drawn
            for (var i = 0; i < particleSystems.Count; i++)
                if (particleSystems[i].BlendMode == blendMode)
                    particleSystems[i].Draw(spriteBatch);
        }

        #endregion

        #region Stop

        /// <summary>
        /// When immediately is false, Active is left as it is and the next Update clears it once
        /// every system stops reporting activity.
        /// </summary>
        public void Stop(bool immediately)
        {
            // Stop all particle systems of this effect.
            for (var i = 0; i < particleSystems.Count; i++) particleSystems[i].Stop(immediately);

            //if Stop Immediately then set active false
            if (immediately) Active = false;
        }

        #endregion

        #region Peroperties

        /// <summary>
        ///     this is the name of the ParticleEffect
        /// </summary>
        public string Name
        {
            get => name;
            set => name = value;
        }

        /// <summary>
        ///     This is the position of the particle effect, in world coordinates. Setting it
        ///     moves all particle systems of this effect along with it.
        /// </summary>
        public Vector2 Position
        {
            get => position;
            set
            {
                // Stored first so the loop below copies the new value.
                position = value;

                // Each system's own Position is overwritten with the effect's, so any per-system
                // offset is lost when the effect is moved.
                for (var i = 0; i < particleSystems.Count; i++) particleSystems[i].Position = position;
            }
        }

        /// <summary>
        ///     This is a lis tof ParticleSystem objects
        /// </summary>
        public Collection<ParticleSystem> ParticleSystems => particleSystems;

        #endregion

        #region Loading

        /// <summary>
        /// Reads the first ParticleEffect element of the file. Name, Position and ParticleSystems
        /// children are applied as they are met, and unknown elements are skipped. Because Save
        /// writes Position before ParticleSystems, the effect's Position is set while the
        /// collection is still empty, so each loaded system keeps the Position stored in its own
        /// element.
        /// </summary>
        public static ParticleEffect Load(string filename)
        {
            // The reader is closed only after a successful parse at the end of the method; a parse
            // exception thrown earlier leaves it open.
            var reader = XmlReader.Create(filename);

            // Parse the file and display each of the nodes.
            reader.ReadToFollowing("ParticleEffect");

            // Built with the defaults from the field initializers, so Active stays false until
            // Initialize or Reset is called.
            var effect = new ParticleEffect();

            // A do/while loop, so the node that ReadToFollowing stopped on is examined before the
            // first Read.
            do
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                    {
                        switch (reader.Name)
                        {
                            // ReadInnerXml consumes the whole element and moves the reader past
                            // its end tag.
                            case "Name":
                                effect.Name = reader.ReadInnerXml();
                                break;
                            // The vector helper reads up to and including this element's end tag.
                            case "Position":
                                effect.Position = ReaderParseVector2("Position", reader);
                                break;
                            // The inner loop owns the reader until the ParticleSystems end tag, so
                            // the outer switch never sees the system's child Name or Position
                            // elements.
                            case "ParticleSystems":
                                do
                                {
                                    switch (reader.NodeType)
                                    {
                                        case XmlNodeType.Element:
                                            switch (reader.Name)
                                            {
                                                case "ParticleSystem":
                                                    // Returns with the reader on this system's
                                                    // ParticleSystem end tag.
                                                    effect.ParticleSystems.Add(xmlReadParticleSystem(reader));
                                                    break;
                                            }

                                            break;
                                    }

                                    // Leaving on the end tag hands control back to the outer loop,
                                    // whose next Read moves past it.
                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "ParticleSystems")
                                        break;
                                } while (reader.Read());

                                break;
                        }

                        break;
                    }
                }

            while (reader.Read());

            // Returned even if no ParticleEffect element was found; in that case it has default
            // values and no systems.
            reader.Close();

            return effect;
        }

        /// <summary>
        /// Builds one system from the elements after the current node, stopping at the first
        /// ParticleSystem end tag it reaches. Unknown elements are skipped, and properties whose
        /// tags are missing keep the defaults from ParticleSystem's constructor.
        /// </summary>
        private static ParticleSystem xmlReadParticleSystem(XmlReader reader)
        {
            var ps = new ParticleSystem();
            // Starts with a Read, so the ParticleSystem start tag the caller is on is never
            // reprocessed.
            while (reader.Read())
            {
                // Reset on every node so that only a ParticleSystem end tag ends the loop.
                var found = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "Name":
                                ps.Name = reader.ReadInnerXml();
                                break;
                            // Stores the system's own position as written in the file.
                            case "Position":
                                ps.Position = ReaderParseVector2("Position", reader);
                                break;
                            case "ParticleCount":
                                // int.Parse uses the current culture and throws on empty or
                                // non-numeric text, which aborts the whole Load.
                                ps.ParticleCount = int.Parse(reader.ReadInnerXml());
                                break;
                            case "Color":
                                ps.Color = ReaderParseVector4("Color", reader);
                                break;
                            case "EndColor":
                                ps.EndColor = ReaderParseVector4("EndColor", reader);
                                break;
                            // bool.Parse ignores case, so the "True" and "False" text that Save
                            // writes reads back correctly.
                            case "TweenColor":
                                ps.TweenColor = bool.Parse(reader.ReadInnerXml());
                                break;
                            case "TextureName":
                                ps.TextureName = reader.ReadInnerXml();
                                break;
                            // Looks up the definition by TextureName, so the TextureName element
                            // has to come before TextureDef; Save writes them in that order. If
                            // the text does not parse or the lookup throws, the exception is
                            // swallowed and TextureDefinition keeps its previous value.
                            case "TextureDef":
                                try
                                {
                                    var xml = reader.ReadInnerXml();
                                    var xmlIndex = int.Parse(xml);
                                    // The index is the position in the definition list for that
                                    // texture name, as written by Save with IndexOf.
                                    ps.TextureDefinition = TextureDefinition.Definitions[ps.TextureName][xmlIndex];
                                }
                                catch
                                {
                                }

                                break;
                            // An unrecognised value matches no case and leaves BlendMode
                            // unchanged.
                            case "BlendMode":
                                var s = reader.ReadInnerXml();
                                switch (s)
                                {
                                    case "Additive":
                                        ps.BlendMode = BlendState.Additive;
                                        break;
                                    case "Opaque":
                                        ps.BlendMode = BlendState.Additive;
                                        break;
                                    case "AlphaBlend":
                                        ps.BlendMode = BlendState.AlphaBlend;
                                        break;
                                    case "NonPremultiplied":
                                        ps.BlendMode = BlendState.NonPremultiplied;
                                        break;
                                }

                                break;
                            // These float fields are parsed with InvariantCulture, so "0.5" reads
                            // as one half on any machine locale. Unlike the tags below, an invalid
                            // value throws.
                            case "Duration":
                                ps.Duration = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "InitialDelay":
                                ps.InitialDelay = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "ParticlesPerSecond":
                                ps.ParticlesPerSecond = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "DurationMinimum":
                                ps.DurationMinimum = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "DurationMaximum":
                                ps.DurationMaximum = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "VelocityMinimum":
                                ps.VelocityMinimum = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "VelocityMaximum":
                                ps.VelocityMaximum = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "AccelerationMinimum":
                                ps.AccelerationMinimum = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "AccelerationMaximum":
                                ps.AccelerationMaximum = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "ScaleMinimum":
                                ps.ScaleMinimum = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "ScaleMaximum":
                                ps.ScaleMaximum = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "OpacityMinimum":
                                ps.OpacityMinimum = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "OpacityMaximum":
                                ps.OpacityMaximum = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "ReleaseAngleMinimum":
                                ps.ReleaseAngleMinimum = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "ReleaseAngleMaximum":
                                ps.ReleaseAngleMaximum = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "ReleaseDistanceMinimum":
                                ps.ReleaseDistanceMinimum = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "ReleaseDistanceMaximum":
                                ps.ReleaseDistanceMaximum = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            // A single AngularVelocity value sets the maximum and resets the
                            // minimum to 0. An AngularVelocityMin tag that appears later in the
                            // file still overrides that minimum.
                            case "AngularVelocity":
                                ps.AngularVelocityMax = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                ps.AngularVelocityMin = 0;
                                break;
                            case "AngularVelocityMin":
                                ps.AngularVelocityMin = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            case "AngularVelocityMax":
                                ps.AngularVelocityMax = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                break;
                            // Each curve is read as a list of values, with key positions assigned
                            // by ReadCurve.
                            case "SizeCurve":
                                ps.SizeOverLiftCurve = ReadCurve("SizeCurve", reader);
                                break;
                            case "OpacityCurve":
                                ps.OpacityCurve = ReadCurve("OpacityCurve", reader);
                                break;
                            // TryParse writes 0 to its out argument on failure, so missing or
                            // unreadable text gives a gravity of 0 rather than an exception.
                            case "Gravity":
                                var grav = 0.0f;
                                float.TryParse(reader.ReadInnerXml(), out grav);
                                ps.Gravity = grav;
                                break;
                            case "WindResistance":
                                var windres = 0.0f;
                                float.TryParse(reader.ReadInnerXml(), out windres);
                                ps.WindResistance = windres;
                                break;
                            // The nested system is read only when the has attribute parses as
                            // true. A missing attribute makes GetAttribute return null, TryParse
                            // returns false, and HasSubSystem stays false.
                            case "SubSystem":
                                var sub = false;
                                var xs = reader.GetAttribute("has");
                                bool.TryParse(xs, out sub);
                                ps.HasSubSystem = sub;
                                // Recursion: the nested call skips the inner ParticleSystem start
                                // tag and stops at the inner end tag. This outer loop then
                                // continues with the SubSystem end tag and ends only at its own
                                // ParticleSystem end tag.
                                if (sub) ps.SubSystem = xmlReadParticleSystem(reader);
                                break;
                        }

                        break;
                    // End tags other than ParticleSystem, including those of the value elements,
                    // are ignored.
                    case XmlNodeType.EndElement:
                        switch (reader.Name)
                        {
                            case "ParticleSystem":
                                found = true;
                                break;
                        }

                        break;
                }

                if (found) break;
            }

            return ps;
        }

        /// <summary>
        /// Reads X, Y, Z and W children until the end tag named tag. Each component defaults to 1,
        /// and if the reader is not on a start element named tag, the result is (1, 1, 1, 1) and
        /// the reader does not move.
        /// </summary>
        private static Vector4 ReaderParseVector4(string tag, XmlReader reader)
        {
            // The default of 1 fills any component whose child element is absent; for example
            // <Color><X>0.2</X></Color> gives (0.2, 1, 1, 1).
            float x = 1, y = 1, z = 1, w = 1;
            if (reader.NodeType == XmlNodeType.Element && reader.Name == tag)
                while (reader.Read())
                {
                    var found = false;
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "X":
                                    x = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                    break;
                                case "Y":
                                    y = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                    break;
                                case "Z":
                                    z = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                    break;
                                case "W":
                                    w = 1.0f;
                                    break;
                            }

                            break;
                        case XmlNodeType.EndElement:
                            // Matches only the end tag named tag; the end tags of X, Y and Z are
                            // consumed by ReadInnerXml and do not reach this branch.
                            if (reader.Name == tag) found = true;
                            break;
                    }

                    if (found) break;
                }

            // The reader is left on the tag's end tag, which the caller's next Read moves past.
            return new Vector4(x, y, z, w);
        }

        /// <summary>
        /// Same walk as ReaderParseVector4 but with only X and Y; missing components default to 1,
        /// and the reader must be on the tag's start element for anything to be read.
        /// </summary>
        private static Vector2 ReaderParseVector2(string tag, XmlReader reader)
        {
            float x = 1, y = 1;
            if (reader.NodeType == XmlNodeType.Element && reader.Name == tag)
                while (reader.Read())
                {
                    var found = false;
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "X":
                                    x = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                    break;
                                case "Y":
                                    y = float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture);
                                    break;
                            }

                            break;
                        case XmlNodeType.EndElement:
                            if (reader.Name == tag) found = true;
                            break;
                    }

                    if (found) break;
                }

            return new Vector2(x, y);
        }

        /// <summary>
        /// Reads every c child as a curve key, in document order, until the end tag named tag. An
        /// empty or mismatched element yields a curve with no keys.
        /// </summary>
        private static Curve ReadCurve(string tag, XmlReader reader)
        {
            var curve = new Curve();
            // Key positions are the running index rather than anything stored in the file. For
            // example <c>0.5</c><c>1</c> gives keys at positions 0 and 1 with values 0.5 and 1.
            var counter = 0;
            if (reader.NodeType == XmlNodeType.Element && reader.Name == tag)
                while (reader.Read())
                {
                    var found = false;
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "c":
                                    // The value is parsed with InvariantCulture, matching the text
                                    // written by SaveCurve.
                                    var key = new CurveKey(counter, float.Parse(reader.ReadInnerXml(), CultureInfo.InvariantCulture));
                                    counter++;
                                    curve.Keys.Add(key);
                                    break;
                            }

                            break;
                        case XmlNodeType.EndElement:
                            if (reader.Name == tag) found = true;
                            break;
                    }

                    if (found) break;
                }

            return curve;
        }

        #endregion

        #region Writing

        /// <summary>
        /// Appends X and Y children in the layout that ReaderParseVector2 reads back.
        /// </summary>
        private static void Vector2ToReader(XmlElement parent, XmlDocument doc, Vector2 value)
        {
            var x = doc.CreateElement("X");
            // Values are written with InvariantCulture to match the reader, which parses with
            // InvariantCulture.
            x.InnerText = value.X.ToString(CultureInfo.InvariantCulture);
            var y = doc.CreateElement("Y");
            y.InnerText = value.Y.ToString(CultureInfo.InvariantCulture);
            parent.AppendChild(x);
            parent.AppendChild(y);
        }

        /// <summary>
        /// Writes all four components, including W, as children of the given parent.
        /// </summary>
        private static void Vector4ToReader(XmlElement parent, XmlDocument doc, Vector4 value)
        {
            var x = doc.CreateElement("X");
            x.InnerText = value.X.ToString(CultureInfo.InvariantCulture);
            var y = doc.CreateElement("Y");
            y.InnerText = value.Y.ToString(CultureInfo.InvariantCulture);
            var z = doc.CreateElement("Z");
            z.InnerText = value.Z.ToString(CultureInfo.InvariantCulture);
            var w = doc.CreateElement("W");
            w.InnerText = value.W.ToString(CultureInfo.InvariantCulture);
            parent.AppendChild(x);
            parent.AppendChild(y);
            parent.AppendChild(z);
            parent.AppendChild(w);
        }

        /// <summary>
        /// Writes only each key's value as a c element, in key order. Positions and tangents are
        /// not saved, so on Load the keys come back at positions 0, 1, 2 and so on.
        /// </summary>
        private static void SaveCurve(Curve curve, string name, XmlElement Parent, XmlDocument xmlDocument)
        {
            var curveElm = xmlDocument.CreateElement(name);
            foreach (var item in curve.Keys)
            {
                var valueElm = xmlDocument.CreateElement("c");
                // InvariantCulture matches ReadCurve's parsing.
                valueElm.InnerText = item.Value.ToString(CultureInfo.InvariantCulture);
                curveElm.AppendChild(valueElm);
            }

            Parent.AppendChild(curveElm);
        }

        /// <summary>
        /// Writes the effect's name, position and every system in collection order under a single
        /// ParticleEffect root element.
        /// </summary>
        public static void Save(string filename, ParticleEffect obj)
        {
            // The document is written to a temporary file first and the old file is replaced
            // only once writing has succeeded.
            var xdoc = new XmlDocument();

            // Created from the document but not attached until after all its children are built.
            var xPE = xdoc.CreateElement("ParticleEffect");
            //the name
            var el_name = xdoc.CreateElement("Name");
            el_name.InnerText = obj.name;
            //Position
            var el_pos = xdoc.CreateElement("Position");
            Vector2ToReader(el_pos, xdoc, obj.position);
            //particle systems
            var xPSS = xdoc.CreateElement("ParticleSystems");
            //append
            xPE.AppendChild(el_name);
            // Position is placed before ParticleSystems; Load relies on this order so that setting
            // the effect's position does not overwrite the positions of the loaded systems.
            xPE.AppendChild(el_pos);
            xPE.AppendChild(xPSS);

            // Each system, together with any subsystem inside it, is appended as a ParticleSystem
            // element.
            foreach (var ps in obj.ParticleSystems) SaveParticleSystem(ps, xdoc, xPSS);

            xdoc.AppendChild(xPE);

            // The temporary name is the target name plus ".tmp", in the same folder, so the move
            // below stays on one volume.
            var tempFile = filename + ".tmp";
            xdoc.Save(tempFile);
            // File.Move throws when the destination exists, so the old file is deleted first.
            // Between the delete and the move, only the temporary file exists on disk.
            if (File.Exists(filename)) File.Delete(filename);
            File.Move(tempFile, filename);
        }

        /// <summary>
        /// Builds one ParticleSystem element and appends it to the given parent. Tag names match
        /// the cases in xmlReadParticleSystem, and TextureName is appended before TextureDef so the
        /// loader can resolve the definition.
        /// </summary>
        private static void SaveParticleSystem(ParticleSystem ps, XmlDocument xdoc, XmlElement xmlElement)
        {
            var xmlPS = xdoc.CreateElement("ParticleSystem");
            var Name = xdoc.CreateElement("Name");
            Name.InnerText = ps.Name;
            var Pos = xdoc.CreateElement("Position");
            Vector2ToReader(Pos, xdoc, ps.Position);
            var PartCount = xdoc.CreateElement("ParticleCount");
            PartCount.InnerText = ps.ParticleCount.ToString();
            var TxName = xdoc.CreateElement("TextureName");
            TxName.InnerText = ps.TextureName;
            var TxDef = xdoc.CreateElement("TextureDef");
            // Stores the definition's index within the list for the system's texture name; Load
            // indexes the same list with this number.
            TxDef.InnerText = TextureDefinition.Definitions[ps.TextureName].IndexOf(ps.TextureDefinition).ToString();
            var Blend = xdoc.CreateElement("BlendMode");
            // Any other blend state leaves the BlendMode element empty, and Load then keeps the
            // system's default.
            if (ps.BlendMode == BlendState.Additive)
                Blend.InnerText = "Additive";
            else if (ps.BlendMode == BlendState.Opaque)
                Blend.InnerText = "Opaque";
            else if (ps.BlendMode == BlendState.AlphaBlend)
                Blend.InnerText = "AlphaBlend";
            else if (ps.BlendMode == BlendState.NonPremultiplied) Blend.InnerText = "NonPremultiplied";


            // Colors are written through the four-component helper, with child elements X, Y, Z
            // and W.
            var Color = xdoc.CreateElement("Color");
            Vector4ToReader(Color, xdoc, ps.Color);
            var EndColor = xdoc.CreateElement("EndColor");
            Vector4ToReader(EndColor, xdoc, ps.EndColor);
            var TweenColor = xdoc.CreateElement("TweenColor");
            // bool.ToString gives "True" or "False", which bool.Parse accepts on Load.
            TweenColor.InnerText = ps.TweenColor.ToString();
            var Duration = xdoc.CreateElement("Duration");
            Duration.InnerText = ps.Duration.ToString(CultureInfo.InvariantCulture);
            var InitDelay = xdoc.CreateElement("InitialDelay");
            InitDelay.InnerText = ps.InitialDelay.ToString(CultureInfo.InvariantCulture);
            var PPS = xdoc.CreateElement("ParticlesPerSecond");
            PPS.InnerText = ps.ParticlesPerSecond.ToString(CultureInfo.InvariantCulture);
            var ParticleMinDuration = xdoc.CreateElement("DurationMinimum");
            ParticleMinDuration.InnerText = ps.DurationMinimum.ToString(CultureInfo.InvariantCulture);
            var ParticleMaxDuration = xdoc.CreateElement("DurationMaximum");
            ParticleMaxDuration.InnerText = ps.DurationMaximum.ToString(CultureInfo.InvariantCulture);
            var accMin = xdoc.CreateElement("AccelerationMinimum");
            accMin.InnerText = ps.AccelerationMinimum.ToString(CultureInfo.InvariantCulture);
            var accMax = xdoc.CreateElement("AccelerationMaximum");
            accMax.InnerText = ps.AccelerationMaximum.ToString(CultureInfo.InvariantCulture);
            var velMin = xdoc.CreateElement("VelocityMinimum");
            velMin.InnerText = ps.VelocityMinimum.ToString(CultureInfo.InvariantCulture);
            var velMax = xdoc.CreateElement("VelocityMaximum");
            velMax.InnerText = ps.VelocityMaximum.ToString(CultureInfo.InvariantCulture);
            var scaleMin = xdoc.CreateElement("ScaleMinimum");
            scaleMin.InnerText = ps.ScaleMinimum.ToString(CultureInfo.InvariantCulture);
            var scaleMax = xdoc.CreateElement("ScaleMaximum");
            scaleMax.InnerText = ps.ScaleMaximum.ToString(CultureInfo.InvariantCulture);
            var OpMin = xdoc.CreateElement("OpacityMinimum");
            OpMin.InnerText = ps.OpacityMinimum.ToString(CultureInfo.InvariantCulture);
            var OpMax = xdoc.CreateElement("OpacityMaximum");
            OpMax.InnerText = ps.OpacityMaximum.ToString(CultureInfo.InvariantCulture);
            var ReleaseAngleMin = xdoc.CreateElement("ReleaseAngleMinimum");
            ReleaseAngleMin.InnerText = ps.ReleaseAngleMinimum.ToString(CultureInfo.InvariantCulture);
            var ReleaseAngleMax = xdoc.CreateElement("ReleaseAngleMaximum");
            ReleaseAngleMax.InnerText = ps.ReleaseAngleMaximum.ToString(CultureInfo.InvariantCulture);
            var ReleaseDistMin = xdoc.CreateElement("ReleaseDistanceMinimum");
            ReleaseDistMin.InnerText = ps.ReleaseDistanceMinimum.ToString(CultureInfo.InvariantCulture);
            var ReleaseDistMax = xdoc.CreateElement("ReleaseDistanceMaximum");
            ReleaseDistMax.InnerText = ps.ReleaseDistanceMaximum.ToString(CultureInfo.InvariantCulture);
            var AngVelMin = xdoc.CreateElement("AngularVelocityMin");
            AngVelMin.InnerText = ps.AngularVelocityMin.ToString(CultureInfo.InvariantCulture);
            var AngVelMax = xdoc.CreateElement("AngularVelocityMax");
            AngVelMax.InnerText = ps.AngularVelocityMax.ToString(CultureInfo.InvariantCulture);
            var el_gravity = xdoc.CreateElement("Gravity");
            el_gravity.InnerText = ps.Gravity.ToString();
            var WindResistance = xdoc.CreateElement("WindResistance");
            WindResistance.InnerText = ps.WindResistance.ToString();
            // The has attribute is always written, so Load can tell whether a nested
            // ParticleSystem element follows.
            var SubSystem = xdoc.CreateElement("SubSystem");
            var hass = xdoc.CreateAttribute("has");
            hass.Value = ps.HasSubSystem.ToString();
            SubSystem.Attributes.Append(hass);
            // Recursion nests the subsystem's full ParticleSystem element inside SubSystem,
            // matching the recursive read on Load.
            if (ps.HasSubSystem) SaveParticleSystem(ps.SubSystem, xdoc, SubSystem);


            // Children are appended here, after all of them have been built, which fixes their
            // order in the file.
            xmlPS.AppendChild(Name);
            xmlPS.AppendChild(Pos);
            xmlPS.AppendChild(PartCount);
            xmlPS.AppendChild(Color);
            xmlPS.AppendChild(EndColor);
            xmlPS.AppendChild(TweenColor);
            xmlPS.AppendChild(TxName);
            xmlPS.AppendChild(TxDef);
            xmlPS.AppendChild(Blend);
            xmlPS.AppendChild(Duration);
            xmlPS.AppendChild(InitDelay);
            xmlPS.AppendChild(PPS);
            xmlPS.AppendChild(ParticleMinDuration);
            xmlPS.AppendChild(ParticleMaxDuration);
            xmlPS.AppendChild(velMax);
            xmlPS.AppendChild(velMin);
            xmlPS.AppendChild(accMin);
            xmlPS.AppendChild(accMax);
            xmlPS.AppendChild(scaleMin);
            xmlPS.AppendChild(scaleMax);
            xmlPS.AppendChild(OpMin);
            xmlPS.AppendChild(OpMax);
            xmlPS.AppendChild(ReleaseAngleMin);
            xmlPS.AppendChild(ReleaseAngleMax);
            xmlPS.AppendChild(ReleaseDistMin);
            xmlPS.AppendChild(ReleaseDistMax);
            xmlPS.AppendChild(AngVelMin);
            xmlPS.AppendChild(AngVelMax);
            // The curves are appended directly here by SaveCurve, so they fall between
            // AngularVelocityMax and Gravity.
            SaveCurve(ps.SizeOverLiftCurve, "SizeCurve", xmlPS, xdoc);
            SaveCurve(ps.OpacityCurve, "OpacityCurve", xmlPS, xdoc);
            xmlPS.AppendChild(el_gravity);
            xmlPS.AppendChild(WindResistance);
            xmlPS.AppendChild(SubSystem);
            // The finished element is attached to the parent last, whether that is ParticleSystems
            // or a parent system's SubSystem element.
            xmlElement.AppendChild(xmlPS);
        }

        #endregion

        #region

        /// <summary>
        ///     Draws the normal (alpha blended) particle systems.
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="elapsed"></param>
        /// <returns></returns>
        public int Draw(SpriteBatch sb, float elapsed)
        {
            // Adds up each system's Draw return value over the DrawNormal list, and returns 0 when
            // the effect is inactive or Initialize has not yet filled the list.
            var drawn = 0;
            if (!active) return drawn;
            for (var i = 0; i < DrawNormal.Count; i++) drawn += DrawNormal[i].Draw(sb);
            return drawn;
        }

        /// <summary>
        ///     Additvie effects
        /// </summary>
        /// <param name="sb"></param>
        /// <returns></returns>
        public int DrawAddative(SpriteBatch sb)
        {
            // Same total as the alpha-blended Draw, but over the systems that Initialize filed
            // under BlendState.Additive.
            var drawn = 0;
            if (!active) return drawn;
            for (var i = 0; i < DrawAdditive.Count; i++) drawn += DrawAdditive[i].Draw(sb);
            return drawn;
        }

        #endregion
    }
}
