/*
 * Settings record for a kiosk: its location and number, remote key injection and discovery URLs, a
 * connection timeout, token and CSS switches with token and key strings, and application names.
 * Every string starts empty rather than null.
 */
using GardaTia;

namespace GardaTia
{
	public class twsRecord
	{
		private string _kioskLocation = "";
		private string _kioskNumber = "";
		private string _remoteKeyInjectionURL = "";
		/// <summary>
		/// Starts at 0, and this class applies no unit or range check to the value it holds.
		/// </summary>
		private int _connectionTimeout = 0;
		private string _remoteKeyInjectionDiscoveryURL = "";
		/// <summary>
		/// Both switches start false and token starts empty, so a fresh record has useToken false
		/// with no token set.
		/// </summary>
		private bool _useToken = false;
		private bool _useCSS = false;
		private string _token = "";
		private string _key = "";
		private string _application = "";
		private string _applicationProfile = "";
		public string kioskLocation
		{
			get { return _kioskLocation; }
			set { _kioskLocation = value; }
		}

		public string kioskNumber
		{
			get { return _kioskNumber; }
			set { _kioskNumber = value; }
		}

		public string remoteKeyInjectionURL
		{
			get { return _remoteKeyInjectionURL; }
			set { _remoteKeyInjectionURL = value; }
		}

		public int connectionTimeout
		{
			get { return _connectionTimeout; }
			set { _connectionTimeout = value; }
		}

		public string remoteKeyInjectionDiscoveryURL
		{
			get { return _remoteKeyInjectionDiscoveryURL; }
			set { _remoteKeyInjectionDiscoveryURL = value; }
		}

		public bool useToken
		{
			get { return _useToken; }
			set { _useToken = value; }
		}

		public bool useCSS
		{
			get { return _useCSS; }
			set { _useCSS = value; }
		}

		public string token
		{
			get { return _token; }
			set { _token = value; }
		}

		public string key
		{
			get { return _key; }
			set { _key = value; }
		}

		public string application
		{
			get { return _application; }
			set { _application = value; }
		}

		public string applicationProfile
		{
			get { return _applicationProfile; }
			set { _applicationProfile = value; }
		}
	}
}
