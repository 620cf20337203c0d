/*
 * Pairs a display name with the work that one refresh step performs.
 */
using System;

namespace AldeTro.Data.Refresh
{
	public class DataRefreshOperation
	{
		public string Name { get; }
		public Action Action { get; }

		public DataRefreshOperation(string name, Action action)
		{
			Name = name;
			Action = action;
		}
	}
}
