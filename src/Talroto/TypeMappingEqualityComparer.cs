// Talroto replacement, written from the app's calls to the maker's library: equality over the mapped properties.
using System.Collections.Generic;

namespace Talroto
{
	/// <summary>
	/// Value equality over the properties that <see cref="TypeMapping{T}"/> maps.
	/// </summary>
	public class TypeMappingEqualityComparer<T> : IEqualityComparer<T>
	{
		/// <summary>
		/// The mapping whose properties are compared.
		/// </summary>
		public TypeMapping<T> TypeMapping { get; } = TypeMapping<T>.Default;

		/// <summary>
		/// True when both are null, or every mapped property is equal.
		/// </summary>
		public bool Equals(T x, T y)
		{
			if (ReferenceEquals(x, y))
				return true;
			if (x == null || y == null)
				return false;

			return TypeMapping.PropertiesEqual(x, y);
		}

		/// <summary>
		/// A hash over the mapped property values.
		/// </summary>
		public int GetHashCode(T obj)
		{
			return obj == null ? 0 : TypeMapping.PropertiesHashCode(obj);
		}
	}
}
