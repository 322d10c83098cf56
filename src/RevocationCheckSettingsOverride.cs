using System.Xml;

namespace LTDClient.Core
{
    /// <summary>
    /// Класс, инкапсулирующий настройки проверки отзыва сертификата (в виде переопределения стандартных),
    /// приходящие на подпись вместе с xml-документом.
    /// </summary>
    public class RevocationCheckSettingsOverride
    {
        #region Private fields

        /// <summary>
        /// Both flags default to true, so missing or unparsable attributes keep checking and
        /// warnings enabled.
        /// </summary>
        private bool _allow = true;
        private bool _allowFailureWarning = true;

        #endregion

        #region Initialization

        public RevocationCheckSettingsOverride(bool allow, bool allowFailureWarning) 
        {
            Allow = allow;
            AllowFailureWarning = allowFailureWarning;
        }

        public RevocationCheckSettingsOverride(XmlElement el)
        {
            bool result;

            // парсим параметр проверки отзыва
            if (bool.TryParse(el.GetAttribute("allow"), out result))
            {
                Allow = result;
            }

            // имеет смысл парсить параметр отображения диалога только когда проверка отзыва разрешена
            if (Allow)
            {
                // парсим параметр отображения уведомления о сбоям во время проверки отзыва сертификата
                if (bool.TryParse(el.GetAttribute("allowFailureWarning"), out result))
                {
                    AllowFailureWarning = result;
                }
            }
        }

        #endregion
        
        #region Properties

        /// <summary>
        /// Разрешено ли проводить сертификат на предмет проверки отзыва.
        /// </summary>
        public bool Allow
        {
            get
            {
                return _allow;
            }

            private set
            {
                _allow = value;
            }
        }

        /// <summary>
        /// Разрешено ли отображать пользователю диалог при сбое во время проверки отзыва сертификата.
        /// </summary>
        public bool AllowFailureWarning
        {
            get
            {
                return _allowFailureWarning;
            }

            private set
            {
                _allowFailureWarning = value;
            }
        }
        #endregion
    }
}
