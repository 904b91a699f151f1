using System;
using System.IO;
using System.Collections.Specialized;
using DevExpress.XtraGrid.Localization;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors;

namespace MEPIFCLocalizer
{
    /// <summary>
    /// Class used to read UI language files, as well as managing all related ressources.
    /// </summary>
    public class Localizer
    {
        /// <summary>
        /// Single instance of the localizer
        /// </summary>
        private static Localizer m_instance = null;
        /// <summary>
        /// String resource cache
        /// </summary>
        private StringDictionary m_string_cache;
        /// <summary>
        /// Public accessor to the internal singleton
        /// </summary>
        public static Localizer Instance 
        {
            get
            {
                if (m_instance == null)
                    m_instance = new Localizer();
                return m_instance;
            }
        }
        /// <summary>
        /// Constructor used to initialize the singleton
        /// </summary>
        public Localizer()
        {
            try
            {
                m_string_cache = new StringDictionary();

                FileInfo executablePath = new FileInfo(GetType().Assembly.Location);
                string[] lines = File.ReadAllLines( Path.Combine(executablePath.DirectoryName, "ui.language") );
                foreach( string line in lines )
                {
                    string l = line.Trim();
                    if (l.Length == 0 || l[0] == '#')
                        continue;

                    string[] pair = l.Split(new char[] { '=' });
                    if(pair.Length==2)
                    {
                        pair[0] = pair[0].Trim();
                        pair[1] = pair[1].Trim();

                        if (pair[0].Length == 0)
                            continue;

                        m_string_cache.Add( pair[0], pair[1].Replace("\\n", "\n") );
                    }
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Access the value of the string with the specified key
        /// </summary>
        /// <param name="ID">Lookup key</param>
        /// <returns>Value</returns>
        public string GetLocalizedString( string ID )
        {
            string key = ID.Replace(' ', '_');

            try
            {
                if (m_string_cache.ContainsKey(key))
                    return m_string_cache[key];
            }
            catch
            { }
            return key;
        }
    }

    /// <summary>
    /// The class used by UI components (DevExpress ones) to draw strings. This limitation is due to
    /// DevExpress: only one such class can exist per app instance.
    /// </summary>
    public class ThisGridLocalizer : GridLocalizer
    {
        public override string GetLocalizedString(GridStringId id)
        {
            string key = Enum.GetName(typeof(GridStringId), id);
            string lookup = "DevExpress.GridStringId." + key;
            string result = Localizer.Instance.GetLocalizedString(lookup);
            if( result == lookup )
                result = base.GetLocalizedString(id);
            return result;
        }
    }

    /// <summary>
    /// The class used by UI components (DevExpress ones) to draw strings. This limitation is due to
    /// DevExpress: only one such class can exist per app instance.
    /// </summary>
    public class ThisGlobalLocalizer : DevExpress.XtraEditors.Controls.Localizer
    {
        public override string GetLocalizedString(StringId id)
        {
            string key = Enum.GetName(typeof(StringId), id);
            string lookup = "DevExpress.StringId." + key;
            string result = Localizer.Instance.GetLocalizedString(lookup);
            if( result == lookup )
                result = base.GetLocalizedString(id);
            return result;
        }
    }
}
