/*
 * Generates test data such as credit card numbers, IP addresses, Sudoku puzzles, currency rates,
 * names, emails, URLs, phone numbers and barcodes, and writes it into spreadsheets whose packaged
 * result comes back as a FileInfo from an Exporter. Execute is the entry point. It looks the
 * requested method up in the database and turns each ';'-separated argument string into a
 * List<object>, either by parsing with the parameter's .NET type or by deserializing a stored
 * object. It then invokes the matching private method by reflection and records timing and result
 * size in a statistics table. The generators draw from one Random field, which ResetRandomizer can
 * reseed with a fixed value for repeatable output. Sudoku puzzles come from nested helper classes
 * that first fill a complete grid and then blank cells only while a deduction-only solver still
 * reaches that same grid.
 */
#region using directives

using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Data.SqlClient;
using System.Reflection;
using System.Diagnostics;
using System.Drawing;
using System.Threading;

using BarcodeLib;
using Faker;
using syrevik.types;
using syrevik.utils;
using static syrevik.types.Types;
using syrevik.database;

using OfficeOpenXml;
using OfficeOpenXml.Style;

#endregion // using directives

namespace syrevik.generator
{
    /// <summary>
    /// Holds a database connection, an account type and a Random that all the private generator
    /// methods share; callers reach those methods only through Execute.
    /// </summary>
    public class Generator
    {
        /// <summary>
        /// Used for the method and parameter lookups, for deserializing complex arguments and
        /// stored tables, and for the statistics insert.
        /// </summary>
        private Db _db;
        /// <summary>
        /// Stored in the statistics row as the integer value of the enum, in the isAccountPremium
        /// column.
        /// </summary>
        private Types.AccountType _account;
        /// <summary>
        /// Folder handed to every Exporter; set once to the system temp path and not changed by any
        /// shown code.
        /// </summary>
        private string _folderToOperate;
        /// <summary>
        /// Shared by every generator method of this instance and passed into the Sudoku and name,
        /// internet and phone helpers, so one instance must not be used from several threads at
        /// once.
        /// </summary>
        private Random _randomizer;

        /// <summary>
        /// Both arguments are stored as given; the Random gets a seed from
        /// Utils.cryptographicallyStrongRandomInteger, so two generators built at the same moment
        /// still produce different data.
        /// </summary>
        public Generator(Db db, Types.AccountType account)
        {
            _db = db;
            _account = account;
            _folderToOperate = Path.GetTempPath();
            // Seeding explicitly avoids the time-based default seed of System.Random, which can
            // repeat for instances created in quick succession.
            _randomizer = new Random(Utils.cryptographicallyStrongRandomInteger());
        }

        /// <summary>
        /// Replacing the Db affects only later Execute calls, because every query reads the field
        /// afresh.
        /// </summary>
        public Db db
        {
            get { return _db; }
            set { _db = value; }
        }

        public Types.AccountType Account
        {
            get { return _account; }
            set { _account = value; }
        }

        /// <summary>
        /// Swapping the Random only affects helpers created afterwards; each generator method
        /// creates its helpers per call, so the next Execute picks up the new sequence.
        /// </summary>
        public void ResetRandomizer(Boolean isDeterministic)
        {
            // Seed 0 makes every later draw, and so the generated rows, the same from run to run
            // for the same calls in the same order.
            if (isDeterministic)
                _randomizer = new Random(0);
            else
                _randomizer = new Random(Utils.cryptographicallyStrongRandomInteger());
        }

        /// <summary>
        /// dotNetMethod must match both a row in dbo.syrevikMethods and a private instance method
        /// of this class that returns FileInfo. methodArguments must hold at least one entry per
        /// parameter row; entries beyond that count are ignored.
        /// </summary>
        public object Execute(string dotNetMethod, List<string> methodArguments)
        {
            // Only the first matching row is used if several rows share the same dotNetMethod.
            string selectMethodSql = "SELECT category,name FROM dbo.syrevikMethods WHERE dotNetMethod = @dotNetMethod ";

            List<object[]> methodTable = _db.ExecuteSqlWithMultipleResults(selectMethodSql, new SqlParameter[] { new SqlParameter("@dotNetMethod", dotNetMethod) });

            // A null or empty result both mean the method is unknown; nothing is invoked and no
            // statistics row is written.
            if (methodTable == null || methodTable.Count == 0)
                throw new ApplicationException(String.Format("Method '{0}' is not defined in database", dotNetMethod));

            // category and name together identify the method in the parameter query below.
            string cat = (string)methodTable[0][0];
            string name = (string)methodTable[0][1];

            // Column order matters: index 0 isComplex, 1 dotNetType, 2 uiMaxMultipleValues, 3
            // uiName. The seqNumber ordering must match the positional order of both
            // methodArguments and the target method's parameters.
            string selectParametersSql = @"SELECT p.isComplex
                                            ,p.dotNetType
                                            ,p.uiMaxMultipleValues
                                            ,p.uiName
                                        FROM dbo.syrevikParameters p JOIN
	                                        dbo.syrevikMethods m ON m.id = p.methodId
                                        WHERE	m.category = @category
                                        AND m.name = @name
                                        ORDER BY p.seqNumber
                                        ";

            // Parameter rows are found through category and name rather than through dotNetMethod
            // directly, by joining back to syrevikMethods.
            List<object[]> parTable = _db.ExecuteSqlWithMultipleResults(selectParametersSql, new SqlParameter[] { new SqlParameter("@category", cat), new SqlParameter("@name", name) });

            // Maps every string of one argument through the given converter, keeping their order,
            // so each target parameter receives a List<object> with one element per ';'-separated
            // value.
            var transformArgs = new Func<string[]                // args
                                        , Func<string, object>   // make object - must have same size as args
                                        , List<object>>          // out list
                (delegate(string[] args, Func<string, object> mapper)
            {
                List<object> outList = new List<object>();

                foreach (string arg in args)
                {
                    outList.Add(mapper(arg));
                }
                return outList;
            });

            // The statistics row always has these five columns; mPar01, mPar02 and so on are
            // appended per parameter below.
            string insertColumns = "isAccountPremium, mCategory, mName, executionTimeInMs, zipFileSizeInBytes";
            // The two @...@ placeholders are bound as SqlParameters at insert time, because their
            // values exist only after the method has run.
            string insertValues = ((int)_account).ToString() + ",'" + cat + "','" + name + "',@executionTimeInMs@, @zipFileSizeInBytes@";

            // One slot per parameter row, each filled with a List<object>, in the order Invoke
            // passes them positionally.
            object[] methodParams = new object[parTable.Count];

            // Each parameter row is processed in order: its raw argument is recorded for
            // statistics, validated against the value limit, then converted into a list.
            for (int i = 0; i < parTable.Count; i++)
            {
                // Only the first 500 characters of an argument go into the statistics row; for
                // example, a 620-character argument is stored as characters 0 to 499.
                int maxLen = methodArguments[i].Length > 500 ? 500 : methodArguments[i].Length;

                // "d2" pads the index to two digits, so parameter 1 becomes column mPar01 and
                // parameter 12 becomes mPar12.
                insertColumns += ((insertColumns != "") ? "," : "") + "mPar" + (i + 1).ToString("d2");
                insertValues += ((insertColumns != "") ? "," : "") + "'" + methodArguments[i].Substring(0, maxLen) + "'";

                // Split always yields at least one element, so an empty argument becomes a single
                // empty string, and "a;b;c" becomes three values.
                string[] strArgs = methodArguments[i].Split(';');

                // A limit of 0 rejects every call for that parameter, since even an empty argument
                // counts as one value.
                if (((byte)parTable[i][2]) < 1)
                    throw new ApplicationException("Parameter must have at least 1 input value.");

                // With a limit of 2, "x;y" passes and "x;y;z" fails, and the error names the
                // parameter by its uiName.
                if (((byte)parTable[i][2]) < strArgs.Length) // uimMaxMultipleValues
                    throw new ApplicationException(String.Format("Argument count must not be bigger than {0} for parameter '{1}'", ((byte)parTable[i][2]), parTable[i][3]));

                // Simple parameters are parsed by their .NET type; complex ones are loaded as
                // stored objects.
                if ((byte)parTable[i][0] == 0) // !isComplex
                {
                    object o;

                    // String needs its own case because System.String has no parameterless
                    // constructor for Activator to call. Other types are created by name from
                    // mscorlib by prefixing "System.", so dotNetType holds a short name such as
                    // "Int32".
                    if ((string)parTable[i][1] == "String")
                        o = String.Copy("");
                    else
                        o = Activator.CreateInstance("mscorlib.dll", "System." + (string)parTable[i][1]).Unwrap(); // dotnetType

                    // An unknown type name makes Activator throw before this check is reached, so
                    // it only covers a null result from Unwrap.
                    if (o == null)
                        throw new ApplicationException(String.Format(".NET doesn't supports type {0} !", (string)parTable[i][1]));

                    // Only an overload taking exactly one string is looked up; when it is found,
                    // Parse is static, so passing o as the target has no effect on the result.
                    MethodInfo parseMethod = o.GetType().GetMethod("Parse", new Type[] { typeof(string) });

                    // When a type has no Parse(string), as with String, the raw text is kept; a
                    // value that Parse rejects surfaces as an exception from Invoke.
                    if (parseMethod != null)
                        methodParams[i] = transformArgs(strArgs, arg => parseMethod.Invoke(o, new object[] { arg }));
                    else
                        methodParams[i] = transformArgs(strArgs, arg => arg);   // string case
                }
                else // isComplex
                {
                    // Each ';'-separated value is the database key of a serialized object, for
                    // example "setSize.large" in the calls made by LoadReactionMeasurement.
                    methodParams[i] = transformArgs(strArgs, arg => Utils.DeserializeObjectFromDatabase(_db, arg));
                }
            }

            // NonPublic | Instance finds only non-public instance methods, so public members such
            // as Execute itself cannot be reached through this path.
            MethodInfo mi = GetType().GetMethod(dotNetMethod, BindingFlags.NonPublic | BindingFlags.Instance);

            // A method defined in the database but absent from this class is detected only here,
            // after all arguments have been parsed.
            if (mi == null)
                throw new ApplicationException(String.Format("Method '{0}' is not implemented", dotNetMethod));

            // Only the invocation is timed; the lookups, argument parsing and the statistics
            // insert are excluded.
            Stopwatch sw = Stopwatch.StartNew();
            object retVal = mi.Invoke(this, methodParams);
            sw.Stop();

            // If the invoked method throws, Invoke raises a TargetInvocationException and this
            // insert is skipped. The cast requires every dispatched method to return a FileInfo,
            // whose Length is stored as the zip size.
            _db.ExecuteSqlWithoutResults("INSERT INTO dbo.syrevikStatistics (" + insertColumns + ") VALUES (" + insertValues + ")"
                                        , new SqlParameter[] { new SqlParameter("@executionTimeInMs@", sw.ElapsedMilliseconds), new SqlParameter("@zipFileSizeInBytes@", ((FileInfo)retVal).Length) });

            // Returned as object so callers cast it; every dispatched generator in this class
            // returns a FileInfo.
            return retVal;
        }

        /// <summary>
        /// Calculates the checksum of the Credit Card number using the Luhn formula
        /// </summary>
        /// <param name="data"></param>
        /// <returns>checksum (last decimal digit of the credit card number)</returns>
        private int calculateLuhnChecksum(string data)
        {
            // Characters that are not digits are dropped. A '0' is appended as a placeholder check
            // digit so that, after reversing, the payload's last digit sits at an odd index and is
            // doubled. A doubled value above 9 contributes the sum of its digits, which is e / 10
            // + e % 10. Worked example: "7992739871" reversed with the placeholder is
            // 0,1,7,8,9,3,7,2,9,9,7; the weighted digit sums total 67.
            int luhnSum = (data + "0").
                Where((e) => { return e >= '0' && e <= '9'; }).
                    Reverse().
                        Select((e, i) => { return (e - 48) * (i % 2 == 0 ? 1 : 2); }).
                            Sum((e) => { return e / 10 + e % 10; });

            // Continuing the example, 67 % 10 is 7, so 10 - 7 gives the check digit 3. A sum
            // ending in 0 keeps 0 rather than producing 10.
            int checksum = luhnSum % 10;
            checksum = checksum == 0 ? checksum : 10 - checksum;

            return checksum;
        }

        /// <summary>
        /// Only the first SetSize is used, for the row count. Each row picks a card type at random
        /// from cardTypes, so a mixed list yields a mix of issuers.
        /// </summary>
        private FileInfo CreditCardNumbers([ListElementOf(typeof(SetSize))] List<object> setSizes, [ListElementOf(typeof(CreditCardType))] List<object> cardTypes)
        {
            // Cast throws if any element is not of the expected type, before any file is created.
            List<SetSize> sizes = setSizes.Cast<SetSize>().ToList<SetSize>();
            List<CreditCardType> cardTyps = cardTypes.Cast<CreditCardType>().ToList<CreditCardType>();

            // Any further SetSize entries are ignored.
            SetSize s = sizes[0];

            // Sheet 1 receives the issuer name in column 1 and the number in column 2, one card
            // per row starting at row 2.
            Exporter e = new Exporter(_folderToOperate, "CreditCardNumbers", new string[] { "card type", "card number" });

            for (int index = 0; index < s.rowCount; ++index)
            {
                // Next's upper bound is exclusive, so every card type in the list can be chosen.
                CreditCardType cardType = cardTyps[_randomizer.Next(0, cardTyps.Count)];
                // One IIN range is chosen per card; a type with several ranges spreads its numbers
                // across them.
                IntegerRange range = cardType.iinRanges[_randomizer.Next(0, cardType.iinRanges.Length)];
                string cardNb;

                // An end of 0 marks a fixed prefix; otherwise the prefix is drawn uniformly from
                // start to end inclusive, hence the + 1.
                if (range.end == 0)
                    cardNb = range.start.ToString();
                else
                    cardNb = _randomizer.Next(range.start, range.end + 1).ToString();

                // The random-digit count fills the number up to numberLength. For example, a
                // 2-digit prefix on a 16-digit Luhn card gets 13 random digits plus 1 check digit.
                // A prefix already as long as the card leaves a count of zero or less, and the
                // loop adds nothing.
                int cardNbLen;
                // Luhn types reserve the last position for the check digit appended below.
                if (cardType.validationAlgo == CreditCardValidationAlgorithm.Luhn)
                    cardNbLen = (int)cardType.numberLength - cardNb.Length - 1;
                else
                    cardNbLen = (int)cardType.numberLength - cardNb.Length;

                for (int i = 0; i < cardNbLen; ++i)
                    cardNb += _randomizer.Next(0, 10).ToString();

                // Types marked None get their full length from random digits with no check digit;
                // any other algorithm throws, abandoning the whole file.
                if (cardType.validationAlgo == CreditCardValidationAlgorithm.Luhn)
                    cardNb += calculateLuhnChecksum(cardNb).ToString();
                else if (cardType.validationAlgo != CreditCardValidationAlgorithm.None)
                    throw new ApplicationException("This validation algorithm for credit card number is not supported yet");

                // Rows start at 2 and follow the loop index, so rowCount cards fill rows 2 through
                // rowCount + 1.
                e.xlsWorkSheets[1].Cells[2 + index, 1].Value = cardType.issuerName;
                e.xlsWorkSheets[1].Cells[2 + index, 2].Value = cardNb;
            }

            // The argument true is passed as it is in most generators here, except barCodes.
            return e.SaveExcelPackageAndZipFolder(true);
        }

        /// <summary>
        /// Measures how extra concurrent load slows a single large Maestro credit card run: one row
        /// per concurrency level from 1 to 20. It calls Execute, so each run here also writes its
        /// own statistics row.
        /// </summary>
        private FileInfo LoadReactionMeasurement()
        {
            // Columns are the number of background runs, the estimated bytes generated at that
            // level, and the slowdown against the first unloaded run.
            Exporter e = new Exporter(_folderToOperate, "LoadMeasurement", new string[] { "Parallel generations", "Maximum number of bytes", "Additional lag in ms" });

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Baseline timing with no background load. Its file size is reused for every level, on
            // the assumption that all runs of this set produce files of about the same size.
            FileInfo fi = (FileInfo)Execute("CreditCardNumbers"
                                    , new List<string>() { "setSize.large", "creditCardType.Maestro" });
            sw.Stop();

            long originalExecutionTimeInMs = sw.ElapsedMilliseconds;
            long fileSize = fi.Length;

            // Row 1 is left above the data; levels are written from row 2.
            int row = 2;
            // Levels go from 1 to 20 background runs inclusive.
            for (int parallelThreads = 1; parallelThreads < 21; ++parallelThreads)
            {
                // The threads are started and not joined, so runs from one level may still be
                // working while later levels are measured.
                for (int i = 0; i < parallelThreads; ++i)
                {
                    // Each background run uses a new Generator sharing the same Db and account, so
                    // only the database connection is shared with this instance.
                    ThreadStart ts =
                        delegate()
                        {
                            // Background threads do not keep the process alive if it ends while
                            // they still run.
                            Thread.CurrentThread.IsBackground = true;

                            // own generator: the Random of this one is not thread-safe
                            FileInfo parallelFi = (FileInfo)new Generator(_db, _account).Execute("CreditCardNumbers"
                                                    , new List<string>() { "setSize.large", "creditCardType.Maestro" });

                            // Removes the whole folder holding that run's zip, so background runs
                            // leave no files behind.
                            Directory.Delete(parallelFi.DirectoryName, true);
                        };

                    // run
                    new Thread(ts).Start();
                }

                // Restart zeroes and starts the stopwatch, so only this foreground run is
                // measured.
                sw.Restart();

                // Reassigning fi keeps only the latest foreground result; the baseline fileSize
                // captured earlier is what gets reported.
                fi = (FileInfo)Execute("CreditCardNumbers"
                        , new List<string>() { "setSize.large", "creditCardType.Maestro" });

                sw.Stop();

                // Column 1 is the number of background runs at this level.
                e.xlsWorkSheets[1].Cells[row, 1].Value = parallelThreads;
                // Column 2 estimates the background volume as the baseline size times the number
                // of runs, for example a 3 MB baseline with 5 runs reported as 15 MB.
                e.xlsWorkSheets[1].Cells[row, 2].Value = fileSize * parallelThreads;
                // A run faster than the baseline is reported as 0 rather than as a negative lag.
                e.xlsWorkSheets[1].Cells[row, 3].Value = Math.Max(sw.ElapsedMilliseconds - originalExecutionTimeInMs, 0);

                ++row;
            }

            return e.SaveExcelPackageAndZipFolder(true);
        }

        /// <summary>
        /// Draws rowCount addresses uniformly between a start and end address, both inclusive. Only
        /// the first element of each list is used.
        /// </summary>
        private FileInfo ipAddresses([ListElementOf(typeof(SetSize))] List<object> setSizes, [ListElementOf(typeof(string))] List<object> startIps, [ListElementOf(typeof(string))] List<object> endIps)
        {
            SetSize s = (SetSize)setSizes[0];
            String sIp = (String)startIps[0];
            String eIp = (String)endIps[0];

            // Addresses are converted to numbers so a random offset can be added and converted
            // back with Utils.ipToAddr.
            long iStartIp = Utils.ipToInt(sIp);
            long iEndIp = Utils.ipToInt(eIp);

            // A negative start value is raised to 0 before the range checks.
            if (iStartIp < 0)
                iStartIp = 0;
            // Caps the span at int.MaxValue - 1, so the (Int32) cast below cannot overflow and
            // span + 1 still fits as Random.Next's exclusive bound.
            if (iEndIp > iStartIp + 2147483646)
                iEndIp = iStartIp + 2147483646;

            // Equal start and end are accepted and yield that one address on every row.
            if (iStartIp > iEndIp)
                throw new ApplicationException("End IP must be greater than start IP");

            Exporter e = new Exporter(_folderToOperate, "ipAddresses", new string[] { "IP address" });

            // Duplicates are possible, since each row draws independently.
            for (int index = 0; index < s.rowCount; ++index)
            {
                // Next(0, span + 1) makes both ends reachable. For example, a start of 100 and an
                // end of 355 give Next(0, 256), so offsets run from 0 to 255 and values from 100
                // to 355.
                e.xlsWorkSheets[1].Cells[2 + index, 1].Value = Utils.ipToAddr(iStartIp + _randomizer.Next(0, (Int32)(iEndIp - iStartIp) + 1));
            }

            return e.SaveExcelPackageAndZipFolder(true);
        }

        /// <summary>
        /// Shared sizes for the Sudoku helpers: a grid side of 9, a box side of 3, and 0 marking an
        /// empty cell.
        /// </summary>
        private class SudokuConstants
        {
            /// <summary>
            /// Zero is used as "empty" in every grid, so valid entries are 1 to 9 only.
            /// </summary>
            public static int NoNumber = 0;
            /// <summary>
            /// Side length of the grid, and also the number of rows, columns and boxes.
            /// </summary>
            public static int nbOfCells = 9;
            /// <summary>
            /// Side length of one box; dividing an index by it gives the box row or box column.
            /// </summary>
            public static int nbOfLines = 3;
            public static ArrayList validNbs;

            /// <summary>
            /// Refills validNbs from scratch with 1 to 9 each time it is called.
            /// </summary>
            public static void Initiallize()
            {
                validNbs = new ArrayList();
                foreach (int v in new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9})
                    validNbs.Add(v);
            }
        }

            /// <summary>
            /// Per-cell working state for hasSolution: a placed value and the set of values still
            /// possible there.
            /// </summary>
            private class SudokuCellData
            {
                public bool readOnly;
                /// <summary>
                /// Holds both the given clues and the values hasSolution places while solving; 0
                /// means the cell is still open.
                /// </summary>
                public int originalNb;
                /// <summary>
                /// Boxed ints. Remove and Contains compare by value, so removing a number that is
                /// not present does nothing.
                /// </summary>
                public ArrayList candidateNb;
                public int problemNb;

                /// <summary>
                /// Every cell starts open with an empty candidate list.
                /// </summary>
                public SudokuCellData()
                {
                    readOnly = false;
                    originalNb = problemNb = SudokuConstants.NoNumber;
                    candidateNb = new ArrayList();
                }

                /// <summary>
                /// Only drops the reference to the candidate list; it is called on each cell once
                /// hasSolution has copied out the solution.
                /// </summary>
                public void Dispose(bool disposing)
                {
                    if (disposing)
                    {
                        if (candidateNb != null) candidateNb = null;
                    }
                }
            }

            /// <summary>
            /// Builds a solved grid, then copies it and blanks cells one by one, keeping each
            /// removal only if the deduction solver still reaches the solved grid. GenerateProblem
            /// is the only public entry point and drives both steps.
            /// </summary>
            private class SudokuProblemGenerator
            {
                /// <summary>
                /// Full solution, filled by creatCompleteGrid and used as the reference that each
                /// removal must still reproduce.
                /// </summary>
                internal int[,] completeGrid;
                /// <summary>
                /// Puzzle handed to the caller; it mirrors completeGrid's placements and then has
                /// cells set to 0 by creatProblemGrid.
                /// </summary>
                internal int[,] problemGrid;
                /// <summary>
                /// Static, so it is one flag for all instances and for every recursive call of
                /// hasSolution1.
                /// </summary>
                internal static bool complete;
                /// <summary>
                /// Target number of cells to blank, set by GenerateProblem before the grids are
                /// built.
                /// </summary>
                int level;

                /// <summary>
                /// The caller's Random, so Sudoku output follows the generator's seeding, including
                /// the fixed seed of ResetRandomizer.
                /// </summary>
                private Random _randomizer;

                public SudokuProblemGenerator(Random randomizer)
                {
                    _randomizer = randomizer;

                    problemGrid = new int[SudokuConstants.nbOfCells, SudokuConstants.nbOfCells];
                    completeGrid = new int[SudokuConstants.nbOfCells, SudokuConstants.nbOfCells];
                }

                /// <summary>
                /// Places each number from 1 to 9 once per row, choosing a random column that holds
                /// no value yet and does not already contain that number in its column or box. A
                /// number that cannot be placed in some row is removed everywhere and started
                /// again. Returns false after 150 row attempts for one number, and GenerateProblem
                /// then calls it again from a cleared grid.
                /// </summary>
                private bool creatCompleteGrid()
                {
                    // Both grids are cleared first, so a retry after a false return starts from
                    // scratch.
                    for (int i = 0; i < SudokuConstants.nbOfCells; i++)
                    {
                        for (int k = 0; k < SudokuConstants.nbOfCells; k++)
                        {
                            problemGrid[i, k] = SudokuConstants.NoNumber;
                            completeGrid[i, k] = SudokuConstants.NoNumber;
                        }
                    }
                    // Columns still open for the current row and number; refilled with 0 to 8 on
                    // every row attempt.
                    ArrayList possibleground = new ArrayList(9);
                    // Every cell where the current number was placed, so all of them can be undone
                    // if the number gets stuck.
                    ArrayList indexArray = new ArrayList(9);
                    // Rows never need a row-uniqueness check, because each number is placed
                    // exactly once per row.
                    for (int number = 1; number <= 9; number++)
                    {
                        // Counts every row visit for this number, successful ones included, so a
                        // number that keeps backtracking gives up at 150.
                        int temptimes = 0;
                        indexArray.Clear();
                        // row += 2, combined with the reset to -1 after row 8, visits rows in the
                        // order 0, 2, 4, 6, 8, 1, 3, 5, 7 and then leaves at 9.
                        for (int row = 0; row < SudokuConstants.nbOfCells; row += 2)
                        {
                            temptimes++;
                            if (temptimes == 150)
                            {
                                //wont find solution jump out of current loop 
                                return false;
                            }
                            //possible ground.
                            possibleground.Clear();
                            foreach (int v in new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8})
                                possibleground.Add(v);
                            int tempIndex = 0;
                            // restart stays true while the drawn column has to be rejected and
                            // another drawn; it is still true after the loop only when no column
                            // fitted.
                            bool restart = true;
                            while (restart)
                            {

                                restart = false;
                                // No columns left means this number has no legal spot in this row
                                // given the earlier choices.
                                if (possibleground.Count == 0)
                                {
                                    // Undoes the number in completeGrid only; cells holding the
                                    // other numbers stay as they are.
                                    foreach (Point v in indexArray)
                                    {
                                        //back all previous set number .
                                        completeGrid[v.X, v.Y] = SudokuConstants.NoNumber;
                                    }
                                    //if we have no ground to test that means we couldnt find the position for the number in row.So we have to jump out one row before
                                    // to change our previous choice
                                    row = -2;
                                    // Setting row to -2 and then continuing the for loop adds 2,
                                    // so the number starts over at row 0 with indexArray still
                                    // listing the cells just cleared.
                                    restart = true;
                                    break;
                                }
                                // Draws a position in the remaining list, then reads the actual
                                // column stored there; a removed column can never be drawn again
                                // for this row attempt.
                                tempIndex = _randomizer.Next(0, possibleground.Count);
                                tempIndex = (int)possibleground[tempIndex];
                                // temp get the row index .and get one available position .
                                if (completeGrid[row, tempIndex] != SudokuConstants.NoNumber)
                                {
                                    // have inserted number in that posi. restart
                                    possibleground.Remove(tempIndex);
                                    restart = true;
                                }
                                else
                                {
                                    // Box row and box column of the candidate cell, for example
                                    // row 5 and column 7 give box (1, 2).
                                    int tempIndexRow = row / SudokuConstants.nbOfLines;
                                    int tempIndexCol = tempIndex / SudokuConstants.nbOfLines;
                                    //begin validation check when restart is false. do the verticle
                                    //validation.
                                    for (int k = 0; k < SudokuConstants.nbOfCells; k++)
                                    {
                                        // The loop keeps scanning after a hit; Remove is harmless
                                        // when repeated, and restart forces a fresh draw.
                                        if (completeGrid[k, tempIndex] == number)
                                        {
                                            //number existed in the col. restart set our number .
                                            possibleground.Remove(tempIndex);
                                            restart = true;
                                        }
                                    }
                                    //if restart is true . go back to check the valid again.
                                    if (restart)
                                    {
                                        // Skips the box check, since the column is already
                                        // rejected.
                                        continue;
                                    }
                                    // horizontal validation.
                                    for (int k = tempIndexRow * SudokuConstants.nbOfLines; k < (tempIndexRow + 1) * SudokuConstants.nbOfLines; k++)
                                    {
                                        // Scans the 3 by 3 box containing the candidate cell for
                                        // the same number.
                                        for (int z = tempIndexCol * SudokuConstants.nbOfLines; z < (tempIndexCol + 1) * SudokuConstants.nbOfLines; z++)
                                        {
                                            if (completeGrid[k, z] == number)
                                            {
                                                possibleground.Remove(tempIndex);
                                                restart = true;
                                            }
                                        }
                                    }

                                }
                            }
                            //comes to here , means we couldnt find the correct ground.
                            if (restart)
                            {
                                //go and check again all the temp row.
                                continue;
                            }
                            //all valid check is passed.assign complete grid value
                            completeGrid[row, tempIndex] = number;
                            //store changed row for later use;
                            indexArray.Add(new Point(row, tempIndex));
                            //make the problem grid.
                            problemGrid[row, tempIndex] = completeGrid[row, tempIndex];

                            //make the row equ :0.2.4.6.8.1.3.5.7 . 
                            if (row == (SudokuConstants.nbOfCells - 1)) row = -1;
                        }
                    }
                    // Reached only when all nine numbers have been placed in all nine rows.
                    return true;
                }

                //perspect :
                // just think from player view:
                // since player can only remove one number per time. then level means how many depth to reach the goal.how deep the level we need.
                // so level count here is essentially meaning to remove calculate how many number we need remove from a complete grid.
                // the outer loop count is how many we try to achieve.
                // then we have to find a grid that has only one solution.
                private bool creatProblemGrid()
                {
                    // Receives the solver's result for comparison with completeGrid; it is written
                    // only when a solve succeeds.
                    int[,] tempGrid = new int[SudokuConstants.nbOfCells, SudokuConstants.nbOfCells];
                    // All 81 cells start in the pool, and each is taken out after one try, so no
                    // cell is tried twice.
                    ArrayList record = new ArrayList();
                    for (int i = 0; i < SudokuConstants.nbOfCells; i++)
                        for (int j = 0; j < SudokuConstants.nbOfCells; j++)
                            record.Add(new Point(i, j));

                    // Counts only kept removals: i-- undoes the count for a rejected cell. For a
                    // level of 50, the loop ends after exactly 50 cells are blank, or returns
                    // false if the pool runs out first.
                    for (int i = 0; i < level; i++)
                    {
                        // An empty pool means fewer than level cells could be removed while
                        // keeping a deducible puzzle.
                        if (record.Count == 0) return false;
                        int index = _randomizer.Next(0, record.Count);
                        Point temp = (Point)record[index];
                        int row = temp.X;
                        int col = temp.Y;
                        // The cell is blanked first so the solver below sees the grid as it would
                        // be with this removal.
                        problemGrid[row, col] = SudokuConstants.NoNumber;
                        // Requires both a successful deduction and the original solution. Because
                        // hasSolution uses only forced deductions, success also means that
                        // solution is the only one.
                        if (!hasSolution(problemGrid, ref tempGrid, true) || !areEqualArray(tempGrid, completeGrid))
                        {
                            // we cannot achieve goal.
                            problemGrid[row, col] = completeGrid[row, col];
                            // The cell is restored and the iteration does not count toward level.
                            i--;
                            record.RemoveAt(index);
                        }
                        else
                            record.RemoveAt(index);
                    }
                    // Exactly level cells are blank when it gets here.
                    return true;
                }

                //algo 2
                public static bool hasSolution1(int[,] underProcessingGrid, ref int[,] returnArray, bool toReturnSolution)
                {
                    // Works on a copy, so the caller's grid is not changed by the filling below.
                    int[,] retArray = new int[SudokuConstants.nbOfCells, SudokuConstants.nbOfCells];
                    //assign temp gried.
                    for (int i = 0; i < SudokuConstants.nbOfCells; i++)
                        for (int j = 0; j < SudokuConstants.nbOfCells; j++)
                            retArray[i, j] = underProcessingGrid[i, j];


                    // Resets the shared static flag; it becomes true only after a full pass finds
                    // no empty cell.
                    complete = false;

                    // temp records whether the last pass filled any cell.
                    bool temp = true;
                    // Set after one pass without progress, so the next pass may also try cells
                    // with two candidates.
                    bool tryToFindPossition = false;
                    while (!complete)
                    {
                        //到這裡 找不到新的值有兩種可能 1:無解 2:有一個以上的解
                        if (!temp && tryToFindPossition) return temp;
                        // The first pass without progress switches on two-candidate trials; a
                        // second one returns false, either because there is no solution or because
                        // there is more than one.
                        if (!temp && !tryToFindPossition) tryToFindPossition = true;
                        temp = false;
                        // Assumed true at the start of each pass, and cleared as soon as any empty
                        // cell is seen.
                        complete = true;
                        for (int i = 0; i < SudokuConstants.nbOfCells; i++)
                        {
                            for (int k = 0; k < SudokuConstants.nbOfCells; k++)
                            {
                                // Box indices of the cell, used to restrict the box scan.
                                int tempIndexX = i / SudokuConstants.nbOfLines;
                                int tempIndexY = k / SudokuConstants.nbOfLines;
                                // Candidates are rebuilt for every cell on every pass from the
                                // current copy.
                                ArrayList possibleNb = new ArrayList(9);
                                //assign possible nb
                                foreach (int j in new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 })
                                    possibleNb.Add(j);
                                //只要這個格子沒填過
                                if (retArray[i, k] == SudokuConstants.NoNumber)
                                {
                                    complete = false;
                                    //濾掉橫豎 候選人
                                    for (int j = 0; j < SudokuConstants.nbOfCells; j++)
                                    {
                                        // Row and column are filtered together: j walks across row
                                        // i and down column k.
                                        possibleNb.Remove(retArray[i, j]);
                                        possibleNb.Remove(retArray[j, k]);
                                    }
                                    //濾掉9宮格的候選人
                                    for (int j = tempIndexX * SudokuConstants.nbOfLines; j < (tempIndexX + 1) * SudokuConstants.nbOfLines; j++)
                                        for (int z = tempIndexY * SudokuConstants.nbOfLines; z < (tempIndexY + 1) * SudokuConstants.nbOfLines; z++)
                                            possibleNb.Remove(retArray[j, z]);

                                    //只剩一個數字的話 填上去
                                    if (possibleNb.Count == 1)
                                    {
                                        // A cell with one candidate is filled immediately, so
                                        // later cells in the same pass already see it.
                                        temp = true;
                                        retArray[i, k] = (int)possibleNb[0];
                                        continue;
                                    }
                                    else if (possibleNb.Count == 2 && tryToFindPossition)
                                    {
                            
                                        // Tries the first candidate and recurses on the filled
                                        // copy. A true result for both candidates means the grid
                                        // has more than one solution, and false is returned.
                                        retArray[i, k] = (int)possibleNb[0];
                                        // when possibleNb two element , we try each one ,if first one reach solution ,go on .next cell

                                        if (hasSolution1(retArray, ref retArray, false))
                                        {
                                            //try other one first ;if not another one has solution then  -> multiple solution pattern
                                            retArray[i, k] = (int)possibleNb[1];
                                            // Both branches solvable, so the grid does not have a
                                            // single solution.
                                            if (hasSolution1(retArray, ref retArray, false))
                                                return false;
                                            //if we still got true . make it one.go to next cell 
                                            retArray[i, k] = (int)possibleNb[0];
                                            // Only the second candidate failed, so the first is
                                            // kept. The recursion is called with false, so
                                            // retArray still holds just this cell's choice.
                                            hasSolution1(retArray, ref retArray, false);
                                            tryToFindPossition = false;
                                            temp = true;
                                            continue;

                                        }
                                        else
                                        {
                                            // The first candidate failed, so the second is tried.
                                            // A success keeps it; a failure empties the cell
                                            // again.
                                            retArray[i, k] = (int)possibleNb[1];
                                            if (hasSolution1(retArray, ref retArray, true))
                                            {
                                                tryToFindPossition = false;
                                                temp = true;
                                                continue;
                                            }
                                            else
                                                retArray[i, k] = SudokuConstants.NoNumber;
                                        }

                                    }

                                }
                            }

                        }
                    }
                    //if we fill all cells . return true.
                    if (toReturnSolution)
                        returnArray = retArray;
                    // Reached only when a pass finds no empty cell. returnArray is replaced by the
                    // working copy only when a solution was requested.
                    return true;
                }

                /// <summary>
                /// Solves using only forced deductions: a cell with a single candidate, or a value
                /// that fits in only one cell of its box. Returns false as soon as a full pass
                /// places nothing, which covers both unsolvable grids and grids with more than one
                /// solution. With toReturnSolution, the result is copied element by element into
                /// returnArray, which must already be a 9 by 9 array.
                /// </summary>
                internal static bool hasSolution(int[,] underProcessingGrid, ref int[,] returnArray, bool toReturnSolution)
                {


                    // Create a array store sudoku information
                    SudokuCellData[,] sudokuMap = new SudokuCellData[SudokuConstants.nbOfCells, SudokuConstants.nbOfCells];
                    for (int i = 0; i < SudokuConstants.nbOfCells; i++)
                        for (int j = 0; j < SudokuConstants.nbOfCells; j++)
                        {
                            // The candidate list is freshly created, so the Clear that follows
                            // leaves it empty as it already is.
                            sudokuMap[i, j] = new SudokuCellData();
                            sudokuMap[i, j].candidateNb.Clear();
                            // Every given value, including 0 for empty, is copied in; the input
                            // grid itself is never changed.
                            sudokuMap[i, j].originalNb = underProcessingGrid[i, j];
                        }

                    // Initialization the available candidate number for each cell
                    ArrayList temp;
                    // Candidates are computed once here and then kept current by removals as cells
                    // get filled.
                    for (int i = 0; i < SudokuConstants.nbOfCells; i++)
                    {
                        for (int j = 0; j < SudokuConstants.nbOfCells; j++)
                        {

                            // Filled cells keep an empty candidate list, which is what lets the
                            // box check below ignore them.
                            if (sudokuMap[i, j].originalNb != SudokuConstants.NoNumber)
                            {
                                // Nothing needs to do.
                                continue;
                            }


                            int tempIndexX = i / SudokuConstants.nbOfLines;
                            int tempIndexY = j / SudokuConstants.nbOfLines;

                            // Get all possible number
                            temp = new ArrayList(9);
                            foreach (int item in new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 })
                                temp.Add(item);

                            // Remove row, col and 3x3 unit elements
                            for (int k = 0; k < SudokuConstants.nbOfCells; k++)
                            {
                                // Removing 0 or a missing value does nothing, so empty neighbours
                                // do not affect the list.
                                temp.Remove(sudokuMap[i, k].originalNb);
                                temp.Remove(sudokuMap[k, j].originalNb);
                            }

                            for (int k = tempIndexX * SudokuConstants.nbOfLines; k < (tempIndexX + 1) * SudokuConstants.nbOfLines; k++)
                                for (int z = tempIndexY * SudokuConstants.nbOfLines; z < (tempIndexY + 1) * SudokuConstants.nbOfLines; z++)
                                    temp.Remove(sudokuMap[k, z].originalNb);

                            // Obtain all available candidate number, then assign back to 2D structure
                            for (int k = 0; k < temp.Count; k++) sudokuMap[i, j].candidateNb.Add(temp[k]);
                        }

                    }

                    // allFilled ends the loop after a pass that finds no open cell.
                    var allFilled = false;

                    // Starts true so the first pass always runs.
                    var filledAny = true;

                    // Each pass either places at least one value or makes the next check return
                    // false, so the loop ends after at most 81 productive passes.
                    while (!allFilled)
                    {
                        // The cells cannot full filled with availble numbers 
                        if (!filledAny) return false;

                        // Assumed at the start of each pass and falsified by any open cell.
                        allFilled = true;
                        filledAny = false;

                        for (int i = 0; i < SudokuConstants.nbOfCells; i++)
                        {
                            for (int j = 0; j < SudokuConstants.nbOfCells; j++)
                            {
                                // Filled cells are skipped; an open cell marks the grid as not yet
                                // complete even if it gets filled later in this pass.
                                if (sudokuMap[i, j].originalNb == SudokuConstants.NoNumber)
                                {
                                    if (allFilled) allFilled = false;
                                }
                                else
                                    continue;

                                // Box indices for the box scans in both branches below.
                                int tempIndexX = i / SudokuConstants.nbOfLines;
                                int tempIndexY = j / SudokuConstants.nbOfLines;

                                // If candatite number count is only, just fill it back
                                if (sudokuMap[i, j].candidateNb.Count == 1)
                                {
                                    filledAny = true;

                                    // Places the single candidate and keeps it in tempNb for
                                    // propagation.
                                    int tempNb = sudokuMap[i, j].originalNb = (int)sudokuMap[i, j].candidateNb[0];

                                    // Clearing its own list keeps the box check from counting this
                                    // now filled cell as a rival.
                                    sudokuMap[i, j].candidateNb.Clear();

                                    // Remove number from row, col, 3x3 unit 
                                    for (int k = 0; k < SudokuConstants.nbOfCells; k++)
                                    {
                                        // Propagates along the row and the column; the loop also
                                        // reaches this cell itself, whose list is already empty.
                                        sudokuMap[i, k].candidateNb.Remove(tempNb);
                                        sudokuMap[k, j].candidateNb.Remove(tempNb);
                                    }

                                    for (int k = tempIndexX * SudokuConstants.nbOfLines; k < (tempIndexX + 1) * SudokuConstants.nbOfLines; k++)
                                        for (int z = tempIndexY * SudokuConstants.nbOfLines; z < (tempIndexY + 1) * SudokuConstants.nbOfLines; z++)
                                            sudokuMap[k, z].candidateNb.Remove(tempNb);
                                }
                                else
                                {
                                    // Looks for a candidate that no other open cell in the same
                                    // box can hold; such a value must go here. An open cell with
                                    // no candidates is never filled, so a contradiction leads to a
                                    // pass with no progress and a false return.
                                    for (int k = 0; k < sudokuMap[i, j].candidateNb.Count; k++)
                                    {
                                        // Packaging integer data
                                        int candidate = (int)sudokuMap[i, j].candidateNb[k];

                                        // Set when another cell in the box also allows this
                                        // candidate.
                                        bool continueStatus = false;
                                        // Avoid conflict with the number
                                        for (int m = tempIndexX * SudokuConstants.nbOfLines; m < (tempIndexX + 1) * SudokuConstants.nbOfLines; m++)
                                        {
                                            // Compares only other cells, since this cell naturally
                                            // lists its own candidate.
                                            for (int z = tempIndexY * SudokuConstants.nbOfLines; z < (tempIndexY + 1) * SudokuConstants.nbOfLines; z++)
                                                if (sudokuMap[m, z].candidateNb.Contains(candidate) && (m != i || z != j))
                                                {
                                                    // Pushing z and m past their bounds leaves both scan
                                                    // loops at the first rival found.
                                                    z = (tempIndexY + 1) * SudokuConstants.nbOfLines;
                                                    m = (tempIndexX + 1) * SudokuConstants.nbOfLines;
                                                    continueStatus = true;
                                                }
                                        }

                                        // Another cell could take this value, so the next
                                        // candidate is tried.
                                        if (continueStatus) continue;

                                        // Placed only because no other open cell of the box allows
                                        // this value.
                                        sudokuMap[i, j].originalNb = candidate;
                                        filledAny = true;

                                        sudokuMap[i, j].candidateNb.Clear();

                                        // Remove number from row, col, 3x3 unit
                                        for (int m = 0; m < SudokuConstants.nbOfCells; m++)
                                        {
                                            // Only row and column are updated. No other cell in
                                            // the box still lists this value, as the scan just
                                            // showed.
                                            sudokuMap[i, m].candidateNb.Remove(candidate);
                                            sudokuMap[m, j].candidateNb.Remove(candidate);
                                        }

                                        // Setting k past any list length leaves the candidate
                                        // loop, since this cell is now filled and its list
                                        // cleared.
                                        k = 100;

                                    }

                                }

                            }
                        }

                    }

                    // On success without a request for the solution, returnArray is left
                    // untouched.
                    if (toReturnSolution)
                    {
                        for (int i = 0; i < SudokuConstants.nbOfCells; i++)
                            for (int j = 0; j < SudokuConstants.nbOfCells; j++)
                            {
                                // Each cell's originalNb now holds either the given clue or the
                                // deduced value.
                                returnArray[i, j] = sudokuMap[i, j].originalNb;
                                // Candidate lists are released only on this branch.
                                sudokuMap[i, j].Dispose(true);
                            }
                    }

                    return true;


                }

                /// <summary>
                /// The total element count is compared first, then the 9 by 9 cells in order; the
                /// first difference returns false.
                /// </summary>
                private bool areEqualArray(int[,] first, int[,] second)
                {
                    if (first.Length != second.Length) return false;

                    for (int i = 0; i < SudokuConstants.nbOfCells; i++)
                        for (int k = 0; k < SudokuConstants.nbOfCells; k++)
                        {
                            if (first[i, k] != second[i, k])
                            {
                                return false;
                            }
                        }

                    return true;
                }

                /// <summary>
                /// Generates a sudoku problem grid
                /// </summary>
                /// <param name="emptyCells">Empty cells in sudoku grid</param>
                /// <remarks>Sudoku level means how deep to we play , how many number cell we remove.</remarks>
                public bool GenerateProblem(int emptyCells)
                {
                    // Any failure while generating is rethrown as an ApplicationException carrying
                    // only the original message.
                    try
                    {
                        //level must bigger than 0
                        if (emptyCells <= 0) return false;

                        // level becomes the number of cells that creatProblemGrid must blank.
                        level = emptyCells;

                        // Retries with a cleared grid until a full grid is built; each failed
                        // attempt ends after at most 150 row visits for one number.
                        do { } while (!creatCompleteGrid());

                        //if we cannot create a problem grid .just copy a complete grid.
                        int tries = 0;
                        // The first attempt works on the problemGrid mirrored while the complete
                        // grid was built. Each retry restarts from a fresh clone of completeGrid,
                        // and 150 failed attempts return false.
                        while (!creatProblemGrid())
                        {
                            // Clone gives an independent copy, so blanking cells later does not
                            // change completeGrid.
                            problemGrid = (int[,])completeGrid.Clone();
                            //wont find a grid with so many empty cells
                            if (++tries == 150) return false;
                        }
                    }
                    catch (Exception e)
                    {
                        throw new ApplicationException(e.Message);
                    }

                    // True means problemGrid has exactly level blank cells and is solved to
                    // completeGrid by hasSolution's deductions alone.
                    return true;
                }
            }

        /// <summary>
        /// rowCount of the first SetSize is reused as the number of cells to blank in one 9 by 9
        /// puzzle. The sheet receives only the puzzle, not its solution.
        /// </summary>
        private FileInfo sudokuPuzzle([ListElementOf(typeof(SetSize))] List<object> emptyCellAmounts)
        {
            SetSize s = (SetSize)emptyCellAmounts[0];   // empty cell amount
            // Uses this generator's Random, so a fixed seed from ResetRandomizer reproduces the
            // same puzzle.
            SudokuProblemGenerator sgen = new SudokuProblemGenerator(_randomizer);
            // A rowCount above 81 cannot be met, since only 81 cells exist.
            sgen.GenerateProblem((int)s.rowCount);

            Exporter e = new Exporter(_folderToOperate, "sudokuPuzzle", new string[] { "9x9 Sudoku puzzle" });

            // Row 1, columns A to I, is merged above the grid; the grid itself fills rows 2 to 10.
            e.xlsWorkSheets[1].Cells["A1:I1"].Merge = true;
            // Sets the font size for the whole sheet.
            e.xlsWorkSheets[1].Cells.Style.Font.Size = 15;
            // The four double blue borders frame only the outer edge of the 9 by 9 block, A2 to
            // I10.
            e.xlsWorkSheets[1].Cells["A2:I2"].Style.Border.Top.Style = ExcelBorderStyle.Double;
            e.xlsWorkSheets[1].Cells["A2:I2"].Style.Border.Top.Color.SetColor(Color.Blue);
            e.xlsWorkSheets[1].Cells["A10:I10"].Style.Border.Bottom.Style = ExcelBorderStyle.Double;
            e.xlsWorkSheets[1].Cells["A10:I10"].Style.Border.Bottom.Color.SetColor(Color.Blue);
            e.xlsWorkSheets[1].Cells["A2:A10"].Style.Border.Left.Style = ExcelBorderStyle.Double;
            e.xlsWorkSheets[1].Cells["A2:A10"].Style.Border.Left.Color.SetColor(Color.Blue);
            e.xlsWorkSheets[1].Cells["I2:I10"].Style.Border.Right.Style = ExcelBorderStyle.Double;
            e.xlsWorkSheets[1].Cells["I2:I10"].Style.Border.Right.Color.SetColor(Color.Blue);

            // Grid row i maps to sheet row i + 2, and column k maps to sheet column k + 1, so cell
            // (0,0) lands in A2.
            for (int i = 0; i < SudokuConstants.nbOfCells; ++i)
            {
                for (int k = 0; k < SudokuConstants.nbOfCells; ++k)
                {
                    int num = sgen.problemGrid[i, k];
                    // Blank puzzle cells are left without a value rather than written as 0.
                    if (num != SudokuConstants.NoNumber)
                        e.xlsWorkSheets[1].Cells[2 + i, k + 1].Value = num;
                }
            }

            return e.SaveExcelPackageAndZipFolder(true);
        }

        /// <summary>
        /// Writes every currency from the stored "currenciesRatio" table with its value in EUR. One
        /// random shift is applied to all of them, so the ratio between any two currencies stays
        /// unchanged.
        /// </summary>
        private FileInfo currenciesRatio()
        {
            CurrencyRatioTable exchangeRatio = (CurrencyRatioTable)Utils.DeserializeObjectFromDatabase(_db, "currenciesRatio");

            Exporter e = new Exporter(_folderToOperate, "currenciesRatio", new string[] { "Currency name", "Currency value in EUR" });

            // Caps the shift at 20 percent in either direction.
            double randomMultiplier = 0.2;
            // Draws above 0.5 give -1; all others, including exactly 0.5 where Math.Sign returns
            // 0, give +1.
            double randomSign = Math.Sign(0.5 - _randomizer.NextDouble()) == -1 ? -1 : 1;
            // For example, a sign of +1 and a draw of 0.5 give a divergence of 0.1.
            double randomDivergence = _randomizer.NextDouble() * randomMultiplier * randomSign;
            
            // Rows follow the table's order, starting at row 2, and every row uses the same
            // divergence.
            for (int index = 0; index < exchangeRatio.currencies.Length; ++index)
            {
                double ratio = exchangeRatio.currencies[index].ValueInEur;
                e.xlsWorkSheets[1].Cells[2 + index, 1].Value = exchangeRatio.currencies[index].Name;
                // ratio * (1 + divergence); with a divergence of 0.1, a value of 1.2 becomes 1.32.
                e.xlsWorkSheets[1].Cells[2 + index, 2].Value = ratio + randomDivergence * ratio;
            }

            return e.SaveExcelPackageAndZipFolder(true);
        }

        /// <summary>
        /// Writes rowCount first names into column 1 from row 2, using only the first SetSize.
        /// </summary>
        private FileInfo personFirstName([ListElementOf(typeof(SetSize))] List<object> setSizes)
        {
            SetSize s = (SetSize)setSizes[0];
            Exporter e = new Exporter(_folderToOperate, "personFirstName", new string[] { "First name" });

            // The helper receives this instance's Random rather than one of its own.
            Name p = new Name(_randomizer);

            for (int index = 0; index < s.rowCount; ++index)
            {
                // Each row calls the helper again, so names can repeat across rows.
                e.xlsWorkSheets[1].Cells[2 + index, 1].Value = p.GetFirstName();
            }

            return e.SaveExcelPackageAndZipFolder(true);
        }

        /// <summary>
        /// Same layout as personFirstName, writing last names instead.
        /// </summary>
        private FileInfo personLastName([ListElementOf(typeof(SetSize))] List<object> setSizes)
        {
            SetSize s = (SetSize)setSizes[0];
            Exporter e = new Exporter(_folderToOperate, "personLastName", new string[] { "Last name" });

            // The helper receives this instance's Random rather than one of its own.
            Name p = new Name(_randomizer);

            for (int index = 0; index < s.rowCount; ++index)
            {
                e.xlsWorkSheets[1].Cells[2 + index, 1].Value = p.GetLastName();
            }

            return e.SaveExcelPackageAndZipFolder(true);
        }

        /// <summary>
        /// Writes rowCount email addresses into column 1 from row 2, using only the first SetSize.
        /// </summary>
        private FileInfo personEmail([ListElementOf(typeof(SetSize))] List<object> setSizes)
        {
            SetSize s = (SetSize)setSizes[0];
            Exporter e = new Exporter(_folderToOperate, "email", new string[] { "Email" });

            // The helper receives this instance's Random rather than one of its own.
            Internet i = new Internet(_randomizer);

            for (int index = 0; index < s.rowCount; ++index)
            {
                // null is passed as the only argument on every row.
                e.xlsWorkSheets[1].Cells[2 + index, 1].Value = i.GetFreeEmail(null);
            }

            return e.SaveExcelPackageAndZipFolder(true);
        }

        /// <summary>
        /// Writes rowCount URLs into column 1 from row 2, using only the first SetSize.
        /// </summary>
        private FileInfo internetUrl([ListElementOf(typeof(SetSize))] List<object> setSizes)
        {
            SetSize s = (SetSize)setSizes[0];
            Exporter e = new Exporter(_folderToOperate, "url", new string[] { "Url" });

            Internet i = new Internet(_randomizer);

            for (int index = 0; index < s.rowCount; ++index)
            {
                // Each row asks the helper for a new URL.
                e.xlsWorkSheets[1].Cells[2 + index, 1].Value = i.GetHttpUrl();
            }

            return e.SaveExcelPackageAndZipFolder(true);
        }

        /// <summary>
        /// Writes rowCount phone numbers into column 1 from row 2, using only the first SetSize.
        /// </summary>
        private FileInfo phoneNumbers([ListElementOf(typeof(SetSize))] List<object> setSizes)
        {
            SetSize s = (SetSize)setSizes[0];
            Exporter e = new Exporter(_folderToOperate, "phoneNumbers", new string[] { "Phone number" });

            PhoneNumber n = new PhoneNumber(_randomizer);

            for (int index = 0; index < s.rowCount; ++index)
            {
                // Each value starts with "+1-", followed by the helper's short number.
                e.xlsWorkSheets[1].Cells[2 + index, 1].Value = "+1-" + n.GetShortPhoneNumber();
            }

            return e.SaveExcelPackageAndZipFolder(true);
        }

        /// <summary>
        /// Draws each given string as an EAN-13 barcode image and places the images one under
        /// another on sheet 1. Unlike the other generators, it uses every list element and no
        /// randomness.
        /// </summary>
        private FileInfo barCodes([ListElementOf(typeof(string))] List<object> barcodes)
        {
            Exporter e = new Exporter(_folderToOperate, "barCodes", new string[] { "Bar code" });

            for (int i = 0; i < barcodes.Count; ++i)
            {
                // The string is used both as the value to encode and as the image file name and
                // drawing name.
                string barcode = (string)barcodes[i];

                // The image is written into the exporter's destination folder with a backslash
                // separator.
                string imgFile = e.destinationFolder + "\\" + barcode + ".jpg";
                Barcode b = new BarcodeLib.Barcode();
                b.IncludeLabel = true;
                // Encodes at 200 by 75 pixels with a printed label, because IncludeLabel is set
                // just before.
                b.Encode(BarcodeLib.TYPE.EAN13, barcode, 200, 75);

                // save image
                b.SaveImage(imgFile, BarcodeLib.SaveTypes.JPG);

                // export
                e.xlsWorkSheets[1].Column(1).Width = 30;
                // Width and row height are set on every pass; the values are the same each time,
                // so only the last setting counts.
                e.xlsWorkSheets[1].DefaultRowHeight = 70;
                // Drawings are added in list order, so the index i below refers to the picture
                // just added.
                e.xlsWorkSheets[1].Drawings.AddPicture(barcode, new FileInfo(imgFile));
                // EPPlus rows and columns here are zero-based, so row 1 + i places the first image
                // at sheet row 2, offset by 10 pixels down and 5 pixels across in column A.
                e.xlsWorkSheets[1].Drawings[i].SetPosition(1 + i, 10, 0, 5);
            }

            // false is passed here, whereas the other generators pass true.
            return e.SaveExcelPackageAndZipFolder(false);
        }
    }
}
