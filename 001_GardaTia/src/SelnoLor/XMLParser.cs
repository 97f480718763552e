using System;
using System.Xml;

namespace SelnoLor
{
    public class XMLParser
    {
        /// <summary>
        /// This routin parse a XML string, return a list of value given.  Each tag must hold
        /// the field as its first child and the value as its second child; both are upper-cased.
        /// </summary>
        /// <param name="XMLstring"></param>
        /// <param name="serialnum"></param>
        /// <param name="tagname"></param>
        /// <param name="certlist"></param>
        /// <param name="valuelist"></param>
        /// <returns></returns>
        public bool ParseXMLStringToByte(string XMLstring, string serialnum, string tagname,
                ref string[] certlist, ref string[] valuelist)
        {
            System.Xml.XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            XmlNodeList _retList;

            int count = 0;

            doc.LoadXml(XMLstring);

            _retList = doc.GetElementsByTagName(tagname);

            int _retListCount = _retList.Count;

            Array.Resize(ref certlist, _retListCount);
            Array.Resize(ref valuelist, _retListCount);
            count = 0;

            for (count = 0; count <= (_retList.Count - 1); count++)
            {
                _retList[count].ChildNodes[0].InnerText.Trim();

                certlist[count] = _retList[count].ChildNodes[0].InnerText.Trim().ToUpper();
                valuelist[count] = _retList[count].ChildNodes[1].InnerText.Trim().ToUpper();
            }

            if (certlist.Length != 0)
                return true;
            else
                return false;


        }

		/// <summary>
		/// This routin parse a XML string, return a list of value given.  Each tag must hold
		/// the field as its first child and the value as its second child.
		/// </summary>
		/// <param name="XMLstring"></param>
		/// <param name="tagname"></param>
		/// <param name="fieldlist"></param>
		/// <param name="valuelist"></param>
		/// <returns></returns>
		public bool ParseXMLString(string XMLstring, string tagname,
			ref string[] fieldlist, ref string[] valuelist)
		{
		

			System.Xml.XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			XmlNodeList _retList;

			int count = 0;

			doc.LoadXml(XMLstring);

			_retList = doc.GetElementsByTagName( tagname);

			int _retListCount = _retList.Count;

			Array.Resize(ref fieldlist, _retListCount);
			Array.Resize(ref valuelist, _retListCount);
			count = 0;

			for (count = 0; count <= (_retList.Count - 1);count++)
			{
				_retList[count].ChildNodes[0].InnerText.Trim();

				fieldlist[count]= _retList[count].ChildNodes[0].InnerText.Trim();
				valuelist[count]= _retList[count].ChildNodes[1].InnerText.Trim();
			}

			if (fieldlist.Length!=0)
				return true;
			else
				return false;

		}

        /// <summary>
		/// This routin parse a XML string, return a list of value given.  
		/// 
		/// </summary>
		/// <param name="XMLstring"></param>
		/// <param name="tagname"></param>
		/// <param name="fieldlist"></param>
		/// <param name="valuelist"></param>
		/// <returns></returns>
		public bool ParseXMLElement(string XMLstring, string tagname,
			ref string[] fieldlist, ref string[] valuelist)
		{


			System.Xml.XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(XMLstring);
		

			int tagcount = doc.GetElementsByTagName(tagname).Count;
			Array.Resize(ref valuelist, tagcount);

			XmlNodeList _retList;
			_retList = doc.GetElementsByTagName(tagname);

			for (int i = 0; i < _retList.Count; i++)
			{
				valuelist[i] = _retList[i].InnerXml;
				Console.WriteLine(_retList[i].InnerXml);
			}

			
	

			if (valuelist.Length != 0)
				return true;
			else
				return false;

		}
    }
}
