/*
 * Keeps one value per pair of keys for each set of type arguments. The first Open for a pair runs
 * the factory under a lock, and later calls reuse the stored result.
 */
using System;
using System.Collections.Generic;

namespace Domino
{
	/// <summary>Кэш значений по паре ключей: значение открывается один раз</summary>
	public static class Cache<T, K1, K2>
	{
		private static Dictionary<Tuple<K1, K2>, T> values = new Dictionary<Tuple<K1, K2>, T>();

		public static T Open(K1 key1, K2 key2, Func<T> open)
		{
			var key = Tuple.Create(key1, key2);
			T value;
			lock (values)
			{
				if (!values.TryGetValue(key, out value))
				{
					// If open throws, nothing is stored, so the next call for that pair runs the
					// factory again.
					value = open();
					values[key] = value;
				}
			}
			return value;
		}
	}
}
