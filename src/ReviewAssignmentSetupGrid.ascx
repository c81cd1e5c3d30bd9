<control>
	<grid id="gdAssignmentList" source="CaseReviewAssignment" key="AssignmentKey">
		<column id="gcAssignmentKey" text="Assignment Key" field="AssignmentKey" />
		<column id="gcReviewer" text="Reviewer" field="Reviewer.EmployeeID" onpopup="ReviewerPopupSearch" />
		<column id="gcAssignmentArea" text="Assignment Area" field="AssignmentArea" />
	</grid>
</control>
