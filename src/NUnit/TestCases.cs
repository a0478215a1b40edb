/*
 * Tests the migrator and synchronizer end to end against two SQLite files, "src" and "dst",
 * created in a fresh temporary folder for each test. Each test writes a map file whose targets
 * read CUSTOMER from src and write to a dst table, then runs Initialize, Setup and Execute and
 * compares the written rows as flattened strings. The fixture is also the IProgress handed to the
 * engine, so the fields it records are read back in assertions. The row checker and transformer
 * below are loaded by assembly-qualified type name from the map XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using System.Data;
using Sage.Data.AOF;

namespace Sage.Business.Transportation.NUnit
{
    [TestFixture]
    public class TestCases : IProgress
    {


        /// <summary>
        /// Keep the last values the engine assigned through IProgress; a test reads them after
        /// Execute to see where the final commit stage ended.
        /// </summary>
        int max, current;
        string text;

        DateTime starttime;
        /// <summary>
        /// A Guid-named directory gives each test its own src.db, dst.db and test.map; TearDown
        /// deletes it recursively.
        /// </summary>
        string folder;

        /// <summary>
        /// Used verbatim in the map XML, and the same string becomes the key of the engine's
        /// Transformers dictionary once Setup has loaded it.
        /// </summary>
        const string Transformer = "Sage.Business.Transportation.NUnit.TestTransformer, Sage.Business.Transportation.NUnit";
        const string SyncQuery = "SELECT * FROM CUSTOMER WHERE CUSTNO='@CUSTNO'";
        // CUSTNO copied straight, CNAME joined from two source fields, CITY through a source field's own transformer.
        const string Fields = "<TargetField><Name>CUSTNO</Name><Mapped>true</Mapped><SourceCollection><SourceField><Name>CUSTNO</Name></SourceField></SourceCollection></TargetField>"
            + "<TargetField><Name>CNAME</Name><Mapped>true</Mapped><Transformer>" + Transformer + "</Transformer><TransformerParams>join</TransformerParams><SourceCollection><SourceField><Name>FIRST</Name></SourceField><SourceField><Name>LAST</Name></SourceField></SourceCollection></TargetField>"
            + "<TargetField><Name>CITY</Name><Mapped>true</Mapped><SourceCollection><SourceField><Name>CITY</Name><Transformer>" + Transformer + "</Transformer><TransformerParams>upper</TransformerParams></SourceField></SourceCollection></TargetField>";
        // REGION from the run-time parameter Region.
        const string Region = "<TargetField><Name>REGION</Name><Mapped>true</Mapped><Transformer>" + Transformer + "</Transformer><TransformerParams>Region</TransformerParams></TargetField>";
        /// <summary>
        /// Placeholders are target database id, table, extra target elements (conflict query and
        /// choice, or row checker), and the field XML. Every target reads the same source query
        /// from src, so targets in one map share one cached source table per Execute.
        /// </summary>
        const string TargetXml = "<Target><SourceDatabase>src</SourceDatabase><TargetDatabase>{0}</TargetDatabase><Table>{1}</Table><Query>SELECT * FROM CUSTOMER</Query><SynchronizationQuery>" + SyncQuery + "</SynchronizationQuery>{2}<FieldCollection>{3}</FieldCollection></Target>";

        [SetUp]
        public void Init()
        {

            starttime = DateTime.Now;
            folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // Customer 3's joined name "Harbor Lighting Co" is the value TestRowChecker rejects.
            Execute("src", "CREATE TABLE CUSTOMER (CUSTNO TEXT, FIRST TEXT, LAST TEXT, CITY TEXT)",
                "INSERT INTO CUSTOMER VALUES ('1', 'Ann', 'Lee', 'york'), ('2', 'Bob', 'Ray', 'bath'), ('3', 'Harbor', 'Lighting Co', 'hull')");
            // REGION is left empty unless the Region field is mapped and a run-time parameter
            // supplies it.
            Execute("dst", "CREATE TABLE CONTACT (CUSTNO TEXT PRIMARY KEY, CNAME TEXT, CITY TEXT, REGION TEXT)");
        }


        [TearDown]
        public void Dispose()
        {
            DateTime end = DateTime.Now;
            TimeSpan span = end.Subtract(starttime);

            Console.WriteLine("Start time: {0}\nEnd time: {1}\n Process took {2}hr {3}min {4}sec.", 
                starttime.ToShortTimeString(),
                end.ToShortTimeString(),
                span.Hours.ToString(),
                span.Minutes.ToString(),
                span.Seconds.ToString()
                );
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Each command opens its own DataAccessor outside any migration transaction, so the data
        /// it changes is already in the file before the migrator reads it.
        /// </summary>
        private void Execute(string database, params string[] commands)
        {
            foreach (string command in commands)
                new DataAccessor(new SqliteConnectionInfo(Path.Combine(folder, database + ".db"))).ExecuteNonQueryCommand(command);
        }

        /// <summary>
        /// Rows are ordered by the first column and joined as "a|b|c;d|e|f". Null and DBNull values
        /// print as empty text, and an empty table yields "".
        /// </summary>
        private string Rows(string database, string table)
        {
            List<string> rows = new List<string>();
            foreach (DataRow row in new DataAccessor(new SqliteConnectionInfo(Path.Combine(folder, database + ".db"))).GetDataTable("SELECT * FROM " + table + " ORDER BY 1").Rows)
                rows.Add(string.Join("|", row.ItemArray));
            return string.Join(";", rows.ToArray());
        }

        /// <summary>
        /// Both databases are declared as SqliteConnectionInfo with the file path as DatabaseName.
        /// Their ids match the targets' SourceDatabase and TargetDatabase, which the engine uses as
        /// keys in Connections. Every call overwrites the same test.map.
        /// </summary>
        private string WriteMap(string targets)
        {
            string map = Path.Combine(folder, "test.map");
            string databases = "";
            foreach (string id in new string[] { "src", "dst" })
                databases += string.Format("<Database><Id>{0}</Id><DatabaseType>Sage.Data.AOF.SqliteConnectionInfo, Sage.Data.AOF</DatabaseType><DatabaseName>{1}</DatabaseName></Database>", id, Path.Combine(folder, id + ".db"));
            File.WriteAllText(map, "<Targets><DatabaseCollection>" + databases + "</DatabaseCollection><TargetCollection>" + targets + "</TargetCollection></Targets>");
            return map;
        }

        private string Map(string extra, string fields)
        {
            return WriteMap(string.Format(TargetXml, "dst", "CONTACT", extra, fields));
        }

        /// <summary>
        /// Asserting Setup's result means every transformer and connection in the map must load
        /// before Execute is attempted.
        /// </summary>
        private Statistics Migrate(string map, Sage.AOF.WorkingSet parameters)
        {
            Statistics statistics = new Statistics();
            Migrator migrator = new Migrator();
            migrator.Initialize(map, parameters);
            Assert.IsTrue(migrator.Setup(this));
            migrator.Execute(this, statistics);
            return statistics;
        }

        /// <summary>
        /// Trace: CUSTNO is copied; CNAME gets FIRST and LAST joined to "Ann Lee"; CITY is
        /// uppercased by the source field's own transformer and then copied; REGION has no source
        /// fields and reads "North". Three rows times four fields gives 12 processed fields. In
        /// CommitToDatabase, Max is set to the table's change count of 3 and Current counts one per
        /// RowUpdated.
        /// </summary>
        [Test]
        public void MigratesRowsThroughTransformers()
        {
            Sage.AOF.WorkingSet parameters = new Sage.AOF.WorkingSet();
            parameters.Add("Region", "North");
            Statistics statistics = Migrate(Map("", Fields + Region), parameters);

            Assert.AreEqual("1|Ann Lee|YORK|North;2|Bob Ray|BATH|North;3|Harbor Lighting Co|HULL|North", Rows("dst", "CONTACT"));
            Assert.AreEqual(3, statistics.TotalProcessedTargetRows);
            Assert.AreEqual(12, statistics.TotalProcessedTargetFields);
            // the last stage counts one step for each row the provider wrote
            Assert.AreEqual(3, max);
            Assert.AreEqual(3, current);
        }

        /// <summary>
        /// The conflict query becomes the filter CUSTNO='1' and so on, applied to the loaded
        /// CONTACT table.
        /// </summary>
        [Test]
        public void ResolvesConflicts()
        {
            Execute("dst", "INSERT INTO CONTACT VALUES ('1', 'Old', 'old', 'old')");
            const string query = "<ConflictQuery>SELECT * FROM CONTACT WHERE {0}</ConflictQuery><ConflictResolutionChoice>{1}</ConflictResolutionChoice>";

            // Ignore keeps the existing row 1 as it is and inserts only rows 2 and 3.
            Migrate(Map(string.Format(query, "CUSTNO='@CUSTNO'", "Ignore"), Fields), null);
            Assert.AreEqual("1|Old|old|old;2|Bob Ray|BATH|;3|Harbor Lighting Co|HULL|", Rows("dst", "CONTACT"));

            Execute("dst", "DELETE FROM CONTACT WHERE CUSTNO='3'");
            // Update copies every column of the new row over the match. Row 1's REGION goes from
            // 'old' to empty because REGION is not mapped, rows 1 and 2 stay in place, and row 3
            // is inserted again.
            Migrate(Map(string.Format(query, "CUSTNO='@CUSTNO'", "Update"), Fields), null);
            Assert.AreEqual("1|Ann Lee|YORK|;2|Bob Ray|BATH|;3|Harbor Lighting Co|HULL|", Rows("dst", "CONTACT"));

            Execute("dst", "DELETE FROM CONTACT WHERE CUSTNO<>'1'");
            // An OR snippet, and a query with no WHERE, each throw ArgumentException on the first
            // source row. Execute then rolls back and rethrows, so only row 1 remains.
            Assert.Throws<ArgumentException>(() => Migrate(Map(string.Format(query, "CUSTNO='@CUSTNO' OR CNAME='@CNAME'", "Update"), Fields), null));
            Assert.Throws<ArgumentException>(() => Migrate(Map("<ConflictQuery>SELECT * FROM CONTACT</ConflictQuery><ConflictResolutionChoice>Ignore</ConflictResolutionChoice>", Fields), null));
            Assert.AreEqual("1|Ann Lee|YORK|", Rows("dst", "CONTACT"));
        }

        /// <summary>
        /// Reusing one Migrator relies on Execute clearing its transactions and caches. Without
        /// that, the second run would add CONTACT to the target cache a second time and the
        /// Dictionary would throw on the duplicate key.
        /// </summary>
        [Test]
        public void ExecutesTheSameMigratorAgain()
        {
            Migrator migrator = new Migrator();
            migrator.Initialize(Map("<ConflictQuery>SELECT * FROM CONTACT WHERE CUSTNO='@CUSTNO'</ConflictQuery><ConflictResolutionChoice>Update</ConflictResolutionChoice>", Fields));
            Assert.IsTrue(migrator.Setup(this));
            migrator.Execute(this);

            Execute("src", "UPDATE CUSTOMER SET CITY='leeds' WHERE CUSTNO='2'");
            migrator.Execute(this);
            // With Update, rows 1 and 3 match with equal values and are left as they are; only row
            // 2 takes the new city.
            Assert.AreEqual("1|Ann Lee|YORK|;2|Bob Ray|LEEDS|;3|Harbor Lighting Co|HULL|", Rows("dst", "CONTACT"));
        }

        /// <summary>
        /// Each row's REGION transform throws at column level, giving three skipped fields while
        /// the rest of the row is kept. Row 3 then fails TestRowChecker at record level before
        /// Rows.Add, so 2 rows are processed and 1 is skipped.
        /// </summary>
        [Test]
        public void SkipsRowsAndFields()
        {
            // No run-time parameters, so REGION fails at column level on every row.
            Statistics statistics = Migrate(Map("<RowChecker>Sage.Business.Transportation.NUnit.TestRowChecker, Sage.Business.Transportation.NUnit</RowChecker>", Fields + Region), null);

            Assert.AreEqual("1|Ann Lee|YORK|;2|Bob Ray|BATH|", Rows("dst", "CONTACT"));
            Assert.AreEqual(1, statistics.TotalSkippedTargetRows);
            Assert.AreEqual(3, statistics.TotalSkippedTargetFields);
            Assert.AreEqual(2, statistics.TotalProcessedTargetRows);
        }

        /// <summary>
        /// Transactions are opened once per connection id, so src and dst each get one. CONTACT and
        /// COPY are written inside them before reading MISSING fails, and the rollback of both
        /// connections leaves both tables empty.
        /// </summary>
        [Test]
        public void RollsBackEveryTargetWhenOneFails()
        {
            Execute("src", "CREATE TABLE COPY (CUSTNO TEXT, CNAME TEXT, CITY TEXT)");
            string map = WriteMap(string.Format(TargetXml, "dst", "CONTACT", "", Fields)
                + string.Format(TargetXml, "src", "COPY", "", Fields)
                + string.Format(TargetXml, "dst", "MISSING", "", Fields));

            Exception e = Assert.Catch(() => Migrate(map, null));
            StringAssert.Contains("MISSING", e.Message);
            Assert.AreEqual("", Rows("dst", "CONTACT"));
            Assert.AreEqual("", Rows("src", "COPY"));
        }

        /// <summary>
        /// The first map names a transformer type that cannot load, so CheckTransformer logs the
        /// error and returns false. The second map keeps the transformers valid but names a
        /// provider type that cannot be created, so CheckDataAccess fails instead.
        /// </summary>
        [Test]
        public void SetupFailsOnTypesThatDoNotLoad()
        {
            Migrator migrator = new Migrator();
            migrator.Initialize(Map("", Fields.Replace(Transformer, "No.Such.Transformer, NoSuchAssembly")));
            Assert.IsFalse(migrator.Setup(this));

            string map = Map("", Fields);
            File.WriteAllText(map, File.ReadAllText(map).Replace("Sage.Data.AOF.SqliteConnectionInfo", "No.Such.Provider"));
            migrator = new Migrator();
            migrator.Initialize(map);
            Assert.IsFalse(migrator.Setup(this));
        }

        /// <summary>
        /// Builds a synchronizer over the single CONTACT target; Setup's return value is not
        /// checked here.
        /// </summary>
        private Synchronizer Synchronizer()
        {
            Synchronizer synchronizer = new Synchronizer();
            synchronizer.Initialize(Map("", Fields));
            synchronizer.Setup();
            return synchronizer;
        }

        /// <summary>
        /// The key value contains an apostrophe. The source row is inserted with a doubled quote,
        /// and the test expects insert, update and delete to reach the same dst row.
        /// </summary>
        [Test]
        public void SynchronizesInsertUpdateAndDelete()
        {
            Synchronizer synchronizer = Synchronizer();
            Dictionary<string, string> key = new Dictionary<string, string>();
            key.Add("CUSTNO", "O'Neil");

            Execute("src", "INSERT INTO CUSTOMER VALUES ('O''Neil', 'Pat', 'Neil', 'cork')");
            synchronizer.Execute(SyncQuery, key, InstructionType.Insert);
            Assert.AreEqual("O'Neil|Pat Neil|CORK|", Rows("dst", "CONTACT"));

            Execute("src", "UPDATE CUSTOMER SET CITY='derry' WHERE CUSTNO='O''Neil'");
            synchronizer.Execute(SyncQuery, key, InstructionType.Update);
            Assert.AreEqual("O'Neil|Pat Neil|DERRY|", Rows("dst", "CONTACT"));

            Execute("src", "DELETE FROM CUSTOMER WHERE CUSTNO='O''Neil'");
            synchronizer.Execute(SyncQuery, key, InstructionType.Delete);
            Assert.AreEqual("", Rows("dst", "CONTACT"));
        }

        /// <summary>
        /// Adding a second source row with CUSTNO '1' makes the key match two rows; the test
        /// expects a DataException and nothing written to CONTACT.
        /// </summary>
        [Test]
        public void SynchronizeRefusesMoreThanOneSourceRow()
        {
            Execute("src", "INSERT INTO CUSTOMER VALUES ('1', 'Ann', 'Other', 'york')");
            Dictionary<string, string> key = new Dictionary<string, string>();
            key.Add("CUSTNO", "1");

            Assert.Throws<DataException>(() => Synchronizer().Execute(SyncQuery, key, InstructionType.Insert));
            Assert.AreEqual("", Rows("dst", "CONTACT"));
        }

        /// <summary>
        /// Migrator.Execute checks progress before building its execution plan, so no map is needed
        /// to get ArgumentNullException.
        /// </summary>
        [Test]
        public void RejectsNullArguments()
        {
            Assert.Throws<ArgumentNullException>(() => new Migrator().Initialize(null));
            Assert.Throws<ArgumentNullException>(() => new Migrator().Execute(null));
            Assert.Throws<ArgumentNullException>(() => new Synchronizer().Initialize(null));
        }



        /// <summary>
        /// These tests run only when selected explicitly. They read map files at fixed absolute
        /// paths and ignore Setup's result.
        /// </summary>
        [Test, Explicit("Opens a map file on a drive of the author's machine")]
        public void TestB()
        {
            Migrator migrator = new Migrator();
            migrator.Initialize(@"c:\test2253453.map");
            migrator.Setup(this);
            migrator.Execute(this);
        }

        [Test, Explicit("Opens a map file on a drive of the author's machine")]
        public void TestC()
        {
            Migrator migrator = new Migrator();
            migrator.Initialize(@"c:\xre.map");
            migrator.Setup(this);
            migrator.Execute(this);

        }

        [Test, Explicit("Opens a map file on a drive of the author's machine")]
        public void TestToJc()
        {
            Migrator migrator = new Migrator();
            migrator.Initialize(@"d:\databases\testtojc.map");
            migrator.Setup(this);
            migrator.Execute(this);

        }

        [Test, Explicit("Opens a map file on a drive of the author's machine")]
        public void TestToSql()
        {
            Migrator migrator = new Migrator();
            migrator.Initialize(@"d:\databases\testtosql.map");
            migrator.Setup(this);
            migrator.Execute(this);

        }

        [Test, Explicit("Opens a map file on a drive of the author's machine")]
        public void TestToJcSql()
        {
            Migrator migrator = new Migrator();
            migrator.Initialize(@"d:\databases\testtojcsql.map");
            migrator.Setup(this);
            migrator.Execute(this);

        }

        [Test, Explicit("Opens a map file on a drive of the author's machine")]
        public void TestMapping()
        {
            Migrator migrator = new Migrator();
            migrator.Initialize(@"d:\databases\testmapping.map");
            migrator.Setup(this);
            migrator.Execute(this);

        }

        [Test, Explicit("Opens a map file on a drive of the author's machine")]
        public void TestCombining()
        {
            Migrator migrator = new Migrator();
            migrator.Initialize(@"d:\databases\testcombining.map");
            migrator.Setup(this);
            migrator.Execute(this);

        }

        [Test, Explicit("Opens a map file on a drive of the author's machine")]
        public void TestConflictsToJc()
        {
            Migrator migrator = new Migrator();
            migrator.Initialize(@"d:\databases\testconflictstojc2.map");
            migrator.Setup(this);
            migrator.Execute(this);

        }

        [Test, Explicit("Opens a map file on a drive of the author's machine")]
        public void TestConflicts()
        {
            Migrator migrator = new Migrator();
            migrator.Initialize(@"d:\databases\testconflicts.map");
            migrator.Setup(this);
            migrator.Execute(this);

        }

        #region IProgress Members

        public int Max
        {
            get
            {
                return max;
            }
            set
            {
                max = value;
            }
        }

        /// <summary>
        /// Every assignment is echoed as "current of max", so a test run prints each step the
        /// engine reports.
        /// </summary>
        public int Current
        {
            get
            {
                return current;
            }
            set
            {
                current = value;
                Console.WriteLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, @"{0} of {1}", current, max));
            }
        }

        public string Status
        {
            get { return text; }
            set { text = value;
            Console.WriteLine(text);
            }
        }

        #endregion

    }



    public class TestRowChecker : IRowChecker
    {

        #region IRowChecker Members

        /// <summary>
        /// Only tables with a CNAME column are checked. The record-level exception makes the engine
        /// log the source row, count it as skipped and go on with the next one.
        /// </summary>
        public void CheckRow(DataRow row, DataTable targetTable, ITransformInformation information)
        {
            if (targetTable.Columns.Contains("CNAME") && row["CNAME"].ToString() == "Harbor Lighting Co")
                throw new TransformerException(@"Failing on purpose - but just this row", null, TransformerExceptionRollback.Record);
        }

        #endregion

    }

    /// <summary>
    /// The engine increments these counters only when a Statistics object was passed to Execute.
    /// </summary>
    public class Statistics : IStatistics
    {
        public int TotalProcessedTargetRows { get; set; }
        public int TotalProcessedTargetFields { get; set; }
        public int TotalSkippedTargetRows { get; set; }
        public int TotalSkippedTargetFields { get; set; }
    }

    /// <summary>
    /// "upper" and "join" convert the source values; any other parameter names a run-time
    /// parameter, and its field is skipped when the run has none.
    /// </summary>
    public class TestTransformer : ITransformer
    {
        /// <summary>
        /// This is the execution engine, which the migrator passes in when it loads the
        /// transformer. RunTimeParameters is therefore whatever Initialize set, and it is null when
        /// the map was initialized without parameters.
        /// </summary>
        ITransformInformation information;

        public void Initialize(ITransformInformation information)
        {
            this.information = information;
        }

        /// <summary>
        /// For example, "join" with values "Ann" and "Lee" returns "Ann Lee", and "upper" with
        /// "york" returns "YORK". Any other parameter, such as "Region", is used as a key into the
        /// run-time parameters.
        /// </summary>
        public object Transform(string parameters, params object[] values)
        {
            if (parameters == "upper")
                return values[0].ToString().ToUpperInvariant();
            if (parameters == "join")
                return string.Join(" ", values);
            // A column-level rollback makes the engine skip only this field and keep the rest of
            // the row.
            if (information.RunTimeParameters == null)
                throw new TransformerException("No run-time parameters", null, TransformerExceptionRollback.Column);
            return information.RunTimeParameters[parameters];
        }
    }
}
