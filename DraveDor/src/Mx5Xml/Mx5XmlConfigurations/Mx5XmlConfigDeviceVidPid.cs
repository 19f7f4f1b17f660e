/*
 * Pairs two strings exposed as VID and PID, both read-write and empty until set; neither setter
 * checks its value.
 */
using System;

namespace DraveDor.Mx5Xml.Mx5XmlConfigurations
{
	public class Mx5XmlConfigDeviceVidPid
	{
		private string	vid;
		private string	pid;

		public Mx5XmlConfigDeviceVidPid()
		{
			vid = String.Empty;
			pid = String.Empty;
		}

		public string VID
		{
			get
			{
				return vid;
			}
			set
			{
				vid = value;
			}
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
	}
}
