/*
 * Reads an X.509 certificate from raw bytes or a file into a CertInfo record of display fields.
 * ReadFile loads a file's bytes. X509ReadFromByte parses such bytes with X509Certificate2 and
 * copies its properties into a CertInfo the caller supplies.
 */
using System;
using System.Linq;
using GardaTia;

namespace RKIUtility
{
    #region Cert Class
    public class Cert
    {
        #region include

        public class CertInfo
        {
            public string Subject { get; set; }
            public string Issuer { get; set; }
            public int Version { get; set; }
            public DateTime ValidDate { get; set; }
            public DateTime ExpiryDate { get; set; }
            public string Thumbprint { get; set; }
            public string ThumbpSerialNumberrint { get; set; }
            public string SerialNumber { get; set; }
            public string FriendlyName { get; set; }
            public string EncodedKeyValue { get; set; }
            public int RawDataLength { get; set; }

            public string PublicKeyFormat { get; set; }
            public string CertStringValue { get; set; }
            public string CertXMLString { get; set; }
        } 
        #endregion

        /// <summary>
        /// Returns false on any exception, such as bytes that aren't a certificate or a null cert.
        /// Fields copied before the failure stay set.
        /// </summary>
        public bool X509ReadFromByte(byte [] rawData, ref CertInfo cert )
        {
            try
            {

                System.Security.Cryptography.X509Certificates.X509Certificate2 _X509Cert = new System.Security.Cryptography.X509Certificates.X509Certificate2();
                _X509Cert.Import(rawData);

                cert.Subject = _X509Cert.Subject;
                cert.Issuer = _X509Cert.Issuer;
                cert.Version = _X509Cert.Version;
                // ValidDate and ExpiryDate are the NotBefore and NotAfter bounds, expressed in
                // local time.
                cert.ValidDate = _X509Cert.NotBefore;
                cert.ExpiryDate = _X509Cert.NotAfter;
                cert.Thumbprint = _X509Cert.Thumbprint;
                cert.SerialNumber  = _X509Cert.SerialNumber;
                // This is the public key algorithm's name taken from its OID, for example RSA, not
                // the certificate's own friendly name.
                cert.FriendlyName = _X509Cert.PublicKey.Oid.FriendlyName;
                // Both key fields get the same multi-line hex dump of the encoded key, and both
                // string fields below get the same verbose ToString(true) text.
                cert.EncodedKeyValue = _X509Cert.PublicKey.EncodedKeyValue.Format(true);
                cert.PublicKeyFormat = _X509Cert.PublicKey.EncodedKeyValue.Format(true);
                cert.RawDataLength = _X509Cert.RawData.Length;
                cert.CertStringValue = _X509Cert.ToString(true);
                cert.CertXMLString = _X509Cert.ToString(true);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        #region Read Certificate 
        /// <summary>
        /// Reads the whole file into one array sized by the file's length. The length is cast to
        /// int, so the file must be under 2 GB.
        /// </summary>
        internal static byte[] ReadFile(string fileName)
        {
            //loading cert from file
            System.IO.FileStream f = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            int size = (int)f.Length;
            byte[] data = new byte[size];
            size = f.Read(data, 0, size);
            f.Close();
            return data;
        }

        #endregion

    }
    #endregion
}
