-- 1.4 adds the source of each site
ALTER TABLE Location ADD COLUMN source TEXT;
