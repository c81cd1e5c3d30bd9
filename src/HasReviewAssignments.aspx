<page title="Assignments Exist">
	<label text="Assignments already exist. Replace them, add to them, or cancel?" />
	<button id="btnReplace" text="Replace" onclick="OnHasAssignmentsReplaceClick" />
	<button id="btnAdd" text="Add" onclick="OnHasAssignmentsAddClick" />
	<button id="btnCancel" text="Cancel" onclick="OnHasAssignmentsCancelClick" />
</page>
