/*
 * Public front end over SynchronizationEngine: Initialize reads a named map into the engine, Setup
 * builds the transformer and connection objects the map names, and Execute hands one matching
 * target and its key values to the engine. Calls must come in that order, because Setup and
 * Execute walk Map, which stays null until Initialize runs, and the engine looks transformers and
 * connections up in the dictionaries Setup fills.
 */
using System;
using System.Collections.Generic;

using Sage.Data.AOF;

namespace Sage.Business.Transportation
{
    public sealed class Synchronizer
    {
        public void Initialize(string mapname)
        {
            if (mapname == null)
            {
                throw new ArgumentNullException("mapname");
            }
            this._engine.Initialize(SchemaMapManager.Read(mapname));
        }

        public void Setup()
        {
            // Transformers are created once; calling Setup a second time replaces the connections.
            this.CheckTransformers();
            this.CheckDataAccess();
        }//This is an external call so that the exceptions can be handled and logged externally.

        /// <summary>
        /// Only the first target whose query text equals syncquery exactly is synced, and if none
        /// matches nothing happens. The engine chooses insert, update or delete from the row counts
        /// it reads.
        /// </summary>
        public void Execute(string syncquery, Dictionary<string, string> primaryKeys, InstructionType type)
        {
            foreach (Target target in this.Map.TargetCollection)
            {
                if (target.SynchronizationQuery == syncquery)
                {
                    this._engine.SyncTables(target, primaryKeys, type);
                    break;
                }
            }
        }

        private SynchronizationEngine _engine = new SynchronizationEngine();

        public Targets Map
        {
            get
            {
                return this._engine.Map;
            }
        }

        private void CheckTransformers()
        {
            foreach (Target target in this.Map.TargetCollection)
            {
                foreach (TargetField targetField in target.FieldCollection)
                {
                    this.CheckTransformer(targetField.Transformer);

                    foreach (SourceField sourceField in targetField.SourceCollection)
                    {
                        this.CheckTransformer(sourceField.Transformer);
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty names mean no transformer. The full type name is the key, so a transformer
        /// shared by many fields is created once. If the type can't be resolved, GetType returns
        /// null and CreateInstance throws.
        /// </summary>
        private void CheckTransformer(string transformer)
        {
            if (!string.IsNullOrEmpty(transformer))
            {
                if (!this._engine.Transformers.ContainsKey(transformer))
                {
                    this.LoadAssembly(transformer);
                    Type transformerType = Type.GetType(transformer, false);
                    this._engine.Transformers.Add(transformer, Activator.CreateInstance(transformerType) as ITransformer);
                }
            }
        }

        private void CheckDataAccess()
        {
            foreach (Database database in this.Map.DatabaseCollection)
            {
                // A database with an empty Id gets a null connection under the empty key. Each
                // connection type needs a constructor that takes the database name.
                IConnectionInfo connection = null;
                if (database.Id.Length > 0)
                {
                    this.LoadAssembly(database.DatabaseType);
                    Type databaseType = Type.GetType(database.DatabaseType, false);
                    connection = (IConnectionInfo)Activator.CreateInstance(databaseType, database.DatabaseName);
                }
                this._engine.Connections[database.Id] = connection;
            }
        }

        private void LoadAssembly(string typeName)
        {
            // The type name must be assembly-qualified. The second comma-separated part names a
            // DLL in the folder of this assembly, as in "Ns.Type, MyLib" loading MyLib.dll. A name without
            // a comma throws here.
            TransportationUtilities.LoadAssembly(typeName, this.GetType());
        }
    }
}
