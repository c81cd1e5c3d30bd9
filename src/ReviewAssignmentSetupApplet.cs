/*
 * Drives a web screen for setting up case review assignments. It shows a tree that loads one level
 * at a time: case type categories, then case types, then review types, then assignment groups,
 * with a grid of assignments for the selected group. Each tree node ID carries its keys in a
 * prefixed string (TCAT_, TYPE_, REVW_, AGRP*), and ExpandSelectedNode, DisplayNodeGrid and the
 * menu handlers parse those keys back out. Selecting a group node stores the case type, review
 * type and group in state values. The grid add, update and delete handlers read those values to
 * save and to reload the shared assignment collection held in CompList. The Get Assignments menu
 * handlers check for existing assignments and either open a confirmation dialog, whose buttons
 * route back through OnCloneTypeSelect, or start the reviewer fetch applet directly.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Security;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.CollectionDisplays;
using Welririx.Common.Utilities;
using Welririx.Common.Lookups;
using Welririx.Common.Security;
using Welririx.Search;

namespace Welririx.CDR.CodeEnforcement
{
	public class ReviewAssignmentSetupApplet : Welririx.UI.Web.VisualApplet
	{
		#region constants

		/// <summary>
		/// ID under which the single assignment collection is registered in CompList;
		/// SetDefaultValues creates it and LoadAssignmentCollection refills it for the grid.
		/// </summary>
		private const string m_ASSIGNCOL = "CaseReviewAssignment";
		private const string m_CASETYPE_TREE_ID	= "trCaseTypeTree";
		/// <summary>
		/// Root node ID and the category key its children are loaded with; ExpandRootNode passes
		/// both to PopulateCaseTypeCategory.
		/// </summary>
		private const string	m_ROOT_ID				= "treeNodeCaseTypes";
		private const int		m_ROOT_KEY				= 1;
		private const string	m_ASSIGNMENT_GRID_ID			= "gdAssignmentList";

		/// <summary>
		/// State keys for the group node the grid currently shows. DisplayNodeGrid writes them, and
		/// the grid save handlers cast them back to int and string, so they must be set before any
		/// grid edit is handled.
		/// </summary>
		private const string m_ASSIGN_CASETYPE_KEY	= "AssignmentCaseTypeKey";
		private const string m_ASSIGN_REVIEWTYPE_KEY= "AssignmentReviewTypeKey";
		private const string m_ASSIGN_GROUP			= "AssignmentGroup";
		/// <summary>
		/// Records which page is current so InitialLoad runs the base load only on the tree page;
		/// the dialog buttons reset it to the tree page.
		/// </summary>
		private const string m_CURRENTPAGE			= "CurrentPage";
		private const string m_ACTIVEPAGE			= "ActivePage";
		/// <summary>
		/// State keys for a pending reviewer fetch, kept while the Assignments Exist dialog is open
		/// and read by OnCloneTypeSelect. An empty group means the request came from a review type
		/// node.
		/// </summary>
		private const string m_GET_CASETYPE_KEY		= "GetAssignmentCaseTypeKey";
		private const string m_GET_REVIEWTYPE_KEY	= "GetAssignmentReviewTypeKey";
		private const string m_GET_GROUP			= "GetAssignmentGroup";

		/// <summary>
		/// Access rights that must both be held before a review type or group node gets a Get
		/// Assignments context menu.
		/// </summary>
		private const int m_REVIEW_ASSIGNMENT_SETUP_ACCESS	= 29382;
		private const int m_GET_ASSIGNED_REVIEWERS_ACCESS	= 29383;

		private const string m_AppCatImageFile = "folder";
		private const string m_CaseTypeImageFile = "page";
		private const string m_ReviewImageFile					= "page";
        private const string m_AssignmentGroupImageFile         = "page";


		#endregion constants

		#region Overrides 

		protected override string PageUrl
		{
			get { return PagePath + "/ReviewAssignmentSetupTree.aspx";}
		}

		/// <summary>
		/// Session key, unique to this applet instance, holding the control that opened the
		/// employee popup so the chosen ID can be written back into it.
		/// </summary>
		protected string SessionPopupSource
		{ 
			get 
			{
				return this.VContext.InstanceId + "_SOURCE";
			} 
		}

		/// <summary>
		/// Creates the shared assignment collection only when CompList does not already hold one,
		/// and registers it under m_ASSIGNCOL. An exception is shown in an error box, and the base
		/// result is still returned.
		/// </summary>
		protected override Result SetDefaultValues()
		{ 
			Result res = Result.Success;
			try 
			{
				res = base.SetDefaultValues();

				if ( res.IsSuccess )
				{ 
					ICaseReviewAssignmentCollection colAssignments = (ICaseReviewAssignmentCollection)CompList.GetByID( m_ASSIGNCOL );
					if ( colAssignments == null )
					{ 
						colAssignments = (ICaseReviewAssignmentCollection)NewComponent( "Welririx.CDR.CodeEnforcement.CaseReviewAssignmentCollection", CurrentUser );
					
						if ( colAssignments != null )
							CompList.Add( colAssignments, m_ASSIGNCOL );  
					}
                }
			}
			catch (Exception ex)
			{ 
				OpenErrorBox(ex);
			} 

			return res;
		}


		/// <summary>
		/// Clears every state value this applet writes and any pending popup source, so a later run
		/// of the applet starts without a stale selection or dialog state.
		/// </summary>
		protected override void CleanUpStateSettings()
		{ 
			base.CleanUpStateSettings();

			ClearStateValue( m_ASSIGN_CASETYPE_KEY );
			ClearStateValue( m_ASSIGN_REVIEWTYPE_KEY );
			ClearStateValue( m_ASSIGN_GROUP );
			ClearStateValue( m_CURRENTPAGE );
			ClearStateValue( m_ACTIVEPAGE );
			ClearStateValue( m_GET_CASETYPE_KEY );
			ClearStateValue( m_GET_REVIEWTYPE_KEY );
			ClearStateValue( m_GET_GROUP );

			if ( VContext.Session[ SessionPopupSource ] != null )
			{ 	
				VContext.Session.Remove( SessionPopupSource );
			}
		}

		#endregion Overrides

		/// <summary>
		/// Marks the tree page as current before switching to it, which InitialLoad relies on to
		/// decide whether to run the base load.
		/// </summary>
		public override Result InitView()
		{
			SaveStateValue( m_CURRENTPAGE, "ReviewAssignmentSetupTree.aspx");
			return SetViewPage(this.PageUrl); 
		}

		/// <summary>
		/// Remembers the active page, then runs the base load only when the tree page is current.
		/// While HasReviewAssignments.aspx is current, the base load is skipped and Success is
		/// returned.
		/// </summary>
		protected override Result InitialLoad()
		{
			Result retVal = Result.Success;

			SaveStateValue( m_ACTIVEPAGE, VContext.Page );

			string currentPage = "ReviewAssignmentSetupTree.aspx";
			if ( GetStateValue( m_CURRENTPAGE ) != null )
				currentPage = GetStateValue( m_CURRENTPAGE ).ToString();
			if ( currentPage == "ReviewAssignmentSetupTree.aspx" )
			{
				try 
				{ 
					retVal = base.InitialLoad();			
				}
				catch (Exception ex)
				{ 
					OpenErrorBox( ex );
				}
			}

			return retVal;
		}


		/// <summary>
		/// Fills the root node with the top-level categories and also with any case types filed
		/// directly under root key 1.
		/// </summary>
		public Result ExpandRootNode() 
		{ 
			// case type categories where the parent is the root are at the top level
			return PopulateCaseTypeCategory( m_ROOT_KEY, m_ROOT_ID  );	
		}

		/// <summary>
		/// Routes a tree expand by the prefix of the node ID. The root, a TCAT_ category, a TYPE_
		/// case type or a REVW_ review type each load the next level; any other ID, such as an
		/// AGRP* group node, only gets the reset. Example: "TCAT_15" yields key 15 from the text
		/// after the five-character prefix. With no tree selection, Success is returned and nothing
		/// changes.
		/// </summary>
		public Result ExpandSelectedNode()
		{			 
			Result retVal = Result.Success;
			try
			{
				TreeSelectionState nodeState	= GetControlValue( m_CASETYPE_TREE_ID ) as TreeSelectionState;
				if (nodeState == null)
					return retVal;

				string nodeId			= nodeState.ActionNodeId;

				// reset the node first, to clear out any existing nodes
				Page.AddCommand( new Welririx.UI.Web.Controls.CmdResetNode( m_CASETYPE_TREE_ID, nodeId ) );

				if ( nodeId == m_ROOT_ID )
				{ 
					retVal = ExpandRootNode();
				}
				else
				{ 
					
					if ( nodeId.StartsWith( "TCAT_" ) )
					{ 
						int key = Converter.CastToInt(nodeId.Substring(5, nodeId.Length - 5));
						retVal = PopulateCaseTypeCategory( key, nodeId );
					}
					else
					{ 
						if ( nodeId.StartsWith( "TYPE_" ) )
							retVal = PopulateCaseType( nodeId );
						else
						{	
							if ( nodeId.StartsWith( "REVW_" ) )
								retVal = AddAssignmentGroupNode( nodeId );
						}
					}
				}					
			}
			catch (Exception ex)
			{ 
				OpenErrorBox( ex );
			} 

			return retVal;
		}


		/// <summary>
		/// Handles a node selection. For an AGRP* node it stores the parsed keys, reloads the
		/// assignment collection and swaps in the grid control, falling back to the blank control
		/// if the load fails. Every other node shows the blank control.
		/// </summary>
		public Result DisplayNodeGrid()
		{ 
			Result retVal = Result.Success;

			try
			{
				TreeSelectionState nodeState	= GetControlValue( m_CASETYPE_TREE_ID ) as TreeSelectionState;
				if (nodeState == null)
					return retVal;

				string nodeId			= nodeState.ActionNodeId;

				int groupEndPos, starPos, iCTypeVal, iRTypeVal;
				string assignGroup;
				Welririx.UI.Web.Controls.CmdSwapView swapCmd;

				// Example: "AGRP*North*12*7" gives groupEndPos 10 and starPos 13, so case type 7,
				// review type 12 and group "North". The parsing takes the first '*' after the
				// prefix as the end of the group, so a group name must not contain '*'.
				if ( nodeId != null && nodeId != "" && nodeId.StartsWith("AGRP*") )
				{ 
					groupEndPos = nodeId.Substring(5).IndexOf("*") + 5;
					starPos =  nodeId.LastIndexOf("*");

					iCTypeVal =  Converter.CastToInt( nodeId.Substring( starPos + 1));
					SaveStateValue( m_ASSIGN_CASETYPE_KEY, iCTypeVal );


					iRTypeVal =  Converter.CastToInt( nodeId.Substring( groupEndPos + 1, starPos - groupEndPos - 1));
					SaveStateValue( m_ASSIGN_REVIEWTYPE_KEY, iRTypeVal );


					assignGroup = nodeId.Substring( 5, groupEndPos - 5 );
					SaveStateValue( m_ASSIGN_GROUP, assignGroup );

					retVal = LoadAssignmentCollection();

                    if ( retVal.IsSuccess )
                    {
                        SwapView( "uccTypes", PagePath + "/ReviewAssignmentSetupGrid.ascx", out swapCmd );
                    }
                    else
                    {
                        SwapView( "uccTypes", PagePath + "/ReviewAssignmentBlank.ascx" );
                    }
				}
				else
					SwapView( "uccTypes", PagePath + "/ReviewAssignmentBlank.ascx" );
			}
			catch (Exception ex)
			{ 
				OpenErrorBox( ex );
			}

			return retVal;
		}


		/// <summary>
		/// Closing and validating both just close the view; grid edits are saved as they happen,
		/// through the row handlers below.
		/// </summary>
		public Result OnClose()
		{ 					
			return CloseView();
		}

		public Result OnValidate()
		{ 
			return CloseView();
		}


		/// <summary>
		/// Returns the first control value key ending with sName, or an empty string when none
		/// does; when several keys match, the one met first in enumeration order wins. Validation
		/// messages use it to address the grid by its full control name.
		/// </summary>
		private string GetGridName( string sName )
		{
			string gridName	= "";
			string testName	= "";				

			IDictionaryEnumerator idEnum = VContext.ControlValues.GetEnumerator();
			if (idEnum != null)
			{
				while (idEnum.MoveNext())
				{ 				
					testName	= idEnum.Key.ToString();
					if ( testName.EndsWith( sName ) )				
					{ 
						gridName = testName;
						break;
					}
				}
			}

			return gridName;
		}

		#region Granular Saves
		/// <summary>
		/// Handles a newly added grid row; only the first added row is read, so at least one must
		/// exist. The area is checked against the stored review type and group, passing key 0
		/// because no record exists yet. The row is saved only when the check succeeds and finds no
		/// duplicate. Otherwise, including when the check itself fails, the message is set on the
		/// Reviewer column.
		/// </summary>
		protected override Result AddGridRows(GridState grid)
		{
			Result retVal = Result.Success;

			try
			{
				IEnumerator myEnum;
				bool bIsDup = false;

				myEnum			= grid.AddedRows.GetEnumerator();
				myEnum.MoveNext();

				GridState.GridRow row	= (GridState.GridRow)myEnum.Current;			

				string assignArea = row.Cells[ "gcAssignmentArea" ].Value.ToString();

                // This component exists only to run the duplicate check; SaveAssignment creates
                // its own component for the save.
                ICaseReviewAssignment aRvw = (ICaseReviewAssignment)NewComponent( "Welririx.CDR.CodeEnforcement.CaseReviewAssignment", CurrentUser );

				if ( aRvw != null  )
				{ 
					// These casts need DisplayNodeGrid to have stored the keys; a missing state
					// value throws here and ends in the error box.
					int iRType			= (int)GetStateValue( m_ASSIGN_REVIEWTYPE_KEY );
					string assignGroup	= (string)GetStateValue( m_ASSIGN_GROUP );

					retVal = aRvw.CheckAssignmentArea( iRType, 0, assignGroup, assignArea, ref bIsDup );
				
				}

				if ( retVal.IsSuccess && !bIsDup )
				{ 
					retVal = SaveAssignment( false );
				}
				else	
				{ 
					string validationMessage = "The assignment area has been assigned to another record.";
					SetValidationMessage( GetGridName( m_ASSIGNMENT_GRID_ID ) + "!gcReviewer", validationMessage );
				}
			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}

			return retVal;
		}

		/// <summary>
		/// Follows the same flow as AddGridRows for the first updated row. It passes the row's
		/// gcAssignmentKey to the duplicate check instead of 0 and saves with bUpdate set to true.
		/// </summary>
		protected override Result UpdateGridRows(GridState grid)
		{
			Result retVal = Result.Success;

			try
			{
				IEnumerator myEnum;
				bool bIsDup = false; 

				myEnum	= grid.UpdatedRows.GetEnumerator();
				myEnum.MoveNext();

				GridState.GridRow row	= (GridState.GridRow)myEnum.Current;			

				string assignArea		= row.Cells[ "gcAssignmentArea" ].Value.ToString();

                ICaseReviewAssignment aRvw = (ICaseReviewAssignment)NewComponent( "Welririx.CDR.CodeEnforcement.CaseReviewAssignment", CurrentUser );

				if ( aRvw != null  )
				{ 					
					int iRType				= (int)GetStateValue( m_ASSIGN_REVIEWTYPE_KEY );
					// int.Parse throws on a key that is not numeric, which lands in the catch
					// below.
					int iAssignKey			= int.Parse( row.Cells[ "gcAssignmentKey" ].Value.ToString() );
					string assignGroup		= (string)GetStateValue( m_ASSIGN_GROUP );

					retVal = aRvw.CheckAssignmentArea( iRType, iAssignKey, assignGroup, assignArea, ref bIsDup );
				}

				if ( retVal.IsSuccess && !bIsDup )
				{
					retVal = SaveAssignment( true );
				}
				else
				{ 				
					string validationMessage = "The assignment area has been assigned to another record.";
					SetValidationMessage( GetGridName( m_ASSIGNMENT_GRID_ID ) + "!gcReviewer", validationMessage );
				}
				
			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}
			return retVal;
		}
      
		/// <summary>
		/// Deletes the assignment named by the first deleted key. The record is loaded first and
		/// deleted only if it was found; then the collection is reloaded and the grid refreshed. If
		/// the load finds nothing, its result is returned and nothing is deleted.
		/// </summary>
		protected override Result DeleteGridRows(GridState grid)
		{
			Result retVal = Result.Success;

			try
			{ 		
				int assignKey = Converter.CastToInt(grid.DeletedKeys[0].ToString());

                ICaseReviewAssignment aRvw = (ICaseReviewAssignment)NewComponent( "Welririx.CDR.CodeEnforcement.CaseReviewAssignment", CurrentUser );
				if ( aRvw != null  )
				{ 
					aRvw.AssignmentKey = assignKey;
					retVal = aRvw.LoadByKey();

					if ( retVal.IsSuccess && retVal.Code != Result.NoDataFound.Code )
					{ 
						retVal = aRvw.DeleteReviewAssignment();
						if ( retVal.IsSuccess )
						{ 
							retVal = LoadAssignmentCollection();
							if ( retVal.IsSuccess )
								grid.Refresh( true );
						}
					}
				}
			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}
			return retVal;

		}
		#endregion Granular Saves

		/// <summary>
		/// Reads the key, reviewer and area from the first updated or added grid row by column
		/// display name. It fills a new assignment with those values plus the stored case type,
		/// review type and group, then updates or adds it. An update first loads the record by its
		/// key and stops if none is found; an add has no record to load and goes ahead. On success
		/// the collection is reloaded and the grid refreshed to show stored data.
		/// </summary>
		private Result SaveAssignment( bool bUpdate )
		{
			Result retVal = Result.Success;

			try
			{ 
				int assignKey			= 0;
				string reviewer			= "";
				string assignArea		= "";
				bool bGoodToGo			= false;

                ICaseReviewAssignment aRvw = (ICaseReviewAssignment)NewComponent( "Welririx.CDR.CodeEnforcement.CaseReviewAssignment", CurrentUser );

				if ( aRvw != null )
				{ 
					// The grid's control name carries a prefix, so it is located by suffix match.
					string gridStateName	= GetControlName( m_ASSIGNMENT_GRID_ID );

					if ( gridStateName != null && gridStateName.Length > 0 )
					{
						GridState oGrid	= GetControlValue( gridStateName ) as GridState;

						if ( oGrid != null )
						{ 
							string curColName	= "";
							if ( bUpdate )
							{
								// Columns are matched by display name, so a header not matching
								// these exact strings leaves its field at the default set above.
								foreach ( GridState.GridCell cell in oGrid.UpdatedRows[0].Cells )
								{ 
									curColName = cell.Column.DisplayName;

									switch ( curColName )
									{ 
										case "Assignment Key":
											assignKey =  Converter.CastToInt( cell.Value.ToString() );
											break;
				
										case "Reviewer":
											reviewer = cell.Value.ToString();
											break;

										case "Assignment Area":
											assignArea = cell.Value.ToString();
											break;
									}

								}// end foreach

								aRvw.AssignmentKey	= assignKey;
								retVal				= aRvw.LoadByKey();
								if ( retVal.IsSuccess  && !retVal.IsNoDataFound )
								{ 
									bGoodToGo = true;
								}
							}
							else
							{ 
								foreach ( GridState.GridCell cell in oGrid.AddedRows[0].Cells )
								{ 
									curColName = cell.Column.DisplayName;

									switch ( curColName )
									{ 
										case "Assignment Key":
											assignKey =  Converter.CastToInt( cell.Value.ToString() );
											break;
				
										case "Reviewer":
											reviewer = cell.Value.ToString();
											break;

										case "Assignment Area":
											assignArea = cell.Value.ToString();
											break;
									}

								}// end foreach
								bGoodToGo = true;
							}



							if ( bGoodToGo )
							{					
								int iCType				= (int)GetStateValue( m_ASSIGN_CASETYPE_KEY );
								int iRType				= (int)GetStateValue( m_ASSIGN_REVIEWTYPE_KEY );
								string assignGroup		= (string)GetStateValue( m_ASSIGN_GROUP );
					

								aRvw.CaseType.CaseTypeKey = iCType;
								aRvw.ReviewType.ReviewTypeKey = iRType;					
							
                                aRvw.AssignmentGroup.AssignmentGroup = assignGroup;
								aRvw.Reviewer.EmployeeID = reviewer;
								aRvw.AssignmentArea = assignArea;

								if ( bUpdate )
									retVal = aRvw.UpdateReviewAssignment();
								else
									retVal = aRvw.AddReviewAssignment();


								if ( retVal.IsSuccess )
								{ 					
									retVal = LoadAssignmentCollection();
									if ( retVal.IsSuccess )
										oGrid.Refresh( true );
								}
							}

						}// end check of ocontrolValue
					}
				}
			}
			catch (Exception ex)
			{ 
				OpenErrorBox( ex );
			}

			return retVal;
		
		}

		/// <summary>
		/// Refills the shared collection for the stored case type, review type and group. The group
		/// name is first resolved to its key through a group component. If the group is not found,
		/// the collection stays empty after the Clear, and that load result is returned.
		/// </summary>
		private Result LoadAssignmentCollection()
		{ 
			Result retVal = Result.Success;

			try
			{
				ICaseReviewAssignmentCollection colAssignments = (ICaseReviewAssignmentCollection)CompList.GetByID( m_ASSIGNCOL );
				if ( colAssignments != null )
				{ 				
					retVal		= colAssignments.Clear();
					if ( retVal.IsSuccess )
					{ 
						int iCType			= (int)GetStateValue( m_ASSIGN_CASETYPE_KEY );
						int iRType			= (int)GetStateValue( m_ASSIGN_REVIEWTYPE_KEY );
						string assignGroup	= (string)GetStateValue( m_ASSIGN_GROUP );
	
						ICaseReviewAssignmentGroup assignGroupComp = (ICaseReviewAssignmentGroup)NewComponent( "Welririx.CDR.CodeEnforcement.CaseReviewAssignmentGroup", CurrentUser );
						if ( assignGroupComp != null )
						{
							assignGroupComp.AssignmentGroup = assignGroup;
							retVal = assignGroupComp.Load();

							if ( retVal.IsSuccess && retVal.Code !=  Result.NoDataFound.Code )
							{ 

								colAssignments.CaseType				= iCType;
								colAssignments.ReviewType			= iRType;
								colAssignments.AssignmentGroup		= assignGroupComp.AssignmentGroupKey;
								retVal							= colAssignments.Load();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				OpenErrorBox( ex );
			}

			return retVal;
		}


		#region Popups

		/// <summary>
		/// Callback from the employee popup. When the popup returns a grid state and a source
		/// control was recorded, the selected key is written into that control as a string. The
		/// source entry is removed before use, so a second callback does nothing.
		/// </summary>
		public Result EmployeePopupClosed( params object[] info )
		{
			Result retVal = Result.Success;

			if ( info != null && info.Length > 0 && info[0] is GridState && VContext.Session[ SessionPopupSource ] != null )
			{ 
				string controlName =  VContext.Session[ SessionPopupSource ].ToString();
				VContext.Session.Remove( SessionPopupSource );
				
				GridState oGrid = (GridState)info[0];

				if ( oGrid.SelectedKey != null )
					retVal = SetControlValue( controlName, Converter.CastToString( oGrid.SelectedKey) );
			
			}

			return retVal;
		}

		/// <summary>
		/// Records the control that raised the search before opening the popup, so
		/// EmployeePopupClosed knows where to put the chosen ID.
		/// </summary>
		public Result ReviewerPopupSearch()
		{	
			VContext.Session[ SessionPopupSource ] = VContext.SourceID;
			return CallChildApplet( "Welririx.Resources.EmployeePopupIDApplet",
				new EventDelegate(EmployeePopupClosed),false);

		}
		#endregion popups


		#region menus

		/// <summary>
		/// Triggered from a "REVW_&lt;review type&gt;_&lt;case type&gt;" node. Example: "REVW_12_7"
		/// gives reviewTypeEndPos 7, so review type 12 and case type 7. If assignments already exist
		/// for the review type, the user is first asked to replace, add to or cancel them.
		/// Otherwise the fetch starts directly with the ALL type.
		/// </summary>
		public Result OnReviewTypeGetAssignments()
		{ 
			Result retVal = Result.Success;

            // A separate collection is created here, so the shared grid collection in CompList
            // keeps its contents.
            ICaseReviewAssignmentCollection colAssignments = (ICaseReviewAssignmentCollection)Welririx.Core.ServerApplication.NewComponent( "Welririx.CDR.CodeEnforcement.CaseReviewAssignmentCollection", null, CurrentUser );
			TreeSelectionState nodeState = GetControlValue( m_CASETYPE_TREE_ID ) as TreeSelectionState;
			if ( colAssignments != null && nodeState != null )
			{ 
				int cTypeValue = 0;
				int rTypeValue = 0;

				string nodeActId		= nodeState.ActionNodeId;
				int reviewTypeEndPos	=  nodeActId.Substring(5).IndexOf("_") + 5;
				int nodeActLastIndx	=  nodeActId.LastIndexOf("_");			
				cTypeValue				=  Converter.CastToInt( nodeActId.Substring( nodeActLastIndx + 1));
				rTypeValue				=  Converter.CastToInt( nodeActId.Substring( 5, reviewTypeEndPos - 5));
				

				// Only the review type filter is set on this collection before the existence
				// check.
				colAssignments.ReviewType = rTypeValue;
				
				retVal = colAssignments.Load();
				if ( retVal.IsSuccess )
				{ 
					if ( colAssignments.Count > 0 )
					{ 
						SaveStateValue( m_GET_CASETYPE_KEY, cTypeValue );
						SaveStateValue( m_GET_REVIEWTYPE_KEY, rTypeValue );
						// An empty group tells OnCloneTypeSelect to use the call form without a
						// group argument.
						SaveStateValue( m_GET_GROUP, "");
						SaveStateValue( m_CURRENTPAGE, "HasReviewAssignments.aspx");
						OpenModalWindow( PagePath + "/HasReviewAssignments.aspx", 400, 211, "Assignments Exist" );						
					}
					else
					{ 
						retVal = CallChildApplet(  "Welririx.CDR.CodeEnforcement.GetAssignedReviewersApplet",
							new EventDelegate( this.GetAssignedReviewersClosed ), cTypeValue, rTypeValue, GetAssignedReviewersApplet.DuplicateType.ALL);
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Runs after the reviewer fetch applet closes and redisplays the current node, so a
		/// selected group's grid is reloaded with the fetched assignments.
		/// </summary>
		public Result GetAssignedReviewersClosed( params object[] val )
		{ 
			return DisplayNodeGrid();
		}

		/// <summary>
		/// Receives the dialog choice. For any choice but CANCEL it starts the fetch applet with
		/// the saved keys, adding the group argument only when one was saved. Example: after a
		/// review type node m_GET_GROUP is "", so the form with case type, review type and choice
		/// is used.
		/// </summary>
		public Result OnCloneTypeSelect( params object[] args )
		{ 
			Result retVal = Result.Success;

			if ( args != null && args.Length > 0 )
			{ 
				GetAssignedReviewersApplet.DuplicateType uType = (GetAssignedReviewersApplet.DuplicateType)args[0];

				if ( uType != GetAssignedReviewersApplet.DuplicateType.CANCEL )
				{ 
					int iCType			= (int)GetStateValue( m_GET_CASETYPE_KEY );
					int iRType			= (int)GetStateValue( m_GET_REVIEWTYPE_KEY );
					string assignGroup	= GetStateValue( m_GET_GROUP ).ToString();

					if ( assignGroup.Length == 0 )
						retVal = CallChildApplet(  "Welririx.CDR.CodeEnforcement.GetAssignedReviewersApplet",
							new EventDelegate( this.GetAssignedReviewersClosed ), iCType, iRType, uType);
					else
						retVal = CallChildApplet(  "Welririx.CDR.CodeEnforcement.GetAssignedReviewersApplet",
							new EventDelegate( this.GetAssignedReviewersClosed ), iCType, iRType, assignGroup, uType);

				}
			}


			return retVal;
		}

		
		/// <summary>
		/// Each dialog button puts the tree page back as current before closing the modal view and
		/// passing its choice to OnCloneTypeSelect.
		/// </summary>
		public Result OnHasAssignmentsReplaceClick()
		{
			SaveStateValue( m_CURRENTPAGE, "ReviewAssignmentSetupTree.aspx");
			return CloseModalView( "OnCloneTypeSelect", GetAssignedReviewersApplet.DuplicateType.REPLACE );			 		
		}

		public Result OnHasAssignmentsAddClick()
		{ 
			SaveStateValue( m_CURRENTPAGE, "ReviewAssignmentSetupTree.aspx" );
			return CloseModalView( "OnCloneTypeSelect", GetAssignedReviewersApplet.DuplicateType.CONCATENTATE );
		}

		public Result OnHasAssignmentsCancelClick()
		{
			SaveStateValue( m_CURRENTPAGE, "ReviewAssignmentSetupTree.aspx");
			return CloseModalView( "OnCloneTypeSelect", GetAssignedReviewersApplet.DuplicateType.CANCEL );
		}

		/// <summary>
		/// Context menu handler for an AGRP* node. It parses the node ID the same way
		/// DisplayNodeGrid does, resolves the group name to its key with LoadByID, and looks for
		/// assignments with that review type and group. If any exist, the keys are saved and the
		/// Assignments Exist dialog opens; otherwise the fetch starts with ALL and the group.
		/// </summary>
		public Result OnGetAssignments()
		{ 
			Result retVal = Result.Success;

            ICaseReviewAssignmentCollection colAssignments = (ICaseReviewAssignmentCollection)Welririx.Core.ServerApplication.NewComponent( "Welririx.CDR.CodeEnforcement.CaseReviewAssignmentCollection", null, CurrentUser );
            ICaseReviewAssignmentGroup group = (ICaseReviewAssignmentGroup)Welririx.Core.ServerApplication.NewComponent( "Welririx.CDR.CodeEnforcement.CaseReviewAssignmentGroup", null, CurrentUser );
			TreeSelectionState nodeState = GetControlValue( m_CASETYPE_TREE_ID ) as TreeSelectionState;
			if ( colAssignments != null && group != null && nodeState != null )
			{ 
				int cTypeValue = 0;
				int rTypeValue = 0;

				string nodeActId		= nodeState.ActionNodeId;
				int groupEndPos		=  nodeActId.Substring(5).IndexOf("*") + 5;
				int nodeActLastIndx		=  nodeActId.LastIndexOf("*");
				string assignGroup	= "";
				cTypeValue				=  Converter.CastToInt( nodeActId.Substring( nodeActLastIndx + 1));
				rTypeValue				=  Converter.CastToInt( nodeActId.Substring( groupEndPos + 1, nodeActLastIndx - groupEndPos - 1));
				assignGroup				= nodeActId.Substring( 5, groupEndPos - 5 );


				group.AssignmentGroup = assignGroup;
				retVal = group.LoadByID();
				// A failed group lookup skips the collection load, and its result also skips the
				// count check below, so no dialog or fetch follows.
				if ( retVal.IsSuccess )
				{ 
					colAssignments.ReviewType			= rTypeValue;
					colAssignments.AssignmentGroup	= group.AssignmentGroupKey;
					retVal							= colAssignments.Load();
				}
				
				if ( retVal.IsSuccess )
				{ 
					if ( colAssignments.Count > 0 )
					{ 
						SaveStateValue( m_GET_CASETYPE_KEY, cTypeValue );
						SaveStateValue( m_GET_REVIEWTYPE_KEY, rTypeValue );
						SaveStateValue( m_GET_GROUP, assignGroup );
						SaveStateValue( m_CURRENTPAGE, "HasReviewAssignments.aspx");
						OpenModalWindow( PagePath + "/HasReviewAssignments.aspx", 400, 211, "Assignments Exist" );						
					}
					else
					{ 
						retVal = CallChildApplet(  "Welririx.CDR.CodeEnforcement.GetAssignedReviewersApplet",
							new EventDelegate( this.GetAssignedReviewersClosed ), cTypeValue, rTypeValue, assignGroup, GetAssignedReviewersApplet.DuplicateType.ALL );
					}
				}
			}
			return retVal;


		}
		#endregion menus



		#region Tree Setup
		/// <summary>
		/// Adds a TCAT_ node for each category whose parent is nKey. Each child is checked for
		/// subcategories or case types, and one with neither gets CmdNoMoreTreeNodes. If the
		/// component cannot be created, a message is shown but Success is returned.
		/// </summary>
		private Result AddCaseTypeCategoryNodes( int nKey, string sNodeId )
		{
			Result retVal = Result.Success;

			try
			{
                ICaseTypeCategoryCollection colTypeCategories = (ICaseTypeCategoryCollection)NewComponent( "Welririx.CDR.CodeEnforcement.CaseTypeCategoryCollection", CurrentUser );
				if ( colTypeCategories == null )
				{ 
					OpenMessageBox( "Failed to create CaseTypeCategoryCollection component." );
					return retVal;
				}
				colTypeCategories.ParentCategory = nKey;

				retVal = colTypeCategories.Load();
				if ( retVal.IsSuccess && !retVal.IsNoDataFound )
				{
					foreach( ICaseTypeCategory category in colTypeCategories )
					{
						int curKey			= category.CaseTypeCategoryKey;
						string curCatName	= category.CategoryName;
						TreeNodeWeb newNode	= new TreeNodeWeb( "TCAT_" + curKey.ToString(), curCatName );
						newNode.IconUrl = m_AppCatImageFile;
						Page.AddCommand( new Welririx.UI.Web.Controls.CmdAddTreeNode( m_CASETYPE_TREE_ID, sNodeId, newNode, true ) ); 

						// determine if we need the no more tree nodes command
						if ( !CategoryHasChildNodes( curKey ) )						
							Page.AddCommand( new Welririx.UI.Web.Controls.CmdNoMoreTreeNodes( m_CASETYPE_TREE_ID,  "TCAT_" + curKey.ToString() ) );
					}
				}
			}
			catch (Exception ex)
			{ 
				OpenErrorBox( ex );
			}

			return retVal;
		}

		/// <summary>
		/// True when the category has a child category or, failing that, a case type; the case type
		/// query runs only if no child category was found. A failed load counts as having no
		/// children.
		/// </summary>
		private bool CategoryHasChildNodes( int nCatKey )
		{
			bool bRetVal = false;
			Result retVal = Result.Success;
            ICaseTypeCategoryCollection colTypeCategories = (ICaseTypeCategoryCollection)NewComponent( "Welririx.CDR.CodeEnforcement.CaseTypeCategoryCollection", CurrentUser );
			if ( colTypeCategories != null )
			{ 
				colTypeCategories.ParentCategory = nCatKey;
				retVal = colTypeCategories.Load();
				if ( retVal.IsSuccess && !retVal.IsNoDataFound )
				{
					bRetVal = true;
				}
			}

			if ( !bRetVal )
			{ 
                ICaseTypeCollection colCaseTypes = (ICaseTypeCollection)NewComponent( "Welririx.CDR.CodeEnforcement.CaseTypeCollection", CurrentUser );
				if ( colCaseTypes != null )
				{ 
					colCaseTypes.CaseTypeCategory = nCatKey;
					retVal = colCaseTypes.Load();
					if ( retVal.IsSuccess && !retVal.IsNoDataFound )
					{
						bRetVal = true;
					}
				}
			}
			return bRetVal;
		}

		/// <summary>
		/// Categories are added before case types, and case types only when the category step
		/// succeeds, so a failure there leaves the case types off the node.
		/// </summary>
		private Result PopulateCaseTypeCategory( int nCatKey, string sNodeID )
		{
			Result retVal = Result.Success;

			// first case type categories where parent is this nCatkey
			retVal = AddCaseTypeCategoryNodes( nCatKey, sNodeID  );

			// category/type nodes
			if ( retVal.IsSuccess ) 
				retVal = AddCaseTypeNodes( nCatKey, sNodeID  );

			return retVal;
		}

		/// <summary>
		/// Adds a TYPE_ node per case type in the category, labelled with its code and description.
		/// Each case type's review types are loaded to decide whether to send CmdNoMoreTreeNodes
		/// for it. After the loop, the returned result is that of the last review type load.
		/// </summary>
		private Result AddCaseTypeNodes( int nKey, string sNodeId )
		{
			Result retVal = Result.Success;

			try
			{
                ICaseTypeCollection colCaseTypes = (ICaseTypeCollection)NewComponent( "Welririx.CDR.CodeEnforcement.CaseTypeCollection", CurrentUser );
				if ( colCaseTypes == null )
				{ 
					OpenMessageBox( "Failed to create CaseTypeCollection component." );
					return retVal;
				}
				colCaseTypes.CaseTypeCategory = nKey;

				retVal = colCaseTypes.Load();
				if ( retVal.IsSuccess && !retVal.IsNoDataFound )
				{
					foreach( ICaseType caseType in colCaseTypes )
					{
						string curCT			= caseType.CaseType;
						int curKey				= caseType.CaseTypeKey;
						TreeNodeWeb newNode		= new TreeNodeWeb( "TYPE_" + curKey.ToString(), curCT + " - " + caseType.Description );
						newNode.IconUrl			= m_CaseTypeImageFile;
						Page.AddCommand( new Welririx.UI.Web.Controls.CmdAddTreeNode( m_CASETYPE_TREE_ID, sNodeId, newNode, true ) ); 
					

						IReviewTypeCollection colReviewTypes = (IReviewTypeCollection)NewComponent( "Welririx.CDR.CodeEnforcement.ReviewTypeCollection", CurrentUser );
						if ( colReviewTypes != null )
						{
							colReviewTypes.CaseType = curKey;
							retVal = colReviewTypes.Load();
							if ( retVal.IsSuccess && retVal.IsNoDataFound )
							{
								Page.AddCommand( new Welririx.UI.Web.Controls.CmdNoMoreTreeNodes( m_CASETYPE_TREE_ID, "TYPE_" + curKey.ToString() ) );
							}
						}// end IReviewTypeCollection != NULL
					}// end foreach
				}// end colCaseTypes.IsSuccess
			}
			catch (Exception ex)
			{ 
				OpenErrorBox( ex );
			}
			return retVal;
		}


		/// <summary>
		/// Loads the case type named by the TYPE_ node to confirm it exists, then adds its review
		/// type nodes. Example: "TYPE_7" gives key 7.
		/// </summary>
		private Result PopulateCaseType( string sNodeId )
		{ 
			Result retVal = Result.Success;

			try
			{ 
				int key		= Converter.CastToInt( sNodeId.Substring( 5, sNodeId.Length - 5 ) );

                ICaseType aType = (ICaseType)NewComponent( "Welririx.CDR.CodeEnforcement.CaseType", CurrentUser );
				if ( aType != null )
				{ 
					aType.CaseTypeKey = key;
					retVal = aType.LoadByKey();
					if ( retVal.IsSuccess && !retVal.IsNoDataFound )
					{ 
						retVal = AddReviewTypeNode( key, sNodeId );
					}
				}
			}
			catch (Exception ex)
			{ 
				OpenErrorBox( ex );
			}

			return retVal;
		}


		/// <summary>
		/// Adds one REVW_ node per review type of the case type, encoding the review type key and
		/// then the case type key, as in "REVW_12_7". No CmdNoMoreTreeNodes is sent for these
		/// nodes, so expanding one reaches AddAssignmentGroupNode.
		/// </summary>
		private Result AddReviewTypeNode( int nCaseTypeKey, string sNodeId )
		{
			Result retVal = Result.Success;

			try
			{
				IReviewTypeCollection colReviewTypes = (IReviewTypeCollection)NewComponent( "Welririx.CDR.CodeEnforcement.ReviewTypeCollection", CurrentUser );
				if ( colReviewTypes != null )
				{ 
					colReviewTypes.CaseType = nCaseTypeKey;
					retVal					= colReviewTypes.Load();
					if ( retVal.IsSuccess && !retVal.IsNoDataFound )
					{
						foreach( IReviewType rType in colReviewTypes )
						{ 
							int curKey				= rType.ReviewTypeKey;
							string curVal			= "REVW_" + curKey.ToString() + "_" + nCaseTypeKey.ToString() ;
							string rTypeCode		= rType.Code;
							string rTypeDesc		= rType.Description;
							TreeNodeWeb newNode		= new TreeNodeWeb( curVal, rTypeCode + " - " + rTypeDesc );

							if ( CurrentUser.HasAccess( m_REVIEW_ASSIGNMENT_SETUP_ACCESS ) &&
								CurrentUser.HasAccess( m_GET_ASSIGNED_REVIEWERS_ACCESS ) ) 
							{
								newNode.ContextMenu.Add( new MenuCommand( "Get Assignments", "OnReviewTypeGetAssignments" ) );
							}		
							
							newNode.IconUrl			= m_ReviewImageFile;

							Page.AddCommand( new Welririx.UI.Web.Controls.CmdAddTreeNode( m_CASETYPE_TREE_ID, sNodeId, newNode, true ) );
						}// end colReviewTypes foreach
					}// end colReviewTypes.IsSuccess
				} // end colReviewTypes != NULL
			}
			catch (Exception ex)
			{ 
				OpenErrorBox( ex );
			}

			return retVal;
		}


		/// <summary>
		/// Adds a node for every currently active assignment group under the review type node. The
		/// group query sets no filter, so every review type node lists the same active groups. Each
		/// group node encodes the group, review type and case type for DisplayNodeGrid and
		/// OnGetAssignments, and is marked with CmdNoMoreTreeNodes.
		/// </summary>
		private Result AddAssignmentGroupNode( string sReviewTypeNodeId )
		{ 
			Result retVal = Result.Success;

			try
			{
				ICaseReviewAssignmentGroupCollection colReviewAssignGroup = (ICaseReviewAssignmentGroupCollection)NewComponent( "Welririx.CDR.CodeEnforcement.CaseReviewAssignmentGroupCollection", CurrentUser );
				if ( colReviewAssignGroup != null )
				{ 
					retVal = colReviewAssignGroup.Load();
					if ( retVal.IsSuccess && !retVal.IsNoDataFound )
					{
						// DateTime.Now is read once, so every group is tested against the same
						// moment.
						DateTime defaultDate		= DateTime.MinValue;
						DateTime nowDate			= DateTime.Now;
						foreach( ICaseReviewAssignmentGroup assignGroup in colReviewAssignGroup )
						{ 
							DateTime efDate				= assignGroup.EffectiveDate;
							DateTime exDate				= assignGroup.ExpireDate;
							// A date equal to DateTime.MinValue counts as unset. A group is shown
							// when its effective date is unset or not after now, and its expire
							// date is unset or after now.
							if ( ( efDate.CompareTo( defaultDate ) == 0 || efDate.CompareTo( nowDate ) <= 0 ) &&
								( exDate.CompareTo( defaultDate ) == 0 || exDate.CompareTo( nowDate ) > 0 ) )
							{ 
								string curValue				= assignGroup.AssignmentGroup;						
								int prefixEndPos				= sReviewTypeNodeId.IndexOf("_");
								int lastUnderscorePos			= sReviewTypeNodeId.LastIndexOf("_");			
								// For "REVW_12_7", prefixEndPos is 4 (the prefix's own '_') and
								// lastUnderscorePos is 7, so the length is 2 and rType is "12".
								string rType				= sReviewTypeNodeId.Substring( 5, lastUnderscorePos - prefixEndPos - 1);
								string cType				= sReviewTypeNodeId.Substring( lastUnderscorePos + 1 );
								string newNodeVal			= "AGRP*" + curValue + "*" + rType + "*" + cType;
								TreeNodeWeb newNode			= new TreeNodeWeb( newNodeVal,  curValue );
								newNode.IconUrl				= m_AssignmentGroupImageFile;

								if ( CurrentUser.HasAccess( m_REVIEW_ASSIGNMENT_SETUP_ACCESS ) &&
									CurrentUser.HasAccess( m_GET_ASSIGNED_REVIEWERS_ACCESS ) ) 
								{
									newNode.ContextMenu.Add( new MenuCommand( "Get Assignments", "OnGetAssignments" ) );
								}

								Page.AddCommand( new Welririx.UI.Web.Controls.CmdAddTreeNode( m_CASETYPE_TREE_ID, sReviewTypeNodeId, newNode, true ) );
								Page.AddCommand( new Welririx.UI.Web.Controls.CmdNoMoreTreeNodes( m_CASETYPE_TREE_ID,  newNodeVal ) );
							}
						}
					}

				}
			}
			catch (Exception ex)
			{
				OpenErrorBox( ex );
			}
			return retVal;
		}
		#endregion Tree Setup


		#region private helpers

		/// <summary>
		/// Finds the first control value key ending with sName, using the same suffix match as
		/// GetGridName; SaveAssignment uses it to locate the grid state. Returns an empty string
		/// when nothing matches.
		/// </summary>
		private string GetControlName( string sName)
		{ 
			string retVal = "";
			string testName = "";

			IDictionaryEnumerator idEnum = VContext.ControlValues.GetEnumerator();
			if (idEnum != null)
			{
				while (idEnum.MoveNext())
				{ 
					testName = idEnum.Key.ToString();
					if ( testName.EndsWith( sName ) )
					{ 
						retVal = testName;
						break;
					}
				}
			}
			return retVal;
		}

		#endregion private helpers
	}
}
