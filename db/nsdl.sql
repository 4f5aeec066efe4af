-- NSDL clients, their nominees and guardians, and their POA.
CREATE TABLE master_nsdlclients (
    nSDLClients_BenAccountID varchar(16) PRIMARY KEY,
    NsdlClients_NomineeIndicator char(1),
    NsdlClients_NomineeName varchar(100),
    NsdlClients_MinorNomineeGuardianName varchar(100),
    NsdlClients_MinorDOB timestamp,
    NsdlClients_MinorNomineeDOB timestamp,
    NsdlClients_MinorNomineeGuardianAdd1 varchar(100),
    NsdlClients_MinorNomineeGuardianAdd2 varchar(100),
    NsdlClients_MinorNomineeGuardianAdd3 varchar(100),
    NsdlClients_MinorNomineeGuardianAdd4 varchar(100),
    NsdlClients_MinorNomineeGuardianPinCode varchar(10)
);
CREATE TABLE master_nsdlCorporatePOA (
    nsdlCorporatePOA_POAID varchar(16) PRIMARY KEY,
    nsdlCorporatePOA_ShortName varchar(50),
    nsdlCorporatePOA_Description varchar(200)
);
CREATE TABLE trans_nsdlPOAMapping (
    nsdlPOAMapping_BenAccountID varchar(16) REFERENCES master_nsdlclients,
    nsdlPOAMapping_POAID varchar(16) REFERENCES master_nsdlCorporatePOA,
    nsdlPOAMapping_POACreationdate timestamp
);

CREATE FUNCTION sp_ShowNsdlClients_NomineePOA(ben_acc_id text)
RETURNS TABLE (nsdlCorporatePOA_POAID varchar, nsdlCorporatePOA_ShortName varchar,
               nsdlCorporatePOA_Description varchar, nsdlPOAMapping_POACreationdate timestamp)
LANGUAGE sql AS $$
    SELECT p.nsdlCorporatePOA_POAID, p.nsdlCorporatePOA_ShortName, p.nsdlCorporatePOA_Description, m.nsdlPOAMapping_POACreationdate
    FROM trans_nsdlPOAMapping m JOIN master_nsdlCorporatePOA p ON p.nsdlCorporatePOA_POAID = m.nsdlPOAMapping_POAID
    WHERE m.nsdlPOAMapping_BenAccountID = ben_acc_id
$$;

INSERT INTO master_nsdlclients VALUES
    ('10000001', 'N', '  Asha Rao ', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('10000002', 'G', 'Vikram Shah', 'Meena Shah', '2012-05-14', '2015-08-21',
     '12 Lake Road', 'Flat 4', 'Andheri', 'Mumbai', '400053');
INSERT INTO master_nsdlCorporatePOA VALUES ('POA001', 'BROKER POA', 'Power of attorney to the broker for delivery of securities');
INSERT INTO trans_nsdlPOAMapping VALUES ('10000002', 'POA001', '2025-06-30 10:15:00');
