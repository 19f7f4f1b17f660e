/*
 * Stores, parses and moves Mx5 profile data. Values are kept as TLV records: a type byte, a length
 * byte, then that many value bytes. Profile identifiers pack category, group and item into a
 * 16-bit value, and profile lists are saved to and loaded from XML with each profile's bytes
 * written as hex. Binary image files are read through Mx5File, and their profile tables are walked
 * through stored addresses. Mx5Comm shares two ring buffers under one mutex with a background
 * thread that passes bytes to a device; the expected order is Bind, Start, then Send/Recv or
 * ReqResp, then Stop.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Timers;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using DraveDor.Mx5Profile;
using DraveDor.Mx5File;
using DraveDor.Mx5Comm;
using System.Linq;

namespace DraveDor.Mx5Profile
{
	/// <summary>
	/// Keeps a profile list with a read path and a write path; the one-argument constructor uses
	/// the same path for both, and the parameterless one leaves both null, so read() and write() do
	/// nothing until a path is given.
	/// </summary>
	public class Mx5BL3ProfileFile
	{

		private string filename_rd;
		private string filename_wr;
		private List<Mx5BL3Profile> profiles;

		public Mx5BL3ProfileFile()
		{
			filename_rd = null;
			filename_wr = null;
			profiles = new List<Mx5BL3Profile>();
		}

		public Mx5BL3ProfileFile(string filename)
		{
			filename_rd = filename;
			filename_wr = filename;
			profiles = new List<Mx5BL3Profile>();
		}

		public Mx5BL3ProfileFile(string filename_rd, string filename_wr)
		{
			this.filename_rd = filename_rd;
			this.filename_wr = filename_wr;
			profiles = new List<Mx5BL3Profile>();
		}

		public List<Mx5BL3Profile> PROFILES
		{
			get
			{
				return profiles;
			}
			set
			{
				profiles = value;
			}
		}

		/// <summary>
		/// Linear search by ID that returns the index of the first matching entry, or
		/// profiles.Count when none matches, which add and del treat as "absent".
		/// </summary>
		private int lookup(Mx5BL3Profile profile)
		{
			int i;

			for(i=0; i<profiles.Count; i++)
			{
				if(profile.ID == profiles[i].ID)
					break;
			}
			return i;
		}

		/// <summary>
		/// A matching entry is removed and the new profile is appended at the end, so replacing
		/// changes the order: IDs [A, B, C] with a new B become [A, C, B].
		/// </summary>
		public void add(Mx5BL3Profile profile)
		{
			int index;
			index = lookup(profile);
			if(index == profiles.Count)
			{
				profiles.Add(profile);
				return;
			}
			profiles.RemoveAt(index);
			profiles.Add(profile);
		}

		/// <summary>
		/// Removes only the first entry with the same ID and does nothing when none matches.
		/// </summary>
		public void del(Mx5BL3Profile profile)
		{
			int index;
			index = lookup(profile);
			if(index != profiles.Count)
				profiles.RemoveAt(index);
		}

		/// <summary>
		/// Also keeps the path for later calls to write().
		/// </summary>
		public void write(string filename)
		{
			filename_wr = filename;
			write();
		}

		/// <summary>
		/// Writes the whole list to filename_wr, replacing the file; with no profiles the root
		/// Profiles element is still written, empty. The ID attribute must equal the value read()
		/// checks, or read() loads nothing from the file.
		/// </summary>
		public void write()
		{
			if(filename_wr == null)
				return;

			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			XmlWriter writer = XmlWriter.Create(filename_wr, settings);
			writer.WriteStartDocument();
			writer.WriteComment("Mx5 profiles.");
			writer.WriteStartElement("Profiles");
			writer.WriteAttributeString("ID", "02000800");
			if(profiles.Count > 0)
			{
				foreach(Mx5BL3Profile profile in profiles)
					write_profile(writer, profile);
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
			writer.Close();
		}

		/// <summary>
		/// Each profile becomes a Profile element with Name, Text and a Data element holding
		/// GetBytes() as hex text (two characters per byte), which read_profile decodes with
		/// ReadElementContentAsBinHex.
		/// </summary>
		private void write_profile(XmlWriter writer, Mx5BL3Profile profile)
		{
			writer.WriteStartElement("Profile");
			writer.WriteElementString("Name", profile.NAME);
			writer.WriteElementString("Text", profile.TEXT);
			writer.WriteStartElement("Data");
			byte[] p = profile.GetBytes();
			writer.WriteBinHex(p, 0, p.Length);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		public void read(string filename)
		{
			filename_rd = filename;
			read();
		}

		/// <summary>
		/// Clears the list before opening the file, so a missing root or a mismatched ID attribute
		/// leaves it empty; exceptions from opening or parsing reach the caller. Only the first
		/// Profiles element is examined, and read returns after it whether or not its ID matched.
		/// </summary>
		public void read()
		{
			if(filename_rd == null)
				return;

			profiles.Clear();
			using(XmlReader reader = XmlReader.Create(filename_rd))
			{
			while(reader.Read())
			{
				if(reader.NodeType == XmlNodeType.Element &&
					reader.Name == "Profiles")
				{
					if(reader.GetAttribute("ID") == "02000800")
					{
						Mx5BL3Profile profile;
						// Profiles are appended until read_profile returns null, which happens at
						// the end of the document and also at the first rejected profile, so later
						// profiles are not loaded.
						while(true)
						{
							profile = read_profile(reader);
							if(profile == null)
							{
								reader.Close();
								return;
							}
							profiles.Add(profile);
						}
					}
					reader.Close();
					return;
				}
			}
			reader.Close();
			}
		}

		/// <summary>
		/// Reads forward to the next Profile element, then gathers its Name, Text and Data children
		/// in any order until the Profile end tag; Name and Text default to "n/a". Returns null
		/// when no Profile remains, when Data is missing, empty or not valid hex, or when the
		/// decoded profile fails its VALID check.
		/// </summary>
		private Mx5BL3Profile read_profile(XmlReader reader)
		{
			byte[] bytes = null;
			string name = "n/a";
			string text = "n/a";

			while(reader.Read())
			{
				if(reader.NodeType == XmlNodeType.Element &&
					reader.Name == "Profile")
				{
					while(reader.Read())
					{
						if(reader.NodeType == XmlNodeType.Element &&
							reader.Name == "Data")
						{
							string str = reader.Value;
							byte[] buf;
							// Decoding stops at this buffer's size, so only the first 256 decoded
							// bytes of Data are kept.
							buf = new byte[256];
							try
							{
								int l = reader.ReadElementContentAsBinHex(buf, 0, 256);
								if(l > 0)
								{
									bytes = new byte[l];
									Array.Copy(buf, bytes, l);
								}
							}
							catch(Exception e)
							{
								return null;
							}
						}
						else if(reader.NodeType == XmlNodeType.EndElement &&
							reader.Name == "Profile")
						{
							if(bytes == null)
								return null;
							Mx5BL3Profile profile;
							profile = new Mx5BL3Profile(bytes, 0);
							if(profile.VALID)
							{
								profile.NAME = name;
								profile.TEXT = text;
								return profile;
							}
							return null;
						}
						else if(reader.NodeType == XmlNodeType.Element &&
							reader.Name == "Name")
						{
							name = reader.ReadString();
						}
						else if(reader.NodeType == XmlNodeType.Element &&
							reader.Name == "Text")
						{
							text = reader.ReadString();
						}
					}
				}
			}
			return null;
		}
	}
	/// <summary>
	/// An Mx5TLV whose type byte is 6 (the value of TLV_TYPE_OBJ_ID) and whose two value bytes hold
	/// the 16-bit id, low byte first. The name and text live only in this object and are not part
	/// of the TLV bytes.
	/// </summary>
	public class Mx5BL3ProfileID : Mx5TLV
	{

		private string name;
		private string text;

		public Mx5BL3ProfileID(ushort id) :
			base(6, 2, id)
		{
		}

		/// <summary>
		/// Packs category into bits 12-15, group into bits 8-11 and item into the low byte;
		/// category 2, group 3, item 5 gives 0x2305, stored as V = {0x05, 0x23}.
		/// </summary>
		public Mx5BL3ProfileID(int category, int group, int item) :
			base(6, 2, (ushort)((category << 12) | (group << 8) | item))
		{
		}

		public Mx5BL3ProfileID(ushort id, string name) :
			base(6, 2, id)
		{
			this.name = name;
		}

		public Mx5BL3ProfileID(int category, int group, int item, string name) :
			base(6, 2, (ushort)((category << 12) | (group << 8) | item))
		{
			this.name = name;
		}

		public Mx5BL3ProfileID(byte[] str) :
			base(str)
		{
		}

		public Mx5BL3ProfileID(byte[] str, int offset) :
			base(str, offset)
		{
		}

		public ushort ID
		{
			get
			{
				return (ushort)Mx5TLV.GetInteger(V);
			}
		}

		/// <summary>
		/// Unpacks what the constructor packed: for 0x2305, CATEGORY gives 2, GROUP gives 3 and
		/// ITEM gives 5.
		/// </summary>
		public int CATEGORY
		{
			get
			{
				return (Mx5TLV.GetInteger(V) >> 12) & 0x0F;
			}
		}

		public int GROUP
		{
			get
			{
				return (Mx5TLV.GetInteger(V) >> 8) & 0x0F;
			}
		}

		/// <summary>
		/// Items must stay within 0-255 for the constructor's packing to read back unchanged here.
		/// </summary>
		public int ITEM
		{
			get
			{
				return Mx5TLV.GetInteger(V) & 0xFF;
			}
		}

		public string NAME
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public string TEXT
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}
	}

	/// <summary>
	/// Holds one record as type byte t, length byte l and value array v, so a value can be at most
	/// 255 bytes long. The byte-array constructors parse a record and copy exactly l value bytes,
	/// and GetBytes writes the same layout back.
	/// </summary>
	public class Mx5TLV
	{

		public const int TLV_CLASS_UNIVERSAL = 0;
		public const int TLV_CLASS_PC_P = 0;
		public const int TLV_CLASS_PC_C = 1;

		public const int TLV_TYPE_BOOL = 1;
		public const int TLV_TYPE_INTEGER = 2;
		public const int TLV_TYPE_OCTET = 4;
		public const int TLV_TYPE_STRING = 26;
		public const int TLV_TYPE_OBJ_ID = 6;
		public const int TLV_TYPE_SEQUENCE = 16;

		// A profile is a primitive universal TLV of type 30 (tag 0x1E) holding the id and value TLVs.
		public const int PROFILE_FORMAT = TLV_CLASS_UNIVERSAL;
		public const int TLV_T_LENGTH_BYTE = TLV_CLASS_PC_P;
		public const int PROFILE_TYPE = 30;

		public enum DATATYPE : byte
		{
			BYTE_T = TLV_TYPE_INTEGER,
			BYTEARRAY_T = TLV_TYPE_OCTET,
			STRING_T = TLV_TYPE_STRING
		}

		public const string MX5TLV_ERROR_V_ERROR = "Mx5TLV: not enough data to create a TLV object.";
		public const string MX5TLV_ERROR_L_ERROR = "Mx5TLV: length not match.";

		private byte t;
		private byte l;
		private byte[] v;

		public Mx5TLV()
		{
		}

		/// <summary>
		/// Keeps v as given without checking l against v.Length; VALID reports the comparison.
		/// </summary>
		public Mx5TLV(byte t, byte l, byte[] v)
		{
			this.t = t;
			this.l = l;
			this.v = v;
		}

		/// <summary>
		/// Stores the value low byte first: 0x1234 becomes {0x34, 0x12}, which GetInteger reads
		/// back as 0x1234.
		/// </summary>
		public Mx5TLV(byte t, byte l, ushort v)
		{
			this.t = t;
			this.l = l;
			this.v = new byte[2];
			this.v[0] = (byte)v;
			this.v[1] = (byte)(v>>8);
		}

		/// <summary>
		/// Expects the record at index 0; the array needs at least 2 + tlv[1] bytes or Array.Copy
		/// throws, and bytes after the record are ignored.
		/// </summary>
		public Mx5TLV(byte[] tlv)
		{
			t = tlv[0];
			l = tlv[1];
			v = new byte[l];
			Array.Copy(tlv, 2, v, 0, v.Length);
		}

		/// <summary>
		/// Same parsing as the single-array form, but starting at offset; the record spans Length =
		/// 2 + l bytes from there.
		/// </summary>
		public Mx5TLV(byte[] array, int offset)
		{
			t = array[offset];
			l = array[offset+1];
			v = new byte[l];
			Array.Copy(array, offset+2, v, 0, v.Length);
		}

		/// <summary>
		/// ORs the class bits, the primitive/constructed flag at bit 5 and the type number:
		/// GetType(0, 1, 26) = 0x20 | 26 = 58 and GetType(0, 0, 2) = 2, the two tags GetValueString
		/// compares against.
		/// </summary>
		public static byte GetType(int cls, int pc, int type)
		{
			return (byte)(cls | (pc << 5) | type);
		}

		public byte T
		{
			get
			{
				return t;
			}
			set
			{
				t = value;
			}
		}

		public byte L
		{
			get
			{
				return l;
			}
			set
			{
				l = value;
			}
		}

		public byte[] V
		{
			get
			{
				return v;
			}
			set
			{
				v = value;
			}
		}

		/// <summary>
		/// True when the length byte matches the number of value bytes held; the byte-array
		/// constructors always copy l bytes, so only records built with the (t, l, v) constructor
		/// or changed through L and V can fail it.
		/// </summary>
		public bool VALID
		{
			get
			{
				return l == v.Length;
			}
		}

		public int Length
		{
			get
			{
				return 2 + v.Length;
			}
		}

		public int GetInteger()
		{
			return GetInteger(v);
		}

		/// <summary>
		/// Reads 1 to 4 bytes as a little-endian value; any other length, including empty, gives 0.
		/// With 4 bytes and the top bit of v[3] set, the int result is negative.
		/// </summary>
		public static int GetInteger(byte[] v)
		{
			int b0 = 0;
			int b1 = 0;
			int b2 = 0;
			int b3 = 0;

			switch(v.Length)
			{
				case 1:
					b0 = v[0];
					break;
				case 2:
					b0 = v[0];
					b1 = v[1];
					break;
				case 3:
					b0 = v[0];
					b1 = v[1];
					b2 = v[2];
					break;
				case 4:
					b0 = v[0];
					b1 = v[1];
					b2 = v[2];
					b3 = v[3];
					break;
			}
			return (b3 << 24) | (b2 << 16) | (b1 << 8) | b0;
		}

		public string GetString()
		{
			return GetString(v);
		}

		/// <summary>
		/// Maps each byte to the character with the same code under ISO-8859-1 by way of a UTF-8
		/// round trip, so byte 0xE9 becomes 'é'.
		/// </summary>
		public static string GetString(byte[] v)
		{
			byte[] utf8 = Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, v);
			return Encoding.UTF8.GetString(utf8);
		}

		/// <summary>
		/// Gives text only for the constructed string tag (58) or the primitive integer tag (2);
		/// any other type, including the profile ID's type 6, gives an empty string.
		/// </summary>
		public string GetValueString()
		{
			if(t == GetType(TLV_CLASS_UNIVERSAL, TLV_CLASS_PC_C, TLV_TYPE_STRING))
				return GetString();
			if(t == GetType(TLV_CLASS_UNIVERSAL, TLV_CLASS_PC_P, TLV_TYPE_INTEGER))
				return GetInteger().ToString();
			return "";
		}

		/// <summary>
		/// Writes t, l and the value bytes in order; with v null only the two header bytes are
		/// produced, and l is still written as stored.
		/// </summary>
		public byte[] GetBytes()
		{
			byte[] tlv;
			if(v != null)
			{
				tlv = new byte[2 + v.Length];
				tlv[0] = t;
				tlv[1] = l;
				Array.Copy(v, 0, tlv, 2, v.Length);
			}
			else
			{
				tlv = new byte[2];
				tlv[0] = t;
				tlv[1] = l;
			}
			return tlv;
		}
	}
}
namespace DraveDor.Mx5PlugIn
{
	/// <summary>
	/// The Plugins field holds a TestPlugin created with each instance; the static methods do not
	/// touch it.
	/// </summary>
	public class Mx5AddOn
	{		

		private TestPlugin Plugins = new TestPlugin();
				
		/// <summary>
		/// Returns without effect when the path does not exist, does not end in ".dll" (ignoring
		/// case), or cannot be loaded. Otherwise it takes Lab.Core.IPlugin from the one loaded
		/// assembly named Lab.Core and creates the first type in the DLL that is assignable to it,
		/// using its parameterless constructor. Any exception on that path is swallowed, including
		/// Single finding zero or several such assemblies.
		/// </summary>
		public static void Load(String file)
		{
			if (!(File.Exists(file) && file.EndsWith(".dll", true, null)))
			{
				return;
			}

			Assembly Assemblyobj = null;

			try
			{
				Assemblyobj = Assembly.LoadFile(file);								
			}
			catch (Exception)
			{
				return;
			}

			Type t = null;

			try
			{
				Type[] types = Assemblyobj.GetTypes();

				Type plugin = AppDomain.CurrentDomain.GetAssemblies().Single(x => x.GetName().Name.Equals("Lab.Core")).GetType("Lab.Core.IPlugin");

				foreach (Type type in types)
				{
					if (plugin.IsAssignableFrom(type)) 
					{ 
						t = type; 
						break; 
					}
				}

				if (t != null)
				{
					IPlugin Plugin = (IPlugin)Activator.CreateInstance(t);
				}
			}
			catch (Exception)
			{

			}
		}


		public static void LoadAll()
		{

		}
	}

	/// <summary>
	/// Fixed metadata, plus OnLoad and OnAllLoaded hooks that always report success.
	/// </summary>
	public class TestPlugin : IPlugin
	{
		public TestPlugin() { }
		public string Name
		{
			get { return "Test Plugin"; }
		}

		public string Version
		{
			get { return "1.0.0"; }
		}

		public string Author
		{
			get { return "Zack"; }
		}

		public bool OnLoad()
		{
			return true;
		}

		public bool OnAllLoaded()
		{
			return true;
		}
	}
}
namespace DraveDor.Mx5File
{
	/// <summary>
	/// Reads the whole image into memory once at construction and lists its profiles from a pointer
	/// table at file offset 0x180; addr is subtracted from each stored pointer to turn it into a
	/// file offset.
	/// </summary>
	public class Mx5AppFile : Mx5File
	{
		private const int app_tab = 0x180;
		private uint app_addr;

		private byte[] app;
		private List<Mx5BL3Profile> profiles;

		public Mx5AppFile(string filename, uint addr) :
			base(filename)
		{
			app_addr = addr;
			app = GetBytes(0, this.GetSize());
			profiles = new List<Mx5BL3Profile>();
			GetProfiles();
		}

		public bool update(Mx5BL3Profile profile)
		{
			return false;
		}

		public List<Mx5BL3Profile> PROFILES
		{
			get
			{
				return profiles;
			}
		}

		/// <summary>
		/// Entry num is read with Mx5UInt32.GetUInt32 at 0x180 + 4*num; with addr 0x08004000, an
		/// entry of 0x08004A00 means file offset 0xA00. Two 0xFF bytes there end the table;
		/// otherwise the first two bytes form the id and a TLV follows at offset + 2.
		/// </summary>
		private Mx5BL3Profile GetProfile(int num)
		{
			int profile = (int)Mx5UInt32.GetUInt32(app, app_tab + 4*num) - (int)app_addr;
			if(app[profile] == 0xFF && app[profile+1] == 0xFF)
				return null;

			Mx5UInt16 u16 = new Mx5UInt16(app[profile+1], app[profile]);
			Mx5BL3ProfileID id = new Mx5BL3ProfileID(u16.U16);
			Mx5TLV tlv = new Mx5TLV(app, profile+2);
			return new Mx5BL3Profile(id, tlv);
		}

		/// <summary>
		/// Collects entries in table order and stops at the first 0xFF 0xFF marker, keeping at most
		/// 16 profiles.
		/// </summary>
		private void GetProfiles()
		{
			profiles.Clear();
			for(int i=0; i<16; i++)
			{
				Mx5BL3Profile p = GetProfile(i);
				if(p == null)
					break;
				profiles.Add(p);
			}
		}
	}

	/// <summary>
	/// The file must be exactly 0x5000 (20480) bytes; any other size, or -1 from GetSize on an
	/// unreadable file, leaves bl3 and PROFILES null, and inject then does nothing.
	/// </summary>
	public class Mx5BL3File : Mx5File
	{
		private const int BL3_ENTRY = 0x08000000;
		private const int BL3_FILE_SIZE = 0x5000;
		private const int off_dat = 512;
		private const int off_key = 768;
		private const int off_tab_entry = 764;

		private byte[] bl3;
		private List<Mx5BL3Profile> profiles;

		public Mx5BL3File(string filename) :
			base(filename)
		{
			if(this.GetSize() != BL3_FILE_SIZE)
			{
				bl3 = null;
				profiles = null;
				return;
			}
			
			bl3 = GetBytes(0, BL3_FILE_SIZE);
			profiles = new List<Mx5BL3Profile>();
			GetProfiles();
		}

		/// <summary>
		/// Overwrites 0x100 bytes at offset 768 in the in-memory copy and writes keys to the file
		/// at the same offset through ReplaceBytes; keys needs at least 0x100 bytes or Array.Copy
		/// throws.
		/// </summary>
		public void inject(byte[] keys)
		{
			if(bl3 != null)
			{
				Array.Copy(keys, 0, bl3, off_key, 0x100);
				ReplaceBytes(keys, off_key);
			}
		}

		public bool update(Mx5BL3Profile profile)
		{
			return false;
		}

		public List<Mx5BL3Profile> PROFILES
		{
			get
			{
				return profiles;
			}
		}

		/// <summary>
		/// The table address itself is read from offset 764, and both it and each entry are
		/// addresses based at 0x08000000, so a stored 0x08000400 means file offset 0x400. The entry
		/// layout matches Mx5AppFile.
		/// </summary>
		private Mx5BL3Profile GetProfile(int num)
		{
			int tab_entry = (int)Mx5UInt32.GetUInt32(bl3, off_tab_entry) - BL3_ENTRY;
			int profile = (int)Mx5UInt32.GetUInt32(bl3, tab_entry + 4*num) - BL3_ENTRY;
			if(bl3[profile] == 0xFF && bl3[profile+1] == 0xFF)
				return null;

			Mx5UInt16 u16 = new Mx5UInt16(bl3[profile+1], bl3[profile]);
			Mx5BL3ProfileID id = new Mx5BL3ProfileID(u16.U16);
			Mx5TLV tlv = new Mx5TLV(bl3, profile+2);
			return new Mx5BL3Profile(id, tlv);
		}

		/// <summary>
		/// Walks the table in order and stops at the 0xFF 0xFF marker or after 16 entries.
		/// </summary>
		private void GetProfiles()
		{
			profiles.Clear();
			for(int i=0; i<16; i++)
			{
				Mx5BL3Profile p = GetProfile(i);
				if(p == null)
					break;
				profiles.Add(p);
			}
		}
	}

	/// <summary>
	/// Each method opens the file anew by path with FileShare.None and closes it before returning,
	/// so no handle is held between calls. Failures are printed to the console and reported as -1
	/// or null instead of being thrown.
	/// </summary>
	public class Mx5File
	{
		private string filename;

		public Mx5File(string filename)
		{
			this.filename = filename;
		}

		public int GetSize()
		{
			try
			{
				using(FileStream filestream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					int size = (int)filestream.Length;
					filestream.Close();
					return size;
				}
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				return -1;
			}
		}

		/// <summary>
		/// Clamps the read to the end of the file: on a 100-byte file, GetBytes(90, 20) returns 10
		/// bytes, and an offset at or past the end returns an empty array.
		/// </summary>
		public byte[] GetBytes(int offset, int size)
		{
			try
			{
				using(FileStream filestream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					int len;
					if(filestream.Length < offset + size)
						len = (int)filestream.Length - offset;
					else
						len = size;

					if(len <= 0)
						return new byte[0];

					byte[] bytes = new byte[len];					
					filestream.Seek(offset, SeekOrigin.Begin);
					int b = filestream.Read(bytes, 0, len);
					filestream.Close();
					return bytes;
				}
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				return null;
			}
		}

		/// <summary>
		/// Returns the file length after the append.
		/// </summary>
		public int AppendBytes(byte[] bytes)
		{
			try
			{
				using(FileStream filestream = File.Open(filename, FileMode.Append, FileAccess.Write, FileShare.None))
				{
					filestream.Write(bytes, 0, bytes.Length);
					int size = (int)filestream.Length;
					filestream.Close();
					return size;
				}
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				return -1;
			}
		}

		/// <summary>
		/// Rewrites the whole file. It reads the file into a buffer sized to the larger of the
		/// current length and offset + bytes.Length, overlays bytes at offset, then recreates the
		/// file from that buffer. On a 100-byte file, 20 bytes at offset 90 give a 110-byte file,
		/// and any gap past the old end is zero-filled.
		/// </summary>
		public int ReplaceBytes(byte[] bytes, int offset)
		{
			try
			{
				using(FileStream filestream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					byte[] buf;
					if(filestream.Length < offset + bytes.Length)
						buf = new byte[offset + bytes.Length];
					else
						buf = new byte[filestream.Length];
					
					filestream.Read(buf, 0, (int)filestream.Length);
					Array.Copy(bytes, 0, buf, offset, bytes.Length);
					filestream.Close();

					int size;
					using(FileStream ostream = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None))
					{
						ostream.Write(buf, 0, buf.Length);
						size = (int)ostream.Length;
						ostream.Close();
					}
					return size;
				}
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				return -1;
			}
		}

		/// <summary>
		/// Replaces the entire contents with bytes, creating the file if needed, and returns the
		/// new length.
		/// </summary>
		public int ReplaceBytes(byte[] bytes)
		{
			try
			{
				using(FileStream filestream = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					filestream.Write(bytes, 0, bytes.Length);
					int size = (int)filestream.Length;
					filestream.Close();
					return size;
				}
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				return -1;
			}
		}
	}
}
namespace DraveDor.Mx5Comm
{
	/// <summary>
	/// Send fills a transmit ring and Recv drains a receive ring, while the TxRx thread started by
	/// Start moves bytes between the rings and the device. Ring indices are read and changed only
	/// while mut is held.
	/// </summary>
	public class Mx5Comm
	{
		private Thread thread;
		private bool stopFlag;
		private Mx5CommDevice commDevice;

		private const int TX_BUF_SIZE = 1024;
		private byte[] txBuf;
		/// <summary>
		/// Head is the next byte to read and tail the next slot to write; head == tail means empty,
		/// and Send keeps one slot free so a full ring never looks empty.
		/// </summary>
		private int txHead;
		private int txTail;
		private const int RX_BUF_SIZE = 1024;
		private byte[] rxBuf;
		private int rxHead;
		private int rxTail;
		private System.Threading.Mutex mut = new System.Threading.Mutex();

		/// <summary>
		/// Codes other than 0, 1 and 2, including MX5COMMDEVICE_AUTO, leave the device null; TxRx
		/// then only sleeps, and DEVICE must be set before Bind, Open, Close or getSerial.
		/// </summary>
		public Mx5Comm(int type)
		{
			if(type == Mx5CommDevice.MX5COMMDEVICE_SIMULATION)
				commDevice = new Mx5SimulationDevice();
			else if(type == Mx5CommDevice.MX5COMMDEVICE_USBHID)
				commDevice = new Mx5HidDevice();
			else if(type == Mx5CommDevice.MX5COMMDEVICE_SERIAL)
				commDevice = new Mx5SerialDevice();
			else
				commDevice = null;
		}


		public Mx5CommDevice DEVICE
		{
			get
			{
				return commDevice;
			}
			set
			{
				commDevice = value;
			}
		}

		/// <summary>
		/// Allocates fresh empty rings, discarding anything queued before, and runs TxRx on a new
		/// thread.
		/// </summary>
		public void Start()
		{
			txBuf = new byte[TX_BUF_SIZE];
			txHead = 0;
			txTail = 0;
			rxBuf = new byte[RX_BUF_SIZE];
			rxHead = 0;
			rxTail = 0;
			stopFlag = false;
			thread = new Thread(new ThreadStart(TxRx));
			thread.Start();
		}

		/// <summary>
		/// Sets stopFlag and polls every 100 ms until TxRx clears it on exit, so Stop returns only
		/// after the loop has ended; it needs a TxRx thread from Start to clear the flag.
		/// </summary>
		public void Stop()
		{
			stopFlag = true;
			while(stopFlag)
			{
				System.Threading.Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Each pass, under the mutex, hands all pending transmit bytes to one device Send and, if
		/// something was sent and the receive ring is empty, makes one device Recv. Because device
		/// calls run while the mutex is held, Send, Recv and ReqResp wait for them. A pass with
		/// nothing to send sleeps 5 ms.
		/// </summary>
		public void TxRx()
		{
			while(!stopFlag)
			{
				bool sleepFlag = false;
				if(commDevice != null)
				{
					mut.WaitOne();
					if(txHead != txTail)
					{
						int head = txHead;
						int tail = txTail;
						int len;
						// Counts queued bytes across the wrap: head 1000 and tail 10 give 1024 -
						// 1000 + 10 = 34.
						if(tail < head)
						{
							len = TX_BUF_SIZE - head + tail;
						}
						else
						{
							len = tail - head;
						}

						byte[] req = new byte[len];
						for (int i = 0; i< req.Length; i++)
						{
							req[i] = txBuf[head++];
							if(head >= TX_BUF_SIZE)
								head = 0;
						}


						int tx = commDevice.Send(req);
						// The head advances only when the device took the whole request; otherwise
						// the same bytes are offered again on the next pass.
						if(tx == req.Length)
						{
							txHead = head;
						}

						sleepFlag = true;
					}
				 
					// Receiving only into an empty ring means writing up to 1023 bytes from rxTail
					// cannot overrun unread data; replies of 1024 bytes or more are dropped.
					if(rxHead == rxTail)
					{
						if(sleepFlag)
						{
							byte[] resp = commDevice.Recv();
							if(resp != null && resp.Length < RX_BUF_SIZE)
							{
								int tail = rxTail;
								for(int i=0; i<resp.Length; i++)
								{
									rxBuf[tail++] = resp[i];
									if(tail >= RX_BUF_SIZE)
										tail = 0;
								}
								rxTail = tail;
								sleepFlag = true;
							}
						}
					}
					mut.ReleaseMutex();
				}
				if(!sleepFlag)
					System.Threading.Thread.Sleep(5);
			}
			// Clearing the flag on exit is the signal Stop waits for.
			stopFlag = false;
		}

		public bool Bind(System.Object obj)
		{
			return commDevice.Bind(obj);
		}

		public int Open()
		{
			return commDevice.Open();
		}
		public System.IO.Ports.SerialPort getSerial()
		{
			return commDevice.getSerialPort();
		}

		/// <summary>
		/// All or nothing: data is queued only if it fits, otherwise nothing is queued and 0 is
		/// returned, as for null. An empty ring reports 1023 free and data must be strictly
		/// shorter, so at most 1022 bytes are accepted at once.
		/// </summary>
		public int Send(byte[] data)
		{
			if(data != null)
			{
				mut.WaitOne();
				int head = txHead;
				int tail = txTail;
				int fsize;
				if(tail >= head)
					fsize = TX_BUF_SIZE - (tail - head + 1);
				else
					fsize = head - tail - 1;

				if(data.Length < fsize)
				{
					for(int i=0; i<data.Length; i++)
					{
						txBuf[tail++] = data[i];
						if(tail >= TX_BUF_SIZE)
							tail = 0;
					}

					txTail = tail;
					mut.ReleaseMutex();
					return data.Length;
				}
				mut.ReleaseMutex();
			}
			return 0;
		}

		/// <summary>
		/// Takes every waiting byte at once, across the wrap, and returns null when the ring is
		/// empty.
		/// </summary>
		public byte[] Recv()
		{
			mut.WaitOne();
			int head = rxHead;
			int tail = rxTail;
			if(head != tail)
			{
				int dsize;
				if(tail >= head)
					dsize = tail - head;
				else
					dsize = RX_BUF_SIZE - head + tail;

				byte[] resp = new byte[dsize];
				for(int i=0; i<resp.Length; i++)
				{
					resp[i] = rxBuf[head++];
					if(head >= RX_BUF_SIZE)
						head = 0;
				}

				rxHead = head;
				mut.ReleaseMutex();
				return resp;
			}
			mut.ReleaseMutex();
			return null;
		}

		private System.Timers.Timer watchDogTimer;
		private bool watchDogTimeout;

		/// <summary>
		/// Runs on a timer thread when the interval elapses and sets the flag the ReqResp loop
		/// polls.
		/// </summary>
		private void ReqRespTimeout(Object source, ElapsedEventArgs e)
		{
			watchDogTimeout = true;
		}

		/// <summary>
		/// Flushes both rings by moving heads to tails under the mutex, then queues req;
		/// Send returning 0 (null or no room) fails at once. rx2receive of 0 returns true without
		/// waiting; a negative value waits for the full timeout, collecting all bytes.
		/// </summary>
		public bool ReqResp(byte[] req, ref byte[] resp, int rx2receive, ref int rx_received, int timeout)
		{
			mut.WaitOne();
			txTail = txHead;
			rxHead = rxTail;
			mut.ReleaseMutex();

			if (Send(req) == 0)
				return false;

			if (rx2receive == 0)
				return true;

			// A new timer is created for each call and disposed at the end; AutoReset only sets
			// the same flag again.
			watchDogTimer = new System.Timers.Timer(timeout);
			watchDogTimer.Enabled = false;
			watchDogTimer.AutoReset = true;
			watchDogTimer.Elapsed +=
				new ElapsedEventHandler(ReqRespTimeout);

			byte[] recv = new byte[0];
			watchDogTimeout = false;
			watchDogTimer.Enabled = true;
			// Polls Recv without sleeping and appends each chunk to recv until rx2receive bytes
			// have arrived or the timer fires.
			while (!watchDogTimeout)
			{
				byte[] response;

				response = Recv();
				if (response != null)
				{
					byte[] tmp_recv;
					tmp_recv = new byte[recv.Length + response.Length];
					Array.Copy(recv, 0, tmp_recv, 0, recv.Length);
					Array.Copy(response, 0, tmp_recv, recv.Length, response.Length);
					recv = tmp_recv;
				}
				if ((rx2receive > 0) && (recv.Length >= rx2receive))
					break;
			}
			watchDogTimer.Enabled = false;
			watchDogTimer.Dispose();

			// resp must be non-null; at most resp.Length bytes are copied into it, while
			// rx_received reports the full count, which can be larger.
			if (recv.Length > resp.Length)
				Array.Copy(recv, 0, resp, 0, resp.Length);
			else
				Array.Copy(recv, 0, resp, 0, recv.Length);

			rx_received = recv.Length;

			// Reaching the count before the timeout gives true; at timeout, the result is true
			// only if at least rx2receive bytes arrived. rx2receive 8 with 5 bytes gives false and
			// rx_received 5, and a negative rx2receive ends at timeout and returns true.
			if (!watchDogTimeout)
				return true;
			if (rx_received < rx2receive)
				return false;

			return true;
		}

		public int Close()
		{
			return commDevice.Close();
		}
	}

	/// <summary>
	/// Contract each transport implements for Mx5Comm; the constants are the codes the Mx5Comm
	/// constructor switches on and TYPE reports. RX_1 and TX_1 default to 1, and the HID device
	/// overrides them with its report lengths.
	/// </summary>
	public abstract class Mx5CommDevice
	{
		public const int MX5COMMDEVICE_SIMULATION = 0;
		public const int MX5COMMDEVICE_USBHID = 1;
		public const int MX5COMMDEVICE_SERIAL = 2;
		public const int MX5COMMDEVICE_AUTO = 3;

		public virtual int TYPE
		{
			get
			{
				return MX5COMMDEVICE_AUTO;
			}
		}
		public virtual int RX_1
		{
			get
			{
				return 1;
			}
		}
		public virtual int TX_1
		{
			get
			{
				return 1;
			}
		}

		protected Mx5CommDevice()
		{
		}
		public abstract bool Bind(Object obj);
		public abstract int Open();
		public abstract int Send(byte[] data);
		public abstract byte[] Recv();
		public abstract byte[] Recv(uint timeout);
		public abstract int Close();
		public abstract System.IO.Ports.SerialPort getSerialPort();
	}
}
namespace DraveDor.Mx5Comm
{
	/// <summary>
	/// Delegates I/O to an Mx5Cpp.Mx5UsbPosh object supplied through Bind; posh is null until then,
	/// so Bind must come before RX_1, TX_1, Send or Recv. Open and Close do nothing and return
	/// MX5COMM_HID_ERR_NO_ERROR.
	/// </summary>
	public class Mx5HidDevice : Mx5CommDevice
	{
		public const int MX5COMM_HID_ERR_NO_ERROR				= 0;
		public const int MX5COMM_HID_ERR_EMPTY_DEVICE_NAME		= 1;
		public const int MX5COMM_HID_ERR_CONNECT_FAILURE		= 2;

		private Mx5Cpp.Mx5UsbPosh posh;

		public Mx5HidDevice() : base()
		{
			posh = null;
		}
		public override int TYPE
		{
			get
			{
				return MX5COMMDEVICE_USBHID;
			}
		}
		public override int RX_1
		{
			get
			{
				return posh.InputReportLength;
			}
		}
		public override int TX_1
		{
			get
			{
				return posh.FeatureReportLength;
			}
		}

		public override bool Bind(System.Object obj)
		{
			posh = (Mx5Cpp.Mx5UsbPosh)obj;
			return true;
		}

		public override int Open()
		{
			return MX5COMM_HID_ERR_NO_ERROR;
		}

		public override int Send(byte[] data)
		{
			return posh.Send(data);
		}

		/// <summary>
		/// Passes 500 as the timeout to posh.Recv.
		/// </summary>
		public override byte[] Recv()
		{
			return posh.Recv(500);
		}

		public override byte[] Recv(uint TimeOut)
		{
			return posh.Recv(TimeOut);
		}

		public override int Close()
		{
			return MX5COMM_HID_ERR_NO_ERROR;
		}
		public override System.IO.Ports.SerialPort getSerialPort()
		{
			return null;
		}

	}
}
namespace DraveDor.Mx5Comm
{
	/// <summary>
	/// Sets up a new port at 115200 baud, 8 data bits, no parity and one stop bit, with code page
	/// 28591 (ISO-8859-1) so each byte maps to one character. Bind replaces this port with one
	/// looked up by name, and these settings apply only to the port made here.
	/// </summary>
	public class Mx5SerialDevice : Mx5CommDevice
	{
		private SerialPort serialPort;
		private byte[] dataRead;
		private List<byte> tempData;
		
		public Mx5SerialDevice() :
			base()
		{
			serialPort = new SerialPort();
			serialPort.BaudRate = 115200;
			serialPort.DataBits = 8;
			serialPort.StopBits = System.IO.Ports.StopBits.One;
			serialPort.Parity = System.IO.Ports.Parity.None;
			serialPort.Encoding = Encoding.GetEncoding(28591);
			serialPort.ReadTimeout = 500;

			dataRead = null;
			tempData = new List<byte>();
		}

		public override int TYPE
		{
			get
			{
				return MX5COMMDEVICE_SERIAL;
			}
		}

		/// <summary>
		/// The argument must be a string; a null lookup result makes Bind return false and leaves
		/// serialPort null.
		/// </summary>
		public override bool Bind(Object dis)
		{
			serialPort = GlobalSerialPorts.GlobalSerialPort.GetSerialPort((string)dis);
			if(serialPort == null)
				return false;
			return true;
		}
		public override int Open()
		{
			return 0;
		}
		public override SerialPort getSerialPort()
		{
			return serialPort;
		}
		public override int Send(byte[] data)
		{
			serialPort.Write(data, 0, data.Length);
			return data.Length;
		}

		/// <summary>
		/// Returns and clears the bytes DataReceivedHandler collected in tempData; when nothing
		/// arrived, the result is an empty array, so TxRx adds nothing.
		/// </summary>
		public override byte[] Recv()
		{
			dataRead = tempData.ToArray();
			tempData.Clear();
			return dataRead;
		}

		/// <summary>
		/// Returns only what the port has buffered now, turning characters back into bytes with the
		/// same Latin-1 mapping so byte values survive.
		/// </summary>
		public override byte[] Recv(uint TimeOut)
		{
			string str = serialPort.ReadExisting();
			return Encoding.GetEncoding(28591).GetBytes(str);
		}

		public override int Close()
		{
			return 0;
		}

		/// <summary>
		/// Moves each byte counted by BytesToRead into tempData; an exception stops the loop and
		/// keeps the bytes already added.
		/// </summary>
		private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
		{
			try {
				int numBytes = serialPort.BytesToRead;

				for (int i = 0; i < numBytes; i++) {
					byte currByte = System.Convert.ToByte(serialPort.ReadByte());
					tempData.Add(currByte);
				}
			} catch (SystemException exception) {
			}
		}
	}
}
namespace DraveDor.Mx5Comm
{
	/// <summary>
	/// Keeps the string given to Bind and does no I/O; Send returns 0, so TxRx never advances the
	/// transmit head and offers the same queued bytes again on every pass.
	/// </summary>
	public class Mx5SimulationDevice : Mx5CommDevice
	{
		private string dis;

		public Mx5SimulationDevice()
		{
		}
		public override int TYPE { get { return MX5COMMDEVICE_SIMULATION; } }
		public override bool Bind(object dis)
		{
			this.dis = (string)dis;
			return true;
		}
		public override int Open()
		{
			return 0;
		}
		public override int Send(byte[] data)
		{
			return 0;
		}
		/// <summary>
		/// Returning null makes TxRx add nothing to the receive ring, so ReqResp with a positive
		/// rx2receive ends at its timeout and returns false.
		/// </summary>
		public override byte[] Recv()
		{
			return null;
		}
		public override byte[] Recv(uint TimeOut)
		{
			return null;
		}
		public override int Close()
		{
			return 0;
		}
		public override SerialPort getSerialPort()
		{
			return null;
		}
	}
}
