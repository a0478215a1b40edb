// Example: migrates a small SQLite table with Migrator, then applies one changed row with Synchronizer.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using Sage.Business.Transportation;
using Sage.Data.AOF;

namespace Example
{
    /// <summary>
    /// Program is passed to the migrator both as the progress sink and as the statistics sink, so
    /// one object collects the status lines and the four totals.
    /// </summary>
    class Program : IProgress, IStatistics
    {
        private string _status;

        public int Max { get; set; }
        public int Current { get; set; }

        public string Status
        {
            get { return this._status; }
            // Each status line is printed as soon as it is set, so progress shows on the console
            // while the migration runs.
            set { this._status = value; Console.WriteLine(value); }
        }

        public int TotalProcessedTargetRows { get; set; }
        public int TotalProcessedTargetFields { get; set; }
        public int TotalSkippedTargetRows { get; set; }
        public int TotalSkippedTargetFields { get; set; }

        static int Main()
        {
            // The map names the database files relative to the program's folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Deleting both files first makes every run start from empty databases; otherwise the
            // CREATE TABLE statements below would fail on a second run.
            File.Delete("source.db");
            File.Delete("target.db");
            DataAccessor source = new DataAccessor(new SqliteConnectionInfo("source.db"));
            source.ExecuteNonQueryCommand("CREATE TABLE CUSTOMER (CUSTNO TEXT, NAME TEXT, CITY TEXT)");
            source.ExecuteNonQueryCommand("INSERT INTO CUSTOMER VALUES ('1', 'Ann Lee', 'York'), ('2', 'Bob Ray', 'Bath'), ('3', 'Cy Tan', 'Hull')");
            DataAccessor target = new DataAccessor(new SqliteConnectionInfo("target.db"));
            // CUSTNO is CONTACT's primary key, so the target can hold only one row per customer.
            target.ExecuteNonQueryCommand("CREATE TABLE CONTACT (CUSTNO TEXT PRIMARY KEY, CNAME TEXT, CITY TEXT)");

            Program program = new Program();
            Migrator migrator = new Migrator();
            migrator.Initialize("example.map");
            // If Setup returns false, the program exits with code 1 before Execute runs.
            if (!migrator.Setup(program))
                return 1;
            migrator.Execute(program, program);
            Print(target.GetDataTable("SELECT * FROM CONTACT"));
            Console.WriteLine("Processed rows: {0}, processed fields: {1}, skipped rows: {2}, skipped fields: {3}",
                program.TotalProcessedTargetRows, program.TotalProcessedTargetFields, program.TotalSkippedTargetRows, program.TotalSkippedTargetFields);

            // Only customer 2 changes, from Bath to Leeds, so the synchronization below has one
            // row to carry over.
            source.ExecuteNonQueryCommand("UPDATE CUSTOMER SET CITY = 'Leeds' WHERE CUSTNO = '2'");
            Synchronizer synchronizer = new Synchronizer();
            synchronizer.Initialize("example.map");
            synchronizer.Setup();
            // The key maps a column name to the value that picks out the row, here CUSTNO = '2'.
            Dictionary<string, string> key = new Dictionary<string, string>();
            key.Add("CUSTNO", "2");
            // The first target's SynchronizationQuery is used, so the map must hold at least one
            // target.
            synchronizer.Execute(synchronizer.Map.TargetCollection[0].SynchronizationQuery, key, InstructionType.Update);
            Console.WriteLine("After synchronizing customer 2:");
            Print(target.GetDataTable("SELECT * FROM CONTACT WHERE CUSTNO = '2'"));
            return 0;
        }

        static void Print(DataTable table)
        {
            // A row holding 1, Ann Lee and York prints as "1 | Ann Lee | York".
            foreach (DataRow row in table.Rows)
                Console.WriteLine(string.Join(" | ", row.ItemArray));
        }
    }
}
