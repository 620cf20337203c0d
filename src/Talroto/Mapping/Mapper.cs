// Talroto replacement, written from the app's calls to the maker's library: an object mapped onto one of another type.
using System;
using System.Linq;
using System.Reflection;

namespace Talroto.Mapping
{
	/// <summary>
	/// Maps a source object onto a target object of another type.
	/// </summary>
	public interface IMapper<TSource, TTarget>
	{
		/// <summary>
		/// Copies the mapped properties from source onto target and returns target.
		/// </summary>
		TTarget Map(TSource source, TTarget target);
	}

	/// <summary>
	/// Which properties a mapper created by <see cref="Mapper"/> copies.
	/// </summary>
	public enum MappingMode
	{
		/// <summary>
		/// Copies each readable source property that has a writable target property of the same
		/// name and a compatible type; the others are left alone.
		/// </summary>
		Copy,

		/// <summary>
		/// Every readable source property must have a writable target property of the same name
		/// and a compatible type; the mapper cannot be created otherwise.
		/// </summary>
		MapAllSourceProperties,
	}

	/// <summary>
	/// The settings of a mapper created by <see cref="Mapper"/>.
	/// </summary>
	public class MapperConfiguration
	{
		/// <summary>
		/// Which properties are copied. Copy by default.
		/// </summary>
		public MappingMode MappingMode { get; set; }
	}

	/// <summary>
	/// Creates property-by-name mappers between two types.
	/// </summary>
	public static class Mapper
	{
		/// <summary>
		/// Creates a mapper from <typeparamref name="TSource"/> to <typeparamref name="TTarget"/>
		/// that matches properties by name.
		/// </summary>
		/// <exception cref="InvalidOperationException">The mode is MapAllSourceProperties and a
		/// source property has no match on the target.</exception>
		public static IMapper<TSource, TTarget> Create<TSource, TTarget>(Action<MapperConfiguration> configure)
		{
			var configuration = new MapperConfiguration();
			configure?.Invoke(configuration);

			var targetProperties = MappedProperties.Declared(typeof(TTarget))
				.Where(p => p.GetSetMethod() != null)
				.ToDictionary(p => p.Name);

			var sources = MappedProperties.Declared(typeof(TSource)).Where(p => p.GetGetMethod() != null).ToArray();
			var pairs = sources
				.Select(s => targetProperties.TryGetValue(s.Name, out var t) && t.PropertyType.IsAssignableFrom(s.PropertyType) ? new[] { s, t } : null)
				.Where(pair => pair != null)
				.ToArray();

			if (configuration.MappingMode == MappingMode.MapAllSourceProperties && pairs.Length != sources.Length)
			{
				var missing = sources.Select(s => s.Name).Except(pairs.Select(pair => pair[0].Name));
				throw new InvalidOperationException("Cannot map " + typeof(TSource).Name + " to " + typeof(TTarget).Name + ": no matching target property for " + string.Join(", ", missing) + ".");
			}

			return new PropertyMapper<TSource, TTarget>(pairs);
		}

		sealed class PropertyMapper<TSource, TTarget> : IMapper<TSource, TTarget>
		{
			readonly PropertyInfo[][] Pairs;

			public PropertyMapper(PropertyInfo[][] pairs)
			{
				Pairs = pairs;
			}

			public TTarget Map(TSource source, TTarget target)
			{
				if (source == null)
					throw new ArgumentNullException(nameof(source));
				if (target == null)
					throw new ArgumentNullException(nameof(target));

				foreach (var pair in Pairs)
					pair[1].SetValue(target, pair[0].GetValue(source));
				return target;
			}
		}
	}
}
