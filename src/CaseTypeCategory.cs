/*
 * Holds case type categories as plain data and loads them from SQLite, optionally limited to the
 * children of one parent category, ordered by name.
 */
using System.Collections;
using Welririx.Core;

namespace Welririx.CDR.CodeEnforcement
{
	public interface ICaseTypeCategory
	{
		int CaseTypeCategoryKey { get; }
		string CategoryName { get; }
	}

	public interface ICaseTypeCategoryCollection : IEnumerable
	{
		int ParentCategory { get; set; }
		Result Load();
	}

	public class CaseTypeCategory : ICaseTypeCategory
	{
		public int CaseTypeCategoryKey { get; set; }
		public string CategoryName { get; set; }
	}

	/// <summary>
	/// The categories whose parent is ParentCategory; left at 0, every category.
	/// </summary>
	public class CaseTypeCategoryCollection : BusinessCollection<CaseTypeCategory>, ICaseTypeCategoryCollection
	{
		public int ParentCategory { get; set; }

		public Result Load()
		{
			// With $parent at 0 the first test is true for every row; ParentCategory 4 loads only
			// the categories whose parent is 4.
			return Load( "SELECT CaseTypeCategoryKey, CategoryName FROM CaseTypeCategory WHERE $parent = 0 OR ParentCategory = $parent ORDER BY CategoryName",
				reader => new CaseTypeCategory { CaseTypeCategoryKey = reader.GetInt32( 0 ), CategoryName = reader.GetString( 1 ) },
				( "$parent", ParentCategory ) );
		}
	}
}
