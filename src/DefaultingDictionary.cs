using System;
using System.Collections.Generic;

namespace LTDClient.Core
{
    /// <summary>
    /// Подкласс <see cref="Dictionary{K, V}"/>, возвращающий null в случае отсутствия ключа key.
    /// </summary>
    /// <typeparam name="K">Тип ключей.</typeparam>
    /// <typeparam name="V">Тип значений.</typeparam>
    public class DefaultingDictionary<K, V> : Dictionary<K, V>
    {
        public DefaultingDictionary() { }

        /// <summary>
        /// Возвращает значение типа <see cref="V"/> по ключу типа <see cref="K"/>, null, если такого ключа нет.
        /// </summary>
        /// <param name="key">Ключ.</param>
        /// <returns>Хранимое значение</returns>
        public new V this[K key]
        {
            get
            {
                try
                {
                    // Any exception, including ArgumentNullException for a null key, yields
                    // default(V): null for reference types, but 0 or false for value types.
                    return base[key];
                }
                catch (Exception) 
                {
                    // в случае отсутствия ключа кидает исключение
                    return default(V);
                }
            }

            set
            {
                // Assigning through the indexer adds or overwrites the value and never throws for
                // a missing key.
                base[key] = value;
            }
        }
    }
}
