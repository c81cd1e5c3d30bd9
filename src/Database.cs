using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using Welririx.Core;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// Runs the components' SQL on the application's database, with the values bound as parameters.
	/// </summary>
	internal static class Database
	{
		/// <summary>
		/// Calls read for each row; no row is NoDataFound.
		/// </summary>
		public static Result Read( string sql, Action<SqliteDataReader> read, params (string Name, object Value)[] values )
		{
			int rows = 0;
			using ( SqliteConnection connection = ServerApplication.OpenConnection() )
			using ( SqliteDataReader reader = Command( connection, sql, values ).ExecuteReader() )
			{
				for ( ; reader.Read(); rows++ )
					read( reader );
			}
			return rows == 0 ? Result.NoDataFound : Result.Success;
		}

		/// <summary>
		/// Runs an insert, update or delete; one that changes no row fails.
		/// </summary>
		public static Result Execute( string sql, params (string Name, object Value)[] values )
		{
			using ( SqliteConnection connection = ServerApplication.OpenConnection() )
			{
				if ( Command( connection, sql, values ).ExecuteNonQuery() == 0 )
					return Result.Failure( "No row was saved." );
			}
			return Result.Success;
		}

		private static SqliteCommand Command( SqliteConnection connection, string sql, (string Name, object Value)[] values )
		{
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			foreach ( (string Name, object Value) value in values )
				command.Parameters.AddWithValue( value.Name, value.Value ?? DBNull.Value );
			return command;
		}
	}

	/// <summary>
	/// Base of the component collections: enumerable, counted, and loaded by a select whose rows it keeps.
	/// </summary>
	public abstract class BusinessCollection<T> : ServerComponent, IEnumerable
	{
		private readonly List<T> m_items = new List<T>();

		public int Count
		{
			get { return m_items.Count; }
		}

		public Result Clear()
		{
			m_items.Clear();
			return Result.Success;
		}

		public IEnumerator GetEnumerator()
		{
			return m_items.GetEnumerator();
		}

		protected Result Load( string sql, Func<SqliteDataReader, T> item, params (string Name, object Value)[] values )
		{
			m_items.Clear();
			return Database.Read( sql, reader => m_items.Add( item( reader ) ), values );
		}
	}
}
