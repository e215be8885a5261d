-- What sign-in needs to reach the data: the demo entity DEMO (its tables are in schema.sql).
-- Business data is entered through the program.

-- Sign-in: the entity DEMO (the only one schema.sql holds tables for) and the operators of the cloud stand-in's
-- subscribers (stubs/Cloud/subscribers.json: LanletecOd ANNA, BINH, CHI). The real-estate settings (pbs_RFMSC PRT) need
-- no row: without one they take their defaults.
INSERT INTO pbs_DB (DB_ID, DESCRIPTN, STATUS, UPDATED) VALUES ('DEMO', 'Demo entity', '', 20240101)
  ON DUPLICATE KEY UPDATE DESCRIPTN = VALUES(DESCRIPTN);
INSERT INTO pbs_OD (OD_CODE, NAME, DEFAULT_ENTITY, UPDATED) VALUES
  ('ANNA', 'Anna Tran', 'DEMO', 20240101),
  ('BINH', 'Binh Nguyen', 'DEMO', 20240101),
  ('CHI', 'Chi Le', 'DEMO', 20240101)
  ON DUPLICATE KEY UPDATE NAME = VALUES(NAME), DEFAULT_ENTITY = VALUES(DEFAULT_ENTITY);
