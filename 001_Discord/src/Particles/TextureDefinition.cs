/*
 * Keeps a static table of named source rectangles, grouped by texture name, that is read from and
 * written to an XML file. GetTexture runs the one-time Load on first use and then searches the
 * named texture's list, matching names without regard to case. Load(path) rebuilds the table from
 * the file's texts/def elements, and Save(path) writes the same nesting back with X, Y, W and H
 * attributes. Definitions is shared by every caller and is filled by a load.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Xml;
using System.IO;

namespace Discord.Particles
{
    public class TextureDefinition
    {
        public string Name { get; set; }
        /// <summary>
        /// The key is a texts element's Texture attribute; the value holds that texture's
        /// definitions in file order, with duplicates kept.
        /// </summary>
        public static Dictionary<string, List<TextureDefinition>> Definitions;
        /// <summary>
        /// Region of the texture this definition refers to, built from the X, Y, W and H
        /// attributes.
        /// </summary>
        public Rectangle SrcRect;

        public override string ToString()
        {
            return Name;
        }

        public TextureDefinition(string name, Rectangle rectangle)
        {
            SrcRect = rectangle;
            Name = name;
        }

        /// <summary>
        /// This flag is set before the file is read, so a missing file still counts as loaded and
        /// GetTexture never retries it.
        /// </summary>
        private static bool HasLoaded;

        public static TextureDefinition GetTexture(string texture, string name)
        {
            if (!HasLoaded) Load();
            if (Definitions.ContainsKey(texture))
            {
                foreach (TextureDefinition d in Definitions[texture])
                {
                    // The name match ignores case: a def named "Spark" is found by "spark". The
                    // method returns null when the texture key is absent or no name matches.
                    if (d.Name.ToLower() == name.ToLower())
                        return d;
                }
            }
            return null;
        }

        public static void Load()
        {
            if (HasLoaded) return;
            HasLoaded = true;

            string path = Utility.GetXMLPath("Content/particles");

            Load(path);
        }

        public static void Load(string path)
        {
            // The table is replaced, not merged, so a second Load(path) discards earlier entries;
            // it stays empty if the file does not exist.
            Definitions = new Dictionary<string, List<TextureDefinition>>();
            HasLoaded = true;

            path += "/xml/TextureDefinitions.xml";

            if (!File.Exists(path)) return;

            XmlReader reader = XmlReader.Create(path);

            reader.ReadToFollowing("Definitions");

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "texts")
                {
                    break;
                }
                else if (reader.NodeType != XmlNodeType.Element) continue;


                // Each element reached here is treated as a texts group, and its Texture attribute
                // picks the list that the following def elements join.
                string texture = reader.GetAttribute("Texture");

                if (!Definitions.ContainsKey(texture))
                    Definitions.Add(texture, new List<TextureDefinition>());

                // Reads the group's children and stops at the first end tag, which is the group's
                // own closing tag because def elements have no content.
                while (reader.Read())
                {

                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }
                    else if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "def")
                        {
                            string name = reader.GetAttribute("Name");

                            // Convert.ToInt32 turns a missing attribute (null) into 0, so an
                            // absent W or H gives a zero-sized rectangle; text that is not an
                            // integer throws FormatException.
                            Rectangle srcRect = new Rectangle(Convert.ToInt32(reader.GetAttribute("X")), Convert.ToInt32(reader.GetAttribute("Y")),
                                Convert.ToInt32(reader.GetAttribute("W")), Convert.ToInt32(reader.GetAttribute("H")));

                            Definitions[texture].Add(new TextureDefinition(name, srcRect));
                        }
                    }
                }
            }

            reader.Close();
        }

        public static void Save()
        {
            string path = Utility.GetDirectory() + "/Content/Particles";

            Save(path);
        }

        /// <summary>
        /// Overwrites the file at path plus /xml/TextureDefinitions.xml with every entry in
        /// Definitions; the target directory must already exist.
        /// </summary>
        public static void Save(string path)
        {
            path += "/xml/TextureDefinitions.xml";

            XmlWriter Writer;

            XmlWriterSettings XMLSettings = new XmlWriterSettings();
            XMLSettings.Indent = true;
            // No XML declaration is written; Load does not need one because it seeks the
            // Definitions element directly.
            XMLSettings.OmitXmlDeclaration = true;

            //Excecution
            Writer = XmlWriter.Create(path, XMLSettings);
            Writer.WriteStartElement("Definitions");

            foreach (string texture in Definitions.Keys)
            {
                // Writes the same texts/def nesting and attribute names that Load reads back.
                Writer.WriteStartElement("texts");
                Writer.WriteAttributeString("Texture", texture);

                foreach (TextureDefinition def in Definitions[texture])
                {
                    Writer.WriteStartElement("def");
                    Writer.WriteAttributeString("Name", def.Name);
                    Writer.WriteAttributeString("X", def.SrcRect.X.ToString());
                    Writer.WriteAttributeString("Y", def.SrcRect.Y.ToString());
                    Writer.WriteAttributeString("W", def.SrcRect.Width.ToString());
                    Writer.WriteAttributeString("H", def.SrcRect.Height.ToString());
                    // A def has no content, so it closes as a self-closing tag, and the next end
                    // tag the loader meets is the group's closing tag.
                    Writer.WriteEndElement();
                }

                Writer.WriteEndElement();
            }

            Writer.WriteEndElement();
            Writer.Close();
        }
    }
}
