using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Framework.Common {
    /// <summary>
    /// Общие методы расширения для последовательностей, словарей и значений.
    /// </summary>
    internal static class CommonExtensions {
        #region Public Static Methods

        /// <summary>
        /// Возвращает последовательность <paramref name="source"/>, продолженную элементом <paramref name="item"/>.
        /// </summary>
        /// <typeparam name="T">Тип элементов.</typeparam>
        /// <param name="source">Исходная последовательность.</param>
        /// <param name="item">Элемент, добавляемый в конец.</param>
        /// <returns>Элементы <paramref name="source"/>, а за ними <paramref name="item"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="source"/> равен null.</exception>
        public static IEnumerable<T> ContinueWith<T>(this IEnumerable<T> source, T item) {
            if (source == null)
                throw new ArgumentNullException("source");
            return source.Concat(new[] {item});
        }

        /// <summary>
        /// Проверяет, равно ли значение одному из указанных.
        /// </summary>
        /// <typeparam name="T">Тип значения.</typeparam>
        /// <param name="value">Проверяемое значение.</param>
        /// <param name="values">Допустимые значения.</param>
        /// <returns>True, если <paramref name="value"/> есть среди <paramref name="values"/>, иначе false.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="values"/> равен null.</exception>
        public static bool In<T>(this T value, params T[] values) {
            if (values == null)
                throw new ArgumentNullException("values");
            return values.Contains(value);
        }

        /// <summary>
        /// Возвращает значение по ключу или значение по умолчанию, если ключа нет в словаре.
        /// </summary>
        /// <typeparam name="TKey">Тип ключа.</typeparam>
        /// <typeparam name="TValue">Тип значения.</typeparam>
        /// <param name="dictionary">Словарь.</param>
        /// <param name="key">Ключ.</param>
        /// <returns>Значение для <paramref name="key"/> или default(<typeparamref name="TValue"/>).</returns>
        /// <exception cref="ArgumentNullException"><paramref name="dictionary"/> равен null.</exception>
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        #endregion
    }
}
