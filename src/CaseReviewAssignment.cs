/*
 * Reads and writes review assignments in SQLite through Database, keeping the group as a name in
 * memory and as a key in the table. Reads join the group table to turn the key back into a name.
 * Each write that takes a group looks up its key by that name inside the same statement, so an
 * unknown name saves no row and Database.Execute reports a failure. The collection reuses the
 * single-row select and Fill, adding filters that 0 turns off.
 */
using System.Collections;
using Microsoft.Data.Sqlite;
using Welririx.Core;
using Welririx.Resources;

namespace Welririx.CDR.CodeEnforcement
{
	public interface ICaseReviewAssignment
	{
		int AssignmentKey { get; set; }
		ICaseType CaseType { get; }
		IReviewType ReviewType { get; }
		ICaseReviewAssignmentGroup AssignmentGroup { get; }
		Employee Reviewer { get; }
		string AssignmentArea { get; set; }
		Result LoadByKey();
		Result AddReviewAssignment();
		Result UpdateReviewAssignment();
		Result DeleteReviewAssignment();
		Result CheckAssignmentArea( int reviewType, int assignmentKey, string assignmentGroup, string assignmentArea, ref bool isDuplicate );
	}

	public interface ICaseReviewAssignmentCollection : IEnumerable
	{
		int CaseType { get; set; }
		int ReviewType { get; set; }

		/// <summary>
		/// The group's key.
		/// </summary>
		int AssignmentGroup { get; set; }
		int Count { get; }
		Result Load();
		Result Clear();
	}

	/// <summary>
	/// A reviewer's assignment to an area, for a case type, review type and assignment group. The group
	/// is set by its name and saved by its key.
	/// </summary>
	public class CaseReviewAssignment : ServerComponent, ICaseReviewAssignment
	{
		/// <summary>
		/// Fill reads these columns by position, so their order must stay in step with it; the LEFT
		/// JOIN keeps an assignment whose group row is gone, with a null group name.
		/// </summary>
		internal const string m_SELECT = "SELECT a.AssignmentKey, a.CaseType, a.ReviewType, g.AssignmentGroup, a.Reviewer, a.AssignmentArea"
			+ " FROM CaseReviewAssignment a LEFT JOIN CaseReviewAssignmentGroup g ON g.AssignmentGroupKey = a.AssignmentGroupKey";
		/// <summary>
		/// Yields NULL when no group has that name, which the writes and the duplicate check rely
		/// on.
		/// </summary>
		private const string m_GROUP_KEY = "(SELECT AssignmentGroupKey FROM CaseReviewAssignmentGroup WHERE AssignmentGroup = $group)";

		public int AssignmentKey { get; set; }
		public ICaseType CaseType { get; } = new CaseType();
		public IReviewType ReviewType { get; } = new ReviewType();
		public ICaseReviewAssignmentGroup AssignmentGroup { get; } = new CaseReviewAssignmentGroup();
		public Employee Reviewer { get; } = new Employee();
		public string AssignmentArea { get; set; }

		public Result LoadByKey()
		{
			return Database.Read( m_SELECT + " WHERE a.AssignmentKey = $key", reader => Fill( reader ), ( "$key", AssignmentKey ) );
		}

		public Result AddReviewAssignment()
		{
			// For an unknown group the WHERE makes the SELECT return no row, so nothing is
			// inserted rather than a row with a null group key.
			return Database.Execute( "INSERT INTO CaseReviewAssignment (CaseType, ReviewType, AssignmentGroupKey, Reviewer, AssignmentArea)"
				+ " SELECT $caseType, $reviewType, " + m_GROUP_KEY + ", $reviewer, $area WHERE " + m_GROUP_KEY + " IS NOT NULL", Values() );
		}

		public Result UpdateReviewAssignment()
		{
			// Needs AssignmentKey to match a row and the group name to exist; otherwise no row
			// changes and the call fails.
			return Database.Execute( "UPDATE CaseReviewAssignment SET CaseType = $caseType, ReviewType = $reviewType, AssignmentGroupKey = " + m_GROUP_KEY
				+ ", Reviewer = $reviewer, AssignmentArea = $area WHERE AssignmentKey = $key AND " + m_GROUP_KEY + " IS NOT NULL", Values() );
		}

		public Result DeleteReviewAssignment()
		{
			return Database.Execute( "DELETE FROM CaseReviewAssignment WHERE AssignmentKey = $key", ( "$key", AssignmentKey ) );
		}

		/// <summary>
		/// A duplicate is another assignment (its key is not assignmentKey) with the same review type, group
		/// and area.
		/// </summary>
		public Result CheckAssignmentArea( int reviewType, int assignmentKey, string assignmentGroup, string assignmentArea, ref bool isDuplicate )
		{
			// An unknown group name makes the key NULL, so nothing matches and the area is never
			// reported as a duplicate.
			Result retVal = Database.Read( "SELECT 1 FROM CaseReviewAssignment WHERE ReviewType = $reviewType AND AssignmentGroupKey = " + m_GROUP_KEY
				+ " AND AssignmentArea = $area AND AssignmentKey <> $key", reader => { },
				( "$reviewType", reviewType ), ( "$key", assignmentKey ), ( "$group", assignmentGroup ), ( "$area", assignmentArea ) );
			// The callback reads nothing because finding any row is enough; NoDataFound counts as
			// success but not as a duplicate.
			isDuplicate = retVal.IsSuccess && !retVal.IsNoDataFound;
			return retVal;
		}

		internal CaseReviewAssignment Fill( SqliteDataReader reader )
		{
			AssignmentKey						= reader.GetInt32( 0 );
			CaseType.CaseTypeKey				= reader.GetInt32( 1 );
			ReviewType.ReviewTypeKey			= reader.GetInt32( 2 );
			// A null name, from the LEFT JOIN finding no group, becomes an empty string.
			AssignmentGroup.AssignmentGroup		= reader.IsDBNull( 3 ) ? "" : reader.GetString( 3 );
			Reviewer.EmployeeID					= reader.GetString( 4 );
			AssignmentArea						= reader.GetString( 5 );
			return this;
		}

		private (string Name, object Value)[] Values()
		{
			// Every write binds all six values, and each statement uses only the names it
			// mentions.
			return new (string Name, object Value)[] { ( "$key", AssignmentKey ), ( "$caseType", CaseType.CaseTypeKey ), ( "$reviewType", ReviewType.ReviewTypeKey ),
				( "$group", AssignmentGroup.AssignmentGroup ), ( "$reviewer", Reviewer.EmployeeID ), ( "$area", AssignmentArea ) };
		}
	}

	/// <summary>
	/// The assignments of CaseType, ReviewType and AssignmentGroup (the group's key); a filter left at 0
	/// filters nothing.
	/// </summary>
	public class CaseReviewAssignmentCollection : BusinessCollection<CaseReviewAssignment>, ICaseReviewAssignmentCollection
	{
		public int CaseType { get; set; }
		public int ReviewType { get; set; }
		public int AssignmentGroup { get; set; }

		public Result Load()
		{
			// A filter at 0 matches every row. With CaseType 3 and the others at 0, all
			// assignments of case type 3 load, ordered by key.
			return Load( CaseReviewAssignment.m_SELECT + " WHERE ($caseType = 0 OR a.CaseType = $caseType) AND ($reviewType = 0 OR a.ReviewType = $reviewType)"
				+ " AND ($group = 0 OR a.AssignmentGroupKey = $group) ORDER BY a.AssignmentKey",
				reader => new CaseReviewAssignment().Fill( reader ),
				( "$caseType", CaseType ), ( "$reviewType", ReviewType ), ( "$group", AssignmentGroup ) );
		}
	}
}
