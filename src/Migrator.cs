using System;
using Sage.Logging;
using System.Globalization;
using Sage.Data.AOF;
using System.Diagnostics.CodeAnalysis;


namespace Sage.Business.Transportation
{
    /// <summary>
    /// The main class - an IMigrator is created reads in a schema file (xml), and map file (xml) preforms a 
    /// check of the data providers and transformers that they are present, and then executes the plan defined in the map file.
    /// </summary>
    public sealed class Migrator
    {
        /// <summary>
        /// Create a default, non-initialzed migrator that must be Initialize and setup before being used for migration.
        /// </summary>
        public Migrator()
        {
        }

        /// <summary>
        /// One engine per Migrator, so transformers and connections are kept across repeated
        /// Setup and Execute calls.
        /// </summary>
        private MigrationExecutionEngine _executionEngine = new MigrationExecutionEngine();

        /// <summary>
        /// Initialize the migrator with a map.
        /// </summary>
        /// <param name="mapname">The filename of a map to use for migrating</param>
        public void Initialize(string mapname)
        {
            if (mapname == null)
                throw new ArgumentNullException("mapname");
            _executionEngine.MapFileName = mapname;
            // The map is read at once, so a bad map file fails here rather than in Setup.
            _executionEngine.Map = SchemaMapManager.Read(mapname);
        }

        /// <summary>
        /// Initialize the migrator with a map.
        /// </summary>
        /// <param name="mapname">The filename of a map to use for migrating</param>
        /// <param name="runtimeparameters">A working set of runtime parameters that are to be use (should they be needed) by any transformers when they are executing.</param>
        public void Initialize(string mapname, Sage.AOF.WorkingSet runtimeparameters)
        {
            Initialize(mapname);
            _executionEngine.RunTimeParameters = runtimeparameters;
        }

        /// <summary>
        /// Perform the setup step - will return false if the transformers or the data sources fail to load correctly otherwise true
        /// will be returned.
        /// </summary>
        /// <param name="progress"></param>
        /// <remarks>Checks the transformers and performs connections to the provider.</remarks>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public bool Setup(IProgress progress)
        {
            if (progress == null)
                throw new ArgumentNullException("progress");

            // Max and Current are both zero while transformers and connections are checked.
            progress.Max = 0;
            progress.Current = 0;
            progress.Status = Migration.CheckingTransformers;
            // Transformers are checked before databases, so a missing transformer stops Setup
            // before any connection is made.
            if (!CheckTransformers())
                return false;

            progress.Status = Migration.CheckingDatabases;
            if (!CheckDataAccess())
                return false;
            

            return true;
        }


        /// <summary>
        /// Execute - execute the loaded map with user feedback provided via the progress and statistics interfaces. 
        /// <seealso cref="IProgress"/>,<seealso cref="IStatistics"/>
        /// </summary>
        /// <param name="progress">An IProgress implementation that will recieve the progress as it is performed.</param>
        /// <param name="statistics">An IStatistics implementation that will recieve the statistics as it is performed - may be null.</param>
        /// <exception cref="ArgumentNullException" />
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public void Execute(IProgress progress, IStatistics statistics)
        {

            if (progress == null)
                throw new ArgumentNullException("progress");

            GenerateExecutionPlan(progress);
            _executionEngine.Execute(progress, statistics);
        }

        /// <summary>
        /// Execute -  overload for Execute with no statistics.
        /// </summary>
        /// <param name="progress">An IProgress implementation that will recieve the progress as it is performed.</param>
        public void Execute(IProgress progress)
        {
            Execute(progress, null);
        }

        #region Properties

        /// <summary>
        /// Return the Targets (which is the full migration map) as the actual object (not the xml structure)
        /// </summary>
        public Targets Map
        {
            get { return _executionEngine.Map; }
        }

        #endregion Properties

        #region private methods
        /// <summary>
        /// Returns false at the first transformer that fails to load, and true otherwise, also for
        /// a map with no target fields.
        /// </summary>
        private bool CheckTransformers()
        {
            bool checkedEverything = true;
            foreach (Target target in this.Map.TargetCollection)
            {
                foreach (TargetField targetField in target.FieldCollection)
                {
                    // note: not all fields need a transform - the simple ones like say strings are just straight copies.
                    checkedEverything = CheckTransformer(targetField.Transformer);
                    if (!checkedEverything)
                        return false;


                    foreach (SourceField sourceField in targetField.SourceCollection)
                    {
                        // same applies to the sourcefields as the target
                        checkedEverything = CheckTransformer(sourceField.Transformer);
                        if (!checkedEverything)
                            return false;
                    }
                }
            }
            return checkedEverything;

        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool CheckTransformer(string transformer)
        {
            bool checkedToContinue = true;
            try
            {
                // empty transformers are ok as the default is a straight copy from sourcetotarget (assuming the types are the same the implicit translation will work).
                if (!string.IsNullOrEmpty(transformer) && !_executionEngine.Transformers.ContainsKey(transformer))
                {
                    ITransformer newTransformer = TransportationUtilities.GetInstance(transformer, this.GetType()) as ITransformer;
                    // A name that creates something other than an ITransformer gives null here,
                    // and the exception is caught and reported as a failed load.
                    newTransformer.Initialize(_executionEngine);
                    _executionEngine.Transformers.Add(transformer, newTransformer);
                }
            }
            catch (Exception transformerException)
            {
                Log.CreateEntry(
                    string.Format(CultureInfo.CurrentCulture, Strings.FailedToLoadTransformer, transformer),
                    LogType.NornerioLog, LogSeverity.Error
                , Strings.Migration, transformerException.Message);
                checkedToContinue = false;
            }
            return checkedToContinue;
        }



        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool CheckDataAccess()
        {
            bool checkedToContinue = true;
            foreach (Database database in Map.DatabaseCollection)
            {
                IConnectionInfo info = null;


                // A database with an empty Id skips the connection attempt but is still added,
                // with a null connection info.
                if (database.Id.Length > 0)
                    try
                    {
                        // preload assemblies (if required)
                        TransportationUtilities.LoadAssembly(database.DatabaseType, this.GetType());
                        Type databaseType = Type.GetType(database.DatabaseType);
                        // A type that is not an IConnectionInfo fails the cast and is reported
                        // as a failed connection.
                        info = (IConnectionInfo)Activator.CreateInstance(databaseType, database.DatabaseName);
                        AddWriteCapability(info); 
                    }
                    catch (Exception accessException)
                    {
                        Log.CreateEntry(
                            string.Format(CultureInfo.CurrentCulture, Strings.FailedToConnectToDataSource, database.DatabaseName),
                            LogType.NornerioLog, LogSeverity.Error
                        , Strings.Migration, accessException.Message);
                        checkedToContinue = false;
                        // Setup stops at the first connection that fails; databases after it are
                        // never added.
                        break;
                    }
                // A second Setup, or a later database with the same id, replaces the connection.
                _executionEngine.Connections[database.Id] = info;
            }
            return checkedToContinue;
        }


        /// <summary>
        /// Check if the supplied connection info has the capability to enable us to write to the database (if it is expected to do so).
        /// </summary>
        /// <param name="info">The connection info requiring the additional write capability to perform our migration.</param>
        private static void AddWriteCapability(IConnectionInfo info)
        {
            // At the moment this is only the connectioninfo we can modify - all providers adhere to our licensing capabilities - some maybe cannot accept they are just ignored.
            // remember this only applies to *OUR* providers not third party ones.
            Sage.AOF.IRequireLicensing licenser = info as Sage.AOF.IRequireLicensing;
            // Providers that don't take licences are used as they are.
            if (licenser != null)
            { 
                licenser.ApplyLicenses(new string[] {
                "YOUR-LICENSE-GUID"});
            }
        }



        /// <summary>
        /// This will take an idea of what is the current order of the migration.
        /// </summary>
        private void GenerateExecutionPlan(IProgress progress)
        {
            // Targets are added in map order, in place of those of an earlier Execute.
            progress.Current = 0;
            _executionEngine.Targets.Clear();
            foreach (Target target in Map.TargetCollection)
            {
                _executionEngine.Targets.Add(target);
            }
        }

        #endregion private methods
    }
}
