// Stand-in for the Welririx framework: the applet base behind every screen, its request context and
// pages, and the small host side (start an applet, raise a handler, post a grid, read the views) that a
// web host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Welririx.Core;
using Welririx.Core.Security;
using Welririx.UI.Web.CollectionDisplays;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
	/// <summary>
	/// What an applet sees of the request: its instance, the session, the page shown, the posted control
	/// values and the control that raised the event.
	/// </summary>
	public class ViewContext
	{
		public ViewContext( Hashtable session )
		{
			Session = session;
		}

		public string InstanceId { get; } = Guid.NewGuid().ToString( "N" );
		public Hashtable Session { get; }
		public Page Page { get; internal set; }
		public Hashtable ControlValues { get; } = new Hashtable();
		public string SourceID { get; internal set; }
	}

	/// <summary>
	/// A loaded page or modal: the views swapped into its containers, and what it got back.
	/// </summary>
	public class Page
	{
		internal Page( string url, string title, Page parent )
		{
			Url		= url;
			Title	= title;
			Parent	= parent;
		}

		public string Url { get; }
		public string Title { get; }

		/// <summary>
		/// The page under a modal.
		/// </summary>
		public Page Parent { get; }
		public Dictionary<string, string> Views { get; } = new Dictionary<string, string>();
		public List<object> Commands { get; } = new List<object>();
		public List<string> Messages { get; } = new List<string>();
		public Dictionary<string, object> ChangedValues { get; } = new Dictionary<string, object>();

		public void AddCommand( object command )
		{
			Commands.Add( command );
		}
	}

	/// <summary>
	/// The components an applet keeps by id, which its grids show.
	/// </summary>
	public class ComponentList
	{
		private readonly Hashtable m_components = new Hashtable();

		public object GetByID( string id )
		{
			return m_components[ id ];
		}

		public void Add( object component, string id )
		{
			m_components[ id ] = component;
		}
	}

	public abstract class VisualApplet : ServerComponent
	{
		private EventDelegate m_closeHandler;

		protected abstract string PageUrl { get; }

		/// <summary>
		/// The views' folder: the applet's namespace after "Welririx.", e.g. "CDR/CodeEnforcement".
		/// </summary>
		protected string PagePath
		{
			get { return GetType().Namespace.Substring( "Welririx.".Length ).Replace( '.', '/' ); }
		}

		public ViewContext VContext { get; private set; }
		public ComponentList CompList { get; } = new ComponentList();
		protected Page Page { get { return VContext.Page; } }

		/// <summary>
		/// The args that the parent handed to this child applet.
		/// </summary>
		protected object[] Arguments { get; private set; }

		/// <summary>
		/// The child applet open over this one, and the applet the user is on.
		/// </summary>
		public VisualApplet Child { get; private set; }
		public VisualApplet ActiveApplet { get { return Child == null ? this : Child.ActiveApplet; } }

		protected object NewComponent( string typeName, User user )
		{
			return ServerApplication.NewComponent( typeName, this, user );
		}

		#region state

		protected void SaveStateValue( string key, object value )
		{
			VContext.Session[ StateKey( key ) ] = value;
		}

		protected object GetStateValue( string key )
		{
			return VContext.Session[ StateKey( key ) ];
		}

		protected void ClearStateValue( string key )
		{
			VContext.Session.Remove( StateKey( key ) );
		}

		private string StateKey( string key )
		{
			return VContext.InstanceId + "." + key;
		}

		#endregion state

		#region overridables

		protected virtual Result SetDefaultValues()
		{
			return Result.Success;
		}

		public virtual Result InitView()
		{
			return SetViewPage( PageUrl );
		}

		protected virtual Result InitialLoad()
		{
			return SetDefaultValues();
		}

		protected virtual void CleanUpStateSettings()
		{
		}

		protected virtual Result AddGridRows( GridState grid )
		{
			return Result.Success;
		}

		protected virtual Result UpdateGridRows( GridState grid )
		{
			return Result.Success;
		}

		protected virtual Result DeleteGridRows( GridState grid )
		{
			return Result.Success;
		}

		#endregion overridables

		#region views

		protected Result SetViewPage( string url )
		{
			return LoadPage( url, null, null );
		}

		protected Result OpenModalWindow( string url, int width, int height, string title )
		{
			return LoadPage( url, title, Page );
		}

		/// <summary>
		/// Loading a page makes it current and runs InitialLoad.
		/// </summary>
		private Result LoadPage( string url, string title, Page parent )
		{
			ViewFile( url );
			VContext.Page = new Page( url, title, parent );
			return InitialLoad();
		}

		/// <summary>
		/// Closes the modal: the page under it loads again, then the named handler gets the args.
		/// </summary>
		protected Result CloseModalView( string handler, params object[] args )
		{
			VContext.Page = Page.Parent;
			Result retVal = InitialLoad();
			return retVal.IsSuccess ? Invoke( handler, args ) : retVal;
		}

		protected Result SwapView( string container, string url )
		{
			CmdSwapView swapCmd;
			return SwapView( container, url, out swapCmd );
		}

		protected Result SwapView( string container, string url, out CmdSwapView swapCmd )
		{
			ViewFile( url );
			swapCmd = new CmdSwapView( container, url );
			Page.Views[ container ] = url;
			Page.AddCommand( swapCmd );
			return Result.Success;
		}

		/// <summary>
		/// A view that is not under the output folder is an error, not a blank.
		/// </summary>
		private static string ViewFile( string url )
		{
			string path = Path.Combine( AppContext.BaseDirectory, url );
			if ( !File.Exists( path ) )
				throw new FileNotFoundException( "No view " + url, path );
			return path;
		}

		#endregion views

		#region children

		/// <summary>
		/// Creates the child applet, hands it the args and shows it; its close values go to onClose.
		/// </summary>
		protected Result CallChildApplet( string typeName, EventDelegate onClose, params object[] args )
		{
			VisualApplet child = NewComponent( typeName, CurrentUser ) as VisualApplet;
			if ( child == null )
				return Result.Failure( "No applet " + typeName );

			child.VContext			= new ViewContext( VContext.Session );
			child.Arguments			= args;
			child.m_closeHandler	= onClose;
			Child					= child;
			Result retVal			= child.InitView();
			if ( !retVal.IsSuccess )
				Child = null;
			return retVal;
		}

		/// <summary>
		/// Cleans up the applet's state and closes its page; a child hands its values to its parent's handler.
		/// </summary>
		protected Result CloseView( params object[] values )
		{
			CleanUpStateSettings();
			VContext.Page = null;

			VisualApplet parent = Parent as VisualApplet;
			if ( parent == null || parent.Child != this )
				return Result.Success;

			parent.Child = null;
			return m_closeHandler == null ? Result.Success : m_closeHandler( values );
		}

		#endregion children

		#region controls and messages

		protected object GetControlValue( string name )
		{
			return VContext.ControlValues[ name ];
		}

		protected Result SetControlValue( string name, object value )
		{
			VContext.ControlValues[ name ] = value;
			Page.ChangedValues[ name ] = value;
			return Result.Success;
		}

		protected void SetValidationMessage( string controlName, string message )
		{
			Page.Messages.Add( controlName + ": " + message );
		}

		protected void OpenErrorBox( Exception ex )
		{
			Page.Messages.Add( "Error: " + ex.Message );
		}

		protected void OpenMessageBox( string message )
		{
			Page.Messages.Add( message );
		}

		#endregion controls and messages

		#region host side

		/// <summary>
		/// Creates the named applet for the signed-in user, in a new session, and shows its view.
		/// </summary>
		public static VisualApplet Start( string typeName, User user )
		{
			VisualApplet applet	= (VisualApplet)ServerApplication.NewComponent( typeName, null, user );
			applet.VContext		= new ViewContext( new Hashtable() );
			Result retVal		= applet.InitView();
			if ( !retVal.IsSuccess )
				throw new InvalidOperationException( retVal.Message );
			return applet;
		}

		/// <summary>
		/// Runs a handler as a control or menu raises it. The value, when given, is what the control posts.
		/// </summary>
		public Result Raise( string handler, string sourceId, object value )
		{
			if ( value != null )
				VContext.ControlValues[ sourceId ] = value;
			VContext.SourceID = sourceId;
			return Invoke( handler, null );
		}

		/// <summary>
		/// Raises an event ("onclick", "onexpand", "onselect", "onpopup") of a shown control: the view
		/// names the handler.
		/// </summary>
		public Result RaiseControlEvent( string controlId, string eventName, object value )
		{
			KeyValuePair<string, XElement> control = ShownControls().First( c => (string)c.Value.Attribute( "id" ) == controlId );
			return Raise( (string)control.Value.Attribute( eventName ), control.Key, value );
		}

		/// <summary>
		/// The controls of the page and of the views swapped into it, by the key that their values post
		/// under: "id", "container_id" in a swapped view, and "grid!column" for a grid's column.
		/// </summary>
		public IEnumerable<KeyValuePair<string, XElement>> ShownControls()
		{
			if ( Page == null )
				yield break;

			Dictionary<string, string> views = new Dictionary<string, string> { { "", Page.Url } };
			foreach ( KeyValuePair<string, string> view in Page.Views )
				views[ view.Key + "_" ] = view.Value;

			foreach ( KeyValuePair<string, string> view in views )
			{
				foreach ( XElement control in XDocument.Load( ViewFile( view.Value ) ).Descendants().Where( e => e.Attribute( "id" ) != null ) )
				{
					string grid = control.Name == "column" ? (string)control.Parent.Attribute( "id" ) + "!" : "";
					yield return new KeyValuePair<string, XElement>( view.Key + grid + (string)control.Attribute( "id" ), control );
				}
			}
		}

		/// <summary>
		/// A grid's rows, read through its view's columns from the CompList collection that it shows.
		/// </summary>
		public List<string[]> GridRows( XElement grid )
		{
			List<string[]> rows = new List<string[]>();
			IEnumerable items = CompList.GetByID( (string)grid.Attribute( "source" ) ?? "" ) as IEnumerable;
			foreach ( object item in items ?? new object[ 0 ] )
				rows.Add( grid.Elements( "column" ).Select( c => Convert.ToString( Field( item, (string)c.Attribute( "field" ) ) ) ).ToArray() );
			return rows;
		}

		/// <summary>
		/// The grid posts one row: an added one (key null), an updated one, or a deleted key (no values).
		/// The values fill the columns other than the key's, in the view's order.
		/// </summary>
		public Result PostGridRow( string gridKey, string key, params string[] values )
		{
			XElement view;
			GridState grid = NewGridState( gridKey, out view );
			if ( values.Length == 0 )
			{
				grid.DeletedKeys.Add( key );
				return DeleteGridRows( grid );
			}

			GridState.GridRow row = new GridState.GridRow();
			int next = 0;
			foreach ( XElement column in view.Elements( "column" ) )
			{
				bool isKey = (string)column.Attribute( "field" ) == (string)view.Attribute( "key" );
				object value = isKey ? key ?? "" : next < values.Length ? values[ next++ ] : "";
				row.Cells.Add( new GridState.GridCell( new GridState.GridColumn( (string)column.Attribute( "id" ), (string)column.Attribute( "text" ) ), value ) );
			}

			if ( key == null )
			{
				grid.AddedRows.Add( row );
				return AddGridRows( grid );
			}
			grid.UpdatedRows.Add( row );
			return UpdateGridRows( grid );
		}

		/// <summary>
		/// The user picks (or keys) a row of the grid.
		/// </summary>
		public void PickGridRow( string gridKey, string key )
		{
			XElement view;
			NewGridState( gridKey, out view ).SelectedKey = key;
		}

		private GridState NewGridState( string gridKey, out XElement view )
		{
			view = ShownControls().First( c => c.Key == gridKey ).Value;
			GridState grid = new GridState();
			VContext.ControlValues[ gridKey ] = grid;
			return grid;
		}

		private Result Invoke( string handler, object[] args )
		{
			MethodInfo method = GetType().GetMethod( handler );
			try
			{
				return (Result)method.Invoke( this, method.GetParameters().Length == 0 ? null : new object[] { args ?? new object[ 0 ] } );
			}
			catch ( TargetInvocationException ex )
			{
				OpenErrorBox( ex.InnerException );
				return Result.Failure( ex.InnerException.Message );
			}
		}

		private static object Field( object item, string path )
		{
			foreach ( string name in path.Split( '.' ) )
				item = item == null ? null : item.GetType().GetProperty( name ).GetValue( item );
			return item;
		}

		#endregion host side
	}
}
