-- Version 13: the edit state is shown as "Edit State" and exported to XML as editstate, as in new databases
UPDATE tbl_column_definitions SET displayname = 'Edit State', xmlexportfield = 'editstate'
  WHERE columnname = 'editstate' AND sourcetable = 'tbl_translation';
