using System;
using System.Windows.Forms;
using System.Xml;

namespace LTDClient.Core.ClassExtensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Works on a null value: two nulls are equal, and null against any text is unequal.
        /// </summary>
        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// value must not be null, since StartsWith is called on it as an instance method.
        /// </summary>
        public static bool HasHttpScheme(this string value)
        {
            return value.StartsWith("http://", StringComparison.OrdinalIgnoreCase);
        }

        public static bool HasHttpsScheme(this string value)
        {
            return value.StartsWith(Common.HTTPS_SCHEME, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class XmlElementExtension
    {
        /// <summary>
        /// The first child element with the given name, or null.
        /// </summary>
        public static XmlElement GetFirstChildWithName(this XmlElement element, string name)
        {
            // Searches only direct children, in document order. Name is the qualified name, so
            // "a:x" does not match "x".
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement childElement && childElement.Name == name)
                {
                    return childElement;
                }
            }
            return null;
        }
    }

    public static class CheckBoxExtension
    {
        /// <summary>
        /// The configuration the check box stands for: whether it is checked.
        /// </summary>
        public static bool GetConf(this CheckBox checkBox)
        {
            return checkBox.Checked;
        }
    }
}
