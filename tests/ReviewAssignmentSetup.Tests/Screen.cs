using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Welririx.Core;
using Welririx.Core.Security;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

// The screens share the application's one database setting.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Welririx.CDR.CodeEnforcement.Tests
{
	/// <summary>
	/// The screen as the host starts and drives it, for a user with the given rights, on a new database
	/// made from Schema.sql with a small tree of case types, groups and assignments.
	/// </summary>
	public sealed class Screen : IDisposable
	{
		private const string m_DATA = @"
			INSERT INTO CaseTypeCategory VALUES (1, 'All', NULL), (2, 'Housing', 1), (3, 'Vacant', 2);
			INSERT INTO CaseType VALUES (7, 'HSG', 'Housing', 2), (8, 'ZON', 'Zoning', 1), (9, 'SGN', 'Signs', 1);
			INSERT INTO ReviewType VALUES (12, 'INS', 'Inspection', 7), (13, 'ROOF', 'Roof', 7), (14, 'USE', 'Land use', 8);
			INSERT INTO CaseReviewAssignmentGroup VALUES (1, 'North', NULL, NULL), (2, 'South', '2000-01-01', '2999-01-01'),
				(3, 'Old', NULL, '2001-01-01'), (4, 'Later', '2999-01-01', NULL);
			INSERT INTO CaseReviewAssignment VALUES (1, 7, 12, 1, 'E1', 'A1'), (2, 7, 12, 1, 'E2', 'A2'), (3, 7, 12, 2, 'E3', 'A3'), (4, 7, 13, 1, 'E4', 'A1');";

		private readonly string m_file = Path.GetTempFileName();

		public Screen( params int[] rights )
		{
			ServerApplication.ConnectionString = "Data Source=" + m_file + ";Pooling=False";
			using ( SqliteConnection connection = ServerApplication.OpenConnection() )
			{
				SqliteCommand command = connection.CreateCommand();
				command.CommandText = File.ReadAllText( Path.Combine( AppContext.BaseDirectory, "Schema.sql" ) ) + m_DATA;
				command.ExecuteNonQuery();
			}
			Applet = VisualApplet.Start( typeof( ReviewAssignmentSetupApplet ).FullName, new User( rights ) );
		}

		public VisualApplet Applet { get; }
		public Page Page { get { return Applet.VContext.Page; } }

		public Result Expand( string node )
		{
			return Applet.RaiseControlEvent( "trCaseTypeTree", "onexpand", new TreeSelectionState( node ) );
		}

		public Result Select( string node )
		{
			return Applet.RaiseControlEvent( "trCaseTypeTree", "onselect", new TreeSelectionState( node ) );
		}

		/// <summary>
		/// Runs the menu item that the node was added with, as the tree does.
		/// </summary>
		public Result Menu( string node )
		{
			CmdAddTreeNode add = Page.Commands.OfType<CmdAddTreeNode>().Last( c => c.Node.Id == node );
			return Applet.Raise( add.Node.ContextMenu[0].Handler, "trCaseTypeTree", new TreeSelectionState( node ) );
		}

		public Result Click( string control )
		{
			return Applet.ActiveApplet.RaiseControlEvent( control, "onclick", null );
		}

		public Result Post( string key, params string[] values )
		{
			return Applet.PostGridRow( "uccTypes_gdAssignmentList", key, values );
		}

		/// <summary>
		/// Picks the review type in the Get Assignments screen, and presses OK.
		/// </summary>
		public Result GetFrom( int reviewType )
		{
			Applet.ActiveApplet.PickGridRow( "gdReviewTypes", reviewType.ToString() );
			return Click( "btnOK" );
		}

		/// <summary>
		/// The tree's added nodes as "parent>node", with their menu handlers in brackets and "." for a leaf mark.
		/// </summary>
		public string Tree()
		{
			StringBuilder tree = new StringBuilder();
			foreach ( object command in Page.Commands )
			{
				CmdAddTreeNode add = command as CmdAddTreeNode;
				if ( add != null )
					tree.Append( " " + add.ParentId + ">" + add.Node.Id + string.Concat( add.Node.ContextMenu.Select( m => "[" + m.Handler + "]" ) ) );
				if ( command is CmdNoMoreTreeNodes )
					tree.Append( "." );
			}
			return tree.ToString().Trim();
		}

		public string Rows()
		{
			return string.Join( " ", Applet.GridRows( Applet.ShownControls().Single( c => c.Value.Name == "grid" ).Value ).Select( r => string.Join( ":", r ) ) );
		}

		/// <summary>
		/// The stored assignments of a case type and review type, as "group:reviewer:area".
		/// </summary>
		public string Assignments( int caseType, int reviewType )
		{
			StringBuilder rows = new StringBuilder();
			using ( SqliteConnection connection = ServerApplication.OpenConnection() )
			{
				SqliteCommand command = connection.CreateCommand();
				command.CommandText = "SELECT g.AssignmentGroup || ':' || a.Reviewer || ':' || a.AssignmentArea FROM CaseReviewAssignment a JOIN CaseReviewAssignmentGroup g"
					+ " ON g.AssignmentGroupKey = a.AssignmentGroupKey WHERE a.CaseType = $caseType AND a.ReviewType = $reviewType ORDER BY 1";
				command.Parameters.AddWithValue( "$caseType", caseType );
				command.Parameters.AddWithValue( "$reviewType", reviewType );
				using ( SqliteDataReader reader = command.ExecuteReader() )
				{
					while ( reader.Read() )
						rows.Append( " " + reader.GetString( 0 ) );
				}
			}
			return rows.ToString().Trim();
		}

		public void Dispose()
		{
			File.Delete( m_file );
		}
	}
}
