-- Plant database tables that the Feeding functions read (only the columns they read).
CREATE TABLE PmtMixTerm (TermAddress INTEGER, TermCode TEXT, ShowName TEXT, DeleteFlag TEXT);
CREATE TABLE PmtMixAction (ActionAddress INTEGER, ActionCode TEXT, ShowName TEXT, DeleteFlag TEXT);
CREATE TABLE PmtMillAction (ActionAddress INTEGER, ShowName TEXT);
CREATE TABLE SysCode (TypeID TEXT, ItemCode TEXT, ItemName TEXT);
