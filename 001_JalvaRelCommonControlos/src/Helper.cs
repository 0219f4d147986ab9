using System;
using System.Collections.Generic;
using System.Linq;

namespace JalvaRel.CommonControlos
{
	static class Helper
	{
		/// <summary>
		/// Gets System.Type of items in IEnumerable&lt; T &gt; or derived type
		/// </summary>
		/// <param name="type">IEnumerable&lt; T &gt; or derived type</param>
		/// <returns>System.Type of items in <paramref name="type"/></returns>
		public static Type GetEnumerableType(this Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			// IEnumerable<T> itself returns T directly.
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				return type.
						GetGenericArguments()[0];

			// Otherwise the first IEnumerable<T> interface is used; with several, which one comes
			// first is not defined by GetInterfaces.
			var iface = (from i in type.GetInterfaces()
						 where i.IsGenericType &&
						 i.GetGenericTypeDefinition() == typeof(IEnumerable<>)
						 select i).FirstOrDefault();

			if (iface == null)
				throw new ArgumentException("Does not represent an enumerable type.", nameof(type));

			// The found interface is IEnumerable<T>, so this call ends in the first branch.
			return iface.GetEnumerableType();
		}
	}
}
