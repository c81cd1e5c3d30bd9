/*
 * Checks the setup screen's tree, its assignment grid and the reviewer popup against the seeded
 * database. The tests cover which nodes each expansion lists, which menus need both rights, and
 * how adding, updating and deleting rows keep each area unique within a group.
 */
using Welririx.Resources;
using Xunit;

namespace Welririx.CDR.CodeEnforcement.Tests
{
	public class ReviewAssignmentSetupTests
	{
		/// <summary>
		/// Node menus appear only with both rights; the theory below shows that either one alone
		/// leaves them off.
		/// </summary>
		private const int m_SETUP = 29382;
		private const int m_GET = 29383;
		/// <summary>
		/// Group node ids give the group, the review type and the case type, separated by stars.
		/// </summary>
		private const string m_NORTH_12 = "AGRP*North*12*7";

		[Fact]
		public void OpeningShowsTheTreePageWithTheAssignmentCollection()
		{
			using Screen screen = new Screen( m_SETUP, m_GET );
			Assert.Equal( "CDR/CodeEnforcement/ReviewAssignmentSetupTree.aspx", screen.Page.Url );
			Assert.IsType<CaseReviewAssignmentCollection>( screen.Applet.CompList.GetByID( "CaseReviewAssignment" ) );
		}

		[Fact]
		public void ExpandingListsChildCategoriesCaseTypesReviewTypesAndTheGroupsActiveToday()
		{
			using Screen screen = new Screen( m_SETUP, m_GET );
			screen.Expand( "treeNodeCaseTypes" );
			screen.Expand( "TCAT_2" );
			screen.Expand( "TYPE_7" );
			screen.Expand( "REVW_12_7" );
			// A trailing dot marks a node reported as having no children, such as TYPE_9, which
			// has no review types. Groups Old and Later are absent because their date ranges
			// exclude today.
			Assert.Equal( "treeNodeCaseTypes>TCAT_2 treeNodeCaseTypes>TYPE_9. treeNodeCaseTypes>TYPE_8 TCAT_2>TCAT_3. TCAT_2>TYPE_7"
				+ " TYPE_7>REVW_12_7[OnReviewTypeGetAssignments] TYPE_7>REVW_13_7[OnReviewTypeGetAssignments]"
				+ " REVW_12_7>AGRP*North*12*7[OnGetAssignments]. REVW_12_7>AGRP*South*12*7[OnGetAssignments].", screen.Tree() );
		}

		[Theory]
		[InlineData( m_SETUP )]
		[InlineData( m_GET )]
		public void WithoutBothRightsNodesGetNoMenu( int right )
		{
			using Screen screen = new Screen( right );
			screen.Expand( "TYPE_7" );
			screen.Expand( "REVW_12_7" );
			Assert.Equal( "TYPE_7>REVW_12_7 TYPE_7>REVW_13_7 REVW_12_7>AGRP*North*12*7. REVW_12_7>AGRP*South*12*7.", screen.Tree() );
		}

		[Fact]
		public void SelectingAGroupShowsItsAssignmentsAndAnyOtherNodeTheBlankView()
		{
			using Screen screen = new Screen( m_SETUP, m_GET );
			screen.Select( m_NORTH_12 );
			Assert.Equal( "CDR/CodeEnforcement/ReviewAssignmentSetupGrid.ascx", screen.Page.Views[ "uccTypes" ] );
			// Each row reads key, reviewer and area, here for North under review type 12.
			Assert.Equal( "1:E1:A1 2:E2:A2", screen.Rows() );

			screen.Select( "TYPE_7" );
			Assert.Equal( "CDR/CodeEnforcement/ReviewAssignmentBlank.ascx", screen.Page.Views[ "uccTypes" ] );
		}

		[Fact]
		public void AddingARowSavesItUnlessItsAreaIsTakenInTheGroup()
		{
			using Screen screen = new Screen( m_SETUP, m_GET );
			screen.Select( m_NORTH_12 );
			// A null key adds a row, which gets key 5 after the seeded keys.
			screen.Post( null, "E9", "A3" );
			Assert.Equal( "1:E1:A1 2:E2:A2 5:E9:A3", screen.Rows() );

			screen.Post( null, "E8", "A1" );
			Assert.Equal( "1:E1:A1 2:E2:A2 5:E9:A3", screen.Rows() );
			// Row 1 already holds area A1 in North, so the new row is refused and the message is
			// tied to the reviewer column.
			Assert.Equal( "uccTypes_gdAssignmentList!gcReviewer: The assignment area has been assigned to another record.", Assert.Single( screen.Page.Messages ) );
		}

		[Fact]
		public void UpdatingARowMayKeepItsOwnAreaButNotTakeAnotherRowsArea()
		{
			using Screen screen = new Screen( m_SETUP, m_GET );
			screen.Select( m_NORTH_12 );
			// Row 1 may change its reviewer while keeping its own area A1.
			screen.Post( "1", "E5", "A1" );
			Assert.Equal( "1:E5:A1 2:E2:A2", screen.Rows() );

			screen.Post( "1", "E6", "A2" );
			Assert.Equal( "1:E5:A1 2:E2:A2", screen.Rows() );
			Assert.Single( screen.Page.Messages );
		}

		[Fact]
		public void DeletingARowRemovesItAndAKeyOfNoRowChangesNothing()
		{
			using Screen screen = new Screen( m_SETUP, m_GET );
			screen.Select( m_NORTH_12 );
			// A key with no values deletes that row.
			screen.Post( "2" );
			Assert.Equal( "1:E1:A1", screen.Rows() );

			// Key 99 matches no row, yet the post still reports success.
			Assert.True( screen.Post( "99" ).IsSuccess );
			Assert.Equal( "1:E1:A1", screen.Rows() );
		}

		[Fact]
		public void PickingAReviewerWritesTheEmployeeIntoTheControlThatOpenedThePopup()
		{
			using Screen screen = new Screen( m_SETUP, m_GET );
			screen.Select( m_NORTH_12 );
			screen.Applet.RaiseControlEvent( "gcReviewer", "onpopup", null );
			Assert.IsType<EmployeePopupIDApplet>( screen.Applet.ActiveApplet );

			screen.Applet.ActiveApplet.PickGridRow( "gdEmployees", "E42" );
			screen.Click( "btnOK" );
			Assert.Same( screen.Applet, screen.Applet.ActiveApplet );
			// The picked employee goes into the value of the column control that raised the popup,
			// keyed by its full grid id.
			Assert.Equal( "E42", screen.Applet.VContext.ControlValues[ "uccTypes_gdAssignmentList!gcReviewer" ] );
		}

		[Fact]
		public void ClosingTheScreenClearsItsStateAndThePopupSource()
		{
			using Screen screen = new Screen( m_SETUP, m_GET );
			screen.Select( m_NORTH_12 );
			screen.Applet.RaiseControlEvent( "gcReviewer", "onpopup", null );
			screen.Click( "btnClose" );
			// After btnClose alone the session still holds state; only the btnOK that follows
			// clears it.
			Assert.NotEmpty( screen.Applet.VContext.Session );

			screen.Click( "btnOK" );
			Assert.Null( screen.Page );
			Assert.Empty( screen.Applet.VContext.Session );
		}
	}
}
