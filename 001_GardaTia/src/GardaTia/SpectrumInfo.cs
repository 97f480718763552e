/*
 * Property bag holding firmware, application, msrHead, hardware and serial strings plus an integer
 * keyType. No field has an initializer, so the strings start null and keyType starts at 0.
 */
namespace GardaTia
{
	public class SpectrumInfo
	{
		private string _firmwareVersion;
		private string _applicationVersion;
		private string _msrHead;
		private string _hardwareVersion;
		private string _serialNumber;
		private int _keyType;

		public string firmwareVersion
		{
			get { return _firmwareVersion; }
			set { _firmwareVersion = value; }
		}

		public string applicationVersion
		{
			get { return _applicationVersion; }
			set { _applicationVersion = value; }
		}

		public string msrHead
		{
			get { return _msrHead; }
			set { _msrHead = value; }
		}

		public string hardwareVersion
		{
			get { return _hardwareVersion; }
			set { _hardwareVersion = value; }
		}

		public string serialNumber
		{
			get { return _serialNumber; }
			set { _serialNumber = value; }
		}

		public int keyType
		{
			get { return _keyType; }
			set { _keyType = value; }
		}
	}
}
