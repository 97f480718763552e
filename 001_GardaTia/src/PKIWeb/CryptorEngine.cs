/*
 * Encrypts and decrypts strings with TripleDES under SiteGlobal's shared key, using ECB mode and
 * PKCS7 padding. Encrypt returns the ciphertext as Base64 and EncryptHEX returns it as hex.
 * Decrypt reverses Encrypt only when both calls use the same useHashing flag, since that flag
 * decides how the key bytes are formed.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace PKIWeb
{
    public class CryptorEngine
    {

        public static string Encrypt( String toEncrypt, Boolean useHashing )
        {
            byte[] vbKeyArray;
            byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);
            String key = SiteGlobal.MilaRexSecurityKey;

            // With hashing, the MD5 digest of the UTF-8 key gives 16 bytes, which is a valid
            // two-key TripleDES key. Without hashing, the key's raw UTF-8 bytes must be 16 or 24
            // bytes long, or setting des.Key throws.
            if (useHashing == true)
            {
                MD5CryptoServiceProvider vbMd5 = new MD5CryptoServiceProvider();
                vbKeyArray = vbMd5.ComputeHash(Encoding.UTF8.GetBytes(key));
                vbMd5.Clear();
            }
            else
                vbKeyArray = System.Text.Encoding.UTF8.GetBytes(key);
   

            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();

            des.Key = vbKeyArray;
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.PKCS7;


            ICryptoTransform cTransform = des.CreateEncryptor();

            // PKCS7 always adds padding, so 5 input bytes give one 8-byte block and 8 bytes give
            // two.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            des.Clear();

            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        public static string EncryptHEX(String toEncrypt, Boolean useHashing)
        {
            byte[] vbKeyArray;
            byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);
            String key = SiteGlobal.MilaRexSecurityKey;

            if (useHashing == true)
            {
                MD5CryptoServiceProvider vbMd5 = new MD5CryptoServiceProvider();
                vbKeyArray = vbMd5.ComputeHash(Encoding.UTF8.GetBytes(key));
                vbMd5.Clear();
            }
            else
                vbKeyArray = System.Text.Encoding.UTF8.GetBytes(key);


            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();

            des.Key = vbKeyArray;
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.PKCS7;


            ICryptoTransform cTransform = des.CreateEncryptor();

            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            des.Clear();

            return GardaTia.Common.getHexStringFromBytes(resultArray);
        }

        public static string Decrypt( String cipherString, Boolean useHashing )
        {
            byte[] vbKeyArray;
            // Surrounding whitespace is dropped and spaces become '+' again, since a Base64 '+'
            // turns into a space after URL form decoding.
            String cipher = cipherString.Trim().Replace(" ", "+");
            // Pads to the next multiple of four: a 22-character string gets '==' to reach 24. A
            // remainder of 1 gets '===', which FromBase64String rejects with a FormatException.
            if (cipher.Length % 4 > 0)
                cipher = cipher.PadRight(cipher.Length + 4 - cipher.Length % 4, '=');
            byte[] toDecryptArray = Convert.FromBase64String(cipher);
            String key = SiteGlobal.MilaRexSecurityKey;

            if (useHashing == true)
            {
                MD5CryptoServiceProvider vbMd5 = new MD5CryptoServiceProvider();
                vbKeyArray = vbMd5.ComputeHash(Encoding.UTF8.GetBytes(key));
                vbMd5.Clear();
            }
            else
                vbKeyArray = System.Text.Encoding.UTF8.GetBytes(key);


            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();

            des.Key = vbKeyArray;
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.PKCS7;


            ICryptoTransform cTransform = des.CreateDecryptor();

            // A wrong key or damaged ciphertext normally fails the padding check here and throws a
            // CryptographicException.
            byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);

            des.Clear();

            return Encoding.UTF8.GetString(resultArray);
        }
    }
}
