// Stand-in for the Welririx framework: the tree and grid controls, the commands a page sends them, the
// event delegate and the value converter.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// What a tree posts: the node that was expanded, selected or right-clicked.
	/// </summary>
	public record TreeSelectionState( string ActionNodeId );

	/// <summary>
	/// A context menu item: its text, and the applet handler it raises.
	/// </summary>
	public record MenuCommand( string Text, string Handler );

	public record TreeNodeWeb( string Id, string Text )
	{
		public string IconUrl { get; set; }
		public List<MenuCommand> ContextMenu { get; } = new List<MenuCommand>();
	}

	public record CmdResetNode( string TreeId, string NodeId );
	public record CmdAddTreeNode( string TreeId, string ParentId, TreeNodeWeb Node, bool Expandable );
	public record CmdNoMoreTreeNodes( string TreeId, string NodeId );
	public record CmdSwapView( string Container, string Url );
}

namespace Welririx.UI.Web.Events
{
	/// <summary>
	/// A handler that a child applet's close (or a modal's) calls with its values.
	/// </summary>
	public delegate Result EventDelegate( params object[] args );
}

namespace Welririx.UI.Web.CollectionDisplays
{
	/// <summary>
	/// What a grid posts: its added and updated rows, deleted keys and the picked row's key.
	/// </summary>
	public class GridState
	{
		public List<GridRow> AddedRows { get; } = new List<GridRow>();
		public List<GridRow> UpdatedRows { get; } = new List<GridRow>();
		public List<string> DeletedKeys { get; } = new List<string>();
		public object SelectedKey { get; set; }

		/// <summary>
		/// Asks the grid to read its rows again. The host reads every shown grid's rows after each event,
		/// so there is nothing to mark.
		/// </summary>
		public void Refresh( bool rebind )
		{
		}

		public record GridColumn( string Id, string DisplayName );
		public record GridCell( GridColumn Column, object Value );

		public class GridRow
		{
			public GridCellCollection Cells { get; } = new GridCellCollection();
		}

		/// <summary>
		/// A row's cells, in column order, found by column id.
		/// </summary>
		public class GridCellCollection : KeyedCollection<string, GridCell>
		{
			protected override string GetKeyForItem( GridCell cell )
			{
				return cell.Column.Id;
			}
		}
	}
}

namespace Welririx.Common.Utilities
{
	public static class Converter
	{
		/// <summary>
		/// The value as a whole number, or 0 when it is none.
		/// </summary>
		public static int CastToInt( object value )
		{
			int result;
			return int.TryParse( CastToString( value ), NumberStyles.Integer, CultureInfo.InvariantCulture, out result ) ? result : 0;
		}

		public static string CastToString( object value )
		{
			return System.Convert.ToString( value, CultureInfo.InvariantCulture ) ?? "";
		}
	}
}
