// Stand-in for the Welririx framework: results, the server application (component creation and the
// application's database) and the signed-in user.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using Welririx.Core.Security;

namespace Welririx.Core
{
	/// <summary>
	/// Outcome of a call. NoDataFound is a success that found no rows, so it is both IsSuccess and
	/// IsNoDataFound.
	/// </summary>
	public class Result
	{
		public static readonly Result Success		= new Result( 0, "" );
		public static readonly Result NoDataFound	= new Result( 100, "No data found." );

		private Result( int code, string message )
		{
			Code	= code;
			Message	= message;
		}

		public int Code { get; }
		public string Message { get; }
		public bool IsSuccess { get { return Code == Success.Code || IsNoDataFound; } }
		public bool IsNoDataFound { get { return Code == NoDataFound.Code; } }

		public static Result Failure( string message )
		{
			return new Result( -1, message );
		}
	}

	/// <summary>
	/// Base of what ServerApplication.NewComponent creates: it hands each one its parent and user.
	/// </summary>
	public abstract class ServerComponent
	{
		public object Parent { get; internal set; }
		public User CurrentUser { get; internal set; }
	}

	public static class ServerApplication
	{
		/// <summary>
		/// The application's database, set by the host.
		/// </summary>
		public static string ConnectionString { get; set; }

		/// <summary>
		/// Creates the class of that full name from the loaded assemblies, or returns null when there is none.
		/// </summary>
		public static object NewComponent( string typeName, object parent, User user )
		{
			Type type = AppDomain.CurrentDomain.GetAssemblies().Select( a => a.GetType( typeName ) ).FirstOrDefault( t => t != null );
			if ( type == null )
				return null;

			object component = Activator.CreateInstance( type );
			ServerComponent serverComponent = component as ServerComponent;
			if ( serverComponent != null )
			{
				serverComponent.Parent		= parent;
				serverComponent.CurrentUser	= user;
			}
			return component;
		}

		public static SqliteConnection OpenConnection()
		{
			SqliteConnection connection = new SqliteConnection( ConnectionString );
			connection.Open();
			return connection;
		}
	}
}

namespace Welririx.Core.Security
{
	/// <summary>
	/// The signed-in user, with the rights the host signed them in with.
	/// </summary>
	public class User
	{
		private readonly HashSet<int> m_rights;

		public User( params int[] rights )
		{
			m_rights = new HashSet<int>( rights );
		}

		public bool HasAccess( int right )
		{
			return m_rights.Contains( right );
		}
	}
}
