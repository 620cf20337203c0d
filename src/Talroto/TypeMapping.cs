// Talroto replacement, written from the app's calls to the maker's library: shallow copies, property by property.
using System;
using Talroto.Mapping;

namespace Talroto
{
	/// <summary>
	/// Shallow copies of objects, property by property.
	/// </summary>
	public static class TypeMapping
	{
		/// <summary>
		/// Creates a new object of the source's type and copies every public read/write property
		/// onto it. A null source gives null.
		/// </summary>
		public static T Clone<T>(this T source) where T : class
		{
			if (source == null)
				return null;

			var type = source.GetType();
			var clone = Activator.CreateInstance(type);
			MappedProperties.Copy(MappedProperties.ReadWrite(type), source, clone);
			return (T)clone;
		}

		/// <summary>
		/// Copies every public read/write property of <typeparamref name="T"/> from source onto target
		/// and returns target. A null source leaves target untouched and gives the default of T.
		/// </summary>
		public static T Map<T>(T source, T target)
		{
			return TypeMapping<T>.Default.Map(source, target);
		}
	}

	/// <summary>
	/// Copies and compares the public read/write properties declared on <typeparamref name="T"/>. T
	/// may be an interface, which maps between any two classes that implement it.
	/// </summary>
	public class TypeMapping<T>
	{
		readonly System.Reflection.PropertyInfo[] Properties = MappedProperties.ReadWrite(typeof(T));

		/// <summary>
		/// The shared mapping for <typeparamref name="T"/>.
		/// </summary>
		public static TypeMapping<T> Default { get; } = new TypeMapping<T>();

		/// <summary>
		/// Copies the mapped properties from source onto target and returns target. A null source
		/// leaves target untouched and gives the default of TTarget.
		/// </summary>
		public TTarget Map<TTarget>(T source, TTarget target) where TTarget : T
		{
			if (source == null)
				return default(TTarget);
			if (target == null)
				throw new ArgumentNullException(nameof(target));

			MappedProperties.Copy(Properties, source, target);
			return target;
		}

		/// <summary>
		/// Creates a new <typeparamref name="T"/> (or, where T is abstract, an object of the source's
		/// type) and copies the mapped properties onto it.
		/// </summary>
		public T Clone(T source)
		{
			if (source == null)
				return default(T);

			var type = typeof(T).IsAbstract || typeof(T).IsInterface ? source.GetType() : typeof(T);
			return Map(source, (T)Activator.CreateInstance(type));
		}

		/// <summary>
		/// Creates a new <typeparamref name="TOut"/> and copies the mapped properties onto it.
		/// </summary>
		public TOut Clone<TOut>(T source) where TOut : T, new()
		{
			return Map(source, new TOut());
		}

		/// <summary>
		/// True when every mapped property of x equals that of y.
		/// </summary>
		internal bool PropertiesEqual(T x, T y)
		{
			foreach (var property in Properties)
			{
				if (!Equals(property.GetValue(x), property.GetValue(y)))
					return false;
			}
			return true;
		}

		/// <summary>
		/// A hash over the mapped property values.
		/// </summary>
		internal int PropertiesHashCode(T obj)
		{
			var hash = new HashCode();
			foreach (var property in Properties)
				hash.Add(property.GetValue(obj));
			return hash.ToHashCode();
		}
	}
}
