-- Tables of the review assignment setup screen. An unset group date is NULL.
CREATE TABLE IF NOT EXISTS CaseTypeCategory (
	CaseTypeCategoryKey	INTEGER PRIMARY KEY,
	CategoryName		TEXT NOT NULL,
	ParentCategory		INTEGER REFERENCES CaseTypeCategory
);

CREATE TABLE IF NOT EXISTS CaseType (
	CaseTypeKey			INTEGER PRIMARY KEY,
	CaseType			TEXT NOT NULL,
	Description			TEXT NOT NULL DEFAULT '',
	CaseTypeCategory	INTEGER REFERENCES CaseTypeCategory
);

CREATE TABLE IF NOT EXISTS ReviewType (
	ReviewTypeKey		INTEGER PRIMARY KEY,
	Code				TEXT NOT NULL,
	Description			TEXT NOT NULL DEFAULT '',
	CaseType			INTEGER REFERENCES CaseType
);

CREATE TABLE IF NOT EXISTS CaseReviewAssignmentGroup (
	AssignmentGroupKey	INTEGER PRIMARY KEY,
	AssignmentGroup		TEXT NOT NULL UNIQUE,
	EffectiveDate		TEXT,
	ExpireDate			TEXT
);

CREATE TABLE IF NOT EXISTS CaseReviewAssignment (
	AssignmentKey		INTEGER PRIMARY KEY AUTOINCREMENT,
	CaseType			INTEGER NOT NULL REFERENCES CaseType,
	ReviewType			INTEGER NOT NULL REFERENCES ReviewType,
	AssignmentGroupKey	INTEGER NOT NULL REFERENCES CaseReviewAssignmentGroup,
	Reviewer			TEXT NOT NULL DEFAULT '',
	AssignmentArea		TEXT NOT NULL DEFAULT ''
);
