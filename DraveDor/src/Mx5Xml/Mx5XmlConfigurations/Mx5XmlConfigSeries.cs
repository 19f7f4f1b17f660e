using System;
using System.Collections.Generic;

namespace DraveDor.Mx5Xml.Mx5XmlConfigurations
{
	public class Mx5XmlConfigSeries
	{
		private string						id;
		private string						hwdesc;
		private string						oem;
		private string						master;
		private string						mcu;
		/// <summary>
		/// One flag per MODULE_TYPE, indexed by the enum value.
		/// </summary>
		private List<Boolean>				modules; // True if the device has this module.
		private	string						encryption;
		private string						preview_image;
		private string						fwversion;
		private string						downloadspeed;


		public Mx5XmlConfigSeries()
		{
			id					= String.Empty;
			hwdesc				= String.Empty;
			oem					= String.Empty;
			master				= String.Empty;
			mcu					= String.Empty;
			encryption			= String.Empty;
			preview_image		= String.Empty;
			fwversion			= String.Empty;
			downloadspeed		= String.Empty;
			modules				= new List<Boolean>();

			// At construction the field initializer has already run, so this fills one false flag
			// for each module type name (aliases included, which only adds unused flags).
			for ( int i=0; i<MODULE_TYPE_Count; i++ )
				modules.Add(false);
		}

		public string ID
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		public string HWDESC
		{
			get
			{
				return hwdesc;
			}
			set
			{
				hwdesc = value;
			}
		}

		public string OEM
		{
			get
			{
				return oem;
			}
			set
			{
				oem = value;
			}
		}

		public string MASTER
		{
			get
			{
				return master;
			}
			set
			{
				master = value;
			}
		}

		public string MCU
		{
			get
			{
				return mcu;
			}
			set
			{
				mcu = value;
			}
		}

		public string ENCRYPTION
		{
			get
			{
				return encryption;
			}
			set
			{
				encryption = value;
			}
		}

		public string PREVIEW_IMAGE
		{
			get
			{
				return preview_image;
			}
			set
			{
				preview_image = value;
			}
		}

		public string FWVERSION
		{
			get
			{
				return fwversion;
			}
			set
			{
				fwversion = value;
			}
		}

		public string DOWNLOADSPEED
		{
			get
			{
				return downloadspeed;
			}
			set
			{
				downloadspeed = value;
			}
		}

		/// <summary>
		/// The values must stay 0 to N-1 with no gaps, because they index the modules list.
		/// </summary>
		public enum MODULE_TYPE : int{
			MAG			= 0,
			BARCODE		= 1,
			RFID_HF		= 2,
			RFID_LF		= 3,
			SMARTCARD	= 4,
			IBUTTON		= 5,
			FINGERPRINT	= 6,
			RFID_DUAL	= 7,
			SAM			= 8,
			BLUETOOTH	= 9,
			WIFI		= 10,
			// Other names the form uses for the same flags.
			MSR					= MAG,
			BARCODE_QUICKSET	= BARCODE,
			SMART_CARD			= SMARTCARD,
			I_BUTTON			= IBUTTON
		};
		/// <summary>
		/// An instance field derived from the enum. It counts names, so a gap in the values would
		/// break the indexing; an alias only adds an unused flag.
		/// </summary>
		public int	MODULE_TYPE_Count = Enum.GetNames(typeof(MODULE_TYPE)).Length;

		public void SetModuleType(MODULE_TYPE Type, Boolean Present)
		{
			// A value outside the enum throws ArgumentOutOfRangeException.
			modules[(int)Type] = Present;
		}

		public Boolean HasModuleType(MODULE_TYPE Type)
		{
			return modules[(int)Type];
		}
	}
}
