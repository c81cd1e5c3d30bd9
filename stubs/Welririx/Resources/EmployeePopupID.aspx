<!-- Stand-in for the Welririx resources module's employee popup view. -->
<page title="Employee Search">
	<grid id="gdEmployees" key="EmployeeID">
		<column id="gcEmployeeID" text="Employee ID" field="EmployeeID" />
	</grid>
	<button id="btnOK" text="OK" onclick="OnValidate" />
	<button id="btnClose" text="Close" onclick="OnClose" />
</page>
