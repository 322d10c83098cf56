using System;
using System.Collections.Generic;
using System.Xml;

namespace LTDClient.Core.CustomUrlScheme.WebAPI
{
    /// <summary>
    /// A visual signing task: a sign task whose signature is also drawn.
    /// </summary>
    public class WebAPIVisualData : WebAPISignData
    {
        public enum eImageType
        {
            None,
            Local,
            URL
        }

        public WebAPIVisualData(XmlElement task, bool isPartOfBatch, WebAPIBatchData parent)
                : base(task, isPartOfBatch, parent)
        {
        }

        /// <summary>
        /// Maps an image element's type attribute (none, local, url; case ignored); throws for any
        /// other value.
        /// </summary>
        public static eImageType ParseImageType(string type, string source)
        {
            if (!Enum.TryParse(type, true, out eImageType result) || !Enum.IsDefined(typeof(eImageType), result))
            {
                throw new ArgumentException("Unknown image type '" + type + "' of image " + Util.StringValueOrNullStr(source), nameof(type));
            }
            return result;
        }
    }

    /// <summary>
    /// The text of a visual signature.
    /// </summary>
    public class WebAPIVisualTextData
    {
        public WebAPIVisualTextData(XmlElement element)
        {
            Text = element.InnerText;
        }

        public string Text { get; private set; }
    }

    /// <summary>
    /// The placement of a visual signature: the element's attributes by name.
    /// </summary>
    public class WebAPIVisualParams
    {
        public WebAPIVisualParams(XmlElement element)
        {
            foreach (XmlAttribute attribute in element.Attributes)
            {
                Values[attribute.Name] = attribute.Value;
            }
        }

        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
    }

    public class WebAPICFSOFirstSignatureAttributes
    {
    }
}
