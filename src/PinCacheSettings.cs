/*
 * Reads PIN-cache settings from the registry in a private constructor that only Load calls, then
 * exposes them through read-only properties. The machine key is consulted first, and the user key
 * only when the machine lifetime value is missing. The lifetime value decides Active and Enabled,
 * the extra-lifetime value picks the upper cap, and the minimum-lifetime value, clamped between
 * MinimumLifeTime and that cap, becomes LifeTime.
 */
using Constants;
using System;
using System.Linq;
using LTDClient.Core.ClassExtensions;

namespace LTDClient.Core
{
    /// <summary>
    /// Класс, инкапсулирующий настройки PIN-cache'a в режиме CSP + eToken.
    /// </summary>
    public class PinCacheSettings
    {
        #region Private fields

        private bool _active;
        private bool _enabled;
        private bool _fromHKLM;
        private int _lifetime;
        private int _maxLifetime;
        private bool _extraLifetime;

        #endregion

        private PinCacheSettings()
        {
            // значения по умолчанию - от GUI-клиента
            int min = 5;

            // значения из HKLM дефолтные
            int value = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.ETOKEN, Registry.Values.ETOKEN.PINCACHE_LIFETIME, -1, false);
            // -1 is the default passed to the read, so it marks a missing machine value; only then
            // is the user key tried, and FromHKLM is set only when the machine value exists.
            if (value != -1)
            {
                FromHKLM = true;

                // если есть значение из HKLM - берем его
                min = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.ETOKEN, Registry.Values.ETOKEN.PINCACHE_MINIMUM_LIFETIME, 5, false);

                int extraValue = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.ETOKEN, Registry.Values.ETOKEN.PINCACHE_EXTRA_LIFETIME, -1, false);
                // The extra-lifetime flag turns on only for a stored value above zero; a missing
                // value reads as -1 and leaves it off.
                UsingExtraLifeTime = extraValue > 0;
            }
            else
            {
                // если нет значений из HKLM
                value = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.ETOKEN, Registry.Values.ETOKEN.PINCACHE_LIFETIME, -1, false);
                if (value != -1)
                {
                    // если есть значения из HKCU - берем их
                    min = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.ETOKEN, Registry.Values.ETOKEN.PINCACHE_MINIMUM_LIFETIME, 5, false);

                    int extraValue = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.ETOKEN, Registry.Values.ETOKEN.PINCACHE_EXTRA_LIFETIME, -1, false);
                    UsingExtraLifeTime = extraValue > 0;
                }
            }

            // A lifetime of 0 makes the cache Active but not Enabled; -1, meaning neither key had
            // a value, makes both false.
            Active = value >= 0;

            Enabled = value > 0;

            // The cap is 1440 with the extra lifetime and 60 without.
            MaximumLifeTime = UsingExtraLifeTime ? 24 * 60 : 60;

            // LifeTime comes from the minimum value, clamped: with min 90 and no extra lifetime,
            // Math.Min(90, 60) = 60; with min 2, Math.Max(5, 2) = 5.
            LifeTime = Math.Max(MinimumLifeTime, Math.Min(min, MaximumLifeTime));
        }

        public bool Active
        {
            get
            {
                return _active;
            }

            private set
            {
                _active = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }

            private set
            {
                _enabled = value;
            }
        }

        public bool FromHKLM
        {
            get
            {
                return _fromHKLM;
            }

            private set
            {
                _fromHKLM = value;
            }
        }

        public int LifeTime
        {
            get
            {
                return _lifetime;
            }

            private set
            {
                _lifetime = value;
            }
        }

        public int MinimumLifeTime
        {
            get
            {
                return 5;
            }
        }

        public int MaximumLifeTime
        {
            get
            {
                return _maxLifetime;
            }

            private set
            {
                _maxLifetime = value;
            }
        }

        public bool UsingExtraLifeTime
        {
            get
            {
                return _extraLifetime;
            }

            private set
            {
                _extraLifetime = value;
            }
        }

        /// <summary>
        /// Each call builds a fresh instance, so the registry is read again every time.
        /// </summary>
        public static PinCacheSettings Load()
        {
            return new PinCacheSettings();
        }
    }
}
