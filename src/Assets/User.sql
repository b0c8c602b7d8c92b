-- The favorites database as 1.3 shipped it, empty: sqlite3 User.db < User.sql
CREATE TABLE Location (i INTEGER PRIMARY KEY, name TEXT, latitude REAL, longitude REAL, status TEXT, code_list TEXT, demo INTEGER);
