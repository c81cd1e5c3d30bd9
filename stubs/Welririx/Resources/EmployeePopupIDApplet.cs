// Stand-in for the Welririx resources module, which is outside this project: the employee that a
// reviewer is, and the popup that picks one. The user keys or picks an employee ID in the popup's grid;
// OK closes it with that grid's state, Close with nothing.
using Welririx.Core;

namespace Welririx.Resources
{
	public class Employee
	{
		public string EmployeeID { get; set; }
	}

	public class EmployeePopupIDApplet : Welririx.UI.Web.VisualApplet
	{
		protected override string PageUrl
		{
			get { return PagePath + "/EmployeePopupID.aspx"; }
		}

		public Result OnValidate()
		{
			return CloseView( GetControlValue( "gdEmployees" ) );
		}

		public Result OnClose()
		{
			return CloseView();
		}
	}
}
