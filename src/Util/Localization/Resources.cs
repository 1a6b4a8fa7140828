/*
 * Provides design-time attributes whose description and category text are looked up through
 * Localizer lazily, on first read, rather than in the constructor. Each attribute resolves its
 * text once and then reuses the stored result. When no translation comes back, it falls back to
 * the text it was built with.
 */
namespace C1.Util.Localization
{
    using System;

    /// <summary>
    /// Represents a localizable description.
    /// </summary>
    [AttributeUsage(AttributeTargets.All & ~AttributeTargets.GenericParameter)]
    internal class LocalizedDescriptionAttribute : System.ComponentModel.DescriptionAttribute
    {
        private string pendingKey;

        public LocalizedDescriptionAttribute(string key)
        {
            pendingKey = key;
            DescriptionValue = key;
        }

        public LocalizedDescriptionAttribute(string key, string description)
        {
            pendingKey = key;
            DescriptionValue = description;
        }

        /// <summary>
        /// Gets the localized description.
        /// </summary>
        public override string Description
        {
            get
            {
                // Clearing pendingKey after the first lookup makes later reads skip Localizer. For
                // example, key "C1ExpressConnection.Fill" with no translation keeps the key itself
                // as the description.
                if (pendingKey != null)
                {
                    // GetString hands the key back when it has no translation.
                    string value = Localizer.GetString(pendingKey);
                    if (value != null && value != pendingKey)
                    {
                        DescriptionValue = value;
                    }
                    pendingKey = null;
                }
                return base.Description;
            }
        }
    }

    /// <summary>
    /// Represents a localizable category.
    /// </summary>
    [AttributeUsage(AttributeTargets.All & ~AttributeTargets.GenericParameter)]
    internal class LocalizedCategoryAttribute : System.ComponentModel.CategoryAttribute
    {
        private string category;

        public LocalizedCategoryAttribute(string name) : base(name)
        {
        }

        protected override string GetLocalizedString(string value)
        {
            // The resolved text is cached in category, and a null result from GetCategory falls
            // back to the untranslated name, so the lookup runs once per instance.
            if (category != null)
            {
                return category;
            }
            category = Localizer.GetCategory(value);
            if (category == null)
            {
                category = value;
            }
            return category;
        }
    }
}
