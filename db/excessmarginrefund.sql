-- The stocks held against a client's excess-margin refund statement, by stock type.
CREATE TABLE master_scrip (
    scrip_id int PRIMARY KEY,
    scrip_name varchar(100),
    scrip_isin varchar(12)
);
CREATE TABLE trans_excessmarginrefundstocks (
    stocks_mainid int,            -- the refund statement
    stocks_clientid varchar(16),
    stocks_type varchar(20),
    stocks_accountname varchar(100),
    stocks_scripid int REFERENCES master_scrip,
    stocks_quantity int,
    stocks_price numeric(18, 2),
    stocks_haircut numeric(5, 2)  -- percentage
);

CREATE FUNCTION Process_ExcessMarginRefundStatementAuthorizePopUp(ClientId varchar, MainId int, StockType varchar)
RETURNS TABLE (AcName varchar, ScripName varchar, ISIN varchar, Quantity int, Price numeric, Haircut numeric, StocksValue numeric)
LANGUAGE sql AS $$
    SELECT s.stocks_accountname, c.scrip_name, c.scrip_isin, s.stocks_quantity, s.stocks_price, s.stocks_haircut,
           round(s.stocks_quantity * s.stocks_price * (100 - s.stocks_haircut) / 100, 2)
    FROM trans_excessmarginrefundstocks s JOIN master_scrip c ON c.scrip_id = s.stocks_scripid
    WHERE s.stocks_clientid = ClientId AND s.stocks_mainid = MainId AND s.stocks_type = StockType
    ORDER BY c.scrip_name
$$;

INSERT INTO master_scrip VALUES
    (1, 'RELIANCE INDUSTRIES LTD', 'INE002A01018'),
    (2, 'SUNRISE AGRO LTD (UNLISTED)', NULL),
    (3, 'TATA CONSULTANCY SERVICES LTD', 'INE467B01029'),
    (4, 'INFOSYS LTD', 'INE009A01021');
INSERT INTO trans_excessmarginrefundstocks VALUES
    (1, 'C0001', 'POOL', 'Client Pool Account', 1, 100, 2450.50, 20),
    (1, 'C0001', 'POOL', 'Client Pool Account', 2, 1000, 125.75, 50),
    (1, 'C0001', 'MARGIN', 'Margin Pledge Account', 3, 10, 3500, 12.5),
    (2, 'C0002', 'POOL', 'Client Pool Account', 4, 50, 1500, 20);
