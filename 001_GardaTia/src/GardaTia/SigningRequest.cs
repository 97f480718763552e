/*
 * Mutable bag of request and response values: a CSR byte array plus strings for user credentials,
 * device and cert serials, product name, response XML and an error message. Every string field
 * starts empty.
 */
namespace GardaTia
{
	public class SigningRequest
	{
		/// <summary>
		/// The only field without an initializer, so reading CSR before it is set returns null.
		/// </summary>
		private byte[]	_CSR;
		private string	_responseXML = "";
		private string	_userName = "";
		private string	_userPassword = "";
		private string	_deviceSN = "";
		private string	_certSN = "";
		private string	_productName = "";
		private string	_errorMessage = "";

		public byte[] CSR
		{
			get { return _CSR; }
			set { _CSR = value; }
		}

		public string responseXML
		{
			get { return _responseXML; }
			set { _responseXML = value; }
		}

		public string userName
		{
			get { return _userName; }
			set { _userName = value; }
		}

		public string userPassword
		{
			get { return _userPassword; }
			set { _userPassword = value; }
		}

		public string deviceSN
		{
			get { return _deviceSN; }
			set { _deviceSN = value; }
		}

		public string certSN
		{
			get { return _certSN; }
			set { _certSN = value; }
		}

		public string productName
		{
			get { return _productName; }
			set { _productName = value; }
		}

		public string errorMessage
		{
			get { return _errorMessage; }
			set { _errorMessage = value; }
		}
	}
}
