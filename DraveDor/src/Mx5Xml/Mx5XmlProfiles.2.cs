/*
 * Loads profile definitions from an XML file into a list, one for each Mx5Profile element. Read
 * walks the file with a forward-only XmlReader. Inside each Mx5Profile element it collects each
 * child element's name and text into a dictionary. It then picks the definition class from the
 * hexadecimal ProfileID entry through Mx5XmlProfileFactory, and attaches the dictionary to that
 * definition. Get looks up a loaded definition by its id.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using DraveDor.Mx5Xml.Mx5XmlProfileDefs;
using DraveDor.Mx5Profile;


namespace DraveDor.Mx5Xml
{
	public class Mx5XmlProfiles : Mx5XmlDoc
	{
		private List<Mx5XmlProfile> Profiles;
		private Exception Err;

		// CONSTRUCTOR
		public Mx5XmlProfiles()
		{
			base.Filename = "Mx5Profile.xml";
			base.SchemaFilename = "Mx5Profile.xsd";
		}
		public Mx5XmlProfiles(string Filename)
		{
			base.Filename = Filename;
			base.SchemaFilename = "Mx5Profile.xsd";
		}
		public Mx5XmlProfiles(string Filename, string SchemaFilename)
		{
			base.Filename = Filename;
			base.SchemaFilename = SchemaFilename;
		}

		public Exception ERROR
		{
			get
			{
				return Err;
			}
		}

		public List<Mx5XmlProfile> XMLPROFILES
		{
			get
			{
				return Profiles;
			}
		}

		public override Object Encode(Object obj)
		{
			return null;
		}

		public override Object Decode(Object obj)
		{
			return null;
		}

		public Mx5XmlProfile Get(ushort Id)
		{
			if ( null != Profiles )
			{
				foreach ( Mx5XmlProfile p in Profiles )
					if ( p.ID == Id ) 
						return p;

				// Once profiles have been loaded, an unknown id yields a new Mx5XmlProfileUnknown;
				// before any load, Get returns null, so callers must handle both cases.
				Mx5XmlProfile p1 = new Mx5XmlProfileUnknown();
				return p1;
			}

			return null;
		}

		public Mx5XmlProfile Get(Mx5BL3Profile Profile)
		{
			return Get(Profile.ID);
		}

		public override void Read()
		{
			Err = null;

			if ( null == Filename )
				return;

			// Clearing keeps the list object, so after a file with no profiles Get returns
			// Mx5XmlProfileUnknown rather than null.
			if ( null != Profiles )
				Profiles.Clear();

			try
			{
				using ( XmlReader Reader = XmlReader.Create(Filename) )
	
				if ( null != Reader )
				{
					string str = string.Empty;

					while ( Reader.Read() )
					{
						if ( XmlNodeType.Element == Reader.NodeType && "Mx5Profile" == Reader.Name )
						{
							Dictionary<string, string> dictionary = null;

							Boolean continueRead = true;

							while(continueRead && Reader.Read() )
							{
								if ( XmlNodeType.Element == Reader.NodeType )
								{
									if ( null == dictionary )
										dictionary = new Dictionary<string, string>();

									// A repeated child name makes Dictionary.Add throw. That ends
									// the whole read with the exception stored in Err, and the
									// profiles read before it stay in the list; a non-hex
									// ProfileID ends the read the same way.
									dictionary.Add(Reader.Name, Reader.ReadString());
								}
								else if ( XmlNodeType.EndElement == Reader.NodeType && "Mx5Profile" == Reader.Name )
									continueRead = false;									
							}

							if ( null != dictionary )
							{
								Mx5XmlProfile xmlprofile = null;

								foreach ( KeyValuePair<string, string> pair in dictionary )
								{
									if ( 0 == String.Compare(pair.Key, "ProfileID") )
									{
										xmlprofile = Mx5XmlProfileFactory.GetXmlProfile(Convert.ToUInt16(pair.Value, 16));
										break;
									}
								}

								// An element without a ProfileID child is dropped.
								if ( null != xmlprofile )
								{
									xmlprofile.XMLDEF = dictionary;

									if ( null == Profiles )
										Profiles = new List<Mx5XmlProfile>();

									Profiles.Add(xmlprofile);
								}
							}
						}
					}

					Reader.Close();
				}
			}
			catch ( Exception e )
			{
				Err = e;
			}
		}

		public override void Write()
		{
		}
	}
}
