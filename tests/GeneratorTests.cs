/*
 * Runs Generator.Execute for each kind of generated data against the SqlServerFixture database and
 * opens the zip it returns to check the spreadsheet inside. The checks cover layout, row counts,
 * value formats and ranges, Luhn check digits, Sudoku uniqueness, pictures, randomizer
 * repeatability and the rows written to syrevikStatistics. Run passes one string per parameter,
 * with ';' between values. Sheet and Column read the first worksheet below its header row.
 * CountSolutions and Fits form a backtracking Sudoku solver used to verify the puzzle.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using OfficeOpenXml;
using syrevik.database;
using syrevik.generator;
using syrevik.types;
using syrevik.utils;
using Xunit;

namespace syrevik.tests
{
    [Collection("database")]
    public class GeneratorTests
    {
        private readonly Db _db;
        private readonly Generator _generator;

        public GeneratorTests(SqlServerFixture server)
        {
            _db = new Db(server.ConnectionString);
            _generator = new Generator(_db, Types.AccountType.Standard);
        }

        private FileInfo Run(string method, params string[] arguments)
        {
            // Execute returns object; each method tested here yields the zip as a FileInfo.
            return (FileInfo)_generator.Execute(method, arguments.ToList());
        }

        // the worksheet of the spreadsheet inside the zip
        private static ExcelWorksheet Sheet(FileInfo zip)
        {
            using (Ionic.Zip.ZipFile file = Ionic.Zip.ZipFile.Read(zip.FullName))
            {
                MemoryStream xlsx = new MemoryStream();
                // Single throws unless the zip holds exactly one .xlsx entry; the stream is
                // rewound before EPPlus reads it.
                file.Entries.Single(e => e.FileName.EndsWith(".xlsx")).Extract(xlsx);
                xlsx.Position = 0;
                return new ExcelPackage(xlsx).Workbook.Worksheets[1];
            }
        }

        private static List<string> Column(FileInfo zip, int column)
        {
            ExcelWorksheet sheet = Sheet(zip);
            // Data rows start at 2: with 11 used rows this reads rows 2 through 11, giving ten
            // values.
            return Enumerable.Range(2, sheet.Dimension.End.Row - 1).Select(row => sheet.Cells[row, column].Text).ToList();
        }

        private static bool IsLuhnValid(string number)
        {
            // Counting from the rightmost digit, every second digit is doubled and a two-digit
            // product is summed as digits, e.g. 8 gives 16 and then 1 + 6 = 7; the number passes
            // when the total is a multiple of 10, as with 79927398713, whose total is 70.
            int sum = number.Reverse().Select((c, i) => (c - '0') * (i % 2 == 0 ? 1 : 2)).Sum(d => d / 10 + d % 10);
            return sum % 10 == 0;
        }

        [Fact]
        public void CreditCardNumbersFollowTheirTypesInASheetLaidOutByExporter()
        {
            FileInfo zip = Run("CreditCardNumbers", "setSize.small", "creditCardType.Visa;creditCardType.AmericanExpress");

            // The zip and its one spreadsheet are named from the method name.
            Assert.Equal("Galtadex_CreditCardNumbers.zip", zip.Name);
            using (Ionic.Zip.ZipFile file = Ionic.Zip.ZipFile.Read(zip.FullName))
                Assert.Equal(new[] { "Ingenesis_CreditCardNumbers.xlsx" }, file.EntryFileNames.ToArray());
            ExcelWorksheet sheet = Sheet(zip);
            Assert.Equal("CreditCardNumbers", sheet.Name);
            Assert.Equal("card type", sheet.Cells[1, 1].Text);
            Assert.Equal("card number", sheet.Cells[1, 2].Text);
            Assert.True(sheet.Cells[1, 2].Style.Font.Bold);
            // The light gray header fill, as ARGB.
            Assert.Equal("FFD3D3D3", sheet.Cells[1, 2].Style.Fill.BackgroundColor.Rgb);
            Assert.Contains("state=\"frozen\"", sheet.WorksheetXml.OuterXml);

            // setSize.small gives 10 data rows below the header.
            Assert.Equal(11, sheet.Dimension.End.Row);
            for (int row = 2; row <= 11; row++)
            {
                string type = sheet.Cells[row, 1].Text, number = sheet.Cells[row, 2].Text;
                if (type == "Visa")
                    Assert.Matches("^4[0-9]{15}$", number);
                else
                {
                    Assert.Equal("American Express", type);
                    // Any other row must be of the second type, with 15 digits starting 34 or 37.
                    Assert.Matches("^3[47][0-9]{13}$", number);
                }
                Assert.True(IsLuhnValid(number), number);
            }
        }

        [Fact]
        public void IpAddressesLieWithinTheRange()
        {
            List<string> addresses = Column(Run("ipAddresses", "setSize.small", "10.168.0.10", "10.168.0.20"), 1);
            Assert.Equal(10, addresses.Count);
            Assert.All(addresses, a => Assert.InRange(Utils.ipToInt(a), Utils.ipToInt("10.168.0.10"), Utils.ipToInt("10.168.0.20")));

            addresses = Column(Run("ipAddresses", "setSize.small", "192.168.0.10", "192.168.0.20"), 1);
            Assert.All(addresses, a => Assert.InRange(Utils.ipToInt(a), Utils.ipToInt("192.168.0.10"), Utils.ipToInt("192.168.0.20")));

            // The method's exception arrives wrapped in TargetInvocationException; a start address
            // above the end address must be refused.
            Exception e = Assert.Throws<TargetInvocationException>(() => Run("ipAddresses", "setSize.small", "10.0.0.2", "10.0.0.1"));
            Assert.Equal("End IP must be greater than start IP", e.InnerException.Message);
        }

        private static int CountSolutions(int[,] grid, int limit)
        {
            // Finds the first empty cell in row-major order and tries 1 to 9 there, recursing for
            // each digit that fits and undoing it after, so the grid is unchanged on return. The
            // count stops growing once it reaches limit, so with limit 2 the result is 0, 1 or 2,
            // and the search ends at a second solution. A grid with no empty cell counts as one
            // solution.
            for (int cell = 0; cell < 81; cell++)
            {
                int r = cell / 9, c = cell % 9;
                if (grid[r, c] != 0) continue;
                int count = 0;
                for (int n = 1; n <= 9 && count < limit; n++)
                {
                    if (!Fits(grid, r, c, n)) continue;
                    grid[r, c] = n;
                    count += CountSolutions(grid, limit - count);
                    grid[r, c] = 0;
                }
                return count;
            }
            return 1;
        }

        private static bool Fits(int[,] grid, int r, int c, int n)
        {
            // For each i, checks cell i of row r, cell i of column c and cell i of the 3×3 box,
            // skipping (r, c) itself; e.g. for r = 4, c = 7 the box starts at (3, 6), and i = 5
            // gives (4, 8).
            for (int i = 0; i < 9; i++)
                if ((i != c && grid[r, i] == n) || (i != r && grid[i, c] == n) || ((r / 3 * 3 + i / 3 != r || c / 3 * 3 + i % 3 != c) && grid[r / 3 * 3 + i / 3, c / 3 * 3 + i % 3] == n))
                    return false;
            return true;
        }

        [Fact]
        public void SudokuHasTheEmptyCellsAndOneSolution()
        {
            ExcelWorksheet sheet = Sheet(Run("sudokuPuzzle", "emptyCells.medium"));
            int[,] grid = new int[9, 9];
            for (int r = 0; r < 9; r++)
                for (int c = 0; c < 9; c++)
                    grid[r, c] = sheet.Cells[r + 2, c + 1].Value == null ? 0 : Convert.ToInt32(sheet.Cells[r + 2, c + 1].Value);

            // emptyCells.medium leaves 40 of the 81 cells empty.
            Assert.Equal(40, grid.Cast<int>().Count(n => n == 0));
            // Every given must agree with the others before the solver runs.
            for (int cell = 0; cell < 81; cell++)
                if (grid[cell / 9, cell % 9] != 0)
                    Assert.True(Fits(grid, cell / 9, cell % 9, grid[cell / 9, cell % 9]), "cell " + cell);
            // A limit of 2 is enough to tell one solution from several.
            Assert.Equal(1, CountSolutions(grid, 2));

            // no grid has 81 empty cells and one solution: the job still ends
            _db.ExecuteSqlWithoutResults("INSERT INTO syrevikData (keyName, value, dotNetType) VALUES ('emptyCells.all', '<SetSize><rowCount>81</rowCount></SetSize>', 'SetSize')");
            // Wait returns false after 60 seconds and rethrows a failure, so the run must end
            // without error within that time.
            Assert.True(System.Threading.Tasks.Task.Run(() => Run("sudokuPuzzle", "emptyCells.all")).Wait(60000));
        }

        [Fact]
        public void CurrencyRatiosMoveByOneFactorWithinTwentyPercent()
        {
            Types.CurrencyRatioTable stored = (Types.CurrencyRatioTable)Utils.DeserializeObjectFromDatabase(_db, "currenciesRatio");
            ExcelWorksheet sheet = Sheet(Run("currenciesRatio"));

            Assert.Equal(stored.currencies.Length + 1, sheet.Dimension.End.Row);
            // The factor is read from the first currency and must then hold for all of them, to
            // nine decimal places.
            double factor = Convert.ToDouble(sheet.Cells[2, 2].Value) / stored.currencies[0].ValueInEur;
            Assert.InRange(factor, 0.8, 1.2);
            for (int i = 0; i < stored.currencies.Length; i++)
            {
                Assert.Equal(stored.currencies[i].Name, sheet.Cells[i + 2, 1].Text);
                Assert.Equal(stored.currencies[i].ValueInEur * factor, Convert.ToDouble(sheet.Cells[i + 2, 2].Value), 9);
            }
        }

        [Theory]
        [InlineData("personFirstName", @"^\p{Lu}[\p{L}' -]+$")]
        [InlineData("personLastName", @"^\p{Lu}[\p{L}' -]+$")]
        [InlineData("personEmail", @"^[^@\s]+@[^@\s]+\.[a-z]+$")]
        [InlineData("internetUrl", @"^http://[^/\s]+\.[a-z]+$")]
        [InlineData("phoneNumbers", @"^\+1-[0-9]{3}-[0-9]{3}-[0-9]{4}$")]
        public void PersonAndInternetValuesArePlausible(string method, string pattern)
        {
            List<string> values = Column(Run(method, "setSize.small"), 1);
            Assert.Equal(10, values.Count);
            Assert.All(values, v => Assert.Matches(pattern, v));
        }

        [Fact]
        public void DeterministicRandomizerRepeatsTheCells()
        {
            _generator.ResetRandomizer(true);
            List<string> first = Column(Run("personEmail", "setSize.small"), 1);
            _generator.ResetRandomizer(true);
            Assert.Equal(first, Column(Run("personEmail", "setSize.small"), 1));
            _generator.ResetRandomizer(false);
            Assert.NotEqual(first, Column(Run("personEmail", "setSize.small"), 1));
        }

        [Fact]
        public void BarCodesArePlacedInTheSheetAndZipped()
        {
            // Two EAN codes, of 12 and 13 digits, separated by ';'.
            FileInfo zip = Run("barCodes", "590123412345;4006381333931");
            using (Ionic.Zip.ZipFile file = Ionic.Zip.ZipFile.Read(zip.FullName))
                Assert.Equal(new[] { "4006381333931.jpg", "590123412345.jpg", "Ingenesis_barCodes.xlsx" }, file.EntryFileNames.OrderBy(n => n, StringComparer.Ordinal).ToArray());
            ExcelWorksheet sheet = Sheet(zip);
            Assert.Equal(new[] { "590123412345", "4006381333931" }, sheet.Drawings.Select(d => d.Name).ToArray());
            // EPPlus counts drawing rows from 0, so the pictures sit at sheet rows 2 and 3, one
            // per code below the header.
            Assert.Equal(new[] { 1, 2 }, sheet.Drawings.Select(d => d.From.Row).ToArray());
        }

        [Fact]
        public void LoadMeasurementReportsTwentyRounds()
        {
            // the job deletes each background run's folder: a backslash path must split as a path
            Assert.True(Path.GetDirectoryName(@"a\b") == "a", "run under MONO_IOMAP=all");
            // Runs are counted through the statistics rows whose first argument is setSize.large.
            Func<int> runs = () => (int)_db.ExecuteSqlWithMultipleResults("SELECT COUNT(*) FROM syrevikStatistics WHERE mPar01 = 'setSize.large'")[0][0];
            int before = runs();

            ExcelWorksheet sheet = Sheet(Run("LoadReactionMeasurement"));

            // The header plus 20 rounds.
            Assert.Equal(21, sheet.Dimension.End.Row);
            long bytes = Convert.ToInt64(sheet.Cells[2, 2].Value);
            for (int p = 1; p <= 20; p++)
            {
                Assert.Equal(p, Convert.ToInt32(sheet.Cells[p + 1, 1].Value));
                // The size in round p is p times the size in round 1.
                Assert.Equal(bytes * p, Convert.ToInt64(sheet.Cells[p + 1, 2].Value));
                Assert.True(Convert.ToInt64(sheet.Cells[p + 1, 3].Value) >= 0);
            }
            // 1 + (1 + 1) + ... + (20 + 1) generations: wait for the background ones
            for (int wait = 0; runs() < before + 231 && wait < 600; wait++) Thread.Sleep(500);
            Assert.Equal(before + 231, runs());
            // the background runs leave this generator's random numbers as they were
            Assert.True(Column(Run("CreditCardNumbers", "setSize.large", "creditCardType.Maestro"), 2).Distinct().Count() > 990);
        }

        [Fact]
        public void ExecuteRefusesUnknownMethodsAndTooManyValues()
        {
            // A method missing from syrevikMethods is refused by name.
            Assert.Equal("Method 'noSuchMethod' is not defined in database",
                Assert.Throws<ApplicationException>(() => Run("noSuchMethod")).Message);
            Assert.Equal("Argument count must not be bigger than 1 for parameter 'Set size'",
                Assert.Throws<ApplicationException>(() => Run("personFirstName", "setSize.small;setSize.large")).Message);
            // A method row whose dotNetMethod has no implementation is refused with its own
            // message.
            _db.ExecuteSqlWithoutResults("INSERT INTO syrevikMethods (id, category, name, dotNetMethod) VALUES (99, 'Test', 'Not implemented', 'notImplemented')");
            Assert.Equal("Method 'notImplemented' is not implemented",
                Assert.Throws<ApplicationException>(() => Run("notImplemented")).Message);
        }

        [Fact]
        public void RunWritesItsStatisticsRow()
        {
            // A premium account shows as isAccountPremium 1.
            _generator.Account = Types.AccountType.Premium;
            FileInfo zip = Run("ipAddresses", "setSize.small", "10.16.5.1", "10.16.5.99");

            // The start address picks out this run's row.
            List<object[]> rows = _db.ExecuteSqlWithMultipleResults(
                "SELECT isAccountPremium, mCategory, mName, mPar01, mPar02, mPar03, executionTimeInMs, zipFileSizeInBytes FROM syrevikStatistics WHERE mPar02 = @start",
                new SqlParameter("@start", "10.16.5.1"));
            Assert.Single(rows);
            Assert.Equal(new object[] { (byte)1, "Internet", "IP addresses", "setSize.small", "10.16.5.1", "10.16.5.99" }, rows[0].Take(6).ToArray());
            // The run time is stored in milliseconds and must be under a minute.
            Assert.InRange((long)rows[0][6], 0L, 60000L);
            // The recorded zip size equals the length of the returned file.
            Assert.Equal(zip.Length, (long)rows[0][7]);
        }
    }
}
