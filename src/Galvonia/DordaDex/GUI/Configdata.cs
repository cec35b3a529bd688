/*
 * Loads and saves the application's settings as an XML file with a versioned root element. The
 * constructor fixes two paths: a default file under the current working directory and a per-user
 * file under Support.SystemCenterInMyDocuments. Read copies the default file to the per-user path
 * if that file is missing, then checks the root tag and version attribute. After that it
 * overwrites each public field only where a matching element exists and parses; otherwise the
 * field keeps its current value. Write rebuilds the whole document from the fields and replaces
 * the per-user file. Both methods log any exception and return false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using AlroVo;

namespace Galvonia.DordaDex.GUI
{
    public class ConfigData
    {
        /// <summary>
        /// Both paths use this one file name, so the default file and the per-user file always
        /// share it.
        /// </summary>
        private const string fileName = "config.xml";

        /// <summary>
        /// Read rejects any file whose root element has a different name; Write always creates this
        /// root.
        /// </summary>
        private const string XML_TAG = "Configuration";
        private const string XML_VERSION_ATTR = "version";
        /// <summary>
        /// Write stamps this value, but Read compares against the literal "1", so changing one
        /// without the other makes Read reject files that Write produced.
        /// </summary>
        private const string XML_CURRENT_VERSION = "1";
        private const string XML_COM_PORT = "ComPort";
        private const string XML_HOST_NAME = "HostName";
        private const string XML_HOST_PORT = "HostPort";
        private const string XML_BAUDRATE = "Baudrate";
        private const string XML_CODEPAGE = "CodePage";
        private const string XML_DEFAULT_TIMEOUT = "DefaultTimeout";
        private const string XML_HERMES_GET_STATUS_TIMEOUT = "HermesGetStatusTimeout";
        private const string XML_SHOW_BAUDRATES_COMBOBOX = "ShowBaudratesComboBox";
        private const string XML_MENUCARD = "MenuCard";
        private const string XML_MAINFORM = "MainForm";
        private const string XML_MAXIMIZED = "Maximized";
        private const string XML_FORMBOUNDS = "FormBounds";
        private const string XML_SPLITTERDISTANCE1 = "SplitterDistance1";
        private const string XML_SPLITTERDISTANCE2 = "SplitterDistance2";
        private const string XML_GUILANGUAGE = "GUILanguage";
        private const string XML_NETWORKCONFIGURATIONDELAY = "NetworkConfigurationDelay";

        #region Attributes ----------------------

        /// <summary>
        /// Source that Read copies into filePath when the per-user file does not exist yet; it is
        /// never written.
        /// </summary>
        private string defaultFilePath = string.Empty;
        /// <summary>
        /// The per-user file that both Read and Write use.
        /// </summary>
        private string filePath = string.Empty;

        /// <summary>
        /// The initial values below are the defaults. Read keeps them for any element that is
        /// missing or unparsable, and Write serializes every one of them.
        /// </summary>
        public string ComPort = String.Empty;
        /// <summary>
        /// Defaults to the local machine's name.
        /// </summary>
        public string Hostname = System.Environment.MachineName;
        public Int32 HostPort = 25000;
        public Int32 Baudrate = 115200;
        public string CodePage = String.Empty;
        public Int32 DefaultTimeout = 10000;
        public Int32 HermesGetStatusTimeout = 60000;
        public bool ShowBaudratesComboBox = false;
        public bool Maximized = false;
        /// <summary>
        /// An empty rectangle is written as "0;0;0;0" and read back as a rectangle with all four
        /// values zero.
        /// </summary>
        public Rectangle FormBounds = Rectangle.Empty;
        public Int32 SplitterDistance1 = 0;
        public Int32 SplitterDistance2 = 0;
        public Int32 NetworkConfigurationDelay = 10;
        public string GUILanguage = "en";
        public string MenuCard = String.Empty;

        #endregion
        #region Constructors ---------------------

        /// <summary>
        /// Only computes the paths; nothing is read until Read is called.
        /// </summary>
        public ConfigData()
        {
            // Environment.CurrentDirectory is the working directory at construction time, which is
            // not necessarily the executable's folder.
            defaultFilePath = Path.Combine(Environment.CurrentDirectory, fileName);
            filePath = Path.Combine(Support.SystemCenterInMyDocuments, fileName);

        }

        #endregion

        #region private Methods ----------
        //************************************************************
        /// <summary>
        /// Creates the XML element.
        /// </summary>
        /// <param name="xDoc">The X doc.</param>
        /// <param name="xmlName">Name of the XML.</param>
        /// <param name="content">The content.</param>
        /// <returns></returns>
        //------------------------------------------------------------
        private XmlElement CreateElement(XmlDocument xDoc, string xmlName, string content)
        {
            // The new element is appended under DocumentElement, so the root must already be
            // attached to the document; otherwise DocumentElement is null and this throws.
            XmlElement newElem = xDoc.CreateElement(xmlName);
            newElem.InnerText = content;
            xDoc.DocumentElement.AppendChild(newElem);
            return newElem;
        }

        //************************************************************
        /// <summary>
        /// Gets the element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="tagName">Name of the tag.</param>
        /// <returns></returns>
        //------------------------------------------------------------
        private XmlElement GetElement(XmlElement element, string tagName)
        {
            // GetElementsByTagName searches all descendants, not only direct children, and the
            // first match in document order wins; returns null when there is no match.
            XmlElement result = null;
            XmlNodeList nodes = element.GetElementsByTagName(tagName);
            if (nodes.Count > 0)
                result = (XmlElement)nodes[0];

            return result;
        }

        //************************************************************
        /// <summary>
        /// Gets the element string.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="tagName">Name of the tag.</param>
        /// <returns></returns>
        //------------------------------------------------------------
        private string GetElementString(XmlElement element, string tagName, string defaultValue)
        {
            // Returns the first match's InnerText even when it is empty, so <CodePage/> yields ""
            // rather than the default; the default applies only when the tag is absent.
            string result = defaultValue;
            XmlNodeList nodes = element.GetElementsByTagName(tagName);
            if (nodes.Count > 0)
                result = nodes[0].InnerText;

            return result;
        }

        //************************************************************
        /// <summary>
        /// Gets the element integer32.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="tagName">Name of the tag.</param>
        /// <returns></returns>
        //------------------------------------------------------------
        private Int32 GetElementInt32(XmlElement element, string tagName, Int32 defaultValue)
        {
            // Falls back to the default when the tag is absent or the text is not a valid Int32.
            // For example, "abc" or "3000000000" (overflow) both keep defaultValue.
            Int32 result = defaultValue;
            XmlNodeList nodes = element.GetElementsByTagName(tagName);
            if (nodes.Count > 0)
            {
                Int32 temp;
                if (Int32.TryParse(nodes[0].InnerText, out temp))
                {
                    result = temp;
                }
            }
            return result;
        }

        private bool GetElementBoolean(XmlElement element, string tagName, bool defaultValue)
        {
            // bool.TryParse accepts "True"/"False" in any case, which matches the bool.ToString
            // output that Write stores; "1" or "yes" keep the default.
            bool result = defaultValue;
            XmlNodeList nodes = element.GetElementsByTagName(tagName);
            if (nodes.Count > 0)
            {
                bool temp;
                if (bool.TryParse(nodes[0].InnerText, out temp))
                {
                    result = temp;
                }
            }
            return result;
        }

        private Rectangle GetElementRectangle(XmlElement element, string tagName, Rectangle defaultValue)
        {
            Rectangle result = defaultValue;
            XmlNodeList nodes = element.GetElementsByTagName(tagName);
            if (nodes.Count > 0)
            {
                // Expects "x;y;w;h". For example, "10;20;800;600" becomes Rectangle(10, 20, 800,
                // 600), while "10;20;800" has three parts and keeps the default.
                string[] values = nodes[0].InnerText.Split(';');
                List<int> parameters = new List<int>();
                if (values.Length == 4) //x;y;w;h
                {   //4 values found
                    for (int index = 0; index < values.Length; index++) //4 values found
                    {
                        int temp;
                        // Stopping early leaves fewer than four entries in the list, so the count
                        // check below rejects the whole value; "10;a;800;600" parses only one
                        // value and keeps the default.
                        if (!int.TryParse(values[index], out temp)) //incorrect format
                        {break;}
                        parameters.Add(temp);
                    }
                }
                if (parameters.Count == 4)
                {
                    //all 4 parameters read correctly
                    result = new Rectangle(parameters[0], parameters[1], parameters[2], parameters[3]);
                }
            }
            return result;
        }

        #endregion

        #region public Methods -------------------
        /// <summary>
        /// Returns true only if the file was found, validated and read. Because validation happens
        /// before any field is assigned, a false result leaves every field at its prior value.
        /// </summary>
        public bool Read() // Read last application configuration
        {
            try
            {
                // On first run the per-user file is seeded from the default file. File.Copy throws
                // if the target directory does not exist, and the catch below turns that into
                // false.
                if (!File.Exists(filePath)) // Xml File doesn't exist yet -> loads Default File to MyDocuments directory.
                {
                    if (!File.Exists(defaultFilePath))
                    {
                        // Caught below, so the caller sees false and the fields keep their
                        // defaults.
                        throw new Exception("config file not found");                       // Error: Loading File from default directory not successful.
                    }
                    else
                    {
                        File.Copy(defaultFilePath, filePath);                               // Copy File from Default Directory to MyDocuments Directory
                    }
                }

                XmlDocument xDoc = new XmlDocument();
                // A malformed file makes Load throw an XmlException, which is handled by the same
                // catch.
                xDoc.Load(filePath);
                
                if (xDoc.DocumentElement == null)
                {
                    throw new InvalidOperationException("no root element in the configuration file");
                }
                if (xDoc.DocumentElement.Name != XML_TAG)
                {
                    throw new InvalidOperationException("unexpected tag in the configuration file");
                }

                XmlNode version = xDoc.DocumentElement.Attributes[XML_VERSION_ATTR];
                // The version attribute is required and must equal "1" exactly; a missing
                // attribute or any other value aborts the read.
                if (version == null || version.Value != "1")
                {
                    throw new InvalidOperationException("invalid version of the config file");
                }

                // Each call passes the field's current value as its default, so absent or
                // unparsable elements leave that setting unchanged.
                ComPort = GetElementString(xDoc.DocumentElement, XML_COM_PORT, ComPort);
                Hostname = GetElementString(xDoc.DocumentElement, XML_HOST_NAME, Hostname);
                HostPort = GetElementInt32(xDoc.DocumentElement, XML_HOST_PORT, HostPort);
                Baudrate = GetElementInt32(xDoc.DocumentElement, XML_BAUDRATE, Baudrate);
                CodePage = GetElementString(xDoc.DocumentElement, XML_CODEPAGE, CodePage);
                DefaultTimeout = GetElementInt32(xDoc.DocumentElement, XML_DEFAULT_TIMEOUT, DefaultTimeout);
                HermesGetStatusTimeout = GetElementInt32(xDoc.DocumentElement, XML_HERMES_GET_STATUS_TIMEOUT, HermesGetStatusTimeout);
                ShowBaudratesComboBox = GetElementBoolean(xDoc.DocumentElement, XML_SHOW_BAUDRATES_COMBOBOX, ShowBaudratesComboBox);
                GUILanguage = GetElementString(xDoc.DocumentElement, XML_GUILANGUAGE, GUILanguage);
                MenuCard = GetElementString(xDoc.DocumentElement, XML_MENUCARD, MenuCard);
                Maximized = GetElementBoolean(xDoc.DocumentElement, XML_MAXIMIZED, Maximized);
                FormBounds = GetElementRectangle(xDoc.DocumentElement, XML_FORMBOUNDS, FormBounds);
                SplitterDistance1 = GetElementInt32(xDoc.DocumentElement, XML_SPLITTERDISTANCE1, SplitterDistance1);
                SplitterDistance2 = GetElementInt32(xDoc.DocumentElement, XML_SPLITTERDISTANCE2, SplitterDistance2);
                NetworkConfigurationDelay = GetElementInt32(xDoc.DocumentElement, XML_NETWORKCONFIGURATIONDELAY, NetworkConfigurationDelay);
            }
            catch (Exception ex)
            {
                // Logs the full exception text, including the stack trace.
                ZalmetroLog.WriteLine("Error loading config file (default values will be used): " + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a fresh document containing every field, so elements that Read would ignore are
        /// never carried over. Returns false after logging if anything throws.
        /// </summary>
        public bool Write()
        {
            bool result = true;
            try // die MyDocuments-Config-File erstellen
            {
                XmlDocument xDoc = new XmlDocument();

                // The root is appended to the document before any CreateElement call, because
                // those calls attach children to DocumentElement.
                XmlElement xTop = xDoc.CreateElement(XML_TAG);

                XmlAttribute xAttrVer = xDoc.CreateAttribute(XML_VERSION_ATTR);
                xAttrVer.Value = XML_CURRENT_VERSION;
                xTop.Attributes.Append(xAttrVer);
                xDoc.AppendChild(xTop);
                CreateElement(xDoc, XML_COM_PORT, ComPort);
                CreateElement(xDoc, XML_HOST_NAME, Hostname.ToString());
                CreateElement(xDoc, XML_HOST_PORT, HostPort.ToString());
                CreateElement(xDoc, XML_BAUDRATE, Baudrate.ToString());
                CreateElement(xDoc, XML_CODEPAGE, CodePage);
                CreateElement(xDoc, XML_DEFAULT_TIMEOUT, DefaultTimeout.ToString());
                CreateElement(xDoc, XML_HERMES_GET_STATUS_TIMEOUT, HermesGetStatusTimeout.ToString());
                CreateElement(xDoc, XML_SHOW_BAUDRATES_COMBOBOX, ShowBaudratesComboBox.ToString());
                
                CreateElement(xDoc, XML_MENUCARD, MenuCard);
                CreateElement(xDoc,XML_MAXIMIZED, Maximized.ToString());
                // Writes the same semicolon-separated x;y;w;h layout that GetElementRectangle
                // parses back.
                CreateElement(xDoc,XML_FORMBOUNDS, String.Format("{0};{1};{2};{3}", FormBounds.X, FormBounds.Y, FormBounds.Width, FormBounds.Height));
                CreateElement(xDoc,XML_SPLITTERDISTANCE1, SplitterDistance1.ToString());
                CreateElement(xDoc, XML_SPLITTERDISTANCE2, SplitterDistance2.ToString());
                CreateElement(xDoc, XML_NETWORKCONFIGURATIONDELAY, NetworkConfigurationDelay.ToString());

                CreateElement(xDoc, XML_GUILANGUAGE, GUILanguage);

                // The XML declaration is inserted ahead of the root only after the root is already
                // in place, since InsertBefore needs xTop as a reference node.
                xDoc.InsertBefore(xDoc.CreateXmlDeclaration("1.0", "utf-8", string.Empty), xTop);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                // Save throws if the per-user directory is missing; the catch then reports false.
                xDoc.Save(filePath);
            }
            catch (Exception ex)
            {
                ZalmetroLog.WriteLine(ex.ToString());
                result = false;
            }
            return result;
        }

        
        #endregion
    }
}
