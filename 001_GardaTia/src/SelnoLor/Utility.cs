/*
 * Builds compact date strings from a DateTime: two methods return YYMMDD followed by a fixed
 * "000000" time, and getUTCDate packs the current UTC time into six hex-coded values. The methods
 * share no state, so they can be called in any order.
 */
using System;
using GardaTia;


namespace SelnoLor
{
	public class Utility
	{
		// YYMMDD followed by a zeroed hhmmss
		public static string getStringTimeStamp(DateTime utcdate)
		{
			string strYear = utcdate.Year.ToString();
			string strHour = "00";
			string strMin = "00";
			string strSec = "00";



            utcdate.Year.ToString();
            string strYY = "";

            // Keeps the year's last two digits and pads them back to two, so 2005 gives "05".
            strYY = Int16.Parse(strYear.Substring(2, strYear.Length - 2)).ToString("00");
            Int16.Parse(strYear.Substring(0, strYear.Length - 2)).ToString();

            string strMM = Int16.Parse(utcdate.Month.ToString()).ToString();
            string strDD = Int16.Parse(utcdate.Day.ToString()).ToString();

            if (strMM.Length == 1)
                strMM = "0" + strMM;

            if (strDD.Length == 1)
                strDD = "0" + strDD;

            return strYY + strMM + strDD + strHour + strMin + strSec;
		}

		public static string getUTCDate(ref byte[] _utcdate)
		{
			// hh mm CC YY MM DD, each as a hex byte
            DateTime utcdate = DateTime.UtcNow;


			string strYear = utcdate.Year.ToString();

			string strHour = Int16.Parse(utcdate.Hour.ToString()).ToString("X2");
			string strMin = Int16.Parse(utcdate.Minute.ToString()).ToString("X2");

			

			string strYY = utcdate.Year.ToString();

			string strMM = "";
			// strMM receives the year within the century and strYY the century, each as two hex
			// digits, so 2024 gives "18" and "14".
			strMM = Int16.Parse(strYear.Substring(2, strYear.Length - 2)).ToString("X2");
			strYY = Int16.Parse(strYear.Substring(0, strYear.Length - 2)).ToString("X2");

			string strDD = Int16.Parse(utcdate.Month.ToString()).ToString("X2");	

			string strsec = Int16.Parse(utcdate.Day.ToString()).ToString("X2");


			// The order is hour, minute, century, year, month, day, so hour 10, minute 5, year
			// 2024, month 3, day 7 give "0A0514180307".
			string data = strHour + strMin + strYY + strMM + strDD + strsec;
			_utcdate = Common.getByteArray(data);
			// Returns the sampled time as text, while the packed values go out through the ref
			// parameter.
			return utcdate.ToString();
		}

		public static string getStringDate_NGA(DateTime mydate)
		{
			string strYear = mydate.Year.ToString();
			string strHour = "00";
			string strMin = "00";
			string strSec = "00";



			mydate.Year.ToString();
			string strYY = "";

			// Takes the digits as text without re-parsing, which for four-digit years gives the
			// same result as getStringTimeStamp.
			strYY = strYear.Substring(2, strYear.Length - 2).ToString();

			string strMM = mydate.Month.ToString().ToString();
			if (int.Parse(strMM) < 10)
			{
				strMM = "0" + strMM;
			}
			string strDD = mydate.Day.ToString().ToString();
			if (int.Parse(strDD) < 10)
			{
				strDD = "0" + strDD;
			}

			return strYY + strMM + strDD + strHour + strMin + strSec;
		}
	}
}
