/*
 * Base type for one profile definition. It holds the name/value pairs read from one Mx5Profile XML
 * element. Its hex ProfileID entry gives the numeric ID used by lookups and by the factory.
 * Subclasses override Validate and, where needed, the update and access rules; the defaults are no
 * action and read-only.
 */
using System;
using System.Collections.Generic;
using DraveDor.Mx5Profile;

namespace DraveDor.Mx5Xml.Mx5XmlProfileDefs
{
    /// <summary>
    /// Mx5XmlProfile class
    /// </summary>
    public abstract class Mx5XmlProfile
    {
        public const int AccessControlReadOnly = 0;
        public const int AccessControlReadWrite = 1;
        public const int AccessControlNotAllow = 2;

        public const int UpdateResultNone = 0;
        public const int UpdateResultSave = 1;
        public const int UpdateResultSaveNotify = 2;
        public const int UpdateResultReboot = 3;
        public const int UpdateResultSaveReboot = 4;
        public const int UpdateResultCrash = -1;


        /// <summary>
        /// Keys matching the child element names of an Mx5Profile entry, used with Get.
        /// </summary>
        public const string Name = "Name";
        public const string Text = "Text";
        public const string Description = "Description";
        public const string ProfileID = "ProfileID";
        public const string GroupID = "GroupID";
        public const string ValueType = "ValueType";
        public const string Value = "Value";
        public const string DefaultValue = "DefaultValue";
        public const string ExtensionProfile = "ExtensionProfile";
        public const string AccessMode = "AccessMode";
        public const string Storage = "Storage";
        public const string Update = "Update";        //macro
        public const string AfterUpdate = "AfterUpdate";//macro
        public const string Exception = "Exception";
        public const string Reader = "Reader";
        public const string Channel = "Channel";
        public const string OnUpdate = "OnUpdate";      //hook
        public const string OnError = "OnError";        //hook

        public const ushort MX5PROFILE_ID_UNKNOWN = 0xFFFE;
        public const ushort MX5PROFILE_ID_NOT_AVAILABLE = 0xFFFF;

        //Mx5 profiles
        //member
        Dictionary<string, string> XmlDef;
        public Mx5XmlProfile()
        {
            XmlDef = new Dictionary<string, string>();
        }
        public void Add(string key, string val)
        {
            // Dictionary.Add throws on a repeated key, and the catch swallows it, so the first
            // value wins. A null key or a null dictionary is ignored the same way.
            try { XmlDef.Add(key, val); }
            catch { }
        }
        public string Get(string key)
        {
            if (key != null && XmlDef != null)
            {
                foreach (KeyValuePair<string, string> Item in XmlDef)
                {
                    // Case-sensitive linear scan. Returns null for a null key, a missing key or a
                    // null XMLDEF.
                    if (string.Compare(Item.Key, key) == 0) { return Item.Value; }
                }
            }
            return null;
        }

        public ushort ID
        {
            get
            {
                string tStr = Get(ProfileID);
                if (tStr == null) { return MX5PROFILE_ID_NOT_AVAILABLE; }
                else { return Convert.ToUInt16(tStr, 16); }
            }
        }
        /// <summary>
        /// The reader and the factory set this after construction, which replaces the whole
        /// definition.
        /// </summary>
        public Dictionary<string, string> XMLDEF { get { return XmlDef; } set { XmlDef = value; } }

        public abstract bool Validate(Mx5BL3Profile Profile);

        public virtual int UPDATERESULT { get { return 0; } }
        public virtual int ACCESSMODE { get { return Mx5XmlProfile.AccessControlReadOnly; } }

    }//class Mx5XmlProfile
}//namespace Mx5XmlProfileDefs
