/*
 * Holds four text settings for one hardware entry: a pid, a hardware description, an image and a
 * preview image. Each is a read-write property, and every field starts as an empty string.
 */
using System;

namespace DraveDor.Mx5Xml.Mx5XmlConfigurations
{
	public class Mx5XmlConfigBL2HwPid
	{
		private string	pid;
		private string	hwdesc;
		private string	image;
		private string	preview_image;

		public Mx5XmlConfigBL2HwPid()
		{
			pid				= String.Empty;
			hwdesc				= String.Empty;
			image				= String.Empty;
			preview_image		= String.Empty;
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
	}
}
