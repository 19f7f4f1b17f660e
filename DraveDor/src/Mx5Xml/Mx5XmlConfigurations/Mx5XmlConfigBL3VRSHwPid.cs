/*
 * Holds the text settings for one hardware entry: a pid, a case number, a hardware description, an
 * image, a preview image and an alternate preview image, each as a read-write property. The
 * constructor sets every field except caseNum to an empty string, so CASE_NUMBER returns null
 * until it is set.
 */
using System;

namespace DraveDor.Mx5Xml.Mx5XmlConfigurations
{
	public class Mx5XmlConfigBL3VRSHwPid
	{
		private string		pid;
		private string		caseNum;
		private string		hwdesc;
		private string		image;
		private string		preview_image;
		private string		preview_image_alternate;

		public Mx5XmlConfigBL3VRSHwPid()
		{
			pid						= String.Empty;
			hwdesc					= String.Empty;
			image					= String.Empty;
			preview_image			= String.Empty;
			preview_image_alternate	= String.Empty;
		}

		public string PID
		{
			get
			{
				return pid;
			}
			set
			{
				pid = value;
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

		public string IMAGE
		{
			get
			{
				return image;
			}
			set
			{
				image = value;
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

		public string PREVIEW_IMAGE_ALTERNATE
		{
			get
			{
				return preview_image_alternate;
			}
			set
			{
				preview_image_alternate = value;
			}
		}

		public string CASE_NUMBER
		{
			get
			{
				return caseNum;
			}
			set
			{
				caseNum = value;
			}
		}
	}
}
