using System;
using System.IO;
using System.Xml;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Resources.Texts
{
    /// <summary>
    /// Used to parse a XML file for translated texts.
    /// </summary>
    /// <remarks>
    /// <para>See FileText for details.</para>
    /// <para>The XMLFileText used XML XPATH to parse the xml document to find the text id, to allow the XML to contain some comments.</para>
    /// </remarks>
    internal class XMLFileText : FileText
    {
        /// <summary>
        /// The id is placed inside single quotes; only txt elements under txts under the NewDataSet
        /// root match.
        /// </summary>
        private static readonly string XMLENTRYFORMAT = "/NewDataSet/txts/txt[@id='{0}']";
        private XmlDocument _xmlDoc;

        /// <summary>
        /// Constructor for the XML file text object.
        /// </summary>
        /// <param name="pstrFileName">Name for the XML file. </param>
        public XMLFileText(string pstrFileName)
        {
            // Initialisation des variables globales
            var fi = new FileInfo(pstrFileName);
            SetFilename(fi.FullName);
            // The file name must contain a dot; the part before the first one becomes the
            // language, so "fra.xml" gives "fra".
            SetLang(fi.Name.Substring(0, fi.Name.IndexOf(".")));
            Open();
        }

        #region Base Class Overrides

        /// <summary>
        /// Finds text per text id from base module list.
        /// </summary>
        /// <param name="pstrTextId">Text Identifier.</param>
        /// <returns>Text id corresponding text, or NOT FOUND message if not found.</returns>
        protected override string FindText(string pstrTextId)
        {
            // Test du contenu du ParameterString
            if (pstrTextId == null)
            {
                throw (new ArgumentNullException());
            }

            // Stays null when no entry matches, which leads to the not-found text below.
            string strMsg = null;

            // Read the text id entry from the file
            string strXpath = string.Format(XMLENTRYFORMAT, pstrTextId);

            try
            {
                // After Release the document is null, so this throws and the catch falls back to
                // the not-found text.
                XmlNode node = _xmlDoc.SelectSingleNode(strXpath);
                if (node != null)
                {
                    strMsg = node.InnerText;
                    // Tests de la message pour la mettre dans le bon format C#
                    int intText = strMsg.Split('{').Length - 1;
                    int intTextd = strMsg.Split('}').Length - 1;

                    if (intText != intTextd)
                    {
                        Config.GLOBALTRACE.Error("Invalid text '" + strMsg + "' with @id='" + pstrTextId + "' in XML Text source @filename='" +
                                                 GetFilename() + "'");
                        strMsg = GetNotFoundText(pstrTextId);
                    }
                }
            }
            catch (Exception exc)
            {
                // Read errors are logged here and never propagate to the caller.
                Config.GLOBALTRACE.Error("Error reading message @id='" + pstrTextId + "' in XML Text source @filename='" + GetFilename() + "'");
                Config.GLOBALTRACE.Error(exc);
            }
            if (strMsg == null)
            {
                strMsg = GetNotFoundText(pstrTextId);
            }
            return (strMsg);
        }

        /// <summary>
        /// Releases the loaded XML text.
        /// </summary>
        /// <returns>true if release success, false otherwise.</returns>
        protected override bool Release()
        {
            Config.GLOBALTRACE.Debug("Releasing XML Text source @filename='" + GetFilename() + "'");
            _xmlDoc = null;
            return (true);
        }

        /// <summary>
        /// Loads the XML texts.
        /// </summary>
        /// <returns>true if loaded, else false.</returns>
        protected override bool load()
        {
            Config.GLOBALTRACE.Debug("Loading XML Text source @filename='" + GetFilename() + "'");
            _xmlDoc = new XmlDocument();
            // Throws if the file is missing or not well-formed XML; true is returned only after a
            // successful load.
            _xmlDoc.Load(GetFilename());
            return (true);
        }

        #endregion Base Class Overrides
    }
}
