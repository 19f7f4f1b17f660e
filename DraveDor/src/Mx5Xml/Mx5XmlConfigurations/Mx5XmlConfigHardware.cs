/*
 * Holds one hardware entry as strings and identifies it by HARDWARE_ID alone. Equal compares only
 * HARDWARE_ID using String.Compare, so two entries with the same id but different descriptions are
 * equal. NAME and CHANNELS are read-only views of HARDWARE_DESC and CHANNEL_DESC.
 */
using System;

namespace DraveDor.Mx5Xml.Mx5XmlConfigurations
{
	public class Mx5XmlConfigHardware
	{
		private string	category_no;
		private string	hardware_id;
		private string	usb_id;
		private string	category_desc;
		private	string	hardware_desc;
		private string	channel_desc;

		/// <summary>
		/// hardware_desc and channel_desc are not set by either constructor, so NAME and CHANNELS
		/// return null until their setters run.
		/// </summary>
		public Mx5XmlConfigHardware()
		{
			category_no		= String.Empty;
			hardware_id		= String.Empty;
			usb_id			= String.Empty;
			category_desc	= String.Empty;
		}

		public Mx5XmlConfigHardware(string hardware_id)
		{
			category_no		= String.Empty;
			this.hardware_id= hardware_id;
			usb_id			= String.Empty;
			category_desc	= String.Empty;
		}

		// Data
		public string CATEGORY_NO
		{
			get
			{
				return category_no;
			}
			set
			{
				category_no = value;
			}
		}
		public string CATEGORY_DESC
		{
			get
			{
				return category_desc;
			}
			set
			{
				category_desc = value;
			}
		}
		public string HARDWARE_ID
		{
			get
			{
				return hardware_id;
			}
			set
			{
				hardware_id = value;
			}
		}
		public string USB_ID
		{
			get
			{
				return usb_id;
			}
			set
			{
				usb_id = value;
			}
		}
		public string HARDWARE_DESC
		{
			get
			{
				return hardware_desc;
			}
			set
			{
				hardware_desc = value;
			}
		}
		public string CHANNEL_DESC
		{
			get
			{
				return channel_desc;
			}
			set
			{
				channel_desc = value;
			}
		}

		public Boolean Equal(Mx5XmlConfigHardware Hardware)
		{
			// String.Compare treats two null ids as equal; a null Hardware argument throws
			// NullReferenceException.
			return 0 == String.Compare(HARDWARE_ID, Hardware.HARDWARE_ID);
		}

		public static Boolean Equal(Mx5XmlConfigHardware Hardware1, 
					    Mx5XmlConfigHardware Hardware2)
		{
			return Hardware1.Equal(Hardware2);
		}


		// PROPERTIES AND FIELDS

		public string NAME
		{ 
			get
			{
				return HARDWARE_DESC;
			}
		}

		public string CHANNELS
		{ 
			get
			{
				return CHANNEL_DESC;
			}
		}
	}
}
