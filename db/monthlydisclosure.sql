-- Companies, exchange segments, clients' daily funding figures and the files exported from them.
CREATE TABLE tbl_master_company (cmp_internalId varchar(20) PRIMARY KEY, cmp_Name varchar(100));
CREATE TABLE tbl_master_Exchange (exh_cntId int PRIMARY KEY, exh_shortName varchar(20));
CREATE TABLE tbl_master_companyExchange (
    exch_internalId varchar(20) PRIMARY KEY,
    exch_compId varchar(20) REFERENCES tbl_master_company,
    exch_exchId int REFERENCES tbl_master_Exchange,
    exch_segmentId varchar(10),
    exch_membershiptype varchar(20)
);
CREATE TABLE tbl_master_segment (seg_id int PRIMARY KEY, seg_name varchar(30));
CREATE TABLE tbl_master_client (cnt_internalId varchar(16) PRIMARY KEY, cnt_name varchar(100), cnt_ucc varchar(20));
CREATE TABLE trans_clientfunding (
    cf_clientid varchar(16) REFERENCES tbl_master_client,
    cf_companyid varchar(20),
    cf_segment int,
    cf_date date,
    cf_obligation numeric(18, 2),
    cf_ledger numeric(18, 2),
    cf_unutilised numeric(18, 2),     -- unutilised cash margin
    cf_institutionobl numeric(18, 2),
    cf_applmargin numeric(18, 2),     -- applicable margin
    cf_margindep numeric(18, 2)       -- margin deposited
);
CREATE TABLE tbl_trans_ExportFiles (
    export_id serial PRIMARY KEY,
    segid int,
    file_type varchar(30),
    file_name varchar(50),
    userid varchar(20),
    batch_number int,
    file_path varchar(200),
    export_datetime timestamp DEFAULT localtimestamp
);

-- The month's funding for the report (2), the file's header (0) and detail (1), and the largest day (3).
CREATE FUNCTION Sp_MONTHLYDISCLOSURE(segment int, companyid varchar, reportdate timestamp, finyear varchar, month varchar,
    obligationamnt numeric, exchsegment varchar)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    startdate date := make_date(split_part(finyear, '-', CASE WHEN month::int >= 4 THEN 1 ELSE 2 END)::int, month::int, 1);
    header refcursor := 'header';
    detail refcursor := 'detail';
    report refcursor := 'report';
    maximum refcursor := 'maximum';
BEGIN
    CREATE TEMP TABLE funding ON COMMIT DROP AS
    SELECT f.*, c.cnt_name AS CLIENTNAME, c.cnt_ucc AS UCC, ObligationFunding + InstitutionOblFunding + MARGINFUNDING AS totalfunding
    FROM (SELECT cf_date, cf_clientid, cf_obligation AS Obligation, cf_ledger AS Ledger, cf_unutilised AS Unutilised,
                 greatest(cf_obligation - cf_ledger - cf_unutilised, 0) AS ObligationFunding, cf_institutionobl AS InstitutionObl,
                 greatest(cf_institutionobl - cf_ledger - cf_unutilised, 0) AS InstitutionOblFunding, cf_applmargin AS APPLMARGIN,
                 cf_margindep AS MARGINDEP, greatest(cf_applmargin - cf_margindep, 0) AS MARGINFUNDING
          FROM trans_clientfunding
          WHERE cf_companyid = companyid AND cf_segment = segment AND cf_date >= startdate AND cf_date < startdate + interval '1 month') f
    JOIN tbl_master_client c ON c.cnt_internalId = f.cf_clientid
    WHERE ObligationFunding + InstitutionOblFunding + MARGINFUNDING > 0 AND Obligation >= obligationamnt;

    OPEN header FOR
    SELECT 'FUNDING' AS filetype, to_char(reportdate, 'DDMMYYYY') AS BatchDate,
           (SELECT count(*) + 1 FROM tbl_trans_ExportFiles e WHERE e.segid = segment AND e.file_type = 'FUNDINGREPORT'
                AND e.file_path LIKE '%\_' || to_char(reportdate, 'DDMMYYYY') || '.T%') AS BatchNumber
    WHERE EXISTS (SELECT 1 FROM funding);
    RETURN NEXT header;
    OPEN detail FOR
    SELECT to_char(cf_date, 'DDMMYYYY'), UCC, ObligationFunding, InstitutionOblFunding, MARGINFUNDING, totalfunding
    FROM funding ORDER BY cf_date, UCC;
    RETURN NEXT detail;
    OPEN report FOR
    SELECT to_char(cf_date, 'DD-MM-YYYY') AS DATE, CLIENTNAME, UCC, Obligation, Ledger, Unutilised, ObligationFunding,
           InstitutionObl, InstitutionOblFunding, APPLMARGIN, MARGINDEP, MARGINFUNDING, totalfunding
    FROM funding ORDER BY cf_date, CLIENTNAME;
    RETURN NEXT report;
    OPEN maximum FOR
    SELECT sum(totalfunding) AS TOTALAMNTS, to_char(cf_date, 'DD-MM-YYYY') AS maxdate,
           (SELECT count(DISTINCT cf_clientid) FROM funding) AS UNIQUECLIENTS
    FROM funding GROUP BY cf_date ORDER BY 1 DESC LIMIT 1;
    RETURN NEXT maximum;
END
$$;

CREATE FUNCTION sp_Insert_ExportFiles(segid int, file_type varchar, file_name varchar, userid varchar, batch_number int, file_path varchar)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO tbl_trans_ExportFiles (segid, file_type, file_name, userid, batch_number, file_path)
    VALUES (segid, file_type, file_name, userid, batch_number, file_path)
$$;

INSERT INTO tbl_master_company VALUES ('COR0001', 'Sample Securities Pvt Ltd');
INSERT INTO tbl_master_Exchange VALUES (1, 'NSE');
INSERT INTO tbl_master_companyExchange VALUES ('CE001', 'COR0001', 1, 'CM', 'TM');
INSERT INTO tbl_master_segment VALUES (1, 'NSE-CM');
INSERT INTO tbl_master_client VALUES ('C0001', 'Rahul Mehta', 'RM001'), ('C0002', 'Priya Nair', 'PN002'), ('C0003', 'Sanjay Gupta', 'SG003');
-- The 3rd and 4th of last month.
INSERT INTO trans_clientfunding
SELECT c, 'COR0001', 1, date_trunc('month', current_date) - interval '1 month' + d * interval '1 day', o, l, u, i, a, m
FROM (VALUES ('C0001', 2, 500000, 200000, 50000, 0, 120000, 100000),
             ('C0002', 2, 150000, 100000, 0, 0, 60000, 80000),
             ('C0003', 2, 100000, 300000, 0, 0, 10000, 20000),
             ('C0001', 3, 80000, 100000, 0, 0, 50000, 20000.25),
             ('C0002', 3, 300000, 50000, 25000.5, 400000, 0, 0),
             ('C0003', 3, 20000, 90000, 0, 0, 0, 0)) v(c, d, o, l, u, i, a, m);
