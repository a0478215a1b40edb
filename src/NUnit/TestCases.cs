using System;
using NUnit.Framework;
using System.Data.SqlClient;
using System.Data;

namespace Sage.Business.Transportation.NUnit
{
    /// <summary>
    /// The fixture acts as its own IProgress and writes every status and progress change to the
    /// console.
    /// </summary>
    [TestFixture]
    public class TestCases : IProgress
    {


        int max, current;
        string text;

        DateTime starttime;

        [SetUp]
        public void Init()
        {

            starttime = DateTime.Now;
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
        }



        /// <summary>
        /// Each test runs a full migration from a map file on local disk, so the result depends on
        /// those files and databases existing.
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

        public int Current
        {
            get
            {
                return current;
            }
            set
            {
                current = value;
                // Prints on every row, so large migrations produce one console line per row.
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

        public void CheckRow(DataRow row, DataTable targetTable, ITransformInformation information)
        {
            // Rejects one specific row by value to exercise the Record-level skip path; tables
            // without a CNAME column are never affected.
            if (targetTable.Columns.Contains("CNAME") && row["CNAME"].ToString() == "Harbor Lighting Co")
                throw new TransformerException(@"Failing on purpose - but just this row", null, TransformerExceptionRollback.Record);
        }

        #endregion

    }
}
