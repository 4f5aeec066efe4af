-- Clearing bank accounts, cash/bank vouchers, and the import of an exchange's fund file into them.
CREATE TABLE master_mainaccount (
    MainAccount_AccountCode varchar(20) PRIMARY KEY,
    MainAccount_Name varchar(100),
    MainAccount_BankAcNumber varchar(30),
    MainAccount_BankCashType varchar(10),      -- Bank, Cash
    MainAccount_BankAccountType varchar(20),   -- Clearing, Current, ...
    MainAccount_BankCompany varchar(20),
    MainAccount_ExchangeSegment int
);
CREATE TABLE trans_cashbankvouchers (
    CashBank_ID serial PRIMARY KEY,
    CashBank_CompanyID varchar(20),
    CashBank_FinYear varchar(10),
    CashBank_BankAccount varchar(20),
    CashBank_BankName varchar(200),
    CashBank_TransactionDate date,
    CashBank_VoucherType char(1),              -- R receipt, P payment
    CashBank_Amount numeric(18, 2),
    CashBank_SettlementNumber varchar(20),
    CashBank_Narration varchar(200),
    CashBank_BRS int,
    CashBank_CreateUser varchar(20),
    CashBank_CreateDateTime timestamp DEFAULT localtimestamp
);

-- For 'InsertTradeData': the vouchers that the fund file at FilePath on this server asks for, a line
-- DD-MM-YYYY|PAYOUT or PAY-IN|settlement number|amount each, dated within FromDate..ToDate.
CREATE FUNCTION SP_INSUP_BSEFUNDFILES(Module varchar, ModifyUser int, ExcSegmt int, ExchangeSegmentID int,
    CashBankAccount varchar, FilePath varchar, ExchangeTrades_CompanyID varchar, FinYear varchar, FromDate varchar, ToDate varchar)
RETURNS TABLE (CashBank_InstrumentDate1 date, CashBank_BankAccount varchar, CashBank_VoucherType char,
               CashBank_Amount numeric, CashBank_SettlementNumber varchar, CashBank_Narration varchar)
LANGUAGE sql AS $$
    SELECT d, CashBankAccount, CASE WHEN kind = 'PAYOUT' THEN 'R' ELSE 'P' END, amount, settlement,
           CASE WHEN kind = 'PAYOUT' THEN 'Funds pay-out for settlement ' ELSE 'Funds pay-in for settlement ' END || settlement
    FROM (SELECT to_date(split_part(line, '|', 1), 'DD-MM-YYYY') d, split_part(line, '|', 2) kind,
                 split_part(line, '|', 3) settlement, split_part(line, '|', 4)::numeric amount, n
          FROM regexp_split_to_table(pg_read_file(FilePath), '\r?\n') WITH ORDINALITY AS l(line, n)
          WHERE Module = 'InsertTradeData' AND line <> '') f
    WHERE d BETWEEN FromDate::timestamp::date AND ToDate::timestamp::date
    ORDER BY n
$$;

-- Records a voucher for each row of cashBankData (rows of SP_INSUP_BSEFUNDFILES as XML), on its own date.
CREATE FUNCTION xmlCashBankInsertFor_MultipleDate(cashBankData text, createuser varchar, finyear varchar, compID varchar,
    CashBankName varchar, TDate varchar, BRS int)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO trans_cashbankvouchers (CashBank_CompanyID, CashBank_FinYear, CashBank_BankAccount, CashBank_BankName,
        CashBank_TransactionDate, CashBank_VoucherType, CashBank_Amount, CashBank_SettlementNumber, CashBank_Narration,
        CashBank_BRS, CashBank_CreateUser)
    SELECT compID, finyear, x.account, CashBankName, left(x.d, 10)::date, x.kind, x.amount, x.settlement, x.narration, BRS, createuser
    FROM XMLTABLE('/Data/Row' PASSING CAST(cashBankData AS xml) COLUMNS
        d text PATH 'cashbank_instrumentdate1', account varchar PATH 'cashbank_bankaccount', kind char PATH 'cashbank_vouchertype',
        amount numeric PATH 'cashbank_amount', settlement varchar PATH 'cashbank_settlementnumber',
        narration varchar PATH 'cashbank_narration') x
$$;

INSERT INTO master_mainaccount VALUES
    ('BK001', 'HDFC Bank Clearing', '50200012345678', 'Bank', 'Clearing', 'COR0001', 1),
    ('BK002', 'ICICI Bank Clearing', '000405012345', 'Bank', 'Clearing', 'COR0001', 1),
    ('BK003', 'Axis Bank Clearing', '917020012345678', 'Bank', 'Clearing', 'COR0001', 2);
