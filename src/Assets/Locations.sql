-- Made-up sample sites: sqlite3 Locations.db < Locations.sql
CREATE TABLE Commodity (name TEXT, code TEXT);
INSERT INTO Commodity VALUES ('Gold', 'AU'), ('Silver', 'AG'), ('Platinum', 'PGE_PT'), ('Gemstone', 'GEM');
CREATE TABLE Location (i INTEGER PRIMARY KEY, name TEXT, latitude REAL, longitude REAL, status TEXT, code_list TEXT, demo INTEGER, source TEXT);
-- 120 sites in California, inside the map's first view, and 20 in Nevada, outside it
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 140)
INSERT INTO Location SELECT i,
  CASE i % 5 WHEN 0 THEN 'Bear Creek' WHEN 1 THEN 'Quartz Ridge' WHEN 2 THEN 'Red Gulch' WHEN 3 THEN 'Lone Pine' ELSE 'Silver Flat' END || ' ' || i,
  CASE WHEN i <= 120 THEN 33 + (i * 37 % 97) / 10.0 ELSE 38 + (i % 7) / 2.0 END,
  CASE WHEN i <= 120 THEN -125.5 + (i * 53 % 71) / 10.0 ELSE -117.5 + (i % 5) / 2.0 END,
  CASE i % 6 WHEN 0 THEN 'Occurrence' WHEN 1 THEN 'Past Producer' WHEN 2 THEN 'Plant' WHEN 3 THEN 'Producer' WHEN 4 THEN 'Prospect' ELSE 'Unknown' END,
  CASE i % 8 WHEN 0 THEN 'AU' WHEN 1 THEN 'AG' WHEN 2 THEN 'AU AG' WHEN 3 THEN 'PGE_PT' WHEN 4 THEN 'GEM' WHEN 5 THEN 'CU' WHEN 6 THEN 'FE PB' ELSE 'COA' END,
  i % 10 = 0, 'USGS' FROM n;
INSERT INTO Location VALUES
  (201, 'Golden Mile East', -30.75, 121.47, 'Producer', 'AU', 1, 'Geoscience Australia'),
  (202, 'Opal Hill', -29.01, 134.75, 'Prospect', 'GEM', 1, 'Geoscience Australia'),
  (203, 'Iron Range North', -22.6, 117.8, 'Producer', 'FE', 0, 'Geoscience Australia'),
  (204, 'Copper Valley', -31.1, 136.9, 'Past Producer', 'CU AU', 0, 'Geoscience Australia'),
  (205, 'Coal Point', -32.3, 150.9, 'Plant', 'COA', 0, 'Geoscience Australia');
