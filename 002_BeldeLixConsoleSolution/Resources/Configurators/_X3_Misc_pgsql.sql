-- _X3_Misc_pgsql.sql - closing step of the database load of the main folder X3 (PostgreSQL).
-- Put into <folder>/FILPLAT as X3_Misc_pgsql.sql by ApplicationHelper.GeneratePgsFiles (when absent) and
-- run by ApplicationHelper.LaunchMiscScript after valfil has loaded FILPLAT and FILPLATSYS:
--   psql -h <host> [-p <port>] -d <sqlbase> -U <login> -f X3_Misc_pgsql.sql
-- Refreshes the planner statistics of the tables just loaded into the schema x3.
-- Stays silent on success; psql writes errors to stderr.
\set ON_ERROR_STOP on
\set QUIET on
DO $$
DECLARE
    t record;
BEGIN
    FOR t IN SELECT schemaname, tablename FROM pg_tables WHERE schemaname = 'x3' LOOP
        EXECUTE format('ANALYZE %I.%I', t.schemaname, t.tablename);
    END LOOP;
END
$$;
