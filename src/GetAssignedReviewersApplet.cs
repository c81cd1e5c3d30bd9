using System;
using Welririx.Core;
using Welririx.Common.Utilities;
using Welririx.UI.Web.CollectionDisplays;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// Child screen behind "Get Assignments". The parent passes (case type, review type, DuplicateType)
	/// or (case type, review type, group, DuplicateType). The user picks the review type whose assigned
	/// reviewers to get, and OK copies its assignments, only the passed group's when a group was passed,
	/// to the passed case type and review type in the same groups.
	/// </summary>
	public class GetAssignedReviewersApplet : Welririx.UI.Web.VisualApplet
	{
		/// <summary>
		/// How the copies meet the target's assignments: ALL copies every one, REPLACE first deletes the
		/// target's, CONCATENTATE keeps them and skips a copy whose area is taken. CANCEL copies nothing.
		/// </summary>
		public enum DuplicateType { ALL, REPLACE, CONCATENTATE, CANCEL }

		private const string m_REVIEWTYPECOL		= "ReviewType";
		private const string m_REVIEWTYPE_GRID_ID	= "gdReviewTypes";

		protected override string PageUrl
		{
			get { return PagePath + "/GetAssignedReviewers.aspx"; }
		}

		/// <summary>
		/// Every review type goes into CompList for the grid to pick from.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result res = Result.Success;
			try
			{
				IReviewTypeCollection colReviewTypes = (IReviewTypeCollection)NewComponent( "Welririx.CDR.CodeEnforcement.ReviewTypeCollection", CurrentUser );
				res = colReviewTypes.Load();
				CompList.Add( colReviewTypes, m_REVIEWTYPECOL );
			}
			catch (Exception ex)
			{
				OpenErrorBox( ex );
			}
			return res;
		}

		/// <summary>
		/// Copies the picked review type's assignments, then closes so the parent redisplays its grid. The
		/// source is loaded before REPLACE deletes, so a review type can be copied onto itself.
		/// </summary>
		public Result OnValidate()
		{
			Result retVal = Result.Success;

			try
			{
				GridState oGrid = GetControlValue( m_REVIEWTYPE_GRID_ID ) as GridState;
				if ( oGrid == null || oGrid.SelectedKey == null )
				{
					OpenMessageBox( "Pick the review type whose assigned reviewers to get." );
					return retVal;
				}

				int iCType				= (int)Arguments[0];
				int iRType				= (int)Arguments[1];
				string assignGroup		= Arguments.Length > 3 ? (string)Arguments[2] : "";
				DuplicateType uType		= (DuplicateType)Arguments[ Arguments.Length - 1 ];

				ICaseReviewAssignmentCollection colSource = (ICaseReviewAssignmentCollection)NewComponent( "Welririx.CDR.CodeEnforcement.CaseReviewAssignmentCollection", CurrentUser );
				ICaseReviewAssignmentCollection colTarget = (ICaseReviewAssignmentCollection)NewComponent( "Welririx.CDR.CodeEnforcement.CaseReviewAssignmentCollection", CurrentUser );
				if ( assignGroup.Length > 0 )
				{
					ICaseReviewAssignmentGroup group = (ICaseReviewAssignmentGroup)NewComponent( "Welririx.CDR.CodeEnforcement.CaseReviewAssignmentGroup", CurrentUser );
					group.AssignmentGroup = assignGroup;
					retVal = group.Load();
					if ( !retVal.IsSuccess || retVal.IsNoDataFound )
						return retVal;
					colSource.AssignmentGroup = colTarget.AssignmentGroup = group.AssignmentGroupKey;
				}

				colSource.ReviewType	= Converter.CastToInt( oGrid.SelectedKey );
				retVal					= colSource.Load();

				if ( retVal.IsSuccess && uType == DuplicateType.REPLACE )
				{
					colTarget.CaseType		= iCType;
					colTarget.ReviewType	= iRType;
					retVal					= colTarget.Load();
					foreach ( ICaseReviewAssignment aRvw in colTarget )
					{
						if ( retVal.IsSuccess )
							retVal = aRvw.DeleteReviewAssignment();
					}
				}

				foreach ( ICaseReviewAssignment source in colSource )
				{
					if ( !retVal.IsSuccess )
						break;

					bool bIsDup = false;
					ICaseReviewAssignment aRvw = (ICaseReviewAssignment)NewComponent( "Welririx.CDR.CodeEnforcement.CaseReviewAssignment", CurrentUser );
					if ( uType == DuplicateType.CONCATENTATE )
						retVal = aRvw.CheckAssignmentArea( iRType, 0, source.AssignmentGroup.AssignmentGroup, source.AssignmentArea, ref bIsDup );

					if ( retVal.IsSuccess && !bIsDup )
					{
						aRvw.CaseType.CaseTypeKey				= iCType;
						aRvw.ReviewType.ReviewTypeKey			= iRType;
						aRvw.AssignmentGroup.AssignmentGroup	= source.AssignmentGroup.AssignmentGroup;
						aRvw.Reviewer.EmployeeID				= source.Reviewer.EmployeeID;
						aRvw.AssignmentArea						= source.AssignmentArea;
						retVal									= aRvw.AddReviewAssignment();
					}
				}

				if ( retVal.IsSuccess )
					retVal = CloseView();
			}
			catch (Exception ex)
			{
				OpenErrorBox( ex );
			}

			return retVal;
		}

		public Result OnClose()
		{
			return CloseView();
		}
	}
}
