/*
 * Plain holder for three pairs of a name and a CSR, all kept as strings. Each backing field starts
 * as an empty string, so a read returns null only after null is assigned.
 */
namespace GardaTia
{
	public class RequestCSR
	{
		private string _encKeysName = "";
		private string _encKeysCSR = "";
		private string _encSigningName = "";
		private string _encSigningCSR = "";
		private string _encAppsName = "";
		private string _encAppsCSR = "";
		public string	encKeysName
		{
			get { return _encKeysName; }
			set { _encKeysName = value; }
		}

		public string	encKeysCSR
		{
			get { return _encKeysCSR; }
			set { _encKeysCSR = value; }
		}

		public string encSigningName
		{
			get { return _encSigningName; }
			set { _encSigningName = value; }
		}

		public string encSigningCSR
		{
			get { return _encSigningCSR; }
			set { _encSigningCSR = value; }
		}

		public string encAppsName
		{
			get { return _encAppsName; }
			set { _encAppsName = value; }
		}

		public string encAppsCSR
		{
			get { return _encAppsCSR; }
			set { _encAppsCSR = value; }
		}
	}
}
