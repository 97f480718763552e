/*
 * Provides the same XML-to-array helpers as RKIUtility. The difference is ParseXMLString, which
 * here pairs the first and second child text of each tagged element instead of flattening child
 * names; SMFG uses it for certificate lists. ParseXMLElement returns each element's inner markup.
 */
using System;
using System.Xml;

namespace RKIWeb
{
    public class XMLParser
    {
        /// <summary>
        /// Matches the RKIUtility version: the first and second child text, trimmed and uppercased,
        /// of every element with the tag. Each element needs two children.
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
        /// Finds the tag at any depth and, for each element, stores its first child's text in
        /// fieldlist and its second child's text in valuelist. Example:
        /// '&lt;certificate&gt;&lt;name&gt;A&lt;/name&gt;&lt;data&gt;B&lt;/data&gt;&lt;/certificate&gt;'
        /// gives [A] and [B]. Both arrays are resized to the match count, so zero matches leaves
        /// them empty and returns false.
        /// </summary>
        public bool ParseXMLString(string XMLstring, string tagname, ref string[] fieldlist, ref string[] valuelist)
        {
            XmlDocument xmldoc = new XmlDocument();
            XmlNodeList element;
            int i = 0;

            xmldoc.LoadXml(XMLstring);
            element = xmldoc.GetElementsByTagName(tagname);

            int listCount = element.Count;
            Array.Resize(ref fieldlist, listCount);
            Array.Resize(ref valuelist, listCount);

            int count = 0;
            for (count = 0; count <= element.Count - 1; count++)
            {
                element.Item(count).ChildNodes.Item(0).InnerText.Trim();

                fieldlist[count] = element.Item(count).ChildNodes.Item(0).InnerText.Trim();

                valuelist[count] = element.Item(count).ChildNodes.Item(1).InnerText.Trim();
            }

            if (fieldlist.Length != 0)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Stores each matching element's inner XML, markup included, in valuelist and writes it to
        /// the console. fieldlist is not changed. Returns true when at least one element matched.
        /// </summary>
        public bool ParseXMLElement(string XMLstring, string tagname, ref string[] fieldlist, ref string[] valuelist)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(XMLstring);


            int listCount = xmldoc.GetElementsByTagName(tagname).Count;
            Array.Resize(ref valuelist, listCount);


            XmlNodeList element = xmldoc.GetElementsByTagName(tagname);

            for (int count = 0; count < element.Count; count++)
            {
                valuelist[count] = element[count].InnerXml;
                System.Console.WriteLine(element[count].InnerXml);

            }


            if (valuelist.Length != 0)
                return true;
            else
                return false;
        }
    }
}
