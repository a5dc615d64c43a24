namespace BeldeLix.Console.Resources.Texts
{
    /// <summary>
    /// Texts read from a file, one file per language.
    /// </summary>
    /// <remarks>The derived class loads the file, releases it and finds a text in it.</remarks>
    internal abstract class FileText : IText
    {
        private string _strFilename;
        private string _strLang;

        public void SetFilename(string pstrFilename)
        {
            _strFilename = pstrFilename;
        }

        public string GetFilename()
        {
            return _strFilename;
        }

        public void SetLang(string pstrLang)
        {
            _strLang = pstrLang;
        }

        public string GetLang()
        {
            return _strLang;
        }

        /// <summary>
        /// Loads the file.
        /// </summary>
        public bool Open()
        {
            return load();
        }

        /// <summary>
        /// Text returned for an id that the file does not hold.
        /// </summary>
        public string GetNotFoundText(string pstrTextId)
        {
            return "Text not found [" + pstrTextId + "]";
        }

        public string GetText(string pstrTextId, params object[] pArgs)
        {
            string strText = FindText(pstrTextId);
            if (pArgs == null || pArgs.Length == 0)
            {
                return strText;
            }
            return string.Format(strText, pArgs);
        }

        protected abstract string FindText(string pstrTextId);

        protected abstract bool Release();

        protected abstract bool load();
    }
}
