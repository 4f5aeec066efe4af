-- Part of the SQL Server stand-in: the T-SQL that the pages' inline SQL uses and PostgreSQL lacks.
CREATE OPERATOR + (leftarg = text, rightarg = text, function = textcat);
CREATE FUNCTION isnull(value anycompatible, replacement anycompatible) RETURNS anycompatible
    LANGUAGE sql IMMUTABLE AS 'select coalesce(value, replacement)';
CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS 'select localtimestamp';
