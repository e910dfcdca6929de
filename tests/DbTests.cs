/*
 * Runs Db's three execute methods and Utils.DeserializeObjectFromDatabase against the server from
 * SqlServerFixture. The tests check returned values, the .NET types of returned cells, failures
 * raised as SqlException, and the loading of stored objects by key. They rely on rows already
 * present in syrevikParameters, syrevikMethods and syrevikData.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using syrevik.database;
using syrevik.types;
using syrevik.utils;
using Xunit;

namespace syrevik.tests
{
    /// <summary>
    /// Shares the database collection, so xUnit does not run it in parallel with other classes of
    /// that collection.
    /// </summary>
    [Collection("database")]
    public class DbTests
    {
        private readonly Db _db;
        private readonly string _connectionString;

        public DbTests(SqlServerFixture server)
        {
            _db = new Db(server.ConnectionString);
            _connectionString = server.ConnectionString;
        }

        [Fact]
        public void StatementsRunWithAndWithoutParameters()
        {
            _db.ExecuteSqlWithoutResults("CREATE TABLE dbTestWrite (n INT, t NVARCHAR(10))");
            _db.ExecuteSqlWithoutResults("INSERT INTO dbTestWrite (n, t) VALUES (@n, @t)", new SqlParameter("@n", 7), new SqlParameter("@t", "seven"));
            // The dbo. prefix reaches the same table as the bare name.
            _db.ExecuteSqlWithoutResults("INSERT INTO dbo.dbTestWrite (n, t) VALUES (8, 'eight')");
            Assert.Equal("seven", _db.ExecuteSqlWithSingleResult("SELECT t FROM dbTestWrite WHERE n = @n", new SqlParameter("@n", 7)));
            Assert.Equal("eight", _db.ExecuteSqlWithSingleResult("SELECT t FROM dbTestWrite WHERE n > 7"));
            // The single result comes back as a string, even for a count.
            Assert.Equal("2", _db.ExecuteSqlWithSingleResult("SELECT COUNT(*) FROM dbTestWrite"));
        }

        [Fact]
        public void MultipleResultsComeBackAsTypedRows()
        {
            List<object[]> rows = _db.ExecuteSqlWithMultipleResults(
                "SELECT p.isComplex, p.dotNetType, p.seqNumber, NULL, 2.5 FROM dbo.syrevikParameters p JOIN syrevikMethods m ON m.id = p.methodId WHERE m.dotNetMethod = @m ORDER BY p.seqNumber",
                new SqlParameter("@m", "ipAddresses"));
            Assert.Equal(3, rows.Count);
            // Cells keep their types: the first column arrives as a byte, seqNumber as an int,
            // NULL as DBNull.Value and the literal 2.5 as a double.
            Assert.Equal(new object[] { (byte)1, "SetSize", 1, DBNull.Value, 2.5 }, rows[0]);
            Assert.Equal(new object[] { (byte)0, "String", 3, DBNull.Value, 2.5 }, rows[2]);
            // A query with no rows gives an empty list.
            Assert.Empty(_db.ExecuteSqlWithMultipleResults("SELECT keyName FROM syrevikData WHERE 1 = 0"));
        }

        [Fact]
        public void FailingStatementThrowsSqlException()
        {
            SqlException e = Assert.Throws<SqlException>(() => _db.ExecuteSqlWithMultipleResults("SELECT x FROM noSuchTable WHERE x = @x", new SqlParameter("@x", 1)));
            Assert.Contains("noSuchTable", e.Message);
            Assert.Throws<SqlException>(() => _db.ExecuteSqlWithoutResults("INSERT INTO noSuchTable VALUES (1)"));

            // a failing statement gives its connection back: one pooled connection serves every call
            Db single = new Db(_connectionString + ";Max Pool Size=1;Connect Timeout=5");
            Assert.Throws<SqlException>(() => single.ExecuteSqlWithMultipleResults("SELECT x FROM noSuchTable"));
            Assert.Throws<SqlException>(() => single.ExecuteSqlWithSingleResult("SELECT x FROM noSuchTable"));
            Assert.Throws<SqlException>(() => single.ExecuteSqlWithoutResults("INSERT INTO noSuchTable VALUES (1)"));
            Assert.Equal("0", single.ExecuteSqlWithSingleResult("SELECT COUNT(*) FROM syrevikData WHERE 1 = 0"));
        }

        [Fact]
        public void StoredObjectsDeserializeFromDatabase()
        {
            Types.SetSize size = (Types.SetSize)Utils.DeserializeObjectFromDatabase(_db, "setSize.small");
            // setSize.small holds 10 rows.
            Assert.Equal(10u, size.rowCount);
            Types.CreditCardType card = (Types.CreditCardType)Utils.DeserializeObjectFromDatabase(_db, "creditCardType.MasterCard");
            Assert.Equal("MasterCard", card.issuerName);
            Assert.Equal(16u, card.numberLength);
            Assert.Equal(Types.CreditCardValidationAlgorithm.Luhn, card.validationAlgo);
            Assert.Equal(2221, card.iinRanges[1].start);
            Assert.Equal(2720, card.iinRanges[1].end);
            // An unknown key throws ApplicationException naming the key.
            ApplicationException e = Assert.Throws<ApplicationException>(() => Utils.DeserializeObjectFromDatabase(_db, "setSize.none"));
            Assert.Equal("No object 'setSize.none' in database", e.Message);
        }
    }
}
