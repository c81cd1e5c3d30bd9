/*
 * Loads review assignment groups from SQLite: one by its name, or all of them ordered by name.
 * Both paths fill through the same select and Fill, so a loaded group gets its key, name and dates
 * from the row. A load that finds no row leaves the object as it was and returns NoDataFound.
 */
using System;
using System.Collections;
using Microsoft.Data.Sqlite;
using Welririx.Core;

namespace Welririx.CDR.CodeEnforcement
{
	public interface ICaseReviewAssignmentGroup
	{
		/// <summary>
		/// The group's unique name.
		/// </summary>
		string AssignmentGroup { get; set; }
		int AssignmentGroupKey { get; }
		DateTime EffectiveDate { get; }
		DateTime ExpireDate { get; }
		Result Load();
		Result LoadByID();
	}

	public interface ICaseReviewAssignmentGroupCollection : IEnumerable
	{
		Result Load();
	}

	/// <summary>
	/// An assignment group, loaded by its name. An unset date reads as DateTime.MinValue.
	/// </summary>
	public class CaseReviewAssignmentGroup : ServerComponent, ICaseReviewAssignmentGroup
	{
		/// <summary>
		/// Fill reads these four columns by position.
		/// </summary>
		internal const string m_SELECT = "SELECT AssignmentGroupKey, AssignmentGroup, EffectiveDate, ExpireDate FROM CaseReviewAssignmentGroup";

		public string AssignmentGroup { get; set; }
		public int AssignmentGroupKey { get; private set; }
		public DateTime EffectiveDate { get; private set; }
		public DateTime ExpireDate { get; private set; }

		public Result Load()
		{
			// AssignmentGroup must be set first; it is the only lookup value.
			return Database.Read( m_SELECT + " WHERE AssignmentGroup = $group", reader => Fill( reader ), ( "$group", AssignmentGroup ) );
		}

		public Result LoadByID()
		{
			return Load();
		}

		internal CaseReviewAssignmentGroup Fill( SqliteDataReader reader )
		{
			AssignmentGroupKey	= reader.GetInt32( 0 );
			AssignmentGroup		= reader.GetString( 1 );
			// A null date becomes DateTime.MinValue, so an unset date reads the same as that
			// value.
			EffectiveDate		= reader.IsDBNull( 2 ) ? DateTime.MinValue : reader.GetDateTime( 2 );
			ExpireDate			= reader.IsDBNull( 3 ) ? DateTime.MinValue : reader.GetDateTime( 3 );
			return this;
		}
	}

	/// <summary>
	/// Every assignment group; the tree shows only those active today.
	/// </summary>
	public class CaseReviewAssignmentGroupCollection : BusinessCollection<CaseReviewAssignmentGroup>, ICaseReviewAssignmentGroupCollection
	{
		public Result Load()
		{
			return Load( CaseReviewAssignmentGroup.m_SELECT + " ORDER BY AssignmentGroup", reader => new CaseReviewAssignmentGroup().Fill( reader ) );
		}
	}
}
