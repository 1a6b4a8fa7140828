namespace C1.Util.Localization
{
    using System.Collections;
    using System.Globalization;

    /// <summary>
    /// Looks up the localized texts of the current UI culture.
    /// </summary>
    internal static class Localizer
    {
        /// <summary>
        /// Tables per UI culture name: descriptions, categories, titles, messages.
        /// </summary>
        private static readonly Hashtable cultures = new Hashtable();

        private static Hashtable[] Tables
        {
            get
            {
                string name = CultureInfo.CurrentUICulture.Name;
                lock (cultures)
                {
                    Hashtable[] tables = (Hashtable[])cultures[name];
                    if (tables == null)
                    {
                        tables = new Hashtable[] { new Hashtable(), new Hashtable(), new Hashtable(), new Hashtable() };
                        LocalizationStrings.RegisterJapaneseStrings(tables[0], tables[1], tables[2], tables[3], name);
                        cultures[name] = tables;
                    }
                    return tables;
                }
            }
        }

        /// <summary>
        /// Gets the text for a description key or an English message; the key itself when there
        /// is none.
        /// </summary>
        public static string GetString(string key)
        {
            if (key == null)
            {
                return null;
            }
            Hashtable[] tables = Tables;
            return (string)(tables[0][key] ?? tables[2][key] ?? tables[3][key] ?? key);
        }

        /// <summary>
        /// Gets the text for a category name; null when there is none.
        /// </summary>
        public static string GetCategory(string name)
        {
            return name == null ? null : (string)Tables[1][name];
        }
    }

    /// <summary>
    /// LocalizedDescriptionAttribute under the name the members use.
    /// </summary>
    internal sealed class C1DescriptionAttribute : LocalizedDescriptionAttribute
    {
        public C1DescriptionAttribute(string key, string description) : base(key, description)
        {
        }
    }

    /// <summary>
    /// LocalizedCategoryAttribute under the name the members use.
    /// </summary>
    internal sealed class C1CategoryAttribute : LocalizedCategoryAttribute
    {
        public C1CategoryAttribute(string name) : base(name)
        {
        }
    }
}
