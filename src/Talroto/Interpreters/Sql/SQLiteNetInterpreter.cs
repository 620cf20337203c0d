using System;
using SQLite;

namespace Talroto.Interpreters.Sql
{
	/// <summary>
	/// An interpreter that interprets SQL and returns results via <see cref="SQLite"/>.
	/// </summary>
	public sealed class SQLiteNetInterpreter : Interpreter
	{
		/// <summary>
		/// The path to the database.
		/// </summary>
		public string DatabasePath { get; }

		/// <summary>
		/// Initialises a new instance.
		/// </summary>
		public SQLiteNetInterpreter(string databasePath)
		{
			if (databasePath == null)
				throw new ArgumentException("databasePath");

			DatabasePath = databasePath;
		}

		/// <summary>
		/// Interprets the given object as SQL and returns the first column of the result.
		/// </summary>
		public override object Interpret(object input)
		{
			// The untyped result is the first column read as a string.
			return Interpret<string>(input);
		}

		/// <summary>
		/// Interprets the given object as SQL and returns a result of the specified type using the first
		/// column of the result.
		/// </summary>
		public override T Interpret<T>(object input)
		{
			// Input must be a SQL string; any other type throws InvalidCastException.
			var sql = (string)input;

			// A new connection is opened and disposed per query; ticks storage must match how the
			// database wrote DateTime values, or dates read wrong.
			using (var connection = new SQLiteConnection(DatabasePath, storeDateTimeAsTicks: true))
				return connection.ExecuteScalar<T>(sql);
		}
	}
}
