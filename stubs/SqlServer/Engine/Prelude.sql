-- Stand-in for SQL Server: functions, operators and catalog views that give PostgreSQL SQL Server's behaviour.
-- Installed into the empty database at start; sessions run with search_path = public, pg_catalog, so the
-- definitions here take precedence over PostgreSQL's own where the signatures are the same.

-- bit values: 0/1 may be assigned to boolean columns, as to SQL Server's bit
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'boolean'::regtype AND casttarget = 'integer'::regtype;

-- ---- conversions ---------------------------------------------------------------------------------------------

-- datetime to string with a CONVERT style (0/100 is SQL Server's default 'Mon dd yyyy hh:miAM')
CREATE FUNCTION tsql_tostr(d timestamp, style integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE style
    WHEN 1 THEN to_char(d, 'MM/DD/YY') WHEN 101 THEN to_char(d, 'MM/DD/YYYY')
    WHEN 2 THEN to_char(d, 'YY.MM.DD') WHEN 102 THEN to_char(d, 'YYYY.MM.DD')
    WHEN 3 THEN to_char(d, 'DD/MM/YY') WHEN 103 THEN to_char(d, 'DD/MM/YYYY')
    WHEN 4 THEN to_char(d, 'DD.MM.YY') WHEN 104 THEN to_char(d, 'DD.MM.YYYY')
    WHEN 5 THEN to_char(d, 'DD-MM-YY') WHEN 105 THEN to_char(d, 'DD-MM-YYYY')
    WHEN 6 THEN to_char(d, 'DD Mon YY') WHEN 106 THEN to_char(d, 'DD Mon YYYY')
    WHEN 7 THEN to_char(d, 'Mon DD, YY') WHEN 107 THEN to_char(d, 'Mon DD, YYYY')
    WHEN 8 THEN to_char(d, 'HH24:MI:SS') WHEN 108 THEN to_char(d, 'HH24:MI:SS') WHEN 24 THEN to_char(d, 'HH24:MI:SS')
    WHEN 10 THEN to_char(d, 'MM-DD-YY') WHEN 110 THEN to_char(d, 'MM-DD-YYYY')
    WHEN 11 THEN to_char(d, 'YY/MM/DD') WHEN 111 THEN to_char(d, 'YYYY/MM/DD')
    WHEN 12 THEN to_char(d, 'YYMMDD') WHEN 112 THEN to_char(d, 'YYYYMMDD')
    WHEN 14 THEN to_char(d, 'HH24:MI:SS:MS') WHEN 114 THEN to_char(d, 'HH24:MI:SS:MS')
    WHEN 20 THEN to_char(d, 'YYYY-MM-DD HH24:MI:SS') WHEN 120 THEN to_char(d, 'YYYY-MM-DD HH24:MI:SS')
    WHEN 21 THEN to_char(d, 'YYYY-MM-DD HH24:MI:SS.MS') WHEN 121 THEN to_char(d, 'YYYY-MM-DD HH24:MI:SS.MS')
    WHEN 25 THEN to_char(d, 'YYYY-MM-DD HH24:MI:SS.MS')
    WHEN 23 THEN to_char(d, 'YYYY-MM-DD')
    WHEN 126 THEN to_char(d, 'YYYY-MM-DD"T"HH24:MI:SS.MS') WHEN 127 THEN to_char(d, 'YYYY-MM-DD"T"HH24:MI:SS.MS')
    ELSE to_char(d, 'Mon') || ' ' || lpad(extract(day FROM d)::int::text, 2) || ' ' || to_char(d, 'YYYY') || ' '
         || lpad(to_char(d, 'FMHH12'), 2) || ':' || to_char(d, 'MI') || to_char(d, 'AM')
  END $$;
CREATE FUNCTION tsql_tostr(d date, style integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN style IN (0, 20, 21, 23, 25, 120, 121, 126, 127) THEN to_char(d, 'YYYY-MM-DD') ELSE tsql_tostr(d::timestamp, style) END $$;
CREATE FUNCTION tsql_tostr(d timestamptz, style integer) RETURNS text LANGUAGE sql STABLE AS $$ SELECT tsql_tostr(d::timestamp, style) $$;
CREATE FUNCTION tsql_tostr(t time, style integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT to_char(t, 'HH24:MI:SS.US') || '0' $$;
CREATE FUNCTION tsql_tostr(v text, style integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT v $$;
CREATE FUNCTION tsql_tostr(v numeric, style integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT v::text $$;
CREATE FUNCTION tsql_tostr(v bigint, style integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT v::text $$;
CREATE FUNCTION tsql_tostr(v integer, style integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT v::text $$;
CREATE FUNCTION tsql_tostr(v smallint, style integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT v::text $$;
CREATE FUNCTION tsql_tostr(v double precision, style integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT v::text $$;
CREATE FUNCTION tsql_tostr(v real, style integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT v::text $$;
CREATE FUNCTION tsql_tostr(v boolean, style integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN v THEN '1' ELSE '0' END $$;
CREATE FUNCTION tsql_tostr(v uuid, style integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT upper(v::text) $$;
-- binary to string: style 1 is hex with 0x, style 2 hex alone, otherwise the bytes as characters; and back
CREATE FUNCTION tsql_tostr(v bytea, style integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE style WHEN 1 THEN '0x' || upper(encode(v, 'hex')) WHEN 2 THEN upper(encode(v, 'hex')) ELSE convert_from(v, 'UTF8') END $$;
CREATE FUNCTION tsql_tobin(s text, style integer) RETURNS bytea LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE style WHEN 1 THEN decode(substr(s, 3), 'hex') WHEN 2 THEN decode(s, 'hex') ELSE convert_to(s, 'UTF8') END $$;

-- string to datetime with a CONVERT style
CREATE FUNCTION tsql_todatetime(s text, style integer) RETURNS timestamp LANGUAGE sql STABLE AS $$
  SELECT CASE
    WHEN s IS NULL THEN NULL
    WHEN btrim(s) = '' THEN timestamp '1900-01-01'
    WHEN style IN (1, 101) THEN to_timestamp(btrim(s), 'MM/DD/YYYY HH24:MI:SS')::timestamp
    WHEN style IN (3, 103) THEN to_timestamp(btrim(s), 'DD/MM/YYYY HH24:MI:SS')::timestamp
    WHEN style IN (4, 104) THEN to_timestamp(btrim(s), 'DD.MM.YYYY HH24:MI:SS')::timestamp
    WHEN style IN (5, 105) THEN to_timestamp(btrim(s), 'DD-MM-YYYY HH24:MI:SS')::timestamp
    WHEN style IN (2, 102) THEN to_timestamp(btrim(s), 'YYYY.MM.DD HH24:MI:SS')::timestamp
    WHEN style IN (11, 111) OR btrim(s) ~ '^\d{4}/\d{1,2}/\d{1,2}' THEN to_timestamp(btrim(s), 'YYYY/MM/DD HH24:MI:SS.MS')::timestamp
    WHEN btrim(s) ~ '^\d{4}\.\d{1,2}\.\d{1,2}' THEN to_timestamp(btrim(s), 'YYYY.MM.DD HH24:MI:SS.MS')::timestamp
    WHEN btrim(s) ~ '^\d{8}$' THEN to_timestamp(btrim(s), 'YYYYMMDD')::timestamp
    ELSE btrim(s)::timestamp
  END $$;
CREATE FUNCTION tsql_todatetime(d timestamp, style integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT d $$;
CREATE FUNCTION tsql_todatetime(d timestamptz, style integer) RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT d::timestamp $$;
CREATE FUNCTION tsql_todatetime(d date, style integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT d::timestamp $$;
CREATE FUNCTION tsql_todatetime(n numeric, style integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT timestamp '1900-01-01' + n * interval '1 day' $$;
CREATE FUNCTION tsql_todatetime(n double precision, style integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT timestamp '1900-01-01' + n * interval '1 day' $$;

-- to integer: SQL Server truncates fractions, PostgreSQL would round
CREATE FUNCTION tsql_toint(v numeric) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT trunc(v) $$;
CREATE FUNCTION tsql_toint(v double precision) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT trunc(v::numeric) $$;
CREATE FUNCTION tsql_toint(v bigint) RETURNS bigint LANGUAGE sql IMMUTABLE AS $$ SELECT v $$;
CREATE FUNCTION tsql_toint(v integer) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT v $$;
CREATE FUNCTION tsql_toint(v boolean) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT v::int $$;
CREATE FUNCTION tsql_toint(v text) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN btrim(v) = '' THEN 0 ELSE btrim(v)::numeric END $$;
CREATE FUNCTION tsql_toint(v timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT round(extract(epoch FROM v - timestamp '1900-01-01') / 86400)::int $$;
CREATE FUNCTION tsql_tonum(v text) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN btrim(v) = '' THEN 0 ELSE btrim(v)::numeric END $$;
CREATE FUNCTION tsql_tobit(v integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT v <> 0 $$;
CREATE FUNCTION tsql_tobit(v numeric) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT v <> 0 $$;
CREATE FUNCTION tsql_tobit(v boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT v $$;
CREATE FUNCTION tsql_tobit(v text) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN lower(btrim(v)) IN ('true', '1') THEN true WHEN lower(btrim(v)) IN ('false', '0') THEN false ELSE btrim(v)::numeric <> 0 END $$;

-- a string assigned to a number, datetime or bit column (INSERT ... SELECT, UPDATE) is converted as SQL Server
-- converts it: '' is 0 or 1900-01-01 (explicit CASTs from strings go through these too)
CREATE FUNCTION tsql_str_to_ts(v text) RETURNS timestamp LANGUAGE sql STABLE AS $$
  SELECT CASE WHEN btrim(v) = '' THEN timestamp '1900-01-01' ELSE timestamp_in(btrim(v)::cstring, 0, -1) END $$;
DO $$
DECLARE src text; t text; fn text;
BEGIN
  FOREACH src IN ARRAY ARRAY['text', 'varchar', 'bpchar'] LOOP
    FOREACH t IN ARRAY ARRAY['smallint', 'integer', 'bigint', 'double precision', 'real', 'timestamp', 'boolean'] LOOP
      fn := CASE WHEN t = 'timestamp' THEN 'tsql_str_to_ts(v::text)' WHEN t = 'boolean' THEN 'tsql_tobit(v::text)'
                 WHEN t IN ('double precision', 'real') THEN format('CAST(tsql_tonum(v::text) AS %s)', t)
                 ELSE format('CAST(tsql_toint(v::text) AS %s)', t) END;
      EXECUTE format('CREATE FUNCTION tsql_assign_%s(v %s) RETURNS %s LANGUAGE sql STABLE AS $f$ SELECT %s $f$', replace(t, ' ', '_'), src, t, fn);
      EXECUTE format('CREATE CAST (%s AS %s) WITH FUNCTION tsql_assign_%s(%s) AS ASSIGNMENT', src, t, replace(t, ' ', '_'), src);
    END LOOP;
    EXECUTE format('CREATE CAST (%s AS numeric) WITH INOUT AS ASSIGNMENT', src);
  END LOOP;
END $$;

-- ---- dates ---------------------------------------------------------------------------------------------------

CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT statement_timestamp()::timestamp(3) $$;
CREATE FUNCTION sysdatetime() RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT statement_timestamp()::timestamp $$;
CREATE FUNCTION getutcdate() RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT (statement_timestamp() AT TIME ZONE 'UTC')::timestamp(3) $$;

CREATE FUNCTION dateadd(part text, n numeric, d timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
  SELECT d + trunc(n)::int * CASE part
    WHEN 'year' THEN interval '1 year' WHEN 'quarter' THEN interval '3 months' WHEN 'month' THEN interval '1 month'
    WHEN 'week' THEN interval '7 days' WHEN 'hour' THEN interval '1 hour' WHEN 'minute' THEN interval '1 minute'
    WHEN 'second' THEN interval '1 second' WHEN 'millisecond' THEN interval '1 millisecond'
    ELSE interval '1 day' END $$;
CREATE FUNCTION dateadd(part text, n numeric, d date) RETURNS date LANGUAGE sql IMMUTABLE AS $$ SELECT dateadd(part, n, d::timestamp)::date $$;
CREATE FUNCTION dateadd(part text, n numeric, d text) RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT dateadd(part, n, tsql_todatetime(d, 0)) $$;

CREATE FUNCTION datediff(part text, a timestamp, b timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT (CASE part
    WHEN 'year' THEN extract(year FROM b) - extract(year FROM a)
    WHEN 'quarter' THEN (extract(year FROM b) * 4 + extract(quarter FROM b)) - (extract(year FROM a) * 4 + extract(quarter FROM a))
    WHEN 'month' THEN (extract(year FROM b) * 12 + extract(month FROM b)) - (extract(year FROM a) * 12 + extract(month FROM a))
    WHEN 'week' THEN floor((b::date - date '1899-12-31') / 7.0) - floor((a::date - date '1899-12-31') / 7.0)
    WHEN 'hour' THEN (extract(epoch FROM date_trunc('hour', b)) - extract(epoch FROM date_trunc('hour', a))) / 3600
    WHEN 'minute' THEN (extract(epoch FROM date_trunc('minute', b)) - extract(epoch FROM date_trunc('minute', a))) / 60
    WHEN 'second' THEN extract(epoch FROM date_trunc('second', b)) - extract(epoch FROM date_trunc('second', a))
    WHEN 'millisecond' THEN round((extract(epoch FROM b) - extract(epoch FROM a)) * 1000)
    ELSE b::date - a::date END)::int $$;
CREATE FUNCTION datediff(part text, a text, b text) RETURNS integer LANGUAGE sql STABLE AS $$ SELECT datediff(part, tsql_todatetime(a, 0), tsql_todatetime(b, 0)) $$;
CREATE FUNCTION datediff(part text, a text, b timestamp) RETURNS integer LANGUAGE sql STABLE AS $$ SELECT datediff(part, tsql_todatetime(a, 0), b) $$;
CREATE FUNCTION datediff(part text, a timestamp, b text) RETURNS integer LANGUAGE sql STABLE AS $$ SELECT datediff(part, a, tsql_todatetime(b, 0)) $$;

-- weekday and week count from the session's DATEFIRST (7 = Sunday first, as us_english)
CREATE FUNCTION datepart(part text, d timestamp, datefirst integer DEFAULT 7) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT (CASE part
    WHEN 'year' THEN extract(year FROM d) WHEN 'quarter' THEN extract(quarter FROM d) WHEN 'month' THEN extract(month FROM d)
    WHEN 'dayofyear' THEN extract(doy FROM d) WHEN 'day' THEN extract(day FROM d)
    WHEN 'weekday' THEN ((extract(dow FROM d)::int - (datefirst % 7) + 7) % 7) + 1
    WHEN 'week' THEN ((d::date - date_trunc('year', d)::date) + ((extract(dow FROM date_trunc('year', d))::int - (datefirst % 7) + 7) % 7)) / 7 + 1
    WHEN 'hour' THEN extract(hour FROM d) WHEN 'minute' THEN extract(minute FROM d)
    WHEN 'second' THEN floor(extract(second FROM d)) WHEN 'millisecond' THEN floor(extract(milliseconds FROM d)) % 1000
  END)::int $$;
CREATE FUNCTION datepart(part text, d text, datefirst integer DEFAULT 7) RETURNS integer LANGUAGE sql STABLE AS $$ SELECT datepart(part, tsql_todatetime(d, 0), datefirst) $$;
CREATE FUNCTION datename(part text, d timestamp) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE part WHEN 'month' THEN to_char(d, 'FMMonth') WHEN 'weekday' THEN to_char(d, 'FMDay') ELSE datepart(part, d)::text END $$;
CREATE FUNCTION datename(part text, d text) RETURNS text LANGUAGE sql STABLE AS $$ SELECT datename(part, tsql_todatetime(d, 0)) $$;
CREATE FUNCTION eomonth(d timestamp) RETURNS date LANGUAGE sql IMMUTABLE AS $$ SELECT (date_trunc('month', d) + interval '1 month - 1 day')::date $$;
CREATE FUNCTION eomonth(d text) RETURNS date LANGUAGE sql STABLE AS $$ SELECT eomonth(tsql_todatetime(d, 0)) $$;
CREATE FUNCTION eomonth(d timestamp, months integer) RETURNS date LANGUAGE sql IMMUTABLE AS $$ SELECT eomonth(d + months * interval '1 month') $$;

-- datetime +/- number of days
CREATE FUNCTION tsql_ts_add_days(d timestamp, n numeric) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT d + n * interval '1 day' $$;
CREATE FUNCTION tsql_ts_sub_days(d timestamp, n numeric) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT d - n * interval '1 day' $$;
CREATE FUNCTION tsql_days_add_ts(n numeric, d timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT d + n * interval '1 day' $$;
CREATE OPERATOR + (LEFTARG = timestamp, RIGHTARG = numeric, FUNCTION = tsql_ts_add_days);
CREATE OPERATOR - (LEFTARG = timestamp, RIGHTARG = numeric, FUNCTION = tsql_ts_sub_days);
CREATE OPERATOR + (LEFTARG = numeric, RIGHTARG = timestamp, FUNCTION = tsql_days_add_ts);

-- ---- strings -------------------------------------------------------------------------------------------------

-- string + string
CREATE FUNCTION tsql_concat(a text, b text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT a || b $$;
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = tsql_concat);

CREATE FUNCTION len(s text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim(s, ' ')) $$;
CREATE FUNCTION datalength(s text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT octet_length(convert_to(s, 'GBK')) $$;
CREATE FUNCTION datalength(b bytea) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length(b) $$;
CREATE FUNCTION charindex(find text, s text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT strpos(lower(s), lower(find)) $$;
CREATE FUNCTION charindex(find text, s text, start integer) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN start <= 1 THEN strpos(lower(s), lower(find))
              WHEN strpos(lower(substr(s, start)), lower(find)) = 0 THEN 0
              ELSE strpos(lower(substr(s, start)), lower(find)) + start - 1 END $$;
CREATE FUNCTION patindex(pattern text, s text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT coalesce((SELECT i FROM generate_series(1, greatest(length(s), 1)) i WHERE lower(substr(s, i)) ILIKE lower(pattern) ORDER BY i LIMIT 1), 0) $$;
CREATE FUNCTION stuff(s text, start integer, n integer, ins text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN start < 1 OR start > length(s) THEN NULL ELSE overlay(s PLACING coalesce(ins, '') FROM start FOR n) END $$;
CREATE FUNCTION isnumeric(s text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN s ~ '^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$' THEN 1 ELSE 0 END $$;
CREATE FUNCTION isnumeric(n numeric) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT 1 $$;
CREATE FUNCTION str(n double precision, len integer DEFAULT 10, decimals integer DEFAULT 0) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT lpad(round(n::numeric, decimals)::text, len) $$;

-- string functions over numbers and dates convert them to strings first, as SQL Server does
DO $$
DECLARE t text; f text;
BEGIN
  FOREACH t IN ARRAY ARRAY['integer', 'bigint', 'numeric', 'timestamp', 'date', 'double precision'] LOOP
    EXECUTE format('CREATE FUNCTION "left"(v %s, n integer) RETURNS text LANGUAGE sql IMMUTABLE AS $f$ SELECT left(tsql_tostr(v, 0), n) $f$', t);
    EXECUTE format('CREATE FUNCTION "right"(v %s, n integer) RETURNS text LANGUAGE sql IMMUTABLE AS $f$ SELECT right(tsql_tostr(v, 0), n) $f$', t);
    EXECUTE format('CREATE FUNCTION "substring"(v %s, s integer, n integer) RETURNS text LANGUAGE sql IMMUTABLE AS $f$ SELECT substring(tsql_tostr(v, 0), s, n) $f$', t);
    EXECUTE format('CREATE FUNCTION len(v %s) RETURNS integer LANGUAGE sql IMMUTABLE AS $f$ SELECT length(tsql_tostr(v, 0)) $f$', t);
    EXECUTE format('CREATE FUNCTION ltrim(v %s) RETURNS text LANGUAGE sql IMMUTABLE AS $f$ SELECT tsql_tostr(v, 0) $f$', t);
    EXECUTE format('CREATE FUNCTION rtrim(v %s) RETURNS text LANGUAGE sql IMMUTABLE AS $f$ SELECT tsql_tostr(v, 0) $f$', t);
    EXECUTE format('CREATE FUNCTION replace(v %s, a text, b text) RETURNS text LANGUAGE sql IMMUTABLE AS $f$ SELECT replace(tsql_tostr(v, 0), a, b) $f$', t);
    EXECUTE format('CREATE FUNCTION charindex(find text, v %s) RETURNS integer LANGUAGE sql IMMUTABLE AS $f$ SELECT charindex(find, tsql_tostr(v, 0)) $f$', t);
  END LOOP;
END $$;

-- ---- comparisons of strings with numbers and dates: SQL Server converts the string -------------------------

DO $$
DECLARE n text; op text; fn text; cmp text; i integer := 0;
BEGIN
  FOREACH n IN ARRAY ARRAY['smallint', 'integer', 'bigint', 'numeric', 'double precision', 'timestamp', 'date'] LOOP
    FOREACH op IN ARRAY ARRAY['=', '<>', '<', '>', '<=', '>='] LOOP
      i := i + 1;
      cmp := CASE WHEN n IN ('timestamp', 'date') THEN format('tsql_todatetime(s, 0)::%s', n) ELSE format('tsql_tonum(s)::%s', n) END;
      fn := 'tsql_cmp_s_' || i;
      EXECUTE format('CREATE FUNCTION %s(s text, v %s) RETURNS boolean LANGUAGE sql IMMUTABLE AS $f$ SELECT %s %s v $f$', fn, n, cmp, op);
      EXECUTE format('CREATE OPERATOR %s (LEFTARG = text, RIGHTARG = %s, FUNCTION = %s)', op, n, fn);
      fn := 'tsql_cmp_n_' || i;
      EXECUTE format('CREATE FUNCTION %s(v %s, s text) RETURNS boolean LANGUAGE sql IMMUTABLE AS $f$ SELECT v %s %s $f$', fn, n, op, cmp);
      EXECUTE format('CREATE OPERATOR %s (LEFTARG = %s, RIGHTARG = text, FUNCTION = %s)', op, n, fn);
    END LOOP;
  END LOOP;
  -- arithmetic of strings with numbers: the string is converted to the number's type
  FOREACH n IN ARRAY ARRAY['smallint', 'integer', 'bigint', 'numeric', 'double precision'] LOOP
    FOREACH op IN ARRAY ARRAY['+', '-', '*', '/', '%'] LOOP
      CONTINUE WHEN op = '%' AND n = 'double precision';
      i := i + 1;
      fn := 'tsql_arith_s_' || i;
      EXECUTE format('CREATE FUNCTION %s(s text, v %s) RETURNS %s LANGUAGE sql IMMUTABLE AS $f$ SELECT tsql_tonum(s)::%s %s v $f$', fn, n, n, n, op);
      EXECUTE format('CREATE OPERATOR %s (LEFTARG = text, RIGHTARG = %s, FUNCTION = %s)', op, n, fn);
      fn := 'tsql_arith_n_' || i;
      EXECUTE format('CREATE FUNCTION %s(v %s, s text) RETURNS %s LANGUAGE sql IMMUTABLE AS $f$ SELECT v %s tsql_tonum(s)::%s $f$', fn, n, n, op, n);
      EXECUTE format('CREATE OPERATOR %s (LEFTARG = %s, RIGHTARG = text, FUNCTION = %s)', op, n, fn);
    END LOOP;
  END LOOP;
  -- bit compared with numbers
  FOREACH op IN ARRAY ARRAY['=', '<>'] LOOP
    i := i + 1;
    EXECUTE format('CREATE FUNCTION tsql_cmp_b_%s(b boolean, v integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS $f$ SELECT b::int %s v $f$', i, op);
    EXECUTE format('CREATE OPERATOR %s (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_cmp_b_%s)', op, i);
    EXECUTE format('CREATE FUNCTION tsql_cmp_i_%s(v integer, b boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS $f$ SELECT v %s b::int $f$', i, op);
    EXECUTE format('CREATE OPERATOR %s (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tsql_cmp_i_%s)', op, i);
  END LOOP;
END $$;

-- ---- numbers -------------------------------------------------------------------------------------------------

-- ISNULL(a, b) has a's type: an integer or decimal a keeps its type when b is wider (an integer cuts b's fraction off)
CREATE FUNCTION tsql_isnull(a anycompatible, b anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce(a, b) $$;
DO $$
DECLARE a text; b text;
BEGIN
  FOREACH a IN ARRAY ARRAY['smallint', 'integer', 'numeric'] LOOP
    FOREACH b IN ARRAY ARRAY['bigint', 'numeric', 'double precision', 'real'] LOOP
      CONTINUE WHEN a = b OR (a = 'numeric' AND b = 'bigint');
      EXECUTE format('CREATE FUNCTION tsql_isnull(a %1$s, b %2$s) RETURNS %1$s LANGUAGE sql IMMUTABLE AS $f$ SELECT coalesce(a, CAST(%3$s AS %1$s)) $f$',
                     a, b, CASE WHEN a = 'numeric' THEN 'b' ELSE 'tsql_toint(b)' END);
    END LOOP;
  END LOOP;
END $$;

-- SUM and AVG of int give int on SQL Server (AVG truncates)
CREATE AGGREGATE sum(integer) (SFUNC = int4pl, STYPE = integer);
CREATE FUNCTION tsql_avg_int_final(s bigint[]) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN s[1] = 0 THEN NULL ELSE trunc(s[2]::numeric / s[1])::int END $$;
CREATE AGGREGATE avg(integer) (SFUNC = int4_avg_accum, STYPE = bigint[], FINALFUNC = tsql_avg_int_final, INITCOND = '{0,0}');
CREATE FUNCTION round(v double precision, n integer) RETURNS double precision LANGUAGE sql IMMUTABLE AS $$ SELECT round(v::numeric, n)::double precision $$;
CREATE FUNCTION round(v numeric, n integer, f integer) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN f <> 0 THEN trunc(v, n) ELSE round(v, n) END $$;
CREATE FUNCTION round(v double precision, n integer, f integer) RETURNS double precision LANGUAGE sql IMMUTABLE AS $$ SELECT round(v::numeric, n, f)::double precision $$;
-- CEILING, FLOOR, ROUND, SIGN and POWER keep their (first) argument's type: an int stays int, a real stays real
-- (PostgreSQL's ceil/floor/round/sign would give double precision or numeric); a string converts to float
DO $$
DECLARE t text;
BEGIN
  FOREACH t IN ARRAY ARRAY['smallint', 'integer', 'bigint'] LOOP
    EXECUTE format('CREATE FUNCTION ceiling(v %1$s) RETURNS %1$s LANGUAGE sql IMMUTABLE AS $f$ SELECT v $f$', t);
    EXECUTE format('CREATE FUNCTION floor(v %1$s) RETURNS %1$s LANGUAGE sql IMMUTABLE AS $f$ SELECT v $f$', t);
    EXECUTE format('CREATE FUNCTION round(v %1$s, n integer) RETURNS %1$s LANGUAGE sql IMMUTABLE AS $f$ SELECT round(v::numeric, n)::%1$s $f$', t);
    EXECUTE format('CREATE FUNCTION round(v %1$s, n integer, f integer) RETURNS %1$s LANGUAGE sql IMMUTABLE AS $f$ SELECT round(v::numeric, n, f)::%1$s $f$', t);
    EXECUTE format('CREATE FUNCTION sign(v %1$s) RETURNS %1$s LANGUAGE sql IMMUTABLE AS $f$ SELECT sign(v::numeric)::%1$s $f$', t);
    EXECUTE format('CREATE FUNCTION power(v %1$s, e numeric) RETURNS %1$s LANGUAGE sql IMMUTABLE AS $f$ SELECT trunc(power(v::numeric, e))::%1$s $f$', t);
  END LOOP;
END $$;
CREATE FUNCTION ceiling(v numeric) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT ceil(v) $$;
CREATE FUNCTION ceiling(v double precision) RETURNS double precision LANGUAGE sql IMMUTABLE AS $$ SELECT ceil(v) $$;
CREATE FUNCTION ceiling(v real) RETURNS real LANGUAGE sql IMMUTABLE AS $$ SELECT ceil(v)::real $$;
CREATE FUNCTION ceiling(v text) RETURNS double precision LANGUAGE sql IMMUTABLE AS $$ SELECT ceil(tsql_tonum(v)::double precision) $$;
CREATE FUNCTION floor(v real) RETURNS real LANGUAGE sql IMMUTABLE AS $$ SELECT floor(v::double precision)::real $$;
CREATE FUNCTION floor(v text) RETURNS double precision LANGUAGE sql IMMUTABLE AS $$ SELECT floor(tsql_tonum(v)::double precision) $$;
CREATE FUNCTION round(v real, n integer) RETURNS real LANGUAGE sql IMMUTABLE AS $$ SELECT round(v::numeric, n)::real $$;
CREATE FUNCTION round(v text, n integer) RETURNS double precision LANGUAGE sql IMMUTABLE AS $$ SELECT round(tsql_tonum(v), n)::double precision $$;
CREATE FUNCTION sign(v real) RETURNS real LANGUAGE sql IMMUTABLE AS $$ SELECT sign(v::double precision)::real $$;
CREATE FUNCTION abs(v text) RETURNS double precision LANGUAGE sql IMMUTABLE AS $$ SELECT abs(tsql_tonum(v)::double precision) $$;

-- ---- rowversion (timestamp) columns: 8 bytes from one counter of the database, set by a trigger (Ddl.cs) -------

CREATE SEQUENCE tsql_rowversion START WITH 2001;
CREATE FUNCTION tsql_rowversion_set() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  NEW := jsonb_populate_record(NEW, jsonb_build_object(TG_ARGV[0], int8send(nextval('tsql_rowversion'))));
  RETURN NEW;
END $$;

-- ---- server and catalog --------------------------------------------------------------------------------------

CREATE FUNCTION serverproperty(p text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE lower(p)
    WHEN 'engineedition' THEN '3' WHEN 'productversion' THEN '12.0.2000.8' WHEN 'productlevel' THEN 'RTM'
    WHEN 'edition' THEN 'Enterprise Edition (64-bit)' WHEN 'collation' THEN 'Chinese_PRC_CI_AS'
    WHEN 'machinename' THEN 'ESHOP5-STANDIN' WHEN 'servername' THEN 'ESHOP5-STANDIN' WHEN 'isfulltextinstalled' THEN '0'
    WHEN 'isintegratedsecurityonly' THEN '0' WHEN 'isclustered' THEN '0' END $$;

CREATE SCHEMA sys;
-- ##global temp tables: real tables, shared by all sessions, dropped when the session that made them ends
CREATE SCHEMA tsql_global;
-- stored procedures and user functions (their bodies are held by the stand-in, functions also by PostgreSQL)
CREATE SEQUENCE sys.tsql_module_ids START WITH 1800000000;
CREATE TABLE sys.tsql_modules (object_id integer PRIMARY KEY DEFAULT nextval('sys.tsql_module_ids'), name varchar(128) NOT NULL, type char(2) NOT NULL);

-- OBJECT_ID('dbo.t'), OBJECT_ID('tempdb..#t'), OBJECT_ID('pr_x'): a procedure's or function's id, else the relation's oid
CREATE FUNCTION object_id(name text, kind text DEFAULT NULL) RETURNS integer LANGUAGE sql STABLE AS $$
  SELECT coalesce(
    (SELECT m.object_id FROM sys.tsql_modules m WHERE lower(m.name) = lower(regexp_replace(regexp_replace($1, '^.*\.', ''), '[\[\]"]', '', 'g'))),
    (SELECT c.oid::int FROM pg_class c
          WHERE c.relname = lower(regexp_replace(regexp_replace(name, '^.*\.', ''), '[\[\]"]', '', 'g'))
            AND (c.relnamespace IN ('public'::regnamespace, 'tsql_global'::regnamespace) OR c.relnamespace = pg_my_temp_schema())
          ORDER BY c.relnamespace = pg_my_temp_schema() DESC LIMIT 1)) $$;

CREATE VIEW sys.databases AS
  SELECT v.name::varchar(128) AS name, v.id AS database_id
  FROM (VALUES ('master', 1), ('tempdb', 2), ('model', 3), ('msdb', 4)) v(name, id)
  UNION ALL SELECT coalesce(nullif(current_setting('tsql.database', true), ''), 'ESHOP5'), 5;
CREATE VIEW sys.schemas AS SELECT 'dbo'::varchar(128) AS name, 1 AS schema_id;
CREATE VIEW sys.objects AS
  SELECT coalesce(obj_description(c.oid, 'pg_class'), c.relname)::varchar(128) AS name, c.oid::int AS object_id, 1 AS schema_id,
         (CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END)::char(2) AS type
  FROM pg_class c WHERE c.relnamespace = 'public'::regnamespace AND c.relkind IN ('r', 'v', 'p')
  UNION ALL SELECT m.name, m.object_id, 1, m.type FROM sys.tsql_modules m;
CREATE VIEW sys.procedures AS SELECT name, object_id, schema_id, type FROM sys.objects WHERE type = 'P';
CREATE FUNCTION objectproperty(id integer, property text) RETURNS integer LANGUAGE sql STABLE AS $$
  SELECT CASE lower(property)
    WHEN 'isprocedure' THEN (o.type = 'P')::int WHEN 'isusertable' THEN (o.type = 'U')::int WHEN 'isview' THEN (o.type = 'V')::int
    WHEN 'isscalarfunction' THEN (o.type = 'FN')::int WHEN 'istablefunction' THEN (o.type IN ('IF', 'TF'))::int
    WHEN 'isinlinefunction' THEN (o.type = 'IF')::int WHEN 'istable' THEN (o.type = 'U')::int END
  FROM sys.objects o WHERE o.object_id = id $$;
CREATE VIEW sys.tables AS SELECT name, object_id, schema_id, type FROM sys.objects WHERE type = 'U';
CREATE VIEW sys.views AS SELECT name, object_id, schema_id, type FROM sys.objects WHERE type = 'V';
CREATE VIEW sys.columns AS
  SELECT a.attrelid::int AS object_id, coalesce(col_description(a.attrelid, a.attnum), a.attname)::varchar(128) AS name, a.attnum::int AS column_id
  FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid
  WHERE c.relnamespace = 'public'::regnamespace AND a.attnum > 0 AND NOT a.attisdropped;
CREATE VIEW sysobjects AS SELECT name, object_id AS id, type AS xtype, type FROM sys.objects;
CREATE VIEW syscolumns AS SELECT name, object_id AS id, column_id AS colid FROM sys.columns;

CREATE SCHEMA tsql_information_schema;
CREATE VIEW tsql_information_schema.tables AS
  SELECT current_setting('tsql.database', true)::varchar(128) AS table_catalog, 'dbo'::varchar(128) AS table_schema,
         name AS table_name, (CASE type WHEN 'V' THEN 'VIEW' ELSE 'BASE TABLE' END)::varchar(10) AS table_type
  FROM sys.objects;
CREATE VIEW tsql_information_schema.columns AS
  SELECT current_setting('tsql.database', true)::varchar(128) AS table_catalog, 'dbo'::varchar(128) AS table_schema,
         o.name AS table_name, c.name AS column_name, c.column_id AS ordinal_position
  FROM sys.columns c JOIN sys.objects o ON o.object_id = c.object_id;

-- ---- xml held as text: FOR XML PATH escaping, nodes() and value() over a list split into elements ---------------

CREATE FUNCTION tsql_xml_escape(s text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT replace(replace(replace(s, '&', '&amp;'), '<', '&lt;'), '>', '&gt;') $$;
CREATE FUNCTION tsql_xml_unescape(s text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT replace(replace(replace(replace(replace(s, '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&') $$;
-- xml fragments (several top elements) get a root; absolute paths are read below it, relative ones from the
-- node that nodes() gave (marked by a leading processing instruction) or from the root
CREATE FUNCTION tsql_xml_doc(x text) RETURNS xml LANGUAGE sql IMMUTABLE AS $$
  SELECT xmlparse(document '<tsqlroot>' || coalesce(x, '') || '</tsqlroot>') $$;
CREATE FUNCTION tsql_xml_path(p text, x text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT regexp_replace(q, '^(\(*)(?![/(])', CASE WHEN x LIKE '<?tsqlnode?>%' THEN '\1/tsqlroot/*[1]/' ELSE '\1/tsqlroot/' END)
  FROM (SELECT regexp_replace(p, '(^|[(|\s])/', '\1/tsqlroot/', 'g') AS q) s $$;
CREATE FUNCTION tsql_xml_nodes(x text, p text) RETURNS SETOF text LANGUAGE sql IMMUTABLE AS $$
  SELECT '<?tsqlnode?>' || n::text FROM unnest(xpath(tsql_xml_path(p, x), tsql_xml_doc(x))) AS n WHERE x IS NOT NULL $$;
CREATE FUNCTION tsql_xml_value(x text, p text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN x IS NULL THEN NULL ELSE tsql_xml_unescape((xpath('string(' || tsql_xml_path(p, x) || ')', tsql_xml_doc(x)))[1]::text) END $$;
CREATE FUNCTION tsql_xml_exist(x text, p text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN x IS NULL THEN NULL WHEN cardinality(xpath(tsql_xml_path(p, x), tsql_xml_doc(x))) > 0 THEN 1 ELSE 0 END $$;
CREATE FUNCTION tsql_xml_query(x text, p text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT array_to_string(xpath(tsql_xml_path(p, x), tsql_xml_doc(x))::text[], '') $$;

-- ---- string equality as Chinese_PRC_CI_AS compares: case-insensitive, trailing spaces ignored ----------------
-- These operators shadow PostgreSQL's own = and <> on text and char(n) (sessions search public first); LIKE is
-- already made case-insensitive by the translator. Hash joins keep working through the hash operator classes.
CREATE FUNCTION tsql_ci_eq(a text, b text) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT PARALLEL SAFE AS
  $$ SELECT lower(rtrim(a, ' ')) OPERATOR(pg_catalog.=) lower(rtrim(b, ' ')) $$;
CREATE FUNCTION tsql_ci_ne(a text, b text) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT PARALLEL SAFE AS
  $$ SELECT lower(rtrim(a, ' ')) OPERATOR(pg_catalog.<>) lower(rtrim(b, ' ')) $$;
CREATE FUNCTION tsql_ci_hash(a text) RETURNS integer LANGUAGE sql IMMUTABLE STRICT PARALLEL SAFE AS $$ SELECT hashtext(lower(rtrim(a, ' '))) $$;
CREATE FUNCTION tsql_ci_eq(a bpchar, b bpchar) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT PARALLEL SAFE AS
  $$ SELECT lower(rtrim(a::text, ' ')) OPERATOR(pg_catalog.=) lower(rtrim(b::text, ' ')) $$;
CREATE FUNCTION tsql_ci_ne(a bpchar, b bpchar) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT PARALLEL SAFE AS
  $$ SELECT lower(rtrim(a::text, ' ')) OPERATOR(pg_catalog.<>) lower(rtrim(b::text, ' ')) $$;
CREATE FUNCTION tsql_ci_hash(a bpchar) RETURNS integer LANGUAGE sql IMMUTABLE STRICT PARALLEL SAFE AS $$ SELECT hashtext(lower(rtrim(a::text, ' '))) $$;
DO $$
DECLARE t text;
BEGIN
  FOREACH t IN ARRAY ARRAY['text', 'bpchar'] LOOP
    EXECUTE format('CREATE OPERATOR public.= (LEFTARG = %1$s, RIGHTARG = %1$s, FUNCTION = tsql_ci_eq, COMMUTATOR = OPERATOR(public.=), NEGATOR = OPERATOR(public.<>), RESTRICT = eqsel, JOIN = eqjoinsel, HASHES)', t);
    EXECUTE format('CREATE OPERATOR public.<> (LEFTARG = %1$s, RIGHTARG = %1$s, FUNCTION = tsql_ci_ne, COMMUTATOR = OPERATOR(public.<>), NEGATOR = OPERATOR(public.=), RESTRICT = neqsel, JOIN = neqjoinsel)', t);
    EXECUTE format('CREATE OPERATOR FAMILY tsql_ci_%1$s_ops USING hash', t);
    EXECUTE format('CREATE OPERATOR CLASS tsql_ci_%1$s_hash FOR TYPE %1$s USING hash FAMILY tsql_ci_%1$s_ops AS OPERATOR 1 public.=(%1$s, %1$s), FUNCTION 1 tsql_ci_hash(%1$s)', t);
  END LOOP;
END $$;
