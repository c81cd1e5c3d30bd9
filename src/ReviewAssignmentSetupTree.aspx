<page title="Review Assignment Setup">
	<tree id="trCaseTypeTree" root="treeNodeCaseTypes" text="Case Types" onexpand="ExpandSelectedNode" onselect="DisplayNodeGrid" />
	<container id="uccTypes" />
	<button id="btnOK" text="OK" onclick="OnValidate" />
	<button id="btnClose" text="Close" onclick="OnClose" />
</page>
