/*
 * Base for XML documents tied to a data file and a schema file; subclasses supply encoding,
 * decoding, reading and writing. Validate loads Filename through a schema-validating reader. It
 * returns true on success, or stores the exception in Err and returns false.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using DraveDor.Mx5Xml.Mx5XmlProfileDefs;

namespace DraveDor.Mx5Xml
{
	public abstract class Mx5XmlDoc
	{
		public string		Filename;
		public string		SchemaFilename;
		private Exception	Err;



		public abstract Object	Encode		(Object obj);
		public abstract Object	Decode		(Object obj);
		public abstract void	Read		();
		public abstract void	Write		();

		public bool Validate()
		{
			try
			{		
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.Schemas.Add("http://tempuri.org", SchemaFilename);
				settings.ValidationType = ValidationType.Schema;

				XmlDocument document = new XmlDocument();
				using (XmlReader reader = XmlReader.Create(Filename, settings))
				{
					document.Load(reader);
				}

				// Loading already throws on a schema error because the reader settings have no
				// handler; this handler ignores every event, so the second pass never changes the
				// result.
				ValidationEventHandler eventHandler	= new ValidationEventHandler(ValidationEventHandler);
				document.Validate(eventHandler);
				
				return true;
			}
			catch ( Exception e )
			{
				Err = e;
				return false;
			}
		}

		private Exception ERROR
		{
			get
			{
				return Err;
			}
		}

		private void ValidationEventHandler(object sender, ValidationEventArgs e)
		{
		}
	}
}
