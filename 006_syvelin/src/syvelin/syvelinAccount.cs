/*
 * Holds one saved login as a mutable record: name, host, user, password, favorite flag, display
 * colors, image bytes, and the serial, license and notification strings. Each property is a plain
 * get/set over its field. The constructor sets the strings to empty, the image to null and the
 * colors to the shared static defaults.
 */
using System;

namespace syvelin
{
	public class syvelinAccount : syvelinIAccount
	{
		private string m_name;	
		private string m_host;
		private string m_user;
		private string m_password;
		private bool m_isFavorite;
		/// <summary>
		/// The initial color is read from the static default when the account is constructed, so
		/// changing COLOR later does not alter accounts that already exist.
		/// </summary>
		private string m_color = _COLOR;
		private string m_colorName = _COLORNAME;
		private byte[] m_image = null;
		private string m_serial = "";
		private string m_license = "";
		private string m_notification = "";

		public syvelinAccount()
		{
			m_name = "";
			m_host = "";
			m_user = "";
			m_password = "";
			m_isFavorite = false;
			m_color = _COLOR;
			m_colorName = _COLORNAME;
			m_image = null;
			m_serial = "";
			m_license = "";
			m_notification = "";
		}

		public string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public string host
		{
			get { return m_host; }
			set { m_host = value; }
		}
		public string user
		{
			get { return m_user; }
			set { m_user = value; }
		}

		public string password
		{
			get { return m_password; }
			set { m_password = value; }
		}
		public bool isFavorite
		{
			get { return m_isFavorite; }
			set { m_isFavorite = value; }
		}

		public string color
		{
			get { return m_color; }
			set { m_color = value; }
		}
		public string colorName
		{
			get { return m_colorName; }
			set { m_colorName = value; }
		}

		public byte[] image
		{
			get { return m_image; }
			set { m_image = value; }
		}
		public string serial
		{
			get { return m_serial; }
			set { m_serial = value; }
		}

		public string license
		{
			get { return m_license; }
			set { m_license = value; }
		}

		public string notification
		{
			get { return m_notification; }
			set { m_notification = value; }
		}

		/// <summary>
		/// Shared by all instances; setting COLOR or COLORNAME affects only accounts constructed
		/// afterwards.
		/// </summary>
		private static string _COLOR = "FFFFFFFF";
		public static string COLOR
		{
			get { return syvelinAccount._COLOR; }
			set { syvelinAccount._COLOR = value; }
		}
		private static string _COLORNAME = "FFFFFFFF";
		public static string COLORNAME
		{
			get { return syvelinAccount._COLORNAME; }
			set { syvelinAccount._COLORNAME = value; }
		}

		/// <summary>
		/// Writes every field, the password included, on one line; String.Format prints the image
		/// as its type name rather than its bytes, and a null image prints as empty text.
		/// </summary>
		public override string ToString()
		{
			return String.Format("[syvelinAccount: name={0}, host={1}, user={2}, password={3}, isFavorite={4}, color={5}, colorName={6}, image={7} serial={8} license={9} notification={10}]",
				name, host, user, password, isFavorite, color, colorName, image, serial, license, notification);
		}
	}




}
