/*
 * Holds review types as plain data and loads them from SQLite, each row into a new ReviewType,
 * optionally limited to one case type.
 */
using System.Collections;
using Welririx.Core;

namespace Welririx.CDR.CodeEnforcement
{
	public interface IReviewType
	{
		int ReviewTypeKey { get; set; }
		string Code { get; }
		string Description { get; }
	}

	public interface IReviewTypeCollection : IEnumerable
	{
		int CaseType { get; set; }
		Result Load();
	}

	public class ReviewType : IReviewType
	{
		public int ReviewTypeKey { get; set; }
		public string Code { get; set; }
		public string Description { get; set; }
	}

	/// <summary>
	/// The review types of CaseType; left at 0, every review type.
	/// </summary>
	public class ReviewTypeCollection : BusinessCollection<ReviewType>, IReviewTypeCollection
	{
		public int CaseType { get; set; }

		public Result Load()
		{
			// With CaseType at 0 every row passes; set to 2, only the review types of case type 2
			// load, ordered by Code.
			return Load( "SELECT ReviewTypeKey, Code, Description FROM ReviewType WHERE $caseType = 0 OR CaseType = $caseType ORDER BY Code",
				reader => new ReviewType { ReviewTypeKey = reader.GetInt32( 0 ), Code = reader.GetString( 1 ), Description = reader.GetString( 2 ) },
				( "$caseType", CaseType ) );
		}
	}
}
