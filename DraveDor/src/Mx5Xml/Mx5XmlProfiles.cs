/*
 * Reads the profiles XML file into typed definitions and finds them by numeric ID. Read gathers
 * each Mx5Profile element's children into a name-to-text dictionary. It then asks
 * Mx5XmlProfileFactory for the class matching the hex ProfileID and attaches the dictionary. Get
 * only works after a Read; before that it returns null.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.Xsl;
using DraveDor.Mx5Xml.Mx5XmlProfileDefs;
using DraveDor.Mx5Profile;

namespace DraveDor.Mx5Xml
{
    /// <summary>
    /// Mx5XmlProfileS
    /// </summary>
    public class Mx5XmlProfiles : Mx5XmlDoc
    {
        //Mx5 Profiles
        List<DraveDor.Mx5Xml.Mx5XmlProfileDefs.Mx5XmlProfile> Profiles;
        public override object Encode(object obj) { return null; }
        public override object Decode(object obj) { return null; }

        private Exception Err;
        public Mx5XmlProfiles() { Filename = "Mx5Profile.xml"; SchemaFilename = "Mx5Profile.xsd"; }
        public Mx5XmlProfiles(string Filename) { this.Filename = Filename; SchemaFilename = "Mx5Profile.xsd"; }
        public Mx5XmlProfiles(string Filename, string SchemaFilename) { this.Filename = Filename; this.SchemaFilename = SchemaFilename; }
        public Exception ERROR { get { return Err; } }
        public List<DraveDor.Mx5Xml.Mx5XmlProfileDefs.Mx5XmlProfile> XMLPROFILES { get { return Profiles; } }

        /// <summary>
        /// Returns the first match. If the list exists but nothing matches, a new
        /// Mx5XmlProfileUnknown with an empty definition is returned, and its ID is 0xFFFF; so null
        /// means no list, not no match.
        /// </summary>
        public DraveDor.Mx5Xml.Mx5XmlProfileDefs.Mx5XmlProfile Get(ushort Id)
        {
            if (Profiles != null)
            {
                foreach (DraveDor.Mx5Xml.Mx5XmlProfileDefs.Mx5XmlProfile Item in Profiles)
                {
                    if (Item.ID == Id) { return Item; }
                }
                return new Mx5XmlProfileUnknown();
            }
            return null;
        }
        public DraveDor.Mx5Xml.Mx5XmlProfileDefs.Mx5XmlProfile Get(Mx5BL3Profile Profile)
        {
            return Get(Profile.ID);
        }
        public override void Read()
        {
            //reset
            Err = null;

            if (Filename == null) { return; }
            if (Profiles != null) { Profiles.Clear(); }

            XmlReader reader = null;
            try
            {
                reader = XmlReader.Create(Filename);

                string Version = string.Empty;

                while (reader.Read())
                {
                    if ((reader.NodeType == XmlNodeType.Element) && reader.Name == "Mx5Profile")
                    {
                        Dictionary<string, string> Tmp = null;

                        // Every element inside the profile becomes an entry keyed by its tag.
                        // ReadString takes only the text before the next markup, so a nested
                        // element becomes an entry of its own.
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                if (Tmp == null) { Tmp = new Dictionary<string, string>(); }
                                // A tag repeated within one profile makes Add throw. That ends the
                                // whole Read with ERROR set and keeps only the profiles added so
                                // far.
                                Tmp.Add(reader.Name, reader.ReadString());
                            }
                            else if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == "Mx5Profile")) { break; }
                        }
                        if (Tmp != null)
                        {
                            DraveDor.Mx5Xml.Mx5XmlProfileDefs.Mx5XmlProfile T = null;
                            foreach (KeyValuePair<string, string> Item in Tmp)
                            {
                                if (string.Compare(Item.Key, Mx5XmlProfile.ProfileID) == 0)
                                {
                                    // The factory never returns null, so T is null only when
                                    // ProfileID is absent, and such entries are dropped. Unmapped
                                    // IDs become Mx5XmlProfileUnknown but keep their own
                                    // ProfileID.
                                    T = Mx5XmlProfileFactory.GetXmlProfile(Convert.ToUInt16(Item.Value, 16));
                                    break;
                                }
                            }
                            if (T != null)
                            {
                                T.XMLDEF = Tmp;
                                if (Profiles == null) { Profiles = new List<DraveDor.Mx5Xml.Mx5XmlProfileDefs.Mx5XmlProfile>(); }
                                Profiles.Add(T);
                            }
                        }
                    }
                }
                reader.Close();
            }
            catch (Exception ex) { Err = ex; }
            finally { if (reader != null) { reader.Close(); } }
        }
        public override void Write()
        {

        }
    }//class Mx5XmlProfiles
}//namespace DraveDor.Mx5Xml
