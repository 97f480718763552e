/*
 * Helpers that convert between hexadecimal text, byte arrays and string arrays, and turn text or
 * the current clock into hex strings. GetBytes and ParseHexWithComma clean their input the same
 * way: they keep only characters that IsHexDigit accepts, drop a trailing odd nibble, then walk
 * the result in pairs. GetBytes turns each pair into a byte through HexToByte. The bool-returning
 * methods write into a caller-supplied ref argument and report failure through their return value.
 * The class holds no state, so calls can come in any order.
 */
using System;
using System.Linq;
using System.Text;

namespace PKIWeb
{
    public class StringHelper
    {
        public string Formatx2(string value)
        {
            // Parses the value as hex and writes it back as two or more lowercase digits, so "A"
            // becomes "0a". Non-hex input throws FormatException.
            return Convert.ToInt32(value, 16).ToString("x2");
        }
        /// <summary>
        /// Each comma-separated item is trimmed and skipped if blank, so "a, 5,,ff" yields
        /// "0a,05,ff". The last character of the joined text is then cut off, which removes the
        /// final comma.
        /// </summary>
        public string CleanStringArray(string hexstring)
        {
            //return comma separated string of two digit hex values
            string[] sArray = hexstring.Split(',');
            string rString = "";
            StringBuilder sb = new StringBuilder();
            int count = 0;
            foreach (string item in sArray)
            {
                if (!string.IsNullOrEmpty(item.Trim()))
                {
                    int charCode = Convert.ToInt32(item.Trim(), 16);
                    string hex = charCode.ToString("x2");
                    sb.Append(hex + ",");
                }
                count++;
            }
            rString = sb.ToString();
            if (rString.Length > 0)
                rString = rString.Substring(0, rString.ToString().Length - 1);

            return rString;
        }

        public byte[] GetBytes(string hexString)
        {
            //method removes invalid hex, breaks hex string into two character groups (Byte) and converts groups to bytes
            //then stuffs bytes into a byte array, final result equates original hex in a byte array.
            string parsedPairedString = "";			//will receive the paired string				
            for (int i = 0; i < hexString.Length; i++)		//parse each character and discard nonhex chars
            {
                char cTest = hexString[i];
                // Characters such as spaces, commas and the 'x' of a "0x" prefix are dropped here;
                // the leading '0' of that prefix is kept. So "0x1A2" leaves "01A2".
                if (IsHexDigit(cTest))
                {
                    parsedPairedString = parsedPairedString + cTest;
                }

            }
            // An odd nibble count would leave an unpaired last digit. For example, "1A2BC" is cut
            // to "1A2B", giving the bytes 0x1A and 0x2B.
            if (parsedPairedString.Length % 2 != 0)			//if odd number of hex characters (nibbles after removal of 
            {										//preceeding 0x) then remove last nibble to make even.
                parsedPairedString = parsedPairedString.Substring(0, parsedPairedString.Length - 1);
            }
            byte[] returnBytes = new byte[parsedPairedString.Length / 2];		//a byte array to return count of a bytes of hex pairs from hex string passed
            //Here we break hexString into a hex pair (byte) per element to return in a byte array
            int returnCharPtr = 0;			//pointer in passed hexString for creating each return hex string
            string returnedStringPair = "";			//will contain each hex pair from the hexString
            for (int i = 0; i < returnBytes.Length; i++)		//for each "Byte" in parsedPairedString
            {
                returnedStringPair = new string(new char[] { parsedPairedString[returnCharPtr], parsedPairedString[returnCharPtr + 1] });
                // Each pair holds exactly two hex digits, so HexToByte's length check always
                // passes here.
                returnBytes[i] = HexToByte(returnedStringPair);			//converter character pair to byte
                returnCharPtr = returnCharPtr + 2;						//point to next pair in hexString
            }
            return returnBytes;			//return byte array 
        }

        public string ConvertStringToHexString(string _regString)
        {
            string Output = "";
            string Input = _regString;
            foreach (var item in Input)
            {
                // The "X2" format gives uppercase and at least two digits, so "Hi" becomes "4869".
                // A character above 0xFF produces more than two digits, for example 0x20AC gives
                // "20AC".
                Output += ((int)item).ToString("X2");
            }
            return Output;
        }
        //convert a hex string to a byte
        public byte ConvertHexToByte(string hex)
        {
            return HexToByte(hex);
        }
        //convert a byte array to a hex string
        public bool getHexStringFromBytes(byte[] arrayByte, ref string HexString)
        {
            try
            {
                string singleByte = "";
                int bCount = arrayByte.Count();
                //parse into HexString
                for (int i = 0; i < arrayByte.Count(); i++)
                {
                    // Each byte is printed as two lowercase digits, so 10 becomes "0a".
                    singleByte = int.Parse(arrayByte[i].ToString()).ToString("x2");
                    HexString = HexString + singleByte;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string ArrayToString(string[] arrayString)
        {
            string returnString = "";
            for (int i = 0; i < arrayString.Count(); i++)
            {
                returnString = returnString + arrayString[i].ToString();
            }
            return returnString;
        }
        /// <summary>
        /// The caller must supply arrayHex with at least as many elements as arrayByte. Each
        /// element gets the byte's two-digit hex appended, and a null element simply receives the
        /// digits. A shorter array throws, which ends in false, with earlier elements already
        /// written.
        /// </summary>
        public bool ArrayByteToArrayHex(byte[] arrayByte, ref string[] arrayHex)
        {
            try
            {
                int bCount = arrayByte.Count();
                for (int i = 0; i < bCount; i++)
                {
                    int nValue;
                    nValue = int.Parse(arrayByte[i].ToString());
                    arrayHex[i] = arrayHex[i] + nValue.ToString("x2");
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public string ParseHexWithComma(string hexString)
        {
            //method removes invalid hex, breaks hex string into two character groups (Byte)
            //and joins the groups with commas.
            string parsedPairedString = "";			//will receive the paired string	
            string parsedStringWithComma = "";
            for (int i = 0; i < hexString.Length; i++)		//parse each character and discard nonhex chars
            {
                char cTest = hexString[i];
                if (IsHexDigit(cTest))
                {
                    parsedPairedString = parsedPairedString + cTest;
                }

            }
            if (parsedPairedString.Length % 2 != 0)			//if odd number of hex characters (nibbles after removal of 
            {										//preceeding 0x) then remove last nibble to make even.
                parsedPairedString = parsedPairedString.Substring(0, parsedPairedString.Length - 1);
            }
            string[] returnBytes = new string[parsedPairedString.Length / 2];		//one element per hex pair in the parsed string
            //Here we break hexString into a hex pair (byte) per element and append each pair with a comma
            int returnCharPtr = 0;			//pointer in passed hexString for creating each return hex string
            string returnedStringPair = "";			//will contain each hex pair from the hexString
            for (int i = 0; i < returnBytes.Length; i++)		//for each "Byte" in parsedPairedString
            {
                returnedStringPair = new string(new char[] { parsedPairedString[returnCharPtr], parsedPairedString[returnCharPtr + 1] });
                // Every pair is followed by a comma, so "1a2b" becomes "1a,2b," before the last
                // character is cut off.
                parsedStringWithComma = parsedStringWithComma + returnedStringPair + ",";
                returnCharPtr = returnCharPtr + 2;						//point to next pair in hexString
            }
            if (parsedStringWithComma.Length > 0)
                parsedStringWithComma = parsedStringWithComma.Substring(0, parsedStringWithComma.Length - 1);
            return parsedStringWithComma;			//return parsed and spaced string 
        }

        /// <summary>
        /// Resizes the caller's array to one entry per character pair, without checking that the
        /// characters are hex.
        /// </summary>
        public bool StringToArray(string hexString, ref string[] arrayString)
        {
            string parsedPairedString = "";
            bool stringtoarray = false;

            // A single character is padded with a leading zero, so "7" gives ["07"].
            if(hexString.Length == 1)
            {
                Array.Resize(ref arrayString, 1);
                arrayString[0] = "0" + hexString;
                stringtoarray = true;
            }
            else
            {
                parsedPairedString = hexString;
                // An odd-length string loses its last character, so "ABC" gives ["AB"]. An empty
                // string leaves a zero-length array and still returns true.
                if (parsedPairedString.Length % 2 != 0)
                {	//remove last character if odd.
                    parsedPairedString = parsedPairedString.Substring(0, parsedPairedString.Length - 1);
                }

                int charCountToProcess = parsedPairedString.Length / 2;
                Array.Resize(ref arrayString, charCountToProcess);
                // Characters are read from the untrimmed hexString. This matches the truncated
                // copy because the loop only covers charCountToProcess pairs.
                char[] hexCharArray = hexString.ToCharArray();
                int nCharCount = hexCharArray.Count();
                int charpointer = 0;
                for (int x = 0; x < charCountToProcess; x++)
                {
                    string firstChar = "";
                    string secondChar = "";
                    firstChar = hexCharArray[charpointer].ToString();
                    secondChar = hexCharArray[charpointer + 1].ToString();
                    if (string.IsNullOrEmpty(firstChar) || string.IsNullOrEmpty(secondChar))
                    {
                        break;
                    }
                    string convertString = new string(new char[] { hexCharArray[charpointer], hexCharArray[charpointer + 1] });
                    arrayString[x] = convertString.ToString();
                    charpointer = charpointer + 2;
                }
                stringtoarray = true;
            }
            return stringtoarray;
        }
        private static bool IsHexDigit(char c)
        {
            //test to see if char is in the hex 
            int ASCII_A;
            int ASCII_0;
            int tmpVal;

            ASCII_A = Convert.ToInt32('A');
            ASCII_0 = Convert.ToInt32('0');

            // After upper-casing, the character is accepted if it falls in 'A' to 'F' or '0' to
            // '9'.
            c = char.ToUpper(c);
            tmpVal = Convert.ToInt32(c);
            if ((tmpVal >= ASCII_A) && (tmpVal < ASCII_A + 6))
            {
                return true;
            }
            if ((tmpVal >= ASCII_0) && (tmpVal < ASCII_0 + 10))
            {
                return true;
            }
            return false;
        }

        private static byte HexToByte(string hex)
        {
            // Accepts one or two characters, so "F" parses as 15 and "ff" as 255. Longer or empty
            // input throws ArgumentException.
            if (hex.Length > 2 || hex.Length <= 0)
                throw new ArgumentException("hex must be 1 or 2 characters in length");
            byte newByte = byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
            return newByte;
        }

        public static string ASCIItoHex(string Value)
        {
            StringBuilder sb = new StringBuilder();

            foreach (char c in Value)
            {
                // The cast keeps only the low 8 bits of each UTF-16 character, so every character
                // always yields exactly two lowercase digits.
                byte b = (byte)c;
                sb.Append(string.Format("{0:x2}", b));
            }

            return sb.ToString();
        }

        public static string getUTCDateString()
        {
            DateTime dt = DateTime.Now;
            //Output hour, minute, century, year, month and day, each as two hex digits
            string year = dt.Year.ToString();
            string hours = Int16.Parse(dt.Hour.ToString()).ToString("X2");
            string minutes = Int16.Parse(dt.Minute.ToString()).ToString("X2");
            string YYYY = dt.Year.ToString();
            string YY = "";
            // The four-digit year is split into its first two and last two digits. Each half is
            // read as a decimal number and written as two hex digits, so "19" becomes "13".
            YY = Int16.Parse(year.Substring(2, year.Length - 2)).ToString("X2");
            YYYY = Int16.Parse(year.Substring(0, year.Length - 2)).ToString("X2");
            string Month = Int16.Parse(dt.Month.ToString()).ToString("X2");
            string Day = Int16.Parse(dt.Day.ToString()).ToString("X2");

            // The order is hour, minute, year-high, year-low, month, day. Each field is written as
            // uppercase hex from DateTime.Now, so hour 13 appears as "0D".
            return hours + minutes + YYYY + YY + Month + Day; //Put it all together in the return string
        }
    }
}
