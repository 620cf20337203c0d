// Talroto replacement, written from the app's calls to the maker's library: the cached properties under the mappers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Talroto.Mapping
{
	/// <summary>
	/// The reflection engine under <see cref="TypeMapping{T}"/> and <see cref="Mapper"/>: the public
	/// properties of a type, read once per type and cached.
	/// </summary>
	internal static class MappedProperties
	{
		static readonly ConcurrentDictionary<Type, PropertyInfo[]> ReadWriteByType = new ConcurrentDictionary<Type, PropertyInfo[]>();

		/// <summary>
		/// The public instance properties of the type that can be both read and written. For an
		/// interface these include the properties of the interfaces it extends.
		/// </summary>
		public static PropertyInfo[] ReadWrite(Type type)
		{
			return ReadWriteByType.GetOrAdd(type, t => Declared(t).Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null).ToArray());
		}

		/// <summary>
		/// The public instance properties of the type that are not indexers.
		/// </summary>
		public static IEnumerable<PropertyInfo> Declared(Type type)
		{
			var types = type.IsInterface ? new[] { type }.Concat(type.GetInterfaces()) : new[] { type };
			return types
				.SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				.Where(p => p.GetIndexParameters().Length == 0)
				.GroupBy(p => p.Name)
				.Select(g => g.First());
		}

		/// <summary>
		/// Copies the value of each property from source to target.
		/// </summary>
		public static void Copy(PropertyInfo[] properties, object source, object target)
		{
			foreach (var property in properties)
				property.SetValue(target, property.GetValue(source));
		}
	}
}
