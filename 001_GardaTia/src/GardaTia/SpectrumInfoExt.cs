/*
 * Shares the firmware, application, msrHead and hardware strings with SpectrumInfo, but replaces
 * serialNumber and keyType with a UID byte array and two bootloader strings. Nothing is
 * initialized, so every property starts null.
 */
namespace GardaTia
{
	public class SpectrumInfoExt
	{
		/// <summary>
		/// The getter returns the same array reference that was assigned, so changes made through
		/// either reference are seen through both.
		/// </summary>
		private byte[] _UID;
		private string _firmwareVersion;
		private string _applicationVersion;
		private string _msrHead;
		private string _hardwareVersion;
		private string _appBootloader;
		private string _fwBootloader;

		public byte[] UID
		{
			get { return _UID; }
			set { _UID = value; }
		}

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

		public string appBootloader
		{
			get { return _appBootloader; }
			set { _appBootloader = value; }
		}

		public string fwBootloader
		{
			get { return _fwBootloader; }
			set { _fwBootloader = value; }
		}
	}
}
