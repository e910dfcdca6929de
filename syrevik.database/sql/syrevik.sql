-- syrevik database: the generator's method catalogue, the stored data sets and the run statistics.
-- Plain T-SQL for SQL Server; the SQL Server stand-in in stubs/SqlServer runs it at start.

-- Db runs every statement under snapshot isolation
ALTER DATABASE CURRENT SET ALLOW_SNAPSHOT_ISOLATION ON;

CREATE TABLE dbo.syrevikMethods (
    id INT NOT NULL PRIMARY KEY,
    category NVARCHAR(100) NOT NULL,
    name NVARCHAR(100) NOT NULL,
    dotNetMethod NVARCHAR(100) NOT NULL UNIQUE
);

-- isComplex 1: dotNetType names a type of syrevik.types.Types read from syrevikData by key;
-- isComplex 0: dotNetType names a System type parsed from the argument.
-- uiMaxMultipleValues: how many ';'-separated values the parameter takes.
CREATE TABLE dbo.syrevikParameters (
    methodId INT NOT NULL REFERENCES dbo.syrevikMethods (id),
    seqNumber INT NOT NULL,
    isComplex TINYINT NOT NULL,
    dotNetType NVARCHAR(100) NOT NULL,
    uiMaxMultipleValues TINYINT NOT NULL,
    uiName NVARCHAR(100) NOT NULL,
    PRIMARY KEY (methodId, seqNumber)
);

-- value: the XML of a syrevik.types.Types value; dotNetType: the name of its type
CREATE TABLE dbo.syrevikData (
    keyName NVARCHAR(100) NOT NULL PRIMARY KEY,
    value NVARCHAR(4000) NOT NULL,
    dotNetType NVARCHAR(100) NOT NULL
);

-- one row a Generator.Execute run
CREATE TABLE dbo.syrevikStatistics (
    isAccountPremium TINYINT NOT NULL,
    mCategory NVARCHAR(100) NOT NULL,
    mName NVARCHAR(100) NOT NULL,
    executionTimeInMs BIGINT NOT NULL,
    zipFileSizeInBytes BIGINT NOT NULL,
    mPar01 NVARCHAR(500) NULL,
    mPar02 NVARCHAR(500) NULL,
    mPar03 NVARCHAR(500) NULL,
    mPar04 NVARCHAR(500) NULL,
    mPar05 NVARCHAR(500) NULL
);

INSERT INTO dbo.syrevikMethods (id, category, name, dotNetMethod) VALUES
    (1, 'Finance', 'Credit card numbers', 'CreditCardNumbers'),
    (2, 'System', 'Load reaction measurement', 'LoadReactionMeasurement'),
    (3, 'Internet', 'IP addresses', 'ipAddresses'),
    (4, 'Games', 'Sudoku puzzle', 'sudokuPuzzle'),
    (5, 'Finance', 'Currencies ratio', 'currenciesRatio'),
    (6, 'Person', 'First names', 'personFirstName'),
    (7, 'Person', 'Last names', 'personLastName'),
    (8, 'Internet', 'Emails', 'personEmail'),
    (9, 'Internet', 'URLs', 'internetUrl'),
    (10, 'Person', 'Phone numbers', 'phoneNumbers'),
    (11, 'Products', 'Bar codes', 'barCodes');

INSERT INTO dbo.syrevikParameters (methodId, seqNumber, isComplex, dotNetType, uiMaxMultipleValues, uiName) VALUES
    (1, 1, 1, 'SetSize', 1, 'Set size'),
    (1, 2, 1, 'CreditCardType', 4, 'Card types'),
    (3, 1, 1, 'SetSize', 1, 'Set size'),
    (3, 2, 0, 'String', 1, 'Start IP'),
    (3, 3, 0, 'String', 1, 'End IP'),
    (4, 1, 1, 'SetSize', 1, 'Empty cells'),
    (6, 1, 1, 'SetSize', 1, 'Set size'),
    (7, 1, 1, 'SetSize', 1, 'Set size'),
    (8, 1, 1, 'SetSize', 1, 'Set size'),
    (9, 1, 1, 'SetSize', 1, 'Set size'),
    (10, 1, 1, 'SetSize', 1, 'Set size'),
    (11, 1, 0, 'String', 10, 'EAN-13 codes');

INSERT INTO dbo.syrevikData (keyName, value, dotNetType) VALUES
    ('setSize.small', '<SetSize><rowCount>10</rowCount></SetSize>', 'SetSize'),
    ('setSize.medium', '<SetSize><rowCount>100</rowCount></SetSize>', 'SetSize'),
    ('setSize.large', '<SetSize><rowCount>1000</rowCount></SetSize>', 'SetSize'),
    ('emptyCells.easy', '<SetSize><rowCount>30</rowCount></SetSize>', 'SetSize'),
    ('emptyCells.medium', '<SetSize><rowCount>40</rowCount></SetSize>', 'SetSize'),
    ('emptyCells.hard', '<SetSize><rowCount>45</rowCount></SetSize>', 'SetSize'),
    ('creditCardType.Visa', '<CreditCardType><issuerName>Visa</issuerName><iinRanges><IntegerRange><start>4</start><end>0</end></IntegerRange></iinRanges><numberLength>16</numberLength><validationAlgo>Luhn</validationAlgo></CreditCardType>', 'CreditCardType'),
    ('creditCardType.MasterCard', '<CreditCardType><issuerName>MasterCard</issuerName><iinRanges><IntegerRange><start>51</start><end>55</end></IntegerRange><IntegerRange><start>2221</start><end>2720</end></IntegerRange></iinRanges><numberLength>16</numberLength><validationAlgo>Luhn</validationAlgo></CreditCardType>', 'CreditCardType'),
    ('creditCardType.Maestro', '<CreditCardType><issuerName>Maestro</issuerName><iinRanges><IntegerRange><start>5018</start><end>0</end></IntegerRange><IntegerRange><start>5020</start><end>0</end></IntegerRange><IntegerRange><start>5038</start><end>0</end></IntegerRange><IntegerRange><start>5893</start><end>0</end></IntegerRange><IntegerRange><start>6304</start><end>0</end></IntegerRange><IntegerRange><start>6759</start><end>0</end></IntegerRange><IntegerRange><start>6761</start><end>6763</end></IntegerRange></iinRanges><numberLength>16</numberLength><validationAlgo>Luhn</validationAlgo></CreditCardType>', 'CreditCardType'),
    ('creditCardType.AmericanExpress', '<CreditCardType><issuerName>American Express</issuerName><iinRanges><IntegerRange><start>34</start><end>0</end></IntegerRange><IntegerRange><start>37</start><end>0</end></IntegerRange></iinRanges><numberLength>15</numberLength><validationAlgo>Luhn</validationAlgo></CreditCardType>', 'CreditCardType'),
    ('currenciesRatio', '<CurrencyRatioTable><currencies><Currency><Name>USD</Name><ValueInEur>0.86</ValueInEur></Currency><Currency><Name>GBP</Name><ValueInEur>1.15</ValueInEur></Currency><Currency><Name>CHF</Name><ValueInEur>1.07</ValueInEur></Currency><Currency><Name>PLN</Name><ValueInEur>0.235</ValueInEur></Currency><Currency><Name>SEK</Name><ValueInEur>0.091</ValueInEur></Currency><Currency><Name>NOK</Name><ValueInEur>0.085</ValueInEur></Currency><Currency><Name>DKK</Name><ValueInEur>0.134</ValueInEur></Currency><Currency><Name>CZK</Name><ValueInEur>0.041</ValueInEur></Currency><Currency><Name>JPY</Name><ValueInEur>0.0056</ValueInEur></Currency></currencies></CurrencyRatioTable>', 'CurrencyRatioTable');
