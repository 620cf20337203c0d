using System;
using System.Collections.Concurrent;
using System.Linq;

namespace AldeTro.UI.ListTemplate.Internal
{
	/// <summary>
	/// Gives each cell class a fixed index in order of first registration. Indices start at 0 and
	/// are never removed, so they are unique for the life of the process.
	/// </summary>
	internal static class ViewTypeRegistry
	{
		private static readonly ConcurrentDictionary<Type, int> ViewTypes = new ConcurrentDictionary<Type, int>();

		/// <summary>
		/// Every cell class of the app is registered up front, because a list reads the view type
		/// count once, when its adapter is set; a class first created later would get an index
		/// beyond it.
		/// </summary>
		static ViewTypeRegistry ()
		{
			foreach (var type in typeof(Cell).Assembly.GetTypes ().Where (t => typeof(Cell).IsAssignableFrom (t) && !t.IsAbstract))
				Register (type);
		}

		public static int Count {
			get { return ViewTypes.Count; }
		}

		public static void Register (Type type)
		{
			// Checking ContainsKey before taking the lock skips locking for types already known.
			// Inside the lock the Count read and the add cannot race, so no two types get the same
			// index.
			if (!ViewTypes.ContainsKey(type))
			{
				lock (ViewTypes)
				{
					ViewTypes.TryAdd(type, ViewTypes.Count);
				}
			}
		}

		public static int Get (Type type)
		{
			// Throws KeyNotFoundException for a type that was never created.
			return ViewTypes[type];
		}
	}
}
