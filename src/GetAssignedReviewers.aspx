<page title="Get Assigned Reviewers">
	<grid id="gdReviewTypes" source="ReviewType" key="ReviewTypeKey">
		<column id="gcReviewTypeKey" text="Review Type Key" field="ReviewTypeKey" />
		<column id="gcCode" text="Code" field="Code" />
		<column id="gcDescription" text="Description" field="Description" />
	</grid>
	<button id="btnOK" text="OK" onclick="OnValidate" />
	<button id="btnClose" text="Close" onclick="OnClose" />
</page>
