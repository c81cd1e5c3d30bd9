/*
 * Checks the menus that copy assignments from another review type into a review type, or into one
 * group of it. When the target has none stored, the copy happens at once; otherwise a modal asks
 * first, and its answer decides what is kept.
 */
using Xunit;

namespace Welririx.CDR.CodeEnforcement.Tests
{
	public class GetAssignmentsTests
	{
		[Fact]
		public void ReviewTypeMenuGetsAllOfThePickedReviewTypeOrFirstAsksWhenAssignmentsExist()
		{
			using Screen screen = new Screen( 29382, 29383 );
			screen.Expand( "TYPE_8" );
			screen.Menu( "REVW_14_8" );
			screen.GetFrom( 12 );
			// Review type 14 had no rows, so it gets all three of review type 12's rows under case
			// type 7.
			Assert.Equal( "North:E1:A1 North:E2:A2 South:E3:A3", screen.Assignments( 8, 14 ) );

			screen.Expand( "TYPE_7" );
			screen.Menu( "REVW_12_7" );
			// Review type 12 already holds rows, so the modal page opens instead of the picker.
			Assert.Equal( "CDR/CodeEnforcement/HasReviewAssignments.aspx", screen.Page.Url );
			Assert.Equal( "Assignments Exist", screen.Page.Title );
		}

		[Fact]
		public void GroupMenuGetsOnlyThatGroupsAssignmentsAndTheGridShowsThem()
		{
			using Screen screen = new Screen( 29382, 29383 );
			screen.Expand( "REVW_13_7" );
			screen.Menu( "AGRP*South*13*7" );
			screen.GetFrom( 12 );
			Assert.Equal( "North:E4:A1 South:E3:A3", screen.Assignments( 7, 13 ) );
			// Only South's row is copied, and its new key 5 follows the seeded keys 1 to 4.
			Assert.Equal( "5:E3:A3", screen.Rows() );

			screen.Menu( "AGRP*North*13*7" );
			Assert.Equal( "Assignments Exist", screen.Page.Title );
		}

		/// <summary>
		/// With Add, E1:A1 is missing from the result because North's area A1 is already held by
		/// E4.
		/// </summary>
		[Theory]
		[InlineData( "btnReplace", "North:E1:A1 North:E2:A2 South:E3:A3" )]
		[InlineData( "btnAdd", "North:E2:A2 North:E4:A1 South:E3:A3" )]
		[InlineData( "btnCancel", "North:E4:A1" )]
		public void TheModalsAnswerReplacesAddsToOrKeepsTheAssignments( string button, string assignments )
		{
			using Screen screen = new Screen( 29382, 29383 );
			object colAssignments = screen.Applet.CompList.GetByID( "CaseReviewAssignment" );
			screen.Expand( "TYPE_7" );
			screen.Menu( "REVW_13_7" );
			screen.Click( button );
			// Cancel keeps E4 and needs no review type to be picked.
			if ( button != "btnCancel" )
				screen.GetFrom( 12 );

			Assert.Equal( assignments, screen.Assignments( 7, 13 ) );
			Assert.Same( screen.Applet, screen.Applet.ActiveApplet );
			Assert.Equal( "CDR/CodeEnforcement/ReviewAssignmentSetupTree.aspx", screen.Page.Url );
			Assert.Same( colAssignments, screen.Applet.CompList.GetByID( "CaseReviewAssignment" ) );
		}
	}
}
