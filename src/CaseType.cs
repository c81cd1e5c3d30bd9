using System.Collections;
using Welririx.Core;

namespace Welririx.CDR.CodeEnforcement
{
	public interface ICaseType
	{
		int CaseTypeKey { get; set; }

		/// <summary>
		/// The case type's code.
		/// </summary>
		string CaseType { get; }
		string Description { get; }
		Result LoadByKey();
	}

	public interface ICaseTypeCollection : IEnumerable
	{
		int CaseTypeCategory { get; set; }
		Result Load();
	}

	/// <summary>
	/// A class cannot hold a member of its own name, so the code is Code here and CaseType through ICaseType.
	/// </summary>
	public class CaseType : ServerComponent, ICaseType
	{
		public int CaseTypeKey { get; set; }
		public string Code { get; set; }
		public string Description { get; set; }

		string ICaseType.CaseType
		{
			get { return Code; }
		}

		public Result LoadByKey()
		{
			return Database.Read( "SELECT CaseType, Description FROM CaseType WHERE CaseTypeKey = $key",
				reader => { Code = reader.GetString( 0 ); Description = reader.GetString( 1 ); },
				( "$key", CaseTypeKey ) );
		}
	}

	/// <summary>
	/// The case types in CaseTypeCategory; left at 0, every case type.
	/// </summary>
	public class CaseTypeCollection : BusinessCollection<CaseType>, ICaseTypeCollection
	{
		public int CaseTypeCategory { get; set; }

		public Result Load()
		{
			return Load( "SELECT CaseTypeKey, CaseType, Description FROM CaseType WHERE $category = 0 OR CaseTypeCategory = $category ORDER BY CaseType",
				reader => new CaseType { CaseTypeKey = reader.GetInt32( 0 ), Code = reader.GetString( 1 ), Description = reader.GetString( 2 ) },
				( "$category", CaseTypeCategory ) );
		}
	}
}
