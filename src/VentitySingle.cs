/*
 * Wraps one loaded model document behind calls that return integer or null status codes. LoadModel
 * reads a model file into MyModelDocument, and RunModel prepares that document for a run. The
 * result queries and the save and export calls each first resolve a ScenarioResult through
 * GetResult, which looks up the session. The queries then walk from entity type to entity to
 * variable inside that result's ModelData. Failures return null or -1 and write a message to
 * _lastError, which no successful call clears, so it holds the latest failure rather than the
 * status of the last call. The queries catch any exception, while saving and exporting record a
 * message and rethrow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VentityImpl;
using VE_Primitives;
using VE_Primitives.Results;
using VE_RuntimeManager;

namespace VentityAPI
{
    public partial class VentitySingle : IVentitySingle
    {
        private readonly Dictionary<int, ModelSession> _sessions = new Dictionary<int, ModelSession>();

        /// <summary>
        /// Replaced on each successful LoadModel and left as it was when loading fails; RunModel
        /// reads it without a null check.
        /// </summary>
        public ModelDocument MyModelDocument;

        private const string ResultExtension = ".result";

        private int _lastSessionId;

        public int StartNewSession()
        {
            ModelSession session = new ModelSession { ID = ++this._lastSessionId };
            this._sessions.Add(session.ID, session);
            return session.ID;
        }

        public void EndSession(int sessionId)
        {
            this._sessions.Remove(sessionId);
        }

        private ModelSession GetSession(int sessionId)
        {
            this._sessions.TryGetValue(sessionId, out ModelSession session);
            return session;
        }

        private string _lastError;
        /// <summary>
        /// Returns null until some call has recorded a failure.
        /// </summary>
        public string GetLastError()
        {
            return _lastError;
        }


        #region IVentitySingle Members
        

        /// <summary>
        /// Returns 1 when LoadFromModelFile yields a document and 0 when it yields null, in which
        /// case the previously loaded document stays current; exceptions from the loader are not
        /// caught here and reach the caller.
        /// </summary>
        public int LoadModel(int sessionid, string modelPathName)
        {
            ModelDocument m = ModelDocument.LoadFromModelFile(modelPathName, false, false, null, null);

            if (m != null)
            {
                MyModelDocument = m;
                ModelSession session = this.GetSession(sessionid);
                if (session != null)
                {
                    session.ModelFullPath = Path.GetFullPath(modelPathName);
                    session.ModelName = Path.GetFileNameWithoutExtension(modelPathName);
                    session.ModelDir = Path.GetDirectoryName(session.ModelFullPath);
                }
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// LoadModel must have succeeded first, otherwise MyModelDocument is null and this throws;
        /// returns 0 once PrepareModelForRun returns.
        /// </summary>
        public int RunModel(int sessionid, string[] parameters)
        {
            MyModelDocument.ModelObj.MyModelChecker.PrepareModelForRun();
            return 0;
        }

        #region New Code for running models and setting values
        /// <summary>
        /// Every method in this region writes the same message to _lastError and returns -1, so
        /// callers must treat -1 as failure and read GetLastError for the reason.
        /// </summary>
        public int RunModel(int session, string runConfigName)
        {
            this._lastError = "Method is not implemented";
            return -1;
        }

        public int RunModel(int session, string runConfigName, string datasetName)
        {
            this._lastError = "Method is not implemented";
            return -1;
        }

        public int RunModel(int session, string runConfigName, string datasetName, string timeSeriesName)
        {
            this._lastError = "Method is not implemented";
            return -1;
        }

        public int SelectRunConfiguration(int session, string runname)
        {
            this._lastError = "Method is not implemented";
            return -1;
        }

        public int AddNewRunConfiguration(int session, string runname)
        {
            this._lastError = "Method is not implemented";
            return -1;
        }

        public int ModifyRunConfiguration(int session, string oldrunname, string newrunname)
        {
            this._lastError = "Method is not implemented";
            return -1;
        }

        public int SetCalendar(int session, DateTime startdate, DateTime enddate, string unitoftime, double timestep)
        {
            this._lastError = "Method is not implemented";
            return -1;
        }

        public int SetRelativeTime(int session, double starttime, double endtime, string unitoftime, double timestep)
        {
            this._lastError = "Method is not implemented";
            return -1;
        }

        public int SetVariableValue(int session, string entitytypename, string entityname, string variablename, double value)
        {
            this._lastError = "Method is not implemented";
            return -1;
        }
        #endregion

        /// <summary>
        /// Returns a new array holding one entity's values for one variable, or null with
        /// _lastError set; a null from GetResult returns null without writing a message.
        /// </summary>
        public double[] GetResultsOneVariable(int sessionid, string resultname, string entitytypename, string entityname, string variablename)
        {
            try
            {
                // validate the session
                ScenarioResult thisResult = this.GetResult(sessionid, resultname);
                if (thisResult == null)
                    return null;

                // get the entity type
                PM_EntityTypeData entityTypeData = thisResult.ModelData.GetEntityTypeData(entitytypename);
                if (entityTypeData == null)
                {
                    this._lastError = "Could not get data for type '" + entitytypename + "' for session " + sessionid.ToString();
                    return null;
                }

                // get the entity
                PM_EntityData entityData = entityTypeData.GetEntityData(entityname);
                if (entityData == null)
                {
                    this._lastError = "Could not get data for entity ID '" + entityname + "' for session " + sessionid.ToString();
                    return null;
                }

                // get the variable
                int? variableIndex = entityTypeData.GetVariableIndex(variablename);
                // The index picks this variable's slice through ResultOffsets, so without it there
                // is nothing to copy.
                if (!variableIndex.HasValue)
                {
                    this._lastError = "Could not get variable index for '" + entitytypename + "', var " + variablename + " for session " + sessionid.ToString();
                    return null;
                }

                // extract the data
                int start = entityData.ResultOffsets[variableIndex.Value];
                // ResultOffsets[i] is where variable i begins in ResultValues, and the slice ends
                // where the next variable begins, or at the end of ResultValues for the last one.
                // With offsets [0, 10, 25] over 40 values, variable 1 spans 10 to 25 (15 values)
                // and variable 2 spans 25 to 40 (15 values).
                int end = (entityData.ResultOffsets.Length > variableIndex.Value + 1) ? entityData.ResultOffsets[variableIndex.Value + 1] : entityData.ResultValues.Length;
                int length = end - start;
                double[] rVal = new double[length];
                // Copying into a fresh array leaves the stored ResultValues untouched by whatever
                // the caller does with the returned array.
                Array.Copy(entityData.ResultValues, start, rVal, 0, length);

                // return the data
                return rVal;
            }
            catch(Exception)
            {
                // Any exception, such as an index outside ResultOffsets, ends here and reaches the
                // caller only through _lastError.
                this._lastError = "Exception during GetResultsOneVariable";
                return null;
            }
        }

        /// <summary>
        /// Looks the type up directly in the EntityTypes dictionary rather than through
        /// GetEntityTypeData; TryGetValue turns a missing type name into a null return with a
        /// message instead of a thrown exception.
        /// </summary>
        public string[] GetEntityNamesForEntityType(int sessionid, string resultname, string entitytypename)
        {
            try
            {
                ScenarioResult thisResult = this.GetResult(sessionid, resultname);
                if (thisResult == null)
                    return null;

                if (!thisResult.ModelData.EntityTypes.TryGetValue(entitytypename, out var typeData))
                {
                    this._lastError = "Could not get entity type: " + entitytypename + " for session " + sessionid.ToString();
                    return null;
                }

                return typeData.EntityNames;
            }
            catch (Exception)
            {
                this._lastError = "Exception during GetEntityNamesForEntityType";
                return null;
            }
        }

        /// <summary>
        /// Returns one array per entity of the type, in the order of entityTypeData.Entities, each
        /// holding that entity's values for the variable.
        /// </summary>
        public double[][] GetResultsForVariableAllEntities(int sessionid, string resultname, string entitytypename, string variablename)
        {
            try
            {
                // validate the session
                ScenarioResult thisResult = this.GetResult(sessionid, resultname);
                if (thisResult == null)
                    return null;

                // get the entity type
                PM_EntityTypeData entityTypeData = thisResult.ModelData.GetEntityTypeData(entitytypename);
                if (entityTypeData == null)
                {
                    this._lastError = "Could not get data for type '" + entitytypename + "' for session " + sessionid.ToString();
                    return null;
                }

                // get the variable
                int? variableIndex = entityTypeData.GetVariableIndex(variablename);
                if (!variableIndex.HasValue)
                {
                    this._lastError = "Could not get variable index for '" + entitytypename + "', var " + variablename + " for session " + sessionid.ToString();
                    return null;
                }

                // extract the data
                double[][] rVal = new double[entityTypeData.Entities.Length][];
                for (int entityId = 0; entityId < entityTypeData.Entities.Length; entityId++)
                {
                    PM_EntityData entityData = entityTypeData.Entities[entityId];
                    // The length comes from the entity's active span, inclusive at both ends,
                    // rather than from the next offset: ActiveStart 3 and ActiveEnd 7 give 5
                    // values, copied from the variable's offset.
                    int length = (entityData.ActiveEnd - entityData.ActiveStart) + 1;
                    rVal[entityId] = new double[length];
                    // If that span runs past the end of ResultValues, Array.Copy throws and the
                    // whole call returns null with _lastError set, never a partial array.
                    Array.Copy(entityData.ResultValues, entityData.ResultOffsets[variableIndex.Value], rVal[entityId], 0, length);
                }

                // return the data
                return rVal;
            }
            catch (Exception)
            {
                this._lastError = "Exception during GetResultsForVariableAllEntities";
                return null;
            }
        }

        /// <summary>
        /// Same dictionary lookup as GetEntityNamesForEntityType, but returns the type's
        /// VariableNames and records a message when an exception is caught.
        /// </summary>
        public string[] GetVariableNamesForEntityType(int sessionid, string resultname, string entitytypename)
        {
            try
            {
                // validate the session
                ScenarioResult thisResult = this.GetResult(sessionid, resultname);
                if (thisResult == null)
                    return null;

                // get the entity type
                if (!thisResult.ModelData.EntityTypes.TryGetValue(entitytypename, out var typeData))
                {
                    this._lastError = "Could not get entity type: " + entitytypename + " for session " + sessionid.ToString();
                    return null;
                }

                return typeData.VariableNames;
            }
            catch (Exception)
            {
                this._lastError = "Exception during GetVariableNamesForEntityType";
                return null;
            }
        }

        public string[] GetEntityTypeNames(int sessionid, string resultname)
        {
            try
            {
                // The null-conditional chain returns null, without writing to _lastError, when
                // either GetResult or ModelData yields null.
                return this.GetResult(sessionid, resultname)?.ModelData?.EntityTypeNames;
            }
            catch (Exception)
            {
                this._lastError = "Exception during GetEntityTypeNames";
                return null;
            }
        }

        /// <summary>
        /// Returns the sorted names of the result files in the model's directory, or null for an
        /// unknown session or one with no model loaded.
        /// </summary>
        public string[] GetResultNames(int sessionid)
        {
            ModelSession thisSession = this.GetSession(sessionid);
            if (thisSession?.ModelDir == null)
                return null;
            return Directory.GetFiles(thisSession.ModelDir, "*" + ResultExtension).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Returns -1 without a message when GetResult yields null and 0 after writing the file; a
        /// failure while writing sets _lastError and then rethrows, so the caller sees the
        /// exception rather than a return code.
        /// </summary>
        public int SaveResultAs(int sessionid, string resultname, string filepath)
        {
            try
            {
                ScenarioResult thisResult = this.GetResult(sessionid, resultname);
                if (thisResult == null)
                    return -1;

                ScenarioResultSerializer.SaveToFileBinary(thisResult, filepath, true);
            }
            catch (Exception)
            {
                this._lastError = "Exception while saving result to disk";

                throw;
            }

            // success
            return 0;
        }

        /// <summary>
        /// Returns 0 after the report is written and -1 for a missing result or an unsupported
        /// format; exceptions from the reporter set _lastError and are rethrown, as in
        /// SaveResultAs.
        /// </summary>
        public int ExportResultAs(int sessionid, string resultname, string filepath, string outputformat)
        {
            try
            {
                ScenarioResult thisResult = this.GetResult(sessionid, resultname);
                if (thisResult == null)
                    return -1;

                string[] supportedFileTypes = new string[] { "csv", "xlsx" };
                // Contains uses default string equality, so only the exact lowercase "csv" and
                // "xlsx" pass; "CSV" or "Xlsx" is rejected with -1.
                if (!supportedFileTypes.Contains(outputformat))
                {
                    // Format not supported via this API
                    this._lastError = "Exported format not supported";
                    return -1;
                }
                TabularFileReporter.CreateReport(thisResult, filepath, null, null, outputformat, default(ReportingStyle), true);
            }
            catch (Exception)
            {
                this._lastError = "Exception while exporting result to disk";

                throw;
            }

            // success
            return 0;
        }
        #endregion

        /// <summary>
        /// Every result call resolves its ScenarioResult here, starting from the session with this
        /// id, and each caller treats a null return as no result and stops.
        /// </summary>
        private ScenarioResult GetResult(int sessionid, string resultname)
        {
            ModelSession thisSession = this.GetSession(sessionid);
            if (thisSession?.ModelDir == null)
                return null;
            string path = Path.Combine(thisSession.ModelDir, resultname + ResultExtension);
            if (!File.Exists(path))
                return null;
            return ScenarioResultSerializer.LoadFromFileBinary(path);
        }
    }
}
