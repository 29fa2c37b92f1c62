-- TEMaster database (users, roles, languages, projects, databases, tasks, templates), as TEMasterDB reads and
-- writes it. Ids are uuids; the column order of tbl_roles and tbl_users is used by positional inserts.
-- Run once in an empty database by the server administrator (tests/pg-setup.sh does so).
CREATE TABLE tbl_meta (
  id serial NOT NULL PRIMARY KEY,
  metakey text NOT NULL,
  metavalue text NOT NULL
);

CREATE TABLE tbl_roles (
  id uuid NOT NULL DEFAULT gen_random_uuid() PRIMARY KEY,
  rolename text NOT NULL UNIQUE,
  description text,
  baseroleid uuid,
  isadmin boolean,
  canseeprojects boolean,
  cancreateprojects boolean,
  canadminroles boolean,
  canadminusers boolean,
  canseeothertasks boolean,
  default_canseeproject boolean,
  default_cancreatetasks boolean,
  default_canassigntasks boolean,
  default_caneditproject boolean,
  default_translation_r boolean,
  default_translation_w boolean,
  default_term_r boolean,
  default_term_w boolean,
  default_tm_r boolean,
  default_tm_w boolean,
  default_state_r boolean,
  default_state_w boolean,
  createuser text,
  changeuser text,
  createdate timestamp,
  changedate timestamp
);

CREATE TABLE tbl_users (
  id uuid NOT NULL DEFAULT gen_random_uuid() PRIMARY KEY,
  username text NOT NULL UNIQUE,
  fullname text,
  additionalinfo text,
  userroleid uuid NOT NULL REFERENCES tbl_roles (id) ON DELETE CASCADE,
  createuser text,
  changeuser text,
  createdate timestamp,
  changedate timestamp
);

CREATE TABLE tbl_userroles (
  roleid uuid NOT NULL REFERENCES tbl_roles (id) ON DELETE CASCADE,
  userid uuid NOT NULL REFERENCES tbl_users (id) ON DELETE CASCADE,
  createuser text,
  createdate timestamp,
  changeuser text,
  changedate timestamp,
  PRIMARY KEY (roleid, userid)
);

CREATE TABLE tbl_languages (
  id uuid NOT NULL DEFAULT gen_random_uuid() PRIMARY KEY,
  language_iso text NOT NULL,
  language_full text,
  createuser text,
  createdate timestamp,
  changeuser text,
  changedate timestamp
);

CREATE TABLE tbl_rolelanguages (
  id uuid NOT NULL DEFAULT gen_random_uuid() PRIMARY KEY,
  roleid uuid NOT NULL REFERENCES tbl_roles (id) ON DELETE CASCADE,
  sourcelanguageid uuid REFERENCES tbl_languages (id),
  targetlanguageid uuid REFERENCES tbl_languages (id),
  createuser text,
  createdate timestamp,
  changeuser text,
  changedate timestamp
);

CREATE TABLE tbl_projects (
  id uuid NOT NULL DEFAULT gen_random_uuid() PRIMARY KEY,
  projectname text NOT NULL,
  sourcelanguageid uuid,
  startdate timestamp,
  duration double precision,
  finishdate timestamp,
  createuser text,
  createdate timestamp,
  changeuser text,
  changedate timestamp
);

CREATE TABLE tbl_projectroles (
  projectid uuid NOT NULL,
  roleid uuid NOT NULL,
  cancreatetasks boolean,
  canassigntasks boolean,
  canseeproject boolean,
  caneditproject boolean,
  createuser text,
  createdate timestamp,
  changeuser text,
  changedate timestamp
);

CREATE TABLE tbl_databases (
  id uuid NOT NULL DEFAULT gen_random_uuid() PRIMARY KEY,
  projectid uuid,
  databasename text NOT NULL,
  server text,
  port text,
  version integer,
  versiontext text,
  previousversionid uuid,
  nextversionid uuid,
  createuser text,
  createdate timestamp,
  changeuser text,
  changedate timestamp
);

CREATE TABLE tbl_taskdefinitions (
  id uuid NOT NULL DEFAULT gen_random_uuid() PRIMARY KEY,
  taskname text NOT NULL,
  taskdescription text,
  taskstep integer NOT NULL,
  createuser text,
  createdate timestamp,
  changeuser text,
  changedate timestamp
);

CREATE TABLE tbl_tasks (
  id uuid NOT NULL DEFAULT gen_random_uuid() PRIMARY KEY,
  projectid uuid NOT NULL,
  databaseid uuid,
  taskdefinitionid uuid,
  targetlanguageid uuid,
  text_n_total integer,
  text_n_done integer,
  taskstate text,
  startdate timestamp,
  duration double precision,
  finishdate timestamp,
  createuser text,
  createdate timestamp,
  changeuser text,
  changedate timestamp
);

CREATE TABLE tbl_taskroles (
  taskid uuid NOT NULL,
  roleid uuid NOT NULL,
  translation_r boolean,
  translation_w boolean,
  term_r boolean,
  term_w boolean,
  tm_r boolean,
  tm_w boolean,
  state_r boolean,
  state_w boolean,
  createuser text,
  createdate timestamp,
  changeuser text,
  changedate timestamp
);

CREATE TABLE tbl_templates (
  id uuid NOT NULL DEFAULT gen_random_uuid() PRIMARY KEY,
  templatename text NOT NULL,
  templatedescription text,
  createuser text,
  createdate timestamp,
  changeuser text,
  changedate timestamp
);

CREATE TABLE tbl_templatetasks (
  id uuid NOT NULL DEFAULT gen_random_uuid() PRIMARY KEY,
  templateid uuid NOT NULL,
  taskdefinitionid uuid NOT NULL,
  taskduration double precision,
  createuser text,
  createdate timestamp,
  changeuser text,
  changedate timestamp
);

CREATE TABLE tbl_templatetaskroles (
  templatetaskid uuid NOT NULL,
  roleid uuid NOT NULL,
  createuser text,
  createdate timestamp,
  changeuser text,
  changedate timestamp
);

INSERT INTO tbl_meta (metakey, metavalue) VALUES ('version', '1');

-- the task steps (TaskType values)
INSERT INTO tbl_taskdefinitions (taskname, taskdescription, taskstep, createuser, createdate, changeuser, changedate) VALUES
  ('Preparation', 'Preparation of the project database', 1, 'admin', now(), 'admin', now()),
  ('Terminology creation', 'Creation of the terminology', 2, 'admin', now(), 'admin', now()),
  ('Terminology translation', 'Translation of the terminology', 3, 'admin', now(), 'admin', now()),
  ('Translation', 'Translation of the texts', 4, 'admin', now(), 'admin', now()),
  ('Correction', 'Correction of the translation', 5, 'admin', now(), 'admin', now()),
  ('Revision', 'Revision of the translation', 6, 'admin', now(), 'admin', now());

INSERT INTO tbl_languages (language_iso, language_full, createuser, createdate, changeuser, changedate) VALUES
  ('de-DE', 'German (Germany)', 'admin', now(), 'admin', now()),
  ('en-US', 'English (United States)', 'admin', now(), 'admin', now()),
  ('en-GB', 'English (United Kingdom)', 'admin', now(), 'admin', now()),
  ('fr-FR', 'French (France)', 'admin', now(), 'admin', now());

-- the administrator (login role "admin", created by the server setup)
INSERT INTO tbl_roles VALUES (gen_random_uuid(), '$admin', 'admin', null, true, true, true, true, true, true,
  true, true, true, true, true, true, true, true, true, true, true, true, 'admin', 'admin', now(), now());
INSERT INTO tbl_users (username, fullname, additionalinfo, userroleid, createuser, changeuser, createdate, changedate)
  SELECT 'admin', 'Administrator', '', id, 'admin', 'admin', now(), now() FROM tbl_roles WHERE rolename = '$admin';

GRANT ALL PRIVILEGES ON ALL TABLES IN SCHEMA public TO public;
GRANT ALL PRIVILEGES ON ALL SEQUENCES IN SCHEMA public TO public;
