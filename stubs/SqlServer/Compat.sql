-- The compatibility layer of every stand-in database (run when the database is made or its layer is older):
-- SQL Server's built-in functions in schema dbo, its catalog views in schema sys, and INFORMATION_SCHEMA (schema
-- ss_information_schema, as PostgreSQL has its own information_schema). Idempotent; functions are replaced in
-- place (user views may use them), the two catalog schemas are made anew.
-- Where the stand-in keeps SQL Server's names: PostgreSQL names are lower case (see Translator.Id); the comment
-- of a table, view, index or constraint holds its name as created, a column's comment holds
-- "Name<TAB>declared T-SQL type<TAB>name of its DEFAULT constraint" (the last two may be empty).
CREATE SCHEMA IF NOT EXISTS dbo;
-- SQL Server's collation of the program's databases, Turkish_CI_AS: case-insensitive, accent-sensitive, Turkish.
CREATE COLLATION IF NOT EXISTS dbo.ss_ci (provider = icu, locale = 'tr-TR-u-ks-level2', deterministic = false);
-- T-SQL compares and assigns integers to bit columns (PostgreSQL boolean): make int -> boolean implicit.
UPDATE pg_catalog.pg_cast SET castcontext = 'i' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
-- '+' on strings
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_operator o JOIN pg_namespace n ON n.oid = o.oprnamespace
                 WHERE n.nspname = 'dbo' AND o.oprname = '+' AND o.oprleft = 'text'::regtype AND o.oprright = 'text'::regtype) THEN
    CREATE OPERATOR dbo.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = pg_catalog.textcat);
  END IF;
END $$;

-- ---------------- dates, strings, numbers ----------------
CREATE OR REPLACE FUNCTION dbo.getdate() RETURNS timestamp(3) LANGUAGE sql VOLATILE AS $$ SELECT clock_timestamp()::timestamp(3) $$;
CREATE OR REPLACE FUNCTION dbo.getutcdate() RETURNS timestamp(3) LANGUAGE sql VOLATILE AS $$ SELECT (clock_timestamp() AT TIME ZONE 'UTC')::timestamp(3) $$;
CREATE OR REPLACE FUNCTION dbo.sysdatetime() RETURNS timestamp LANGUAGE sql VOLATILE AS $$ SELECT clock_timestamp()::timestamp $$;
CREATE OR REPLACE FUNCTION dbo.scope_identity() RETURNS numeric(38,0) LANGUAGE plpgsql VOLATILE AS $$
  BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END $$;
-- Turkish-aware case folding for LIKE: I, İ, ı and i are all the same letter.
CREATE OR REPLACE FUNCTION dbo.tr_fold(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT lower(translate($1 COLLATE "default", 'İIı', 'iii')) $$;
CREATE OR REPLACE FUNCTION dbo.datalength(text) RETURNS int LANGUAGE sql IMMUTABLE AS $$ SELECT 2 * length($1) $$; -- nvarchar: UTF-16
CREATE OR REPLACE FUNCTION dbo.datalength(bytea) RETURNS int LANGUAGE sql IMMUTABLE AS $$ SELECT octet_length($1) $$;
CREATE OR REPLACE FUNCTION dbo.datalength(anyelement) RETURNS int LANGUAGE sql IMMUTABLE AS $$ SELECT pg_column_size($1) $$;
CREATE OR REPLACE FUNCTION dbo.len(text) RETURNS int LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim($1)) $$;
CREATE OR REPLACE FUNCTION dbo.charindex(text, text, int DEFAULT 1) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN p = 0 THEN 0 ELSE p + greatest($3, 1) - 1 END
  FROM (SELECT strpos(substr(dbo.tr_fold($2), greatest($3, 1)), dbo.tr_fold($1)) AS p) s $$;
CREATE OR REPLACE FUNCTION dbo.ss_part(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE lower($1 COLLATE "C")
    WHEN 'yy' THEN 'year' WHEN 'yyyy' THEN 'year' WHEN 'qq' THEN 'quarter' WHEN 'q' THEN 'quarter'
    WHEN 'mm' THEN 'month' WHEN 'm' THEN 'month' WHEN 'dy' THEN 'dayofyear' WHEN 'y' THEN 'dayofyear'
    WHEN 'dd' THEN 'day' WHEN 'd' THEN 'day' WHEN 'wk' THEN 'week' WHEN 'ww' THEN 'week'
    WHEN 'dw' THEN 'weekday' WHEN 'w' THEN 'weekday' WHEN 'hh' THEN 'hour' WHEN 'mi' THEN 'minute' WHEN 'n' THEN 'minute'
    WHEN 'ss' THEN 'second' WHEN 's' THEN 'second' WHEN 'ms' THEN 'millisecond' WHEN 'isowk' THEN 'iso_week' WHEN 'isoww' THEN 'iso_week'
    ELSE lower($1 COLLATE "C") END $$;
CREATE OR REPLACE FUNCTION dbo.dateadd(text, numeric, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
  SELECT $3 + trunc($2)::int * CASE dbo.ss_part($1)
    WHEN 'year' THEN interval '1 year' WHEN 'quarter' THEN interval '3 months' WHEN 'month' THEN interval '1 month'
    WHEN 'week' THEN interval '7 days' WHEN 'hour' THEN interval '1 hour' WHEN 'minute' THEN interval '1 minute'
    WHEN 'second' THEN interval '1 second' WHEN 'millisecond' THEN interval '1 millisecond'
    ELSE interval '1 day' END $$;
CREATE OR REPLACE FUNCTION dbo.datepart(text, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE dbo.ss_part($1)
    WHEN 'year' THEN extract(year FROM $2) WHEN 'quarter' THEN extract(quarter FROM $2) WHEN 'month' THEN extract(month FROM $2)
    WHEN 'dayofyear' THEN extract(doy FROM $2) WHEN 'day' THEN extract(day FROM $2)
    WHEN 'week' THEN floor((extract(doy FROM $2) - 1 + extract(dow FROM date_trunc('year', $2))) / 7) + 1
    WHEN 'weekday' THEN extract(dow FROM $2) + 1 WHEN 'hour' THEN extract(hour FROM $2) WHEN 'minute' THEN extract(minute FROM $2)
    WHEN 'second' THEN floor(extract(second FROM $2)) WHEN 'millisecond' THEN floor(extract(milliseconds FROM $2))::int % 1000
    WHEN 'iso_week' THEN extract(week FROM $2) END::int $$;
CREATE OR REPLACE FUNCTION dbo.datename(text, timestamp) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE dbo.ss_part($1) WHEN 'month' THEN to_char($2, 'FMMonth') WHEN 'weekday' THEN to_char($2, 'FMDay')
    ELSE dbo.datepart($1, $2)::text END $$;
CREATE OR REPLACE FUNCTION dbo.datediff(text, timestamp, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE dbo.ss_part($1)
    WHEN 'year' THEN extract(year FROM $3) - extract(year FROM $2)
    WHEN 'quarter' THEN (extract(year FROM $3) * 4 + extract(quarter FROM $3)) - (extract(year FROM $2) * 4 + extract(quarter FROM $2))
    WHEN 'month' THEN (extract(year FROM $3) * 12 + extract(month FROM $3)) - (extract(year FROM $2) * 12 + extract(month FROM $2))
    WHEN 'week' THEN ((($3::date - extract(dow FROM $3)::int) - ($2::date - extract(dow FROM $2)::int)) / 7)
    WHEN 'hour' THEN (extract(epoch FROM date_trunc('hour', $3)) - extract(epoch FROM date_trunc('hour', $2))) / 3600
    WHEN 'minute' THEN (extract(epoch FROM date_trunc('minute', $3)) - extract(epoch FROM date_trunc('minute', $2))) / 60
    WHEN 'second' THEN extract(epoch FROM date_trunc('second', $3)) - extract(epoch FROM date_trunc('second', $2))
    WHEN 'millisecond' THEN (extract(epoch FROM date_trunc('milliseconds', $3)) - extract(epoch FROM date_trunc('milliseconds', $2))) * 1000
    ELSE $3::date - $2::date END::int $$;
CREATE OR REPLACE FUNCTION dbo.ss_style(int) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE $1 WHEN 1 THEN 'MM/DD/YY' WHEN 101 THEN 'MM/DD/YYYY' WHEN 2 THEN 'YY.MM.DD' WHEN 102 THEN 'YYYY.MM.DD'
    WHEN 3 THEN 'DD/MM/YY' WHEN 103 THEN 'DD/MM/YYYY' WHEN 4 THEN 'DD.MM.YY' WHEN 104 THEN 'DD.MM.YYYY'
    WHEN 5 THEN 'DD-MM-YY' WHEN 105 THEN 'DD-MM-YYYY' WHEN 106 THEN 'DD Mon YYYY' WHEN 108 THEN 'HH24:MI:SS'
    WHEN 110 THEN 'MM-DD-YYYY' WHEN 111 THEN 'YYYY/MM/DD' WHEN 11 THEN 'YY/MM/DD' WHEN 112 THEN 'YYYYMMDD' WHEN 12 THEN 'YYMMDD'
    WHEN 20 THEN 'YYYY-MM-DD HH24:MI:SS' WHEN 120 THEN 'YYYY-MM-DD HH24:MI:SS' WHEN 21 THEN 'YYYY-MM-DD HH24:MI:SS.MS'
    WHEN 121 THEN 'YYYY-MM-DD HH24:MI:SS.MS' WHEN 23 THEN 'YYYY-MM-DD' WHEN 126 THEN 'YYYY-MM-DD"T"HH24:MI:SS.MS'
    ELSE 'Mon DD YYYY HH12:MIAM' END $$;
CREATE OR REPLACE FUNCTION dbo.ss_convert_text(timestamp, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT to_char($1, dbo.ss_style($2)) $$;
CREATE OR REPLACE FUNCTION dbo.ss_convert_ts(text, int) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN $2 IN (0, 100, 120, 121, 20, 21, 23, 126) THEN $1::timestamp ELSE to_timestamp($1, dbo.ss_style($2))::timestamp END $$;
-- FORMAT(number, 'N2' | 'F1' | 'D5' | 'C' | 'P' | '#,##0.00', culture): .NET standard and simple custom formats.
CREATE OR REPLACE FUNCTION dbo.format(v numeric, fmt text, culture text DEFAULT NULL) RETURNS text LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE
  f text := upper(left(fmt, 1) COLLATE "C"); arg text := substr(fmt, 2);
  comma boolean := lower(coalesce(culture, '') COLLATE "C") ~ '^(tr|de|es|it|fr|nl|pt|ru|da|id|pl|cs|sv|fi|nb)';
  d int; grp boolean; s text; ip text; fp text; r text;
BEGIN
  IF v IS NULL OR fmt IS NULL THEN RETURN NULL; END IF;
  IF f IN ('N', 'F', 'C', 'P', 'D', 'G') AND arg ~ '^[0-9]*$' THEN
    d := coalesce(nullif(arg, '')::int, CASE f WHEN 'D' THEN 0 WHEN 'G' THEN -1 ELSE 2 END);
    grp := f IN ('N', 'C', 'P');
    IF f = 'P' THEN v := v * 100; END IF;
  ELSE -- custom: '#,##0.00', '0.0', '#'
    d := coalesce(length(substring(fmt from '\.([0#]+)')), 0);
    grp := position(',' in fmt) > 0;
  END IF;
  IF d < 0 THEN s := trim_scale(abs(v))::text; ELSE s := to_char(round(abs(v), d), 'FM' || repeat('9', 38) || '0' || CASE WHEN d > 0 THEN '.' || repeat('0', d) ELSE '' END); END IF;
  ip := split_part(s, '.', 1); fp := split_part(s, '.', 2);
  IF f = 'D' THEN ip := lpad(ip, d, '0'); fp := ''; END IF;
  IF grp THEN ip := reverse(regexp_replace(reverse(ip), '([0-9]{3})(?=[0-9])', '\1' || CASE WHEN comma THEN '.' ELSE ',' END, 'g')); END IF;
  r := ip || CASE WHEN fp <> '' THEN CASE WHEN comma THEN ',' ELSE '.' END || fp ELSE '' END;
  IF f = 'C' THEN r := CASE WHEN comma THEN '₺' || r ELSE '$' || r END; END IF;
  IF f = 'P' THEN r := CASE WHEN comma THEN '%' || r ELSE r || ' %' END; END IF;
  RETURN CASE WHEN v < 0 AND r ~ '[1-9]' THEN '-' || r ELSE r END;
END $$;
-- FORMAT(date, 'dd.MM.yyyy HH:mm:ss' | 'd' | 'D' | 'g', culture)
CREATE OR REPLACE FUNCTION dbo.format(v timestamp, fmt text, culture text DEFAULT NULL) RETURNS text LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE dot boolean := lower(coalesce(culture, '') COLLATE "C") ~ '^(tr|de|ru|pl|cs|fi|nb)'; p text;
BEGIN
  IF v IS NULL OR fmt IS NULL THEN RETURN NULL; END IF;
  p := CASE fmt WHEN 'd' THEN CASE WHEN dot THEN 'dd.MM.yyyy' ELSE 'M/d/yyyy' END
                WHEN 'g' THEN CASE WHEN dot THEN 'dd.MM.yyyy HH:mm' ELSE 'M/d/yyyy h:mm tt' END
                WHEN 'G' THEN CASE WHEN dot THEN 'dd.MM.yyyy HH:mm:ss' ELSE 'M/d/yyyy h:mm:ss tt' END
                WHEN 's' THEN 'yyyy-MM-ddTHH:mm:ss' ELSE fmt END;
  -- .NET custom specifiers to to_char ones, longest first, through placeholders that to_char leaves alone
  p := replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(p,
         'yyyy', '\x01'), 'yy', '\x02'), 'MM', '\x03'), 'dd', '\x04'), 'HH', '\x05'), 'hh', '\x06'), 'mm', '\x07'),
         'ss', '\x08'), 'tt', '\x09'), 'M', '\x0b'), 'd', '\x0c'), 'h', '\x0e');
  p := replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(p,
         '\x01', 'YYYY'), '\x02', 'YY'), '\x03', 'MM'), '\x04', 'DD'), '\x05', 'HH24'), '\x06', 'HH12'), '\x07', 'MI'),
         '\x08', 'SS'), '\x09', 'AM'), '\x0b', 'FMMMFM'), '\x0c', 'FMDDFM'), '\x0e', 'FMHH12FM');
  RETURN to_char(v, p);
END $$;
-- FOR XML PATH: element content, and the text of an XML value (.value('.', ...))
CREATE OR REPLACE FUNCTION dbo.xml_escape(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT replace(replace(replace(replace($1 COLLATE "default", '&', '&amp;'), '<', '&lt;'), '>', '&gt;'), chr(13), '&#x0D;') $$;
CREATE OR REPLACE FUNCTION dbo.xml_value(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT replace(replace(replace(replace(replace(replace(regexp_replace($1 COLLATE "default", '<[^>]*>', '', 'g'),
    '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&#x0D;', chr(13)), '&amp;', '&') $$;
-- SUM and AVG keep an integer argument's type, as in T-SQL (PostgreSQL widens them)
CREATE OR REPLACE AGGREGATE dbo.ss_sum(integer) (SFUNC = int4pl, STYPE = integer);
CREATE OR REPLACE AGGREGATE dbo.ss_sum(bigint) (SFUNC = int8pl, STYPE = bigint);
CREATE OR REPLACE AGGREGATE dbo.ss_sum(numeric) (SFUNC = numeric_add, STYPE = numeric);
CREATE OR REPLACE AGGREGATE dbo.ss_sum(double precision) (SFUNC = float8pl, STYPE = double precision);
CREATE OR REPLACE AGGREGATE dbo.ss_sum(real) (SFUNC = float4pl, STYPE = real);
CREATE OR REPLACE FUNCTION dbo.ss_avg_int(bigint[]) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN $1[1] = 0 THEN NULL ELSE ($1[2] / $1[1])::int END $$;
CREATE OR REPLACE AGGREGATE dbo.ss_avg(integer) (SFUNC = int4_avg_accum, STYPE = bigint[], FINALFUNC = dbo.ss_avg_int, INITCOND = '{0,0}');
CREATE OR REPLACE AGGREGATE dbo.ss_avg(numeric) (SFUNC = numeric_avg_accum, STYPE = internal, FINALFUNC = numeric_avg);
CREATE OR REPLACE AGGREGATE dbo.ss_avg(double precision) (SFUNC = float8_accum, STYPE = double precision[], FINALFUNC = float8_avg, INITCOND = '{0,0,0}');

CREATE OR REPLACE FUNCTION dbo.db_name() RETURNS text LANGUAGE sql STABLE AS $$ SELECT substr(current_database(), 7) $$;
CREATE OR REPLACE FUNCTION dbo.db_id(text) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT CASE WHEN lower($1 COLLATE "C") = 'master' THEN 1
    ELSE (SELECT oid::int FROM pg_database WHERE lower(datname::text COLLATE "C") = lower(('mssql_' || $1) COLLATE "C")) END $$;
CREATE OR REPLACE FUNCTION dbo.db_name(int) RETURNS text LANGUAGE sql STABLE AS $$
  SELECT CASE WHEN $1 = 1 THEN 'master' ELSE (SELECT substr(datname, 7) FROM pg_database WHERE oid = $1 AND datname LIKE 'mssql\_%') END $$;

-- ---------------- names and types ----------------
-- The PostgreSQL name of a T-SQL identifier (as Translator.Id): lower case; past 63 bytes shortened with a hash.
CREATE OR REPLACE FUNCTION dbo.ss_pgname(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN octet_length(n) <= 63 THEN n ELSE left(n, 40) || '_' || left(md5(n), 8) END
  FROM (SELECT lower($1 COLLATE "und-x-icu") AS n) s $$;
-- The parts of a multi-part name: 'db.[dbo].[T]' -> {db,dbo,T}
CREATE OR REPLACE FUNCTION dbo.ss_parse_name(text) RETURNS text[] LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE r text[] := '{}'; cur text := ''; i int := 1; ch text; q text; n int := length($1);
BEGIN
  WHILE i <= n LOOP
    ch := substr($1, i, 1);
    IF q IS NOT NULL THEN
      IF ch = q THEN IF substr($1, i + 1, 1) = q THEN cur := cur || ch; i := i + 1; ELSE q := NULL; END IF;
      ELSE cur := cur || ch; END IF;
    ELSIF ch = '[' THEN q := ']';
    ELSIF ch = '"' THEN q := '"';
    ELSIF ch = '.' THEN r := r || btrim(cur); cur := '';
    ELSE cur := cur || ch; END IF;
    i := i + 1;
  END LOOP;
  RETURN r || btrim(cur);
END $$;
-- The T-SQL type of a PostgreSQL column that has no remembered declaration
CREATE OR REPLACE FUNCTION dbo.ss_type(oid, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE $1 WHEN 23 THEN 'int' WHEN 21 THEN 'smallint' WHEN 20 THEN 'bigint' WHEN 16 THEN 'bit'
    WHEN 1700 THEN CASE WHEN $2 < 0 THEN 'decimal(38,10)' ELSE 'decimal(' || (($2 - 4) >> 16) || ',' || (($2 - 4) & 65535) || ')' END
    WHEN 25 THEN 'nvarchar(max)' WHEN 1043 THEN CASE WHEN $2 < 0 THEN 'nvarchar(max)' ELSE 'nvarchar(' || ($2 - 4) || ')' END
    WHEN 1042 THEN 'nchar(' || greatest($2 - 4, 1) || ')' WHEN 1114 THEN CASE WHEN $2 = 3 THEN 'datetime' ELSE 'datetime2(7)' END
    WHEN 1082 THEN 'date' WHEN 1083 THEN 'time(7)' WHEN 1184 THEN 'datetimeoffset(7)' WHEN 17 THEN 'varbinary(max)'
    WHEN 701 THEN 'float' WHEN 700 THEN 'real' WHEN 2950 THEN 'uniqueidentifier' ELSE 'sql_variant' END $$;
-- The declared type of a column: from its comment, else from its PostgreSQL type
CREATE OR REPLACE FUNCTION dbo.ss_decl(comment text, typ oid, typmod int) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT coalesce(nullif(split_part($1, E'\t', 2), ''), dbo.ss_type($2, $3)) $$;
-- The original name (comment) of an object; the name of a column or of its DEFAULT constraint
CREATE OR REPLACE FUNCTION dbo.ss_name(comment text, pgname name) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT coalesce(nullif(split_part($1, E'\t', 1), ''), $2::text) $$;

CREATE OR REPLACE FUNCTION dbo.object_id(text, text DEFAULT NULL) RETURNS int LANGUAGE plpgsql STABLE AS $$
DECLARE p text[]; o text; s text; r int; t text := upper(btrim(coalesce($2, '')) COLLATE "C");
BEGIN
  IF $1 IS NULL THEN RETURN NULL; END IF;
  p := dbo.ss_parse_name($1);
  o := dbo.ss_pgname(p[array_upper(p, 1)]);
  IF left(o, 1) = '#' THEN
    SELECT c.oid::int INTO r FROM pg_class c WHERE c.relnamespace = pg_my_temp_schema() AND c.relname = o AND c.relkind IN ('r', 'p');
    RETURN r;
  END IF;
  s := coalesce(dbo.ss_pgname(nullif(p[array_upper(p, 1) - 1], '')), 'dbo');
  IF t IN ('', 'U', 'V') THEN
    SELECT c.oid::int INTO r FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
    WHERE n.nspname = s AND c.relname = o AND (c.relkind IN ('r', 'p') AND t <> 'V' OR c.relkind = 'v' AND t <> 'U');
    IF r IS NOT NULL OR t <> '' THEN RETURN r; END IF;
  END IF;
  SELECT x.object_id INTO r FROM sys.objects x WHERE x.schema_id = CASE WHEN s = 'dbo' THEN 1 END AND dbo.ss_pgname(x.name) = o
    AND (t = '' OR rtrim(x.type) = t) LIMIT 1;
  RETURN r;
END $$;
CREATE OR REPLACE FUNCTION dbo.ident_current(text) RETURNS numeric(38,0) LANGUAGE plpgsql STABLE AS $$
DECLARE s text; v numeric;
BEGIN
  SELECT pg_get_serial_sequence(a.attrelid::regclass::text, a.attname) INTO s FROM pg_attribute a
  WHERE a.attrelid = dbo.object_id($1) AND a.attidentity <> '' LIMIT 1;
  IF s IS NULL THEN RETURN NULL; END IF;
  EXECUTE 'SELECT last_value FROM ' || s INTO v;
  RETURN v;
END $$;

-- ---------------- the catalog views (sys) ----------------
DROP SCHEMA IF EXISTS sys CASCADE;
CREATE SCHEMA sys;
CREATE VIEW sys.types AS
SELECT name::varchar(128) COLLATE dbo.ss_ci AS name, system_type_id, user_type_id, 4 AS schema_id, NULL::int AS principal_id,
       max_length::smallint, precision::smallint, scale::smallint,
       CASE WHEN name IN ('char', 'varchar', 'text', 'nchar', 'nvarchar', 'ntext', 'sysname') THEN 'Turkish_CI_AS' END::varchar(128) AS collation_name,
       true AS is_nullable, false AS is_user_defined, false AS is_assembly_type, 0 AS default_object_id, 0 AS rule_object_id, false AS is_table_type
FROM (VALUES ('image', 34, 34, 16, 0, 0), ('text', 35, 35, 16, 0, 0), ('uniqueidentifier', 36, 36, 16, 0, 0), ('date', 40, 40, 3, 10, 0),
  ('time', 41, 41, 5, 16, 7), ('datetime2', 42, 42, 8, 27, 7), ('datetimeoffset', 43, 43, 10, 34, 7), ('tinyint', 48, 48, 1, 3, 0),
  ('smallint', 52, 52, 2, 5, 0), ('int', 56, 56, 4, 10, 0), ('smalldatetime', 58, 58, 4, 16, 0), ('real', 59, 59, 4, 24, 0),
  ('money', 60, 60, 8, 19, 4), ('datetime', 61, 61, 8, 23, 3), ('float', 62, 62, 8, 53, 0), ('sql_variant', 98, 98, 8016, 0, 0),
  ('ntext', 99, 99, 16, 0, 0), ('bit', 104, 104, 1, 1, 0), ('decimal', 106, 106, 17, 38, 38), ('numeric', 108, 108, 17, 38, 38),
  ('smallmoney', 122, 122, 4, 10, 4), ('bigint', 127, 127, 8, 19, 0), ('varbinary', 165, 165, 8000, 0, 0), ('varchar', 167, 167, 8000, 0, 0),
  ('binary', 173, 173, 8000, 0, 0), ('char', 175, 175, 8000, 0, 0), ('timestamp', 189, 189, 8, 0, 0), ('nvarchar', 231, 231, 8000, 0, 0),
  ('nchar', 239, 239, 8000, 0, 0), ('xml', 241, 241, -1, 0, 0), ('sysname', 231, 256, 256, 0, 0))
  AS t(name, system_type_id, user_type_id, max_length, precision, scale);
-- Parses a declared type: 'nvarchar(50)' -> nvarchar, 100 bytes; 'decimal(18,2)' -> precision 18, scale 2
CREATE OR REPLACE FUNCTION dbo.ss_typeinfo(decl text, OUT type_name text, OUT system_type_id int, OUT user_type_id int,
  OUT max_length smallint, OUT "precision" smallint, OUT scale smallint) LANGUAGE sql STABLE AS $$
  SELECT t.name, t.system_type_id, t.user_type_id,
    (CASE WHEN a1 = 'max' THEN -1 WHEN a1 IS NOT NULL AND t.name IN ('nvarchar', 'nchar') THEN 2 * a1::int
          WHEN a1 IS NOT NULL AND t.name IN ('varchar', 'char', 'varbinary', 'binary') THEN a1::int
          WHEN t.name IN ('nvarchar', 'nchar') THEN 2 WHEN t.name IN ('varchar', 'char', 'varbinary', 'binary') THEN 1
          WHEN t.name IN ('decimal', 'numeric') THEN CASE WHEN coalesce(a1::int, 18) <= 9 THEN 5 WHEN coalesce(a1::int, 18) <= 19 THEN 9 WHEN coalesce(a1::int, 18) <= 28 THEN 13 ELSE 17 END
          ELSE t.max_length END)::smallint,
    (CASE WHEN t.name IN ('decimal', 'numeric') THEN coalesce(a1::int, 18) ELSE t.precision END)::smallint,
    (CASE WHEN t.name IN ('decimal', 'numeric') THEN coalesce(a2::int, 0) WHEN t.name IN ('datetime2', 'time', 'datetimeoffset') THEN coalesce(a1::int, 7) ELSE t.scale END)::smallint
  FROM (SELECT lower(btrim(split_part($1, '(', 1)) COLLATE "C") AS tn,
               lower(nullif(btrim(split_part(split_part(split_part($1, '(', 2), ')', 1), ',', 1)), '') COLLATE "C") AS a1,
               nullif(btrim(split_part(split_part(split_part($1, '(', 2), ')', 1), ',', 2)), '') AS a2) p
  JOIN sys.types t ON t.name::text = p.tn COLLATE "C" $$;
-- the relations and constraints of the user's schemas, and the DEFAULT values of their columns
CREATE VIEW sys.schemas AS
SELECT name::varchar(128) COLLATE dbo.ss_ci AS name, schema_id, 1 AS principal_id
FROM (SELECT CASE n.nspname WHEN 'dbo' THEN 'dbo' ELSE n.nspname::text END AS name, CASE n.nspname WHEN 'dbo' THEN 1 ELSE n.oid::int END AS schema_id
      FROM pg_namespace n WHERE n.nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast', 'public', 'sys', 'ss_information_schema')
        AND n.nspname NOT LIKE 'pg\_temp\_%' AND n.nspname NOT LIKE 'pg\_toast\_temp\_%'
      UNION ALL VALUES ('guest', 2), ('INFORMATION_SCHEMA', 3), ('sys', 4)) s;
CREATE VIEW sys.objects AS
SELECT o.name::varchar(128) COLLATE dbo.ss_ci AS name, o.object_id, NULL::int AS principal_id, s.schema_id, o.parent_object_id,
       o.type::char(2) AS type,
       (CASE o.type WHEN 'U ' THEN 'USER_TABLE' WHEN 'V ' THEN 'VIEW' WHEN 'PK' THEN 'PRIMARY_KEY_CONSTRAINT' WHEN 'UQ' THEN 'UNIQUE_CONSTRAINT'
         WHEN 'F ' THEN 'FOREIGN_KEY_CONSTRAINT' WHEN 'C ' THEN 'CHECK_CONSTRAINT' ELSE 'DEFAULT_CONSTRAINT' END)::varchar(60) AS type_desc,
       now()::timestamp(3) AS create_date, now()::timestamp(3) AS modify_date, false AS is_ms_shipped, false AS is_published, false AS is_schema_published
FROM (SELECT dbo.ss_name(obj_description(c.oid, 'pg_class'), c.relname) AS name, c.oid::int AS object_id, c.relnamespace AS ns, 0 AS parent_object_id,
             CASE WHEN c.relkind = 'v' THEN 'V ' ELSE 'U ' END AS type
      FROM pg_class c WHERE c.relkind IN ('r', 'p', 'v')
      UNION ALL
      SELECT dbo.ss_name(obj_description(k.oid, 'pg_constraint'), k.conname), k.oid::int, k.connamespace, k.conrelid::int,
             CASE k.contype WHEN 'p' THEN 'PK' WHEN 'u' THEN 'UQ' WHEN 'f' THEN 'F ' ELSE 'C ' END
      FROM pg_constraint k WHERE k.contype IN ('p', 'u', 'f', 'c') AND k.conrelid <> 0
      UNION ALL
      SELECT coalesce(nullif(split_part(col_description(d.adrelid, d.adnum), E'\t', 3), ''),
                      'DF__' || left(c.relname, 9) || '__' || left(a.attname, 5) || '__' || upper(to_hex(d.oid::int))),
             d.oid::int, c.relnamespace, d.adrelid::int, 'D '
      FROM pg_attrdef d JOIN pg_class c ON c.oid = d.adrelid JOIN pg_attribute a ON a.attrelid = d.adrelid AND a.attnum = d.adnum) o
JOIN pg_namespace n ON n.oid = o.ns
JOIN sys.schemas s ON s.schema_id = CASE n.nspname WHEN 'dbo' THEN 1 ELSE n.oid::int END;
CREATE VIEW sys.tables AS
SELECT name, object_id, principal_id, schema_id, parent_object_id, type, type_desc, create_date, modify_date, is_ms_shipped,
       0 AS lob_data_space_id, false AS is_replicated, false AS has_replication_filter, false AS is_memory_optimized, 0 AS temporal_type
FROM sys.objects WHERE type = 'U ';
CREATE VIEW sys.views AS
SELECT name, object_id, principal_id, schema_id, parent_object_id, type, type_desc, create_date, modify_date, is_ms_shipped, false AS with_check_option
FROM sys.objects WHERE type = 'V ';
CREATE VIEW sys.all_objects AS SELECT * FROM sys.objects;
-- columns of tables and views (and of this connection's #temp tables, for COL_LENGTH('tempdb..#t', ...))
CREATE VIEW sys.columns AS
SELECT a.attrelid::int AS object_id, dbo.ss_name(d.description, a.attname)::varchar(128) COLLATE dbo.ss_ci AS name, a.attnum::int AS column_id,
       ti.system_type_id, ti.user_type_id, ti.max_length, ti.precision, ti.scale,
       CASE WHEN ti.type_name IN ('char', 'varchar', 'text', 'nchar', 'nvarchar', 'ntext') THEN 'Turkish_CI_AS' END::varchar(128) AS collation_name,
       NOT a.attnotnull AS is_nullable, false AS is_ansi_padded, false AS is_rowguidcol, a.attidentity <> '' AS is_identity,
       a.attgenerated <> '' AS is_computed, false AS is_filestream, false AS is_replicated, false AS is_sparse, false AS is_column_set,
       coalesce(ad.oid::int, 0) AS default_object_id, 0 AS rule_object_id, false AS is_hidden, false AS is_masked
FROM pg_attribute a
JOIN pg_class c ON c.oid = a.attrelid AND c.relkind IN ('r', 'p', 'v')
JOIN pg_namespace n ON n.oid = c.relnamespace AND n.nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast', 'sys', 'ss_information_schema')
LEFT JOIN pg_description d ON d.objoid = a.attrelid AND d.classoid = 'pg_class'::regclass AND d.objsubid = a.attnum
LEFT JOIN pg_attrdef ad ON ad.adrelid = a.attrelid AND ad.adnum = a.attnum
CROSS JOIN LATERAL dbo.ss_typeinfo(dbo.ss_decl(d.description, a.atttypid, a.atttypmod)) ti
WHERE a.attnum > 0 AND NOT a.attisdropped;
CREATE VIEW sys.all_columns AS SELECT * FROM sys.columns;
CREATE VIEW sys.identity_columns AS
SELECT c.*, 1::numeric AS seed_value, 1::numeric AS increment_value, NULL::numeric AS last_value, false AS is_not_for_replication
FROM sys.columns c WHERE c.is_identity;
CREATE VIEW sys.indexes AS
SELECT i.indrelid::int AS object_id,
       coalesce(obj_description(k.oid, 'pg_constraint'), obj_description(i.indexrelid, 'pg_class'), x.relname::text)::varchar(128) COLLATE dbo.ss_ci AS name,
       CASE WHEN i.indisprimary THEN 1 ELSE 1 + (SELECT count(*) FROM pg_index j WHERE j.indrelid = i.indrelid AND NOT j.indisprimary AND j.indexrelid <= i.indexrelid)::int END AS index_id,
       CASE WHEN i.indisprimary THEN 1 ELSE 2 END::smallint AS type,
       (CASE WHEN i.indisprimary THEN 'CLUSTERED' ELSE 'NONCLUSTERED' END)::varchar(60) AS type_desc,
       i.indisunique AS is_unique, 1 AS data_space_id, false AS ignore_dup_key, i.indisprimary AS is_primary_key,
       coalesce(k.contype = 'u', false) AS is_unique_constraint, 0::smallint AS fill_factor, false AS is_padded, false AS is_disabled,
       false AS is_hypothetical, true AS allow_row_locks, true AS allow_page_locks, i.indpred IS NOT NULL AS has_filter,
       ('(' || pg_get_expr(i.indpred, i.indrelid) || ')')::varchar(4000) AS filter_definition
FROM pg_index i
JOIN pg_class x ON x.oid = i.indexrelid
JOIN pg_class t ON t.oid = i.indrelid
JOIN pg_namespace n ON n.oid = t.relnamespace AND n.nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast')
LEFT JOIN pg_constraint k ON k.conindid = i.indexrelid AND k.contype IN ('p', 'u') AND k.conrelid = i.indrelid
UNION ALL -- a table without a primary key is a heap
SELECT t.oid::int, NULL, 0, 0::smallint, 'HEAP', false, 1, false, false, false, 0::smallint, false, false, false, true, true, false, NULL
FROM pg_class t JOIN pg_namespace n ON n.oid = t.relnamespace AND n.nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast')
WHERE t.relkind IN ('r', 'p') AND NOT EXISTS (SELECT 1 FROM pg_index j WHERE j.indrelid = t.oid AND j.indisprimary);
CREATE VIEW sys.index_columns AS
SELECT i.indrelid::int AS object_id,
       CASE WHEN i.indisprimary THEN 1 ELSE 1 + (SELECT count(*) FROM pg_index j WHERE j.indrelid = i.indrelid AND NOT j.indisprimary AND j.indexrelid <= i.indexrelid)::int END AS index_id,
       k.n::int AS index_column_id, k.attnum::int AS column_id,
       CASE WHEN k.n <= i.indnkeyatts THEN k.n ELSE 0 END::smallint AS key_ordinal, 0::smallint AS partition_ordinal,
       (k.n <= i.indnkeyatts AND (i.indoption[k.n - 1] & 1) = 1) AS is_descending_key, k.n > i.indnkeyatts AS is_included_column
FROM pg_index i
JOIN pg_class t ON t.oid = i.indrelid
JOIN pg_namespace n ON n.oid = t.relnamespace AND n.nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast')
CROSS JOIN LATERAL unnest(i.indkey::int2[]) WITH ORDINALITY AS k(attnum, n);
CREATE VIEW sys.key_constraints AS
SELECT o.name, o.object_id, o.principal_id, o.schema_id, o.parent_object_id, o.type, o.type_desc, o.create_date, o.modify_date, o.is_ms_shipped,
       ix.index_id AS unique_index_id, false AS is_system_named, true AS is_enforced
FROM sys.objects o JOIN sys.indexes ix ON ix.object_id = o.parent_object_id AND ix.name = o.name
WHERE o.type IN ('PK', 'UQ');
CREATE VIEW sys.foreign_keys AS
SELECT o.name, o.object_id, o.principal_id, o.schema_id, o.parent_object_id, o.type, o.type_desc, o.create_date, o.modify_date, o.is_ms_shipped,
       k.confrelid::int AS referenced_object_id, 1 AS key_index_id, false AS is_disabled, false AS is_not_for_replication, NOT k.convalidated AS is_not_trusted,
       (CASE k.confdeltype WHEN 'c' THEN 1 WHEN 'n' THEN 2 WHEN 'd' THEN 3 ELSE 0 END)::smallint AS delete_referential_action,
       (CASE k.confdeltype WHEN 'c' THEN 'CASCADE' WHEN 'n' THEN 'SET_NULL' WHEN 'd' THEN 'SET_DEFAULT' ELSE 'NO_ACTION' END)::varchar(60) AS delete_referential_action_desc,
       (CASE k.confupdtype WHEN 'c' THEN 1 WHEN 'n' THEN 2 WHEN 'd' THEN 3 ELSE 0 END)::smallint AS update_referential_action,
       (CASE k.confupdtype WHEN 'c' THEN 'CASCADE' WHEN 'n' THEN 'SET_NULL' WHEN 'd' THEN 'SET_DEFAULT' ELSE 'NO_ACTION' END)::varchar(60) AS update_referential_action_desc,
       false AS is_system_named
FROM sys.objects o JOIN pg_constraint k ON k.oid = o.object_id WHERE o.type = 'F ';
CREATE VIEW sys.foreign_key_columns AS
SELECT k.oid::int AS constraint_object_id, c.n::int AS constraint_column_id, k.conrelid::int AS parent_object_id, c.a::int AS parent_column_id,
       k.confrelid::int AS referenced_object_id, c.r::int AS referenced_column_id
FROM pg_constraint k CROSS JOIN LATERAL unnest(k.conkey, k.confkey) WITH ORDINALITY AS c(a, r, n)
WHERE k.contype = 'f';
CREATE VIEW sys.check_constraints AS
SELECT o.name, o.object_id, o.principal_id, o.schema_id, o.parent_object_id, o.type, o.type_desc, o.create_date, o.modify_date, o.is_ms_shipped,
       false AS is_disabled, false AS is_not_for_replication, NOT k.convalidated AS is_not_trusted,
       coalesce(k.conkey[1] * (array_length(k.conkey, 1) = 1)::int, 0) AS parent_column_id,
       substr(pg_get_constraintdef(k.oid), 7)::varchar(4000) AS definition, false AS is_system_named
FROM sys.objects o JOIN pg_constraint k ON k.oid = o.object_id WHERE o.type = 'C ';
CREATE VIEW sys.default_constraints AS
SELECT o.name, o.object_id, o.principal_id, o.schema_id, o.parent_object_id, o.type, o.type_desc, o.create_date, o.modify_date, o.is_ms_shipped,
       d.adnum::int AS parent_column_id, ('(' || pg_get_expr(d.adbin, d.adrelid) || ')')::varchar(4000) AS definition,
       split_part(col_description(d.adrelid, d.adnum), E'\t', 3) = '' AS is_system_named
FROM sys.objects o JOIN pg_attrdef d ON d.oid = o.object_id WHERE o.type = 'D ';
CREATE VIEW sys.databases AS
SELECT (CASE WHEN datname = 'mssql_master' THEN 'master' ELSE substr(datname, 7) END)::varchar(128) COLLATE dbo.ss_ci AS name,
       CASE WHEN datname = 'mssql_master' THEN 1 ELSE oid::int END AS database_id, NULL::int AS source_database_id,
       now()::timestamp(3) AS create_date, 130::smallint AS compatibility_level, 'Turkish_CI_AS'::varchar(128) AS collation_name,
       0::smallint AS user_access, 'MULTI_USER'::varchar(60) AS user_access_desc, false AS is_read_only, 0::smallint AS state,
       'ONLINE'::varchar(60) AS state_desc, 1::smallint AS recovery_model, 'FULL'::varchar(60) AS recovery_model_desc
FROM pg_database WHERE datname LIKE 'mssql\_%';
CREATE VIEW sys.procedures AS SELECT * FROM sys.objects WHERE false;
CREATE VIEW sys.triggers AS SELECT name, object_id, parent_object_id AS parent_id, false AS is_disabled FROM sys.objects WHERE false;

-- functions that read the catalog views
CREATE OR REPLACE FUNCTION dbo.object_name(int) RETURNS text LANGUAGE sql STABLE AS $$ SELECT name FROM sys.objects WHERE object_id = $1 $$;
CREATE OR REPLACE FUNCTION dbo.ss_column(int, text) RETURNS sys.columns LANGUAGE sql STABLE AS $$
  SELECT * FROM sys.columns WHERE object_id = $1 AND dbo.ss_pgname(name) = dbo.ss_pgname($2) $$;
CREATE OR REPLACE FUNCTION dbo.col_length(text, text) RETURNS smallint LANGUAGE sql STABLE AS $$
  SELECT (dbo.ss_column(dbo.object_id($1), $2)).max_length $$;
CREATE OR REPLACE FUNCTION dbo.col_name(int, int) RETURNS text LANGUAGE sql STABLE AS $$
  SELECT name FROM sys.columns WHERE object_id = $1 AND column_id = $2 $$;
CREATE OR REPLACE FUNCTION dbo.columnproperty(int, text, text) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT CASE lower($3 COLLATE "C") WHEN 'allowsnull' THEN c.is_nullable::int WHEN 'isidentity' THEN c.is_identity::int
    WHEN 'iscomputed' THEN c.is_computed::int WHEN 'precision' THEN c.precision WHEN 'scale' THEN c.scale
    WHEN 'charmaxlen' THEN CASE WHEN c.max_length = -1 THEN -1 WHEN c.system_type_id IN (231, 239, 99) THEN c.max_length / 2 ELSE c.max_length END
    WHEN 'columnid' THEN c.column_id END
  FROM dbo.ss_column($1, $2) c WHERE c.object_id IS NOT NULL $$;
CREATE OR REPLACE FUNCTION dbo.objectproperty(int, text) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT CASE lower($2 COLLATE "C") WHEN 'isusertable' THEN (o.type = 'U ')::int WHEN 'isview' THEN (o.type = 'V ')::int
    WHEN 'istable' THEN (o.type = 'U ')::int WHEN 'isprimarykey' THEN (o.type = 'PK')::int WHEN 'isforeignkey' THEN (o.type = 'F ')::int
    WHEN 'isconstraint' THEN (o.type IN ('PK', 'UQ', 'F ', 'C ', 'D '))::int END
  FROM sys.objects o WHERE o.object_id = $1 $$;

-- ---------------- INFORMATION_SCHEMA ----------------
DROP SCHEMA IF EXISTS ss_information_schema CASCADE;
CREATE SCHEMA ss_information_schema;
CREATE VIEW ss_information_schema.tables AS
SELECT dbo.db_name()::varchar(128) AS table_catalog, s.name AS table_schema, o.name AS table_name,
       (CASE WHEN o.type = 'V ' THEN 'VIEW' ELSE 'BASE TABLE' END)::varchar(10) AS table_type
FROM sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id WHERE o.type IN ('U ', 'V ');
CREATE VIEW ss_information_schema.columns AS
SELECT dbo.db_name()::varchar(128) AS table_catalog, s.name AS table_schema, o.name AS table_name, c.name AS column_name,
       c.column_id AS ordinal_position, dc.definition AS column_default,
       (CASE WHEN c.is_nullable THEN 'YES' ELSE 'NO' END)::varchar(3) AS is_nullable, t.name AS data_type,
       CASE WHEN c.max_length = -1 AND t.name IN ('nvarchar', 'varchar', 'varbinary') THEN -1
            WHEN t.name IN ('nvarchar', 'nchar') THEN c.max_length / 2 WHEN t.name IN ('varchar', 'char', 'varbinary', 'binary') THEN c.max_length END AS character_maximum_length,
       CASE WHEN t.name IN ('nvarchar', 'nchar', 'varchar', 'char', 'varbinary', 'binary') THEN c.max_length END AS character_octet_length,
       CASE WHEN t.name IN ('tinyint', 'smallint', 'int', 'bigint', 'decimal', 'numeric', 'float', 'real', 'money', 'smallmoney') THEN c.precision END::smallint AS numeric_precision,
       CASE WHEN t.name IN ('tinyint', 'smallint', 'int', 'bigint', 'decimal', 'numeric', 'money', 'smallmoney') THEN 10 WHEN t.name IN ('float', 'real') THEN 2 END::smallint AS numeric_precision_radix,
       CASE WHEN t.name IN ('tinyint', 'smallint', 'int', 'bigint', 'decimal', 'numeric', 'money', 'smallmoney') THEN c.scale END AS numeric_scale,
       CASE WHEN t.name IN ('datetime', 'datetime2', 'date', 'time', 'datetimeoffset', 'smalldatetime') THEN c.scale END::smallint AS datetime_precision,
       CASE WHEN c.collation_name IS NOT NULL THEN 'UNICODE' END::varchar(128) AS character_set_name, c.collation_name
FROM sys.columns c JOIN sys.objects o ON o.object_id = c.object_id JOIN sys.schemas s ON s.schema_id = o.schema_id
JOIN sys.types t ON t.user_type_id = c.user_type_id
LEFT JOIN sys.default_constraints dc ON dc.object_id = c.default_object_id;
CREATE VIEW ss_information_schema.table_constraints AS
SELECT dbo.db_name()::varchar(128) AS constraint_catalog, s.name AS constraint_schema, k.name AS constraint_name,
       dbo.db_name()::varchar(128) AS table_catalog, s.name AS table_schema, t.name AS table_name,
       (CASE k.type WHEN 'PK' THEN 'PRIMARY KEY' WHEN 'UQ' THEN 'UNIQUE' WHEN 'F ' THEN 'FOREIGN KEY' ELSE 'CHECK' END)::varchar(11) AS constraint_type,
       'NO'::varchar(2) AS is_deferrable, 'NO'::varchar(2) AS initially_deferred
FROM sys.objects k JOIN sys.objects t ON t.object_id = k.parent_object_id JOIN sys.schemas s ON s.schema_id = k.schema_id
WHERE k.type IN ('PK', 'UQ', 'F ', 'C ');
CREATE VIEW ss_information_schema.key_column_usage AS
SELECT dbo.db_name()::varchar(128) AS constraint_catalog, s.name AS constraint_schema, o.name AS constraint_name,
       dbo.db_name()::varchar(128) AS table_catalog, s.name AS table_schema, t.name AS table_name, c.name AS column_name, x.n::int AS ordinal_position
FROM pg_constraint k CROSS JOIN LATERAL unnest(k.conkey) WITH ORDINALITY AS x(attnum, n)
JOIN sys.objects o ON o.object_id = k.oid::int JOIN sys.objects t ON t.object_id = k.conrelid::int JOIN sys.schemas s ON s.schema_id = o.schema_id
JOIN sys.columns c ON c.object_id = k.conrelid::int AND c.column_id = x.attnum
WHERE k.contype IN ('p', 'u', 'f');
CREATE VIEW ss_information_schema.views AS
SELECT dbo.db_name()::varchar(128) AS table_catalog, s.name AS table_schema, o.name AS table_name,
       pg_get_viewdef(o.object_id::oid)::varchar(4000) AS view_definition, 'NONE'::varchar(7) AS check_option, 'NO'::varchar(2) AS is_updatable
FROM sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id WHERE o.type = 'V ';
CREATE VIEW ss_information_schema.routines AS
SELECT NULL::varchar(128) AS specific_name, NULL::varchar(128) AS routine_schema, NULL::varchar(128) AS routine_name, NULL::varchar(20) AS routine_type WHERE false;
-- INFORMATION_SCHEMA column names are upper case
DO $$ DECLARE r record; BEGIN
  FOR r IN SELECT c.relname, a.attname FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid
           WHERE c.relnamespace = 'ss_information_schema'::regnamespace AND a.attnum > 0 LOOP
    EXECUTE format('COMMENT ON COLUMN ss_information_schema.%I.%I IS %L', r.relname, r.attname, upper(r.attname::text COLLATE "C") || E'\t');
  END LOOP;
END $$;
-- ---------------- DDL helpers (Ddl.cs) ----------------
-- Errors for the client are raised as SQLSTATE ZS000 with the message 'number|text' (Backend.Map).
-- (made anew: no view uses them, and an older layer may have other parameter names)
DROP FUNCTION IF EXISTS dbo.ss_drop_constraint(regclass, text, boolean), dbo.ss_drop_index(regclass, text, boolean, text),
  dbo.ss_index_name(regclass, text), dbo.ss_alter_column(regclass, text, text, text, boolean, text);
CREATE OR REPLACE FUNCTION dbo.ss_error(number int, message text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN RAISE EXCEPTION USING ERRCODE = 'ZS000', MESSAGE = number || '|' || message; END $$;
-- Sets part 1 (name), 2 (declared type) or 3 (DEFAULT constraint name) of a column's comment
CREATE OR REPLACE FUNCTION dbo.ss_comment_part(tbl regclass, col text, part int, val text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE p text[]; n int;
BEGIN
  SELECT attnum INTO n FROM pg_attribute WHERE attrelid = tbl AND attname = col AND NOT attisdropped;
  p := string_to_array(coalesce(col_description(tbl, n), col), E'\t');
  WHILE coalesce(array_length(p, 1), 0) < 3 LOOP p := p || ''::text; END LOOP;
  p[part] := coalesce(val, '');
  EXECUTE format('COMMENT ON COLUMN %s.%I IS %L', tbl, col, array_to_string(p, E'\t'));
END $$;
CREATE OR REPLACE FUNCTION dbo.ss_alter_column(tbl regclass, col text, pgtype text, pgformat text, not_null boolean, decl text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE cur text;
BEGIN
  SELECT format_type(atttypid, atttypmod) INTO cur FROM pg_attribute WHERE attrelid = tbl AND attname = col AND NOT attisdropped;
  IF cur IS NULL THEN
    PERFORM dbo.ss_error(4924, format('ALTER TABLE ALTER COLUMN failed because column ''%s'' does not exist in table ''%s''.', col, tbl));
  END IF;
  IF cur <> pgformat THEN EXECUTE format('ALTER TABLE %s ALTER COLUMN %I TYPE %s USING %I::%s', tbl, col, pgtype, col, split_part(pgtype, ' COLLATE', 1)); END IF;
  EXECUTE format('ALTER TABLE %s ALTER COLUMN %I %s NOT NULL', tbl, col, CASE WHEN not_null THEN 'SET' ELSE 'DROP' END);
  PERFORM dbo.ss_comment_part(tbl, col, 2, decl);
END $$;
-- DROP CONSTRAINT: a PostgreSQL constraint, else a named DEFAULT (the column's default)
CREATE OR REPLACE FUNCTION dbo.ss_drop_constraint(tbl regclass, nm text, if_exists boolean) RETURNS void LANGUAGE plpgsql AS $$
DECLARE k text; c text;
BEGIN
  SELECT conname INTO k FROM pg_constraint WHERE conrelid = tbl AND (conname = dbo.ss_pgname(nm) OR obj_description(oid, 'pg_constraint') = nm COLLATE dbo.ss_ci);
  IF k IS NOT NULL THEN EXECUTE format('ALTER TABLE %s DROP CONSTRAINT %I', tbl, k); RETURN; END IF;
  SELECT a.attname INTO c FROM sys.default_constraints d JOIN pg_attribute a ON a.attrelid = d.parent_object_id AND a.attnum = d.parent_column_id
  WHERE d.parent_object_id = tbl::int AND d.name = nm;
  IF c IS NOT NULL THEN
    EXECUTE format('ALTER TABLE %s ALTER COLUMN %I DROP DEFAULT', tbl, c);
    PERFORM dbo.ss_comment_part(tbl, c, 3, '');
  ELSIF NOT if_exists THEN
    PERFORM dbo.ss_error(3728, format('''%s'' is not a constraint.', nm));
  END IF;
END $$;
-- DROP INDEX name ON table (an index that enforces a PRIMARY KEY or UNIQUE constraint goes with its constraint)
CREATE OR REPLACE FUNCTION dbo.ss_drop_index(tbl regclass, nm text, if_exists boolean, tblname text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE ix oid; k text;
BEGIN
  IF tbl IS NOT NULL THEN
    SELECT i.indexrelid INTO ix FROM pg_index i JOIN pg_class c ON c.oid = i.indexrelid
    WHERE i.indrelid = tbl AND (c.relname = dbo.ss_pgname(nm) OR obj_description(c.oid, 'pg_class') = nm COLLATE dbo.ss_ci);
  END IF;
  IF ix IS NULL THEN
    IF NOT if_exists THEN
      PERFORM dbo.ss_error(3701, format('Cannot drop the index ''%s.%s'', because it does not exist or you do not have permission.', tblname, nm));
    END IF;
    RETURN;
  END IF;
  SELECT conname INTO k FROM pg_constraint WHERE conindid = ix AND conrelid = tbl;
  IF k IS NOT NULL THEN EXECUTE format('ALTER TABLE %s DROP CONSTRAINT %I', tbl, k);
  ELSE EXECUTE format('DROP INDEX %s', ix::regclass); END IF;
END $$;
-- The PostgreSQL name for a new index: its own, unless another table's index has it; error 1913 if this table has it
CREATE OR REPLACE FUNCTION dbo.ss_index_name(tbl regclass, nm text) RETURNS text LANGUAGE plpgsql AS $$
DECLARE n text := dbo.ss_pgname(nm); other oid;
BEGIN
  IF EXISTS (SELECT 1 FROM pg_index i JOIN pg_class c ON c.oid = i.indexrelid WHERE i.indrelid = tbl
             AND (c.relname = n OR obj_description(c.oid, 'pg_class') = nm COLLATE dbo.ss_ci)) THEN
    PERFORM dbo.ss_error(1913, format('The operation failed because an index or statistics with name ''%s'' already exists on table ''%s''.', nm, tbl));
  END IF;
  SELECT c.oid INTO other FROM pg_class c WHERE c.relname = n AND c.relnamespace = (SELECT relnamespace FROM pg_class WHERE oid = tbl);
  RETURN CASE WHEN other IS NULL THEN n ELSE dbo.ss_pgname(nm || '_' || (SELECT relname FROM pg_class WHERE oid = tbl)) END;
END $$;
-- sp_rename 'table', 'new' | 'table.column', 'new', 'COLUMN' | 'table.index', 'new', 'INDEX'
CREATE OR REPLACE FUNCTION dbo.sp_rename(objname text, newname text, objtype text DEFAULT NULL) RETURNS void LANGUAGE plpgsql AS $$
DECLARE p text[] := dbo.ss_parse_name(objname); t text := upper(coalesce(objtype, '') COLLATE "C"); tbl regclass; id int; k record; ix oid;
BEGIN
  IF t IN ('COLUMN', 'INDEX') THEN
    tbl := dbo.object_id(array_to_string(p[1:array_upper(p, 1) - 1], '.'))::oid::regclass;
    IF tbl IS NOT NULL AND t = 'COLUMN' AND EXISTS (SELECT 1 FROM pg_attribute WHERE attrelid = tbl AND attname = dbo.ss_pgname(p[array_upper(p, 1)]) AND NOT attisdropped) THEN
      EXECUTE format('ALTER TABLE %s RENAME COLUMN %I TO %I', tbl, dbo.ss_pgname(p[array_upper(p, 1)]), dbo.ss_pgname(newname));
      PERFORM dbo.ss_comment_part(tbl, dbo.ss_pgname(newname), 1, newname);
      RETURN;
    END IF;
    IF tbl IS NOT NULL AND t = 'INDEX' THEN
      SELECT i.indexrelid INTO ix FROM pg_index i JOIN pg_class c ON c.oid = i.indexrelid
      WHERE i.indrelid = tbl AND (c.relname = dbo.ss_pgname(p[array_upper(p, 1)]) OR obj_description(c.oid, 'pg_class') = p[array_upper(p, 1)] COLLATE dbo.ss_ci);
      IF ix IS NOT NULL THEN
        SELECT oid, conname INTO k FROM pg_constraint WHERE conindid = ix AND conrelid = tbl;
        IF k.oid IS NOT NULL THEN
          EXECUTE format('ALTER TABLE %s RENAME CONSTRAINT %I TO %I', tbl, k.conname, dbo.ss_pgname(newname));
          EXECUTE format('COMMENT ON CONSTRAINT %I ON %s IS %L', dbo.ss_pgname(newname), tbl, newname);
        ELSE
          EXECUTE format('ALTER INDEX %s RENAME TO %I', ix::regclass, dbo.ss_pgname(newname));
          EXECUTE format('COMMENT ON INDEX %s IS %L', ix::regclass, newname);
        END IF;
        RETURN;
      END IF;
    END IF;
  ELSE
    id := dbo.object_id(objname);
    IF EXISTS (SELECT 1 FROM pg_class WHERE oid = id) THEN
      EXECUTE format('ALTER %s %s RENAME TO %I', CASE (SELECT relkind FROM pg_class WHERE oid = id) WHEN 'v' THEN 'VIEW' ELSE 'TABLE' END, id::oid::regclass, dbo.ss_pgname(newname));
      EXECUTE format('COMMENT ON TABLE %s IS %L', id::oid::regclass, newname);
      RETURN;
    END IF;
    SELECT oid, conname, conrelid::regclass AS rel INTO k FROM pg_constraint WHERE oid = id;
    IF k.oid IS NOT NULL THEN
      EXECUTE format('ALTER TABLE %s RENAME CONSTRAINT %I TO %I', k.rel, k.conname, dbo.ss_pgname(newname));
      EXECUTE format('COMMENT ON CONSTRAINT %I ON %s IS %L', dbo.ss_pgname(newname), k.rel, newname);
      RETURN;
    END IF;
  END IF;
  PERFORM dbo.ss_error(15248, format('Either the parameter @objname is ambiguous or the claimed @objtype (%s) is wrong.', coalesce(objtype, 'OBJECT')));
END $$;
-- SET IDENTITY_INSERT t OFF: new identity values continue above the explicit ones
CREATE OR REPLACE FUNCTION dbo.ss_identity_sync(tbl regclass) RETURNS void LANGUAGE plpgsql AS $$
DECLARE c text;
BEGIN
  SELECT attname INTO c FROM pg_attribute WHERE attrelid = tbl AND attidentity <> '' AND NOT attisdropped;
  IF c IS NOT NULL THEN
    EXECUTE format('SELECT setval(pg_get_serial_sequence(%L, %L), greatest(coalesce((SELECT max(%I) FROM %s), 0), 1), (SELECT max(%I) FROM %s) IS NOT NULL)', tbl::text, c, c, tbl, c, tbl);
  END IF;
END $$;
CREATE OR REPLACE FUNCTION dbo.__ss_version() RETURNS int LANGUAGE sql IMMUTABLE AS $$ SELECT @VERSION $$;
