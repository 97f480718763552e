/*
 * Turns XML text into parallel string arrays in several shapes. ParseXMLStringToByte and
 * ParseXMLCerts take every element with a given tag name anywhere in the document and pair the
 * text of its first and second children. ParseXMLString and ParseXMLStringeRROR take an XPath from
 * the root and flatten the child names and texts of every match. AuthAPI uses ParseXMLString for
 * its dongle and error replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace RKIUtility
{
    public class XML
    {

        /// <summary>
        /// Each matched element needs at least two child nodes, or the second Item call returns
        /// null and throws. Texts are trimmed and uppercased, so ' ab12 ' becomes 'AB12'. Returns
        /// true when at least one element matched.
        /// </summary>
        public bool ParseXMLStringToByte(string XMLstring, string serialnum, string tagname, ref string[] certlist, ref string[] valuelist)
        {
            XmlDocument xmldoc = new XmlDocument();
            XmlNodeList element;
            int i = 0;

            xmldoc.LoadXml(XMLstring);
            element = xmldoc.GetElementsByTagName(tagname);

            int listCount = element.Count;
            Array.Resize(ref certlist, listCount);
            Array.Resize(ref valuelist, listCount);

            for (i = 0; i <= element.Count - 1; i++)
            {
                string valueInnerText;
                valueInnerText = element.Item(i).ChildNodes.Item(0).InnerText.Trim();//binary data string


                certlist[i] = element.Item(i).ChildNodes.Item(0).InnerText.Trim().ToUpper();//cert string
                valuelist[i] = element.Item(i).ChildNodes.Item(1).InnerText.Trim().ToUpper();//binary-hex string
            }

            if (certlist.Length != 0)
                return true;
            else
                return false;
        }




        /// <summary>
        /// Example: 'errorlist/error' over two error elements, each holding code and desc, yields
        /// fieldlist [code, desc, code, desc] with the matching untrimmed texts. With no match it
        /// returns false and leaves the arrays untouched. A match with no children returns false
        /// with empty arrays.
        /// </summary>
        public bool ParseXMLString(string XMLstring, string tagname, ref string[] fieldlist, ref string[] valuelist)
        {
            XmlDocument xmldoc = new XmlDocument();
            int i = 0;
            xmldoc.LoadXml(XMLstring);
            // The path is evaluated from the document node, so 'dongleinfo/dongle' matches only
            // dongle children of a root element named dongleinfo.
            XmlNodeList elements = xmldoc.SelectNodes(tagname);
            if (elements.Count == 0)
                return false;

            List<string> fields = new List<string>();
            List<string> values = new List<string>();
            foreach (XmlNode element in elements)
            {
                for (int count = 0; count <= element.ChildNodes.Count - 1; count++)
                {
                    XmlNode innerElement = element.ChildNodes[count];
                    fields.Add(innerElement.Name.ToString());
                    values.Add(innerElement.InnerText.ToString());
                    i++;
                }
            }
            Array.Resize(ref fieldlist, Enumerable.Count(fields));
            Array.Resize(ref valuelist, Enumerable.Count(values));
            fieldlist = fields.ToArray();
            valuelist = values.ToArray();
            if (fieldlist.Length != 0)
                return true;
            
            return false;
        }

        /// <summary>
        /// Same flattening as ParseXMLString, but values are trimmed and the arrays grow in place
        /// as each match is read, keeping earlier entries.
        /// </summary>
        public bool ParseXMLStringeRROR(string XMLstring, string tagname, ref string[] fieldlist, ref string[] valuelist)
        {
            XmlDocument xmldoc = new XmlDocument();
            int i = 0;
            xmldoc.LoadXml(XMLstring);
            XmlNodeList elements = xmldoc.SelectNodes(tagname);
            if (elements.Count == 0)
                return false;

            List<string> fields = new List<string>();
            List<string> values = new List<string>();
            foreach (XmlNode element in elements)
            {

                int listCount = element.ChildNodes.Count;

                Array.Resize(ref fieldlist, i + listCount);
                Array.Resize(ref valuelist, i + listCount);

                for (int count = 0; count <= element.ChildNodes.Count - 1; count++)
                {
                    XmlNode innerElement = element.ChildNodes[count];


                    fieldlist[i] = innerElement.Name;
                    valuelist[i] = innerElement.InnerText.Trim();
                    i++;
                }
            }
            if (fieldlist.Length != 0)
                return true;

            return false;
        }

        /// <summary>
        /// Like ParseXMLStringToByte but without uppercasing: certlist gets each element's first
        /// child text and valuelist its second.
        /// </summary>
        public bool ParseXMLCerts(string XMLstring, string tagname, ref string[] certlist, ref string[] valuelist)
        {
            XmlDocument xmldoc = new XmlDocument();
            XmlNodeList element;
            int i = 0;

            xmldoc.LoadXml(XMLstring);
            element = xmldoc.GetElementsByTagName(tagname);

            int listCount = element.Count;
            Array.Resize(ref certlist, listCount);
            Array.Resize(ref valuelist, listCount);

            //get the certs from xmlstring
            for (i = 0; i <= element.Count - 1; i++)
            {
                element.Item(i).ChildNodes.Item(0).InnerText.Trim();

                certlist[i] = element.Item(i).ChildNodes.Item(0).InnerText.Trim();
                valuelist[i] = element.Item(i).ChildNodes.Item(1).InnerText.Trim();

            }

            if (certlist.Length != 0)
                return true;
            else
                return false;
        }
    }
}
