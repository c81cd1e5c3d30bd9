// The start: does the web host's part for the review assignment setup screen on a console. It points
// the application at a SQLite file, applies Schema.sql, signs a user in with the given rights, starts
// the screen, and reads one browser event a line; after each it prints what the page got.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;
using Welririx.CDR.CodeEnforcement;
using Welririx.Core;
using Welririx.Core.Security;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

// Printed at start, and again whenever a command lacks a word, is unknown, or names no shown
// control or known menu node.
const string usage = "commands: expand NODE | select NODE | menu NODE | click CONTROL | add REVIEWER AREA | update KEY REVIEWER AREA | delete KEY | popup | pick KEY | quit";
if ( args.Length == 0 )
{
	Console.WriteLine( "usage: ReviewAssignmentSetup <database file> [--rights 29382,29383]" );
	return 1;
}

// Without --rights the user gets no rights; otherwise the next argument is split on commas, so
// "--rights 1,2" gives rights 1 and 2.
int rightsAt = Array.IndexOf( args, "--rights" );
int[] rights = rightsAt < 0 ? new int[ 0 ] : args[ rightsAt + 1 ].Split( ',' ).Select( int.Parse ).ToArray();
// The schema must run before Start, because showing the view runs InitialLoad, which can already
// read the database.
ServerApplication.ConnectionString = "Data Source=" + args[ 0 ];
using ( SqliteConnection connection = ServerApplication.OpenConnection() )
{
	SqliteCommand schema = connection.CreateCommand();
	schema.CommandText = File.ReadAllText( Path.Combine( AppContext.BaseDirectory, "Schema.sql" ) );
	schema.ExecuteNonQuery();
}

VisualApplet root = VisualApplet.Start( typeof( ReviewAssignmentSetupApplet ).FullName, new User( rights ) );
// Maps each node id to the context menu command that Print last saw for it; the menu command looks
// its handler up here.
Dictionary<string, MenuCommand> menus = new Dictionary<string, MenuCommand>();
// The page printed last; a different page object means a new page or modal, whose controls get
// listed once.
Page shown = null;
Print();
Console.WriteLine( usage );

string line;
// The run ends when the root applet's page closes, since CloseView sets it to null, or when input
// runs out.
while ( root.VContext.Page != null && ( line = Console.ReadLine() ) != null )
{
	string[] word = line.Split( ' ', StringSplitOptions.RemoveEmptyEntries );
	if ( word.Length == 0 )
		continue;
	Console.WriteLine( "> " + line );
	// Events go to the innermost open child applet, the screen the user is on.
	VisualApplet applet = root.ActiveApplet;
	try
	{
		Result result = Run( applet, word );
		if ( result == null )
			break;
		if ( !result.IsSuccess )
			Console.WriteLine( "failed: " + result.Message );
	}
	catch ( Exception ex )
	{
		// A missing word, an unknown command, a control that First cannot find or an unknown menu
		// node falls back to the usage line; any other exception prints its message.
		Console.WriteLine( ex is IndexOutOfRangeException || ex is InvalidOperationException || ex is KeyNotFoundException ? usage : "error: " + ex.Message );
	}
	Print();
}
return 0;

// One browser event; null ends the run. The handler comes from the view or from the node's menu.
Result Run( VisualApplet applet, string[] word )
{
	// Shown returns a default pair, with a null key and element, when the view has no such
	// control.
	KeyValuePair<string, XElement> tree = Shown( applet, "tree" );
	KeyValuePair<string, XElement> grid = Shown( applet, "grid" );
	switch ( word[ 0 ] )
	{
		case "expand":
			return applet.RaiseControlEvent( (string)tree.Value.Attribute( "id" ), "onexpand", new TreeSelectionState( word[ 1 ] ) );
		case "select":
			return applet.RaiseControlEvent( (string)tree.Value.Attribute( "id" ), "onselect", new TreeSelectionState( word[ 1 ] ) );
		case "menu":
			// The recorded handler is raised directly, with the tree as the source and the node as
			// the posted value.
			return applet.Raise( menus[ word[ 1 ] ].Handler, tree.Key, new TreeSelectionState( word[ 1 ] ) );
		case "click":
			return applet.RaiseControlEvent( word[ 1 ], "onclick", null );
		case "add":
			// A null key makes PostGridRow treat the row as added; the words fill the non-key
			// columns in the view's order.
			return applet.PostGridRow( grid.Key, null, word[ 1 ], word[ 2 ] );
		case "update":
			return applet.PostGridRow( grid.Key, word[ 1 ], word[ 2 ], word[ 3 ] );
		case "delete":
			// No values means the key is posted as deleted.
			return applet.PostGridRow( grid.Key, word[ 1 ] );
		case "popup":
			return applet.RaiseControlEvent( (string)Shown( applet, "column", "onpopup" ).Value.Attribute( "id" ), "onpopup", null );
		case "pick":
			// Picking only stores SelectedKey in the control values; no handler runs until a later
			// event, such as OK, reads it.
			applet.PickGridRow( grid.Key, word[ 1 ] );
			return Result.Success;
		case "quit":
			return null;
	}
	throw new InvalidOperationException();
}

KeyValuePair<string, XElement> Shown( VisualApplet applet, string kind, string attribute = null )
{
	return applet.ShownControls().FirstOrDefault( c => c.Value.Name == kind && ( attribute == null || c.Value.Attribute( attribute ) != null ) );
}

// What each open page got since the last event, then the controls of a newly shown page and the rows of
// each shown grid.
void Print()
{
	// Walks the root and each open child, and for each one its current page and every page under a
	// modal. It then clears what it printed, so the next event shows only its own output.
	for ( VisualApplet applet = root; applet != null; applet = applet.Child )
	{
		for ( Page page = applet.VContext.Page; page != null; page = page.Parent )
		{
			foreach ( object command in page.Commands )
			{
				CmdAddTreeNode add = command as CmdAddTreeNode;
				if ( add == null )
				{
					Console.WriteLine( command );
					continue;
				}
				// When a node has several menu items, the last one wins in menus.
				foreach ( MenuCommand menu in add.Node.ContextMenu )
					menus[ add.Node.Id ] = menu;
				Console.WriteLine( "CmdAddTreeNode " + add.Node.Id + " \"" + add.Node.Text + "\" under " + add.ParentId + " (" + add.Node.IconUrl + ")"
					+ string.Concat( add.Node.ContextMenu.Select( m => " menu \"" + m.Text + "\"" ) ) );
			}
			foreach ( string message in page.Messages )
				Console.WriteLine( "message: " + message );
			foreach ( KeyValuePair<string, object> value in page.ChangedValues )
				Console.WriteLine( "value: " + value.Key + " = " + value.Value );
			page.Commands.Clear();
			page.Messages.Clear();
			page.ChangedValues.Clear();
		}
	}

	VisualApplet active = root.ActiveApplet;
	if ( active.VContext.Page == null )
	{
		Console.WriteLine( "screen closed" );
		return;
	}
	bool isNew = active.VContext.Page != shown;
	shown = active.VContext.Page;
	if ( isNew )
		Console.WriteLine( ( shown.Parent == null ? "page " : "modal " ) + shown.Url + ( shown.Title == null ? "" : " \"" + shown.Title + "\"" ) );
	foreach ( KeyValuePair<string, XElement> control in active.ShownControls() )
	{
		// Columns are left out here because the grid line below lists them by text.
		if ( isNew && control.Value.Name != "column" )
			Console.WriteLine( "  " + control.Value.Name + " " + control.Key + " " + string.Join( " ", control.Value.Attributes().Where( a => a.Name != "id" ).Select( a => a.Name + "=" + a.Value ) ) );
		if ( control.Value.Name == "grid" )
		{
			Console.WriteLine( "  grid " + control.Key + ": " + string.Join( " | ", control.Value.Elements( "column" ).Select( c => (string)c.Attribute( "text" ) ) ) );
			// Rows are read again after every event, so an added, updated or deleted row shows at
			// once.
			foreach ( string[] row in active.GridRows( control.Value ) )
				Console.WriteLine( "    " + string.Join( " | ", row ) );
		}
	}
}
