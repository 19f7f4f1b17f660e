/*
 * Reads the device list from an XML file into memory, and can check any such file against an XSD
 * schema. The shared base holds the file and schema paths. Each subclass's Read streams its file
 * with XmlReader and fills a list. Read never throws: it clears the list first and keeps any
 * exception in ERROR, so a failed read leaves a partial list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.Xsl;

namespace DraveDor.Mx5Xml
{
    /// <summary>
    /// Mx5XmlDoc
    /// </summary>
    public abstract class Mx5XmlDoc
    {
        //Abstract
        public abstract object Encode(object obj);
        public abstract object Decode(object obj);
        public abstract void Read();
        public abstract void Write();

        public string Filename;
        public string SchemaFilename;
        private Exception Err;

        /// <summary>
        /// Returns true only when the file loads and validates. Any exception, such as a missing
        /// file, a missing schema or a schema error raised while loading, is stored and gives
        /// false.
        /// </summary>
        public bool Validate()
        {
            try
            {
                //read schema
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Schemas.Add("http://tempuri.org", SchemaFilename);
                // The reader settings ask for schema validation but attach no handler, so a
                // validation error during Load throws and lands in the catch block.
                settings.ValidationType = ValidationType.Schema;

                //create reader
                XmlReader reader = XmlReader.Create(Filename, settings);

                //create a document
                XmlDocument outDoc = new XmlDocument();

                //load the file
                try { outDoc.Load(reader); } finally { reader.Close(); }

                //validate the doc
                ValidationEventHandler eventHandler = new ValidationEventHandler(ValidationEventHandler);
                // This second pass reports to the empty handler below, so anything it finds does
                // not change the return value.
                outDoc.Validate(eventHandler);
                return true;
            }
            catch (Exception ex)
            {
                Err = ex;
                return false;
            }
        }
        private Exception ERROR { get { return Err; } }
        //event handler (required argument)
        private void ValidationEventHandler(object sender, ValidationEventArgs e) { }

    }//class Mx5XmlDoc

}//namespace DraveDor.Mx5Xml

namespace DraveDor.Mx5Xml
{
    /// <summary>
    /// Mx5XmlDevices
    /// </summary>
    public class Mx5XmlDevices : Mx5XmlDoc
    {
        //wrapper
        List<Mx5XmlDevice> Devices;
        public override object Encode(object obj) { return null; }
        public override object Decode(object obj) { return null; }

        private Exception Err;
        public Mx5XmlDevices() { Filename = "Mx5Device.xml"; SchemaFilename = "Mx5Device.xsd"; }
        public Mx5XmlDevices(string Filename) { this.Filename = Filename; SchemaFilename = "Mx5Device.xsd"; }
        public Mx5XmlDevices(string Filename, string SchemaFilename) { this.Filename = Filename; this.SchemaFilename = SchemaFilename; }
        public Exception ERROR { get { return Err; } }
        /// <summary>
        /// Stays null until a Read meets a Device element. After that, each Read clears and refills
        /// the same list instance.
        /// </summary>
        public List<Mx5XmlDevice> DEVICES { get { return Devices; } }


        public override void Read()
        {
            //reset
            Err = null;

            if (Filename == null) { return; }
            // The list is cleared rather than replaced, so callers holding DEVICES see it empty
            // out at the start of every Read.
            if (Devices != null) { Devices.Clear(); }

            try
            {
                using (XmlReader reader = XmlReader.Create(Filename))
                {

                // Holds the last ID element seen outside a Device. Every later Device takes this
                // value until another ID appears, and devices before the first ID get an empty
                // string.
                string ID = string.Empty;

                while (reader.Read())
                {
                    if ((reader.NodeType == XmlNodeType.Element) && reader.Name == "ID")
                    {
                        ID = reader.ReadString();
                    }
                    else if ((reader.NodeType == XmlNodeType.Element) && reader.Name == "Device")
                    {
                        Mx5XmlDevice tDevice = null;

                        string tName = string.Empty;
                        string tDescription = string.Empty;
                        string tUsbID = string.Empty;

                        // Consumes the Device's children up to its closing tag. If the file ends
                        // first, tDevice stays null and nothing is added.
                        while (reader.Read())
                        {
                            if ((reader.NodeType == XmlNodeType.Element) && reader.Name == "Name")
                            {
                                tName = reader.ReadString();
                            }
                            else if ((reader.NodeType == XmlNodeType.Element) && reader.Name == "Description")
                            {
                                tDescription = reader.ReadString();
                            }
                            else if ((reader.NodeType == XmlNodeType.Element) && reader.Name == "UsbID")
                            {
                                tUsbID = reader.ReadString();
                            }
                            else if ((reader.NodeType == XmlNodeType.EndElement) && reader.Name == "Device")
                            {
                                // Only ID and UsbID reach the device: an ID A followed by a Device
                                // with UsbID U yields Mx5XmlDevice(A, U).
                                tDevice = new Mx5XmlDevice(ID, tUsbID);
                                break;
                            }
                        }
                        if (Devices == null) { Devices = new List<Mx5XmlDevice>(); }
                        if (tDevice != null) { Devices.Add(tDevice); }
                    }
                }
                }
            }
            catch (Exception ex) { Err = ex; }
        }
        public override void Write()
        {

        }
    }//class Mx5XmlDevices
}//namespace DraveDor.Mx5Xml
