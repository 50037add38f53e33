using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using Brivivio.foundation;
using System.Collections;

namespace Brivivio.DAL
{
    /// <summary>
    /// Abstracción de Conexiones a Bases de Datos. Pueden crearse de distintos dbmss
    /// </summary>
    public abstract class TbaxDBConnection
    {
        public int maxSelectableRows = 0;
        protected Hashtable cxData = new Hashtable();
        public string name;
        public string dbms;
        protected internal string connString;
        protected string originalConnStr;
        protected IAppLogger appLogger = null;
        protected IbaxSession theSession = null;

        /// <summary>
        /// Keyed by lowercase script file name. Entries are never removed here, so a changed script
        /// file is read again only by a new instance.
        /// </summary>
        protected Dictionary<string, string> scriptsCache = new Dictionary<string, string>(20);

        /// <summary>
        /// These are the keys into cxData used by the getters below. Subclasses whose DBMS names
        /// these settings differently change them.
        /// </summary>
        protected string idServerParam = "Data Source";
        protected string idDBNameParam = "Initial Catalog";
        protected string idUIDParam = "User ID";
        protected string idPWDParam = "Password";

        protected Dictionary<string, List<DbCommand>> dbCmdCache = new Dictionary<string, List<DbCommand>>();

        protected Array intTypes = new Type[] {typeof (byte),
                                               typeof (short),
                                               typeof (int),
                                               typeof (long),
                                               typeof (sbyte),
                                               typeof (ushort),
                                               typeof (uint),
                                               typeof (ulong)};
        protected Array floatTypes = new Type[] {typeof (decimal),
                                                 typeof (double),
                                                 typeof (float)};


        private readonly System.Text.RegularExpressions.Regex paramRegex = new System.Text.RegularExpressions.Regex(@"@[\w]*", System.Text.RegularExpressions.RegexOptions.Compiled);
        protected string setDATEFORMATSentence = null;

        protected DbCommand execSetDateFormat = null;

        public DBMSSpecs dbmsSpecs;


        /// <summary>
        /// getSetDATEFORMATSentence and createSpecificSQLCommand are called from this base
        /// constructor. Their overrides therefore run before the subclass constructor body and must
        /// not depend on fields it sets. cxData is filled first so those overrides can read it.
        /// </summary>
        protected TbaxDBConnection(string aConnStr)
        {
            originalConnStr = aConnStr;
            connString = aConnStr;
            cxData = sydanoCM.getHashtableFromString(aConnStr, ';', true);
            setDATEFORMATSentence = getSetDATEFORMATSentence();
            // The override must return a non-null string. An empty one means no statement runs
            // before each command.
            execSetDateFormat = setDATEFORMATSentence.Length > 0 ? this.createSQLCommand(CommandType.Text, setDATEFORMATSentence) : null;
            dbmsSpecs.aliasSpecFlds = " AS ";
            dbmsSpecs.aliasSpecTbls = " AS ";
            dbmsSpecs.reservedWordAfterATableInSELECT = string.Empty;
            dbmsSpecs.delimForStrings = "'";
        }

        /// <summary>
        /// Crea un clon de la conexión. Al clon no se le pone AppLogger
        /// </summary>
        /// <returns></returns>
        public TbaxDBConnection clone()
        {
            // Activator needs each subclass to have a public constructor that takes only the
            // connection string. The clone is built from connString, so a work database set
            // earlier carries over. appLogger and theSession are not copied.
            TbaxDBConnection clone = Activator.CreateInstance(this.GetType(), new object[] { this.connString }) as TbaxDBConnection;
            clone.name = this.name + " (clone)";
            return clone;
        }

        public virtual void setAppLogger(IAppLogger aAppLogger)
        {
            this.appLogger = aAppLogger;
        }

        /// <summary>
        /// Cambia el catálogo actual de trabajo en el Server. En macosoft es el DBName
        /// </summary>
        public virtual void setWorkDatabaseName(string aDBName)
        {
            aDBName = aDBName.Trim();
            this.setDBNameInCollection(aDBName);
            // The string is rebuilt from cxData, so its form follows the helper rather than the
            // text first given. originalConnStr is left unchanged.
            this.connString = sydanoCM.getStringFromCollection(cxData, ";");
        }

        protected virtual void setDBNameInCollection(string aDBName)
        {
            this.cxData[idDBNameParam] = aDBName;
        }

        public string getServerName()
        {
            return sydanoString.toString(this.cxData[idServerParam]);
        }

        public string getDBName()
        {
            return sydanoString.toString(this.cxData[idDBNameParam]);
        }

        public string getUID()
        {
            return sydanoString.toString(this.cxData[idUIDParam]);
        }

        public string getPWD()
        {
            return sydanoString.toString(this.cxData[idPWDParam]);
        }

        protected abstract DbConnection getNativeDBConn();

        public abstract DbConnection getDBConn();

        protected abstract DbCommand createSpecificSQLCommand(CommandType aCmdType, string aSQL);

        protected abstract string getSetDATEFORMATSentence();

        public abstract int getTotalRowsOfTable(string aTableName);

        public abstract void copyDataFromTableToTable(string aSourceFields, string aSourceTable, string aSourcePKColFieldName, string aSourceWHERECondition, string aTargetFields, string aTargetTable, string aTargetPKColFieldName);

        /// <summary>
        /// copyDataFromTableToTable for the DBMSs with ROW_NUMBER() but no T-SQL variables: the target
        /// key goes on after the target's current count of rows, as in SQL Server's.
        /// </summary>
        protected void copyDataNumberingAfterTargetCount(string aSourceFields, string aSourceTable, string aSourcePKColFieldName, string aSourceWHERECondition, string aTargetFields, string aTargetTable, string aTargetPKColFieldName) {
            // New keys continue from the target's row count. With 10 rows in the target and 3
            // selected, the source rows get keys 11, 12 and 13, in order of aSourcePKColFieldName.
            // The keys stay unique only while existing keys lie between 1 and the count.
            // aSourceWHERECondition is appended after FROM as it comes, so it must carry its own
            // WHERE keyword or be empty.
            int maxId = getTotalRowsOfTable(aTargetTable);
            execSQL(@"
 INSERT INTO " + aTargetTable + " (" + aTargetPKColFieldName + ", " + aTargetFields + @")
 SELECT
      " + maxId + @" + ROW_NUMBER() OVER (ORDER BY " + aSourcePKColFieldName + @")
     ," + aSourceFields + @"
 FROM " + aSourceTable + @"
" + aSourceWHERECondition);
        }

        /// <summary>
        /// Crea el comando con createSpecificSQLCommand()
        /// </summary>
        /// <param name="aCmdType"></param>
        /// <param name="aSQL"></param>
        /// <returns></returns>
        protected DbCommand createSQLCommand(CommandType aCmdType, string aSQL, string aParamsList = null)
        {
            return this.createSpecificSQLCommand(aCmdType, aSQL);
        }

        protected DbCommand getDbCmdFromCache(string aSQL)
        {
            return null;
        }

        protected void cacheDbCmd(DbCommand aCmd)
        {
        }

        protected abstract DbDataAdapter createAdapter(DbCommand aCmd);

        public DataSet loadDataSet(string aSQL, params object[] aParams)
        {
            return this.loadDataSet(aSQL, null, aParams);
        }

        public void loadDataSet(DataSet aDataSet, string aSQL, params object[] aParams)
        {
            this.loadDataSet(aDataSet, aSQL, null, aParams);
        }

        public DataSet loadDataSet(string aSQL, IAppLogger aAppLogger, params object[] aParams)
        {
            DataSet ds = new DataSet();
            this.loadDataSet(ds, aSQL, aAppLogger, aParams);
            return ds;
        }


        /// <summary>
        /// Fill runs inside execRoutine so that connection handling, the date format and retries
        /// apply. Its row count is discarded.
        /// </summary>
        public void loadDataSet(DataSet aDataSet, string aSQL, IAppLogger aAppLogger, params object[] aParams)
        {
            TbaxDBCommandSpec cmd = this.createDbCmdWithParams(aSQL, aParams);
            DbDataAdapter adap = createAdapter(cmd.cmd);
            this.execRoutine(cmd.cmd, () =>
            {
                return adap.Fill(aDataSet);
            }, aSQL, -1);
        }

        /// <summary>
        /// originalConnStr keeps the value the constructor set.
        /// </summary>
        public virtual void setConnectionString(string aDBString)
        {
            this.connString = aDBString;
            this.cxData = sydanoCM.getHashtableFromString(this.connString, ';', true);
        }

        /// <summary>
        /// Runs aMethod through doTheExec, trying up to three times. It retries only when the
        /// message asks to rerun the transaction, in Spanish or English, and waits 500 ms between
        /// attempts. Any other error, or a third failure, is logged through the session when there
        /// is one and then rethrown.
        /// </summary>
        protected object execRoutine(DbCommand aCmd, Func<Object> aMethod, string aSQL, int aTimeoutInSeconds)
        {
            if (aTimeoutInSeconds == -1)
            {
                aTimeoutInSeconds = 360;
            }
            object res = null;
            int rerunCount = 0;
            while (rerunCount < 3)
            {
                try
                {
                    res = doTheExec(aCmd, aMethod, aSQL, aTimeoutInSeconds);
                }
                catch (Exception e)
                {
                    // The text searched here is the wrapper message built by getExceptionMsg, so
                    // it matches only while that message still carries the provider's own text.
                    if ((e.Message.IndexOf("Ejecute de nuevo la transacción") > -1 || e.Message.IndexOf("Rerun the transaction") > -1) && rerunCount < 2)
                    {
                        rerunCount++;
                        System.Threading.Thread.Sleep(500);
                    }
                    else
                    {
                        theSession?.logError(e, string.Empty);
                        throw;
                    }
                    continue;
                }
                break;
            }
            return res;
        }

        /// <summary>
        /// These methods delegate to theSession, which must be set with setSession first.
        /// </summary>
        public void oneCxBeginTran()
        {
            theSession.oneCxBeginTran();
        }

        public void oneCxCommit()
        {
            theSession.oneTransactionCommit();
        }

        public void oneCxRollback()
        {
            theSession.oneTransactionRollback();
        }

        public void oneCxOpen()
        {
            // The session's shared connection comes from getNativeDBConn, not from getDBConn.
            theSession.oneCxOpen(getDBConn4OneConnection);
        }

        private DbConnection getDBConn4OneConnection()
        {
            return getNativeDBConn();
        }

        public void oneCxClose()
        {
            theSession.oneCxClose();
        }

        public void setSession(IbaxSession aSession)
        {
            this.theSession = aSession;
        }

        /// <summary>
        /// Order matters. The connection is attached and opened, or joined to the session's
        /// transaction, before the date-format statement. That statement runs on the same
        /// connection and transaction, ahead of the command itself. Connections other than the
        /// session's shared one are closed in finally, whatever the outcome.
        /// </summary>
        private object doTheExec(DbCommand aCmd, Func<Object> aMethod, string aSQL, int aTimeoutInSeconds)
        {
            aCmd.Connection = this.getDBConn();
            try
            {
                // The shared connection is recognised by reference. While a one-connection block
                // is open, getDBConn() has to return the very object the session holds; any other
                // object is opened and closed for this single command.
                if (aCmd.Connection != theSession?.getOneConnection())
                {
                    aCmd.Connection.Open();
                }
                else
                {
                    // ADO.NET providers such as SqlClient reject a command on a connection with a
                    // pending transaction unless the command carries that transaction.
                    aCmd.Transaction = theSession?.getOneTransaction();
                }
                if (this.execSetDateFormat != null)
                {
                    // execSetDateFormat is a single command object whose Connection and
                    // Transaction are reassigned on every call.
                    this.execSetDateFormat.Connection = aCmd.Connection;
                    this.execSetDateFormat.Transaction = aCmd.Transaction;
                    this.execSetDateFormat.ExecuteNonQuery();
                }
                // Set after the date-format statement, which keeps its own default timeout. In
                // ADO.NET a value of 0 means no limit.
                aCmd.CommandTimeout = aTimeoutInSeconds;
                return aMethod.Invoke();
            }
            catch (Exception e)
            {
                // For these two messages, English and Spanish, nothing is raised and 0 is
                // returned. execSQL and execSP then report 0 rows, and get1Value returns 0.
                if (e.Message != "Handle is not initialized." && e.Message != "No se ha inicializado el identificador.")
                {
                    throw new Exception(this.getExceptionMsg(e, aSQL), e);
                }
                else
                {
                    return 0;
                }
            }
            finally
            {
                if (aCmd.Connection != theSession?.getOneConnection())
                {
                    aCmd.Connection.Close();
                }
                this.cacheDbCmd(aCmd);

            }
        }

        /// <summary>
        /// Overrides must keep aE.Message in the result, because execRoutine decides on retries by
        /// searching this text. The SQL is included but parameter values are not.
        /// </summary>
        protected virtual string getExceptionMsg(Exception aE, string aSQL)
        {
            return "Error on exec: \n" + aSQL + "\nMessage: " + aE.Message;
        }

        public virtual int execSQL(string aSQL, params object[] aParams)
        {
            return this.execSQLWithTimeout(aSQL, -1, aParams);
        }


        /// <summary>
        /// -1 selects the 360-second default.
        /// </summary>
        public virtual int execSQLWithTimeout(string aSQL, int aTimeoutInSeconds, params object[] aParams)
        {
            TbaxDBCommandSpec cmd = this.createDbCmdWithParams(aSQL, aParams);
            return (int)execRoutine(cmd.cmd, () =>
            {
                return cmd.cmd.ExecuteNonQuery();
            }, aSQL, aTimeoutInSeconds);
        }

        public virtual int execSQL(DbCommand aSQLCmd)
        {
            return (int)execRoutine(aSQLCmd, () =>
            {
                return aSQLCmd.ExecuteNonQuery();
            }, aSQLCmd.CommandText, -1);
        }

        /// <summary>
        /// Crea un comando de base de datos con los parámetros que trae en un array de objetos
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="aParams"></param>
        protected TbaxDBCommandSpec createDbCmdWithParams(string aSQL, params object[] aParams)
        {
            return createDbCmdWithParams(aSQL, CommandType.Text, aParams);
        }

        private TbaxDBCommandSpec createDbCmdWithParams4Script(string aSQL, string aParamsList, object[] aParamsVals)
        {
            DbCommand cmd = this.createSQLCommand(CommandType.Text, aSQL, aParamsList);
            bool hasOutParams = setParamsValues(aSQL, aParamsList, aParamsVals, cmd);
            return new TbaxDBCommandSpec(cmd, hasOutParams);
        }

        protected TbaxDBCommandSpec createDbCmdWithParams(string aSQL, CommandType aCmdType, params object[] aParams)
        {
            string cmdName;
            DbCommand cmd;
            if (aCmdType == CommandType.StoredProcedure)
            {
                // For stored procedures, only the text up to the first space becomes the command.
                // The rest is read just for @names and OUT markers, so "spFoo @id, @total OUT"
                // runs spFoo with id as input and total as output.
                cmdName = sydanoString.getUntil(aSQL, " ");
                cmd = createSQLCommand(aCmdType, cmdName);
            }
            else
            {
                cmd = createSQLCommand(aCmdType, aSQL);
            }
            bool hasOutParams = setParamsValues(aSQL, null, aParams, cmd);
            return new TbaxDBCommandSpec(cmd, hasOutParams);
        }

        private bool setParamsValues(string aSQL, string aParamsList, object[] aParams, DbCommand cmd)
        {
            bool hasOutParams = false;
            if (aParams.Length > 0)
            {
                if (cmd.Parameters.Count > 0)
                {
                    //Caso de que se haya añadido param por param con una instrucción
                    int i = 0;
                    foreach (object param in aParams)
                    {
                        if (cmd.Parameters[i].Direction == ParameterDirection.InputOutput
                            || cmd.Parameters[i].Direction == ParameterDirection.Output)
                        {
                            hasOutParams = true;
                        }
                        if (param is DateTime)
                        {
                            // In the positional branch only, a DateTime goes as a "yyyy-MM-dd
                            // HH:mm:ss" string, so fractional seconds are dropped.
                            cmd.Parameters[i].Value = ((DateTime)param).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            cmd.Parameters[i].Value = param;
                        }
                        i++;
                    }
                }
                else
                {
                    string sql;
                    if (aParamsList == null)
                    {
                        sql = aSQL;
                    }
                    else
                    {
                        sql = aParamsList;
                    }

                    // The uppercase copy serves only the OUT search, so "@x out" and "@x OUTPUT"
                    // count too. Exactly one space must separate the name from OUT.
                    string allSQLUp = sql.ToUpper();
                    int j = 0;
                    foreach (System.Text.RegularExpressions.Match matchItem in paramRegex.Matches(sql))
                    {
                        String cl = matchItem.Value.Replace("@", string.Empty);
                        // A name repeated in the text is bound only once, whichever form of it,
                        // prefixed or with @, is already in the collection.
                        if (!cmd.Parameters.Contains((dbmsSpecs.paramPrefix + cl)) && !cmd.Parameters.Contains(matchItem.Value)) //to avoid error if there are more then one appearence
                        {
                            if (allSQLUp.IndexOf(matchItem.Value.ToUpper() + " OUT") > -1)
                            {
                                hasOutParams = true;
                                this.addOutParam(cmd, cl, aParams[j++]);
                            }
                            else
                            {
                                // A null value throws in addParam. Pass DBNull.Value for SQL NULL;
                                // it goes as a string parameter.
                                this.addParam(cmd, cl, aParams[j++]);
                            }
                        }
                    }
                }
            }

            return hasOutParams;
        }

        public virtual object get1Value(string aSQL, params object[] aParams)
        {
            TbaxDBCommandSpec cmd = this.createDbCmdWithParams(aSQL, aParams);
            // ExecuteScalar gives the first column of the first row. It returns null when there
            // are no rows and DBNull.Value when that value is null.
            return execRoutine(cmd.cmd, cmd.cmd.ExecuteScalar, cmd.cmd.CommandText, -1);
        }

        /// <summary>
        /// Retorna un array de objetos con los datos del registro correspondiente a la sentencia SQL dada
        /// </summary>
        /// <param name="aSQL"></param>
        /// <param name="aParams"></param>
        /// <returns></returns>
        public object[] get1Record(string aSQL, params object[] aParams)
        {
            // SingleRow is only a hint. If more rows come back, each one overwrites res and the
            // last one wins. res stays null when no row comes back, and null columns hold
            // DBNull.Value.
            TbaxDBCommandSpec cmd = this.createDbCmdWithParams(aSQL, aParams);
            object[] res = null;
            execRoutine(cmd.cmd, () =>
            {
                DbDataReader rdr = cmd.cmd.ExecuteReader(CommandBehavior.SingleRow);
                try
                {
                    while (rdr.Read())
                    {
                        if (res == null)
                        {
                            res = new object[rdr.FieldCount];
                        }
                        int cnt = rdr.FieldCount;
                        for (int i = 0; i < cnt; i++)
                        {
                            res[i] = rdr[i];
                        }
                    }
                }
                finally
                {
                    rdr.Close();
                }
                return 1;
            }, cmd.cmd.CommandText, -1);
            return res;
        }

        /// <summary>
        /// Retorna un Diccionario con los datos del registro correspondiente a la sentencia SQL dada
        /// </summary>
        /// <param name="aSQL"></param>
        /// <param name="aParams"></param>
        /// <returns></returns>
        public Dictionary<string, object> get1RecordInDict(string aSQL, params object[] aParams)
        {
            // Columns with the same name share one key, and the later one wins. Returns null, not
            // an empty dictionary, when no row comes back.
            TbaxDBCommandSpec cmd = this.createDbCmdWithParams(aSQL, aParams);
            Dictionary<string, object> res = new Dictionary<string, object>();
            execRoutine(cmd.cmd, () =>
            {
                DbDataReader rdr = cmd.cmd.ExecuteReader(CommandBehavior.SingleRow);
                try
                {
                    while (rdr.Read())
                    {
                        int cnt = rdr.FieldCount;
                        for (int i = 0; i < cnt; i++)
                        {
                            string colName = rdr.GetName(i);
                            res[colName] = rdr[i];
                        }
                    }
                }
                finally
                {
                    rdr.Close();
                }
                return 1;
            }, cmd.cmd.CommandText, -1);
            if (res.Count > 0)
            {
                return res;
            }
            return null;
        }

        /// <summary>
        /// Retries any failure, not just reruns. It makes up to five calls of get1Value, sleeping
        /// 400 ms after each failure, and each call may itself run three times in execRoutine, so a
        /// query can execute up to 15 times. After the fifth failure the last exception is thrown.
        /// </summary>
        public virtual int execScalar(string aSQL, params object[] aParams)
        {
            int res = 0;
            int rerunCount = 0;
            Exception ultEx = null;
            do
            {
                try
                {
                    object o = get1Value(aSQL, aParams);
                    // Only int, Int64 and decimal are converted; null, DBNull and any other type
                    // give 0. A decimal rounds to the nearest even value, so 2.5 gives 2 and 3.5
                    // gives 4. An Int64 or decimal outside the int range throws OverflowException
                    // inside the try, so it is retried like any other failure and rethrown after
                    // the fifth attempt.
                    if (o is int || o is Int64 || o is decimal)
                    {
                        res = Convert.ToInt32(o);
                    }
                    else
                    {
                        res = 0;
                    }
                    rerunCount = 0; //Exit del do
                }
                catch (Exception e)
                {
                    ultEx = e;
                    rerunCount++;
                    System.Threading.Thread.Sleep(400);
                    continue;
                }
                break;
            } while (rerunCount < 5);

            if (rerunCount >= 5)
            {
                throw ultEx;
            }

            return res;
        }

        public virtual DbCommand prepareSPToExecute(string aSPName)
        {
            return this.createSQLCommand(CommandType.StoredProcedure, aSPName);
        }

        public virtual DbCommand prepareSQLToExecute(string aSQL)
        {
            return this.createSQLCommand(CommandType.Text, aSQL);
        }


        /// <summary>
        /// Ejecuta un comando SQL cuyo texto tiene varios sentencias SQLs inyectadas como parámetros que hay que utilizando un script
        /// especial. Retorna la salida del DataAdapter del ultimo comando.
        /// </summary>
        /// <param name="aSQL"></param>
        /// <param name="paramsList"></param>
        /// <param name="aParams"></param>
        /// <returns></returns>
        public DataSet execScriptSQL(string aSQL, string aParamsList, params object[] aParamsVals)
        {
            // The @names and OUT markers come from aParamsList, not the script body, so variables
            // declared inside the script are not taken as parameters. Every result set is filled
            // into ds as Table, Table1 and so on.
            TbaxDBCommandSpec cmd = this.createDbCmdWithParams4Script(aSQL, aParamsList, aParamsVals);
            DbDataAdapter adap = this.createAdapter(cmd.cmd);
            DataSet ds = new DataSet();
            execRoutine(cmd.cmd, () =>
            {
                return adap.Fill(ds);
            }, aSQL, -1);
            return ds;
        }

        /// <summary>
        /// The ".sql" check is case-sensitive. The first call reads the file under
        /// sydanoAppCfg.pathSQLScripts; later calls take the cached text.
        /// </summary>
        public DataSet execScript(string aScriptFileName, string aParamsList, params object[] aParamsVals)
        {
            if (!aScriptFileName.EndsWith(".sql"))
            {
                aScriptFileName += ".sql";
            }
            string sql;
            if (!scriptsCache.TryGetValue(aScriptFileName.ToLower(), out sql))
            {
                sql = sydanoString.read(sydanoAppCfg.pathSQLScripts + aScriptFileName);
                scriptsCache.Add(aScriptFileName.ToLower(), sql);
            }
            return execScriptSQL(sql, aParamsList, aParamsVals);
        }

        /// <summary>
        /// Ejecuta un procedimiento almacenado con los parámetros que trae en un array de objetos. Devuelve DataSet 
        /// con la información retornada por el SP
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="aParams"></param>
        public virtual DataSet execSP(string aSPName, string aParamsStr = null, params object[] aParamsVals)
        {
            // The name and list are joined with a space here and split again at the first space in
            // createDbCmdWithParams. So execSP("spFoo", "@a, @b OUT", 1, null) runs spFoo with a
            // as input and b as output.
            if (aParamsStr==null)
            {
                aParamsStr = string.Empty;
            }
            return execSPWithTimeout((aSPName + " " + aParamsStr).Trim(), -1, aParamsVals);
        }

        public virtual DataSet execSPWithTimeout(string aSPName, int aTimeoutInSeconds, params object[] aParams)
        {
            TbaxDBCommandSpec cmd = this.createDbCmdWithParams(aSPName, CommandType.StoredProcedure, aParams);
            DbDataAdapter adap = createAdapter(cmd.cmd);
            DataSet ds = new DataSet();
            execRoutine(cmd.cmd, () =>
            {
                return adap.Fill(ds);
            }, aSPName, aTimeoutInSeconds);
            // Output values are read only after Fill has consumed every result set, because
            // SqlClient, for one, sets them only once the results have been read.
            if (cmd.hasOutParams)
            {
                ds = doProcessOutParams(cmd, ds);
            }
            return ds;
        }

        /// <summary>
        /// Cuando un procesimiento almacenado tiene parámetros de output, hay que proporcionar el valor de esos parámetros a
        /// medida que se van ejecutando las instrucciones del SP, esto hace que en los DbDataAdapters el valor de los parámetros
        /// de output siempre sea null, Para poder obtenerlos inmediatamente nada más acabar de ejecutar el SP se recorren los
        /// parámetros y los parámetros de tipo InputOutput y los del tipo output se en una datatable adicional con la intención
        /// de que una vez se traiga el array de objetos no se sabrá cuál corresponde a cada parámetro pues viene todo en un array
        /// de objetos. Esto hace que se devuelva en el ds una tabla trucha llamada BAXOUTPARAMS
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="ds"></param>
        /// <returns></returns>
        protected virtual DataSet doProcessOutParams(TbaxDBCommandSpec cmd, DataSet ds)
        {
            // Builds a one-row table, BAXOUTPARAMS, with one column for each Output or InputOutput
            // parameter, named exactly as ParameterName. When no parameter has such a direction
            // the result is null, and execSPWithTimeout returns null instead of the filled
            // DataSet.
            List<object> newRow = new List<object>();
            bool aParamOut = false;
            DataTable dtParamsOut = new DataTable();
            dtParamsOut.TableName = "BAXOUTPARAMS";
            foreach (DbParameter item in cmd.cmd.Parameters)
            {
                if (item.Direction == ParameterDirection.InputOutput || item.Direction == ParameterDirection.Output)
                {
                    DataColumn col = new DataColumn(item.ParameterName);
                    col.DataType = getTypeFromDbType(item.DbType);
                    dtParamsOut.Columns.Add(col);
                    aParamOut = true;
                    newRow.Add(item.Value);
                }
            }
            dtParamsOut.Rows.Add(newRow.ToArray());
            if (aParamOut)
            {
                ds.Tables.Add(dtParamsOut);
            }
            else
            {
                ds = null;
            }
            return ds;
        }

        /// <summary>
        /// Every DbType member is listed, so the default branch fires only for an enum value with
        /// no member. Boolean gives an int column; Binary, Guid, SByte and DateTimeOffset give
        /// string columns.
        /// </summary>
        private static Type getTypeFromDbType(DbType aDbType)
        {
            switch (aDbType)
            {
                case DbType.AnsiString:
                    return typeof(string);
                case DbType.Binary:
                    return typeof(string);
                case DbType.Byte:
                    return typeof(byte);
                case DbType.Boolean:
                    return typeof(int);
                case DbType.Currency:
                    return typeof(decimal);
                case DbType.Date:
                    return typeof(DateTime);
                case DbType.DateTime:
                    return typeof(DateTime);
                case DbType.Decimal:
                    return typeof(decimal);
                case DbType.Double:
                    return typeof(double);
                case DbType.Guid:
                    return typeof(string);
                case DbType.Int16:
                    return typeof(short);
                case DbType.Int32:
                    return typeof(int);
                case DbType.Int64:
                    return typeof(long);
                case DbType.Object:
                    return typeof(object);
                case DbType.SByte:
                    return typeof(string);
                case DbType.Single:
                    return typeof(float);
                case DbType.String:
                    return typeof(string);
                case DbType.Time:
                    return typeof(DateTime);
                case DbType.UInt16:
                    return typeof(ushort);
                case DbType.UInt32:
                    return typeof(uint);
                case DbType.UInt64:
                    return typeof(ulong);
                case DbType.VarNumeric:
                    return typeof(decimal);
                case DbType.AnsiStringFixedLength:
                    return typeof(string);
                case DbType.StringFixedLength:
                    return typeof(string);
                case DbType.Xml:
                    return typeof(string);
                case DbType.DateTime2:
                    return typeof(DateTime);
                case DbType.DateTimeOffset:
                    return typeof(string);
                default:
                    throw new ArgumentOutOfRangeException("aDbType");
            }
        }

        public virtual int execSP(DbCommand aSQLCmd)
        {
            return this.execSP(aSQLCmd, -1);
        }

        public virtual int execSP(DbCommand aSQLCmd, int aTimeoutInSeconds)
        {
            return (int)execRoutine(aSQLCmd, () =>
            {
                return aSQLCmd.ExecuteNonQuery();
            }, aSQLCmd.CommandText, aTimeoutInSeconds);
        }

        /// <summary>
        /// Retorna el valor escapado de un tipo almacenado en una cadena para el tipo indicado....
        /// </summary>
        /// <param name="aType"></param>
        /// <param name="aVal"></param>
        /// <returns></returns>
        public string getValue4SQL(TiSmartType aType, string aVal)
        {
            // The trim runs first, so aVal must not be null.
            aVal = aVal.Trim();
            switch (aType)
            {
                case TiSmartType.Integer:
                case TiSmartType.Autoinc:
                case TiSmartType.Float:
                case TiSmartType.Currency:
                case TiSmartType.Boolean:
                case TiSmartType.Percentage:
                    // Quotes and semicolons are removed first. After that, only an optional sign,
                    // letters, digits and dots, with an optional exponent, are accepted: "1.5e3"
                    // passes and "1,5" throws. An empty value matches and comes back empty.
                    string numVal = aVal.Replace("'", "").Replace(";", string.Empty);
                    if (!System.Text.RegularExpressions.Regex.IsMatch(numVal, @"^[-+]?[0-9A-Za-z.]*([eE][-+]?[0-9]+)?$"))
                    {
                        throw new TbaxException("Invalid value for getValue4SQL {0}.", aType.ToString());
                    }
                    return numVal;
                case TiSmartType.DateTime:
                case TiSmartType.Date:
                case TiSmartType.Time:
                    DateTime dt = sydanoDate.stringToDate(aVal);
                    // Goes through the object overload, so the result is quoted and follows that
                    // overload's date format.
                    return getValue4SQL(dt);
                case TiSmartType.String:
                case TiSmartType.Relational:
                case TiSmartType.PointedBLOB:
                case TiSmartType.Text:
                case TiSmartType.GUID:
                    // quitamos ' y ; y ponemos entre comillas
                    aVal = sydanoString.getStringSafeForSQL(aVal, false);
                    return "'" + aVal + "'";
                case TiSmartType.Tag:
                    // Tag values go into the SQL exactly as given, only trimmed.
                    return aVal;
                default:
                    throw new TbaxException("Smart type not supported for getValue4SQL {0}.", aType.ToString());
            }
        }

        /// <summary>
        /// Retorna el valor escapado de un objeto para incluir en SQL
        /// </summary>
        /// <param name="aValue"></param>
        /// <param name="aUseQuotes"></param>
        /// <returns></returns>
        public string getValue4SQL(object aValue, bool aUseQuotes = true)
        {
            // The string "null", in any case, also becomes the SQL NULL keyword. DBNull.Value
            // prints as an empty string and maps to "string", so it becomes '' rather than NULL.
            // Types that getTypeAsStr does not know throw.
            if (aValue == null)
            {
                return "NULL";
            }
            string valStr = aValue.ToString();
            if (String.Compare(valStr, "NULL", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "NULL";
            }
            string aType = getTypeAsStr(aValue.GetType());
            string useQuotes = aUseQuotes ? "'" : string.Empty;
            switch (aType)
            {
                case "datetime":
                    DateTime dt = (DateTime)aValue;
                    string dbms = this.dbms;
                    if (dbms == "Oracle")
                    {
                        return String.Format("TO_DATE('{0:yyyy/MM/dd HH:mm:ss}', 'YYYY/MM/DD HH24:MI:SS')", dt);
                    }
                    else //SQLServer/MS_SQL_SERVER
                    {
                        // In a custom format string, "/" and ":" are replaced by the current
                        // culture's date and time separators, so this literal depends on the
                        // thread culture. The year-first order matches SET DATEFORMAT YMD from
                        // getScriptSetDateFormat. The Oracle branch ignores aUseQuotes.
                        return String.Format("{0}{1:yyyy/MM/dd HH:mm:ss}{2}", useQuotes, dt, useQuotes);
                    }
                case "string":
                    return useQuotes + sydanoString.getStringSafeForSQL(valStr) + useQuotes;
                default:
                    return sydanoString.getStringSafeForSQL(valStr);
            }
        }


        /// <summary>
        /// decimal and double both report "double", which getDBType4SQL maps to float. short and
        /// byte report "int", and DBNull reports "string". Any other type, such as Guid, char,
        /// byte[] or the unsigned types, throws.
        /// </summary>
        protected static string getTypeAsStr(Type aType)
        {
            if (aType == typeof(Int64) || aType == typeof(long))
            {
                return "bigint";
            }
            else if (aType == typeof(int) || aType == typeof(short) || aType == typeof(byte))
            {
                return "int";
            }
            else if (aType == typeof(decimal))
            {
                return "double";
            }
            else if (aType == typeof(float))
            {
                return "float";
            }
            else if (aType == typeof(double))
            {
                return "double";
            }
            else if (aType == typeof(string))
            {
                return "string";
            }
            else if (aType == typeof(DateTime))
            {
                return "datetime";
            }
            else if (aType == typeof(bool))
            {
                return "bool";
            }
            else if (aType == typeof(System.DBNull))
            {
                return "string";
            }
            else
            {
                throw new TbaxException("There is no DbType for type " + aType);
            }
        }

        /// <summary>
        /// aSize counts only for char, varchar, string and unknown names. ("string", 50) gives
        /// "varchar (50)" and ("text", any size) gives "varchar(MAX)". A null aType throws.
        /// </summary>
        public virtual string getDBType4SQL(string aType, int aSize)
        {
            aType = aType.ToLower();
            if (aType == "int")                                     //XML->SQL Server
            {
                return "int";
            }
            else if (aType == "char")
            {
                return "char (" + aSize + ")";
            }
            else if (aType == "varchar")
            {
                return "varchar (" + aSize + ")";
            }
            else if (aType == "string")
            {
                return "varchar (" + aSize + ")";
            }
            else if (aType == "datetime")                           //XML->SQL Server
            {
                return "datetime";
            }
            else if (aType == "float")                              //XML->SQL Server
            {
                return "float";
            }
            else if (aType == "double")
            {
                return "float";
            }
            else if (aType == "text")                               //XML->SQL Server
            {
                return "varchar(MAX)";
            }
            else if (aType == "bigint")                             //XML->SQL Server
            {
                return "bigint";
            }
            else if (aType == "money")                              //XML->SQL Server
            {
                return "money";
            }
            else if (aType == "date")                               //XML->SQL Server
            {
                return "datetime";
            }
            else if (aType == "time")                               //XML->SQL Server
            {
                return "datetime";
            }
            else                                                    //default->SQL Server
            {
                return "varchar (" + aSize + ")";
            }

        }
        protected DbParameter specificAddParam(DbCommand aCmd, string aName, Type aType, object aValue, ParameterDirection aParamDir)
        {
            int siz = 0;
            string typ = getTypeAsStr(aType);
            if (typ == "string")
            {
                // Strings get size -1 and every other type 0. What the size means is left to the
                // abstract overload.
                siz = -1;
            }
            return specificAddParam(aCmd, aName, typ, siz, aValue, aParamDir);
        }

        protected abstract DbParameter specificAddParam(DbCommand aCmd, string aName, string aType, int aSize, object aValue, ParameterDirection aDirection);

        public virtual void addParam(DbCommand aCmd, string aName, string aType, object aValue)
        {
            this.addParam(aCmd, aName, aType, 0, aValue);
        }

        public virtual void addParam(DbCommand aCmd, IAttributeMetaData aAttr)
        {
            this.addParam(aCmd, aAttr.fieldName, aAttr.getDBTypeAsStr(), aAttr.size, aAttr.getValue4Insert());
        }

        /// <summary>
        /// Añade un parámetro estandard a un DbCommand asignándolo al valor de aValue. Pueden ser de cualquier tipo
        /// </summary>
        /// <param name="aCmd"></param>
        /// <param name="aName"></param>
        /// <param name="aType"></param>
        /// <param name="aSize"></param>
        /// <param name="aValue"></param>
        public virtual void addParam(DbCommand aCmd, string aName, string aType, int aSize, object aValue)
        {
            this.specificAddParam(aCmd, aName, aType, aSize, aValue, ParameterDirection.Input);
        }

        /// <summary>
        /// The parameter type is taken from the value, so null is rejected. DBNull.Value passes as
        /// a string parameter.
        /// </summary>
        public virtual void addParam(DbCommand aCmd, string aName, object aValue)
        {
            if (aValue == null)
            {
                throw new TbaxException(sydanoDefaults.errSQLParamValueIsNull, aName);
            }
            this.specificAddParam(aCmd, aName, aValue.GetType(), aValue, ParameterDirection.Input);
        }

        public virtual void addOutParam(DbCommand aCmd, IAttributeMetaData aAttr)
        {
            this.addOutParam(aCmd, aAttr.fieldName, aAttr.getDBTypeAsStr(), aAttr.size);
        }

        public virtual void addOutParam(DbCommand aCmd, string aName, object aValue)
        {
            // A null value is typed as DBNull, which makes it a string parameter of size -1.
            this.specificAddParam(aCmd, aName, aValue == null ? typeof(System.DBNull) : aValue.GetType(), aValue, ParameterDirection.Output);
        }

        public virtual void addOutParam(DbCommand aCmd, string aName, string aType)
        {
            this.addOutParam(aCmd, aName, aType, 0);
        }

        public virtual void addOutParam(DbCommand aCmd, string aName, string aType, int aSize)
        {
            this.addOutParam(aCmd, aName, aType, aSize, null);
        }

        public virtual void addOutParam(DbCommand aCmd, string aName, string aType, object aValue)
        {
            this.addOutParam(aCmd, aName, aType, 0, aValue);
        }

        public virtual void addOutParam(DbCommand aCmd, string aName, string aType, int aSize, object aValue)
        {
            this.specificAddParam(aCmd, aName, aType, aSize, aValue, ParameterDirection.Output);
        }

        public virtual void addInOutParam(DbCommand aCmd, string aName, string aType, int aSize, object aValue)
        {
            this.specificAddParam(aCmd, aName, aType, aSize, aValue, ParameterDirection.InputOutput);
        }

        /// <summary>
        /// Get a parameter by its name
        /// </summary>
        /// <param name="aCmd"></param>
        /// <param name="aName"></param>
        /// <returns></returns>
        public virtual object getParamValue(DbCommand aCmd, string aName)
        {
            // Tries the prefixed name, then the bare name, then "@" plus the name, and the first
            // hit wins. Returns null when none matches.
            DbParameter param;
            int pos = aCmd.Parameters.IndexOf((dbmsSpecs.paramPrefix + aName));
            if (pos == -1)
            {
                pos = aCmd.Parameters.IndexOf(aName);
            }
            if (pos == -1)
            {
                pos = aCmd.Parameters.IndexOf("@" + aName);
            }
            if (pos > -1)
            {
                param = aCmd.Parameters[pos];
                return getParameterValueFromNative(param);
            }
            return null;
        }

        protected virtual object getParameterValueFromNative(DbParameter aParam)
        {
            // String values come back trimmed at both ends.
            if (aParam.Value is string)
            {
                return ((string)aParam.Value).Trim();
            }
            else
            {
                return aParam.Value;
            }
        }

        /// <summary>
        /// Retorna la instrucción SQL para crear una tabla en base a una definición de campos tipo aFields="id|int|0;nom|varchar|50"
        /// </summary>
        /// <param name="aTargetTable"></param>
        /// <param name="aFields"></param>
        /// <returns></returns>
        public string getCreateTableSQL(string aTargetTable, string aFields)
        {
            // Each entry takes the form name|type|size. "id|int|0;nom|varchar|50" gives the column
            // lines " id int" and ", nom varchar (50)". An entry with fewer than three parts
            // throws, including the empty entry a trailing ';' produces. 4000 is passed to toInt32
            // as the fallback size.
            System.Text.StringBuilder sbSql = new System.Text.StringBuilder(4096);
            sbSql.AppendLine("CREATE TABLE " + aTargetTable + "(");
            string[] flds;
            flds = aFields.Split(';');
            string coma = string.Empty;
            string[] fldp;
            foreach (string item in flds)
            {
                fldp = item.Split('|');
                sbSql.AppendFormat(coma + " {0} {1}\n", fldp[0], getDBType4SQL(fldp[1], sydanoConvert.toInt32(fldp[2], 4000)));
                coma = ",";
            }
            sbSql.AppendLine(")");

            return sbSql.ToString();
        }

        public virtual string getDROPTable(string aTable)
        {
            return "DROP TABLE " + aTable;
        }

        public string getNameAsSPVar(string aName)
        {
            return dbmsSpecs.paramPrefix + sydanoString.getStrAsValidVarName(aName);
        }

        public string getCodeForAutoincField(string aFieldName, string aTableName)
        {
            // With paramPrefix "@", ("Id", "T") gives "SELECT @Id = ISNULL( MAX(Id), 0)+1 FROM T
            // (NOLOCK) ", which yields 1 for an empty table. The variable must be declared first,
            // as getVarDeclaration does.
            return String.Format("SELECT " + dbmsSpecs.paramPrefix + "{0} = ISNULL( MAX({0}), 0)+1 FROM {1} (NOLOCK) ", aFieldName, aTableName);
        }

        public string getVarDeclaration(string aFieldName)
        {
            return String.Format("DECLARE " + dbmsSpecs.paramPrefix + "{0} int\n", aFieldName);
        }

        public string getScriptDeclareAndGetAutoInc(string aVarName, string aPKFieldName, string aTargetTable)
        {
            // The @ here is literal rather than paramPrefix, and getScriptInsertIntoTableFromTmp
            // reads the same @Max name, so both must get the same variable name. The lone ';' ends
            // the statement, as T-SQL requires before a WITH that follows it.
            return String.Format(@"--Desplazamiento para empezar a calcular el Id autoinc
DECLARE @Max{0} int
SELECT @Max{0} = ISNULL(MAX({1}),0) FROM {2} (NOLOCK)
;
", aVarName, aPKFieldName, aTargetTable);
        }

        /// <summary>
        /// Obtiene los registros de la tabla temporal cuyos campos de pivote para la lista no existen ya en la tabla origen del catálogo.
        /// Despúes ya se insertarán estos datos en una nueva tabla temporal con el id autoinc generado
        /// </summary>
        /// <param name="aTempTableName"></param>
        /// <param name="aFieldsOfTemp"></param>
        /// <param name="aSelectFields4Temp"></param>
        /// <param name="aUseDistinct"></param>
        /// <param name="aTempTableName4Load"></param>
        /// <param name="aTargetTable"></param>
        /// <param name="aField4Mapping"></param>
        /// <param name="aPivotField"></param>
        /// <returns></returns>
        public string getScriptGetTmpTableForLoadCatalogFromTmpTable(string aTempTableName, string aFieldsOfTemp, string aSelectFields4Temp, bool aUseDistinct, string aTempTableName4Load, string aTargetTable = null, string aField4Mapping = null, string aPivotField = null)
        {
            // Produces only the WITH ... AS (...) header, so the statement that uses it must
            // follow directly in the same batch. Without aTargetTable every load row is taken.
            // With it, aField4Mapping and aPivotField are required, and only rows whose pivot is
            // not null and has no catalog match are kept.
            string strdistinct = String.Empty;
            if (aUseDistinct)
            {
                strdistinct = "DISTINCT";
            }
            string joinCondition = String.Empty;
            if (aTargetTable != null)
            {
                joinCondition = String.Format(@"				LEFT JOIN {0} catTable
				ON (catTable.{1} = loadTable.{2})
	WHERE 
			catTable.{1} IS NULL
		AND loadTable.{2} IS NOT NULL
", aTargetTable, aField4Mapping, aPivotField);
            }
            string scriptQueryTempTable = String.Format(@"--Subtabla con el catálogo a partir de la tabla de carga, solo los que no existen ya
WITH {0} ({1})
AS
(
	SELECT {2}
		   {3}	FROM
			{4} loadTable 
 {5}
)
", aTempTableName, aFieldsOfTemp, strdistinct, aSelectFields4Temp, aTempTableName4Load, joinCondition);

            return scriptQueryTempTable;
        }

        public string getScriptInsertIntoTableFromTmp(string aTargetTable, string aTempTableName, string aPKInTargetTable, string aMappings2TargetTable, string aFieldInTempToGetRowNum, string aVarNameToAddAndGetAutoincPK, string aSELECTFieldsMappings)
        {
            // The comma is added so the mappings follow the key column. Empty mappings leave the
            // key column alone.
            if (aSELECTFieldsMappings.Length>0 && !aSELECTFieldsMappings.StartsWith(","))
            {
                aSELECTFieldsMappings = "," + aSELECTFieldsMappings;
            }
            // New keys are ROW_NUMBER plus @Max, so with @Max 120 and 3 rows the keys are 121, 122
            // and 123.
            return String.Format(@"--Insertamos los nuevos registros en la tabla destino calculando el Id a partir del máximo encontrado
INSERT INTO {0}
({1}
, {2})
SELECT 
		 ROW_NUMBER() OVER(ORDER BY {3}) + @Max{4}  {1} 
      {5}
FROM
	{6}
", aTargetTable, aPKInTargetTable, aMappings2TargetTable, aFieldInTempToGetRowNum, aVarNameToAddAndGetAutoincPK, aSELECTFieldsMappings, aTempTableName);
        }

        public string getScriptUpdateTmpTableFromCatalogLoaded(string aTempTableName, string aFKFieldName, string aPKInCatalogTable, string aCatalogTableName, string aMappingInCatalogFieldName, string aPivotFieldInTemp)
        {
            // Uses a LEFT JOIN, so load rows with no catalog match get the foreign key set to
            // NULL.
            return String.Format(@"--Actualizamos la tabla de carga para reemplazar la etiqueta por el Id
UPDATE  {0}
	SET {1} = catTable.{2}
FROM	{0} loadTable (NOLOCK)
			LEFT JOIN {3} catTable (NOLOCK)
			ON(catTable.{4} = loadTable.{5})
", aTempTableName, aFKFieldName, aPKInCatalogTable, aCatalogTableName, aMappingInCatalogFieldName, aPivotFieldInTemp);
        }


        public virtual string getBEGINTRAN()
        {
            return "BEGIN TRAN";
        }

        public virtual string getCOMMIT()
        {
            return "COMMIT";
        }

        /// <summary>
        /// GO is read by client tools, not by the server, so a script joined with it has to be
        /// split at each GO before each part is sent.
        /// </summary>
        public virtual string getScriptSeparator()
        {
            return "\nGO\n";
        }

        public virtual string getScriptSetDateFormat()
        {
            // YMD matches the year-first literals built by getValue4SQL.
            return "SET DATEFORMAT YMD";
        }

        /// <summary>
        /// A null aCustomSPParams gives just "EXEC name".
        /// </summary>
        public virtual string getEXECSP(string aSPName, string aCustomSPParams = null)
        {
            string exec = "EXEC " + aSPName;
            if (aCustomSPParams != null)
            {
                return exec + " " + aCustomSPParams;
            }
            return exec;
        }
        public virtual string getFuncGETDATE()
        {
            return "GETDATE()";
        }
        public string getConnectionString()
        {
            return connString;
        }

        public string dataSetToJSON(DataSet aDataSet, int aTblIdx = 0)
        {

            StringBuilder sbJSON = new StringBuilder();
            // Every value is written as a JSON string, with DBNull written as "". Returns null,
            // not "[]", when the table has no rows.
            DataTable dt = aDataSet.Tables[aTblIdx];
            if (dt.Rows.Count > 0)
            {
                string coma = string.Empty;
                sbJSON.Append(@"[");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string com = string.Empty;
                    sbJSON.Append(coma + @"{");
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        sbJSON.Append(com + "\"" + dt.Columns[j].ColumnName + "\" : \"" + cleanDataForJSON(dt.Rows[i][j].ToString()) + "\"\n");
                        com = ", ";
                    }
                    sbJSON.Append(@"}
");
                    coma = ",";
                }
                sbJSON.Append(@"]");
                return sbJSON.ToString();
            }
            return null;
        }
        private string cleanDataForJSON(string aStr)
        {
            // Backslashes are doubled first; done later, this step would also double the ones
            // added for quotes and control characters. With this order a"b becomes a\"b; otherwise
            // it would become a\\"b.
            aStr = aStr.Replace("\\", "\\\\");
            aStr = aStr.Replace("\"", "\\\"");
            aStr = aStr.Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
            return aStr;
        }

        public string dataSetColumnsToJSON(DataSet aDataSet, int aTblIdx = 0)
        {
            StringBuilder sbJSON = new StringBuilder();
            DataTable dt = aDataSet.Tables[aTblIdx];
            sbJSON.Append(@"[");
            string com = string.Empty;
            for (int j = 0; j < dt.Columns.Count; j++)
            {
                DataColumn col = dt.Columns[j];
                // Doubled braces are literal braces for string.Format. width is the only value
                // written without quotes.
                sbJSON.Append(com + string.Format(@"
{{ ""text"": ""{0}"", ""datafield"": ""{1}"", ""name"": ""{1}"", ""type"":""{2}"", ""align"": ""{3}"", ""cellsalign"":""{4}"", ""cellsformat"": ""{5}"", ""width"": {6}, ""resizable"": true }}
"
        , getJSONColLabel(col), col.ColumnName, getJSONDataType(col), "center", getJSONCellAlign(col), getJSONCellFormat(col), getJSONCellWidth(col)));
                com = ", ";
            }
            sbJSON.Append(@"]");
            return sbJSON.ToString();
        }

        /// <summary>
        /// The type must match exactly, and decimal counts as float.
        /// </summary>
        private string getJSONDataType(DataColumn aCol)
        {
            if (Array.IndexOf(intTypes, aCol.DataType) > -1)
            {
                return "int";
            }
            else if (Array.IndexOf(floatTypes, aCol.DataType) > -1)
            {
                return "float";
            }
            else if (isDataColDateTime(aCol))
            {
                return "date";
            }
            else
            {
                return "string";
            }
        }

        private string getJSONCellWidth(DataColumn aCol)
        {
            if (isDataColNumeric(aCol))
            {
                return "80";
            }
            else if (isDataColDateTime(aCol))
            {
                return "80";
            }
            else
            {
                return "150";
            }
        }

        private string getJSONCellFormat(DataColumn aCol)
        {
            if (isDataColNumeric(aCol))
            {
                return "d";
            }
            else if (isDataColDateTime(aCol))
            {
                return "dd/MM/yyyy";
            }
            else
            {
                return string.Empty;
            }
        }

        private string getJSONCellAlign(DataColumn aCol)
        {
            if (isDataColNumeric(aCol))
            {
                return "right";
            }
            else
            {
                return "left";
            }
        }

        private string getJSONColLabel(DataColumn aCol)
        {
            return sydanoString.separateCapitalizedWords(aCol.ColumnName);
        }

        public bool isDataColNumeric(DataColumn aCol)
        {
            if (aCol == null)
            {
                return false;
            }
            return Array.IndexOf(intTypes, aCol.DataType) > -1 || Array.IndexOf(floatTypes, aCol.DataType) > -1;
        }
        public bool isDataColDateTime(DataColumn aCol)
        {
            // Unlike isDataColNumeric, this throws for a null column.
            return aCol.DataType == typeof(DateTime);
        }

        public string dataSetToJSON4Chart(DataSet aDS, String aXFieldName, string aYFieldName)
        {
            // The field names become part of the format string, so a brace in either name makes
            // AppendFormat throw.
            string linea = "{{ \"" + aXFieldName + "\": \"{0}\"     , \"" + aYFieldName + "\": \"{1}\" }}\n"; 
            string coma = string.Empty;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(4096);
            sb.Append(@"[");
            foreach (System.Data.DataRow dr in aDS.Tables[0].Rows)
            {
                sb.AppendFormat(coma + linea, dr[aXFieldName], dr[aYFieldName]);
                coma = ",";
            }
            sb.Append(@"]");
            return sb.ToString();
        }

        public string dataSetToJSON5Chart(DataSet aDS, String aXFieldName, string aYFieldName, String aSerieName1, String aSerieName2, String aSerieName3, String aSerieNAme4)
        {
            string linea = "{{ \"" + aXFieldName + "\": \"{0}\"     , \"" + aYFieldName + "\": \"{1}\", \"" + aSerieName1 + "\": \"{2}\", \"" + aSerieName2 + "\": \"{3}\", \"" + aSerieName3 + "\": \"{4}\", \"" + aSerieNAme4 + "\": \"{5}\" }}\n";
            string coma = string.Empty;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(4096);
            sb.Append(@"[");
            foreach (System.Data.DataRow dr in aDS.Tables[0].Rows)
            {
                sb.AppendFormat(coma + linea, dr[aXFieldName], dr[aYFieldName], dr[aSerieName1], dr[aSerieName2], dr[aSerieName3], dr[aSerieNAme4]);
                coma = ",";
            }
            sb.Append(@"]");
            return sb.ToString();
        }

        #region CONSULTAS

        /// <summary>
        /// aDefaultVal goes in as it comes, so a text default must bring its own quotes, such as
        /// "''".
        /// </summary>
        public virtual string GetSentenceIsNull(string aFieldName, string aDefaultVal = "0")
        {
            return "ISNULL(" + aFieldName + ", " + aDefaultVal + ")";
        }

        #endregion

        #region SEGURIDAD
        public abstract string sec_GetsqlSELECT_zUserD();

        public abstract string sec_GetsqlUPDATE_zUserD();
        #endregion

        #region HISTORICOS
        /// <summary>
        /// Convierte una línea de la tabla log a una sentencia SQL de inserción en la base de datos físicas.
        /// </summary>
        /// <param name="aMsg"></param>
        /// <returns></returns>
        public string log_ConvertLogsStringIntoINSERT(string aMsg)
        {
            string[] msgParts = sydanoString.split(aMsg, sydanoDefaults.logMetadataMsgSeparator);
            string wInsertString = this.log_GetMsgAsSQLINSERT(msgParts[0], msgParts[1]);
            return wInsertString;
        }

        /// <summary>
        /// The metadata is split on '|' and needs at least seven fields. Field 6 holds key=value
        /// pairs separated by '¬', which become extra columns and values.
        /// </summary>
        private string log_GetMsgAsSQLINSERT(string aMetaData, string aMsg)
        {
            string[] wMetaDataParts = aMetaData.Split('|');
            string[] wContextProviders = wMetaDataParts[6].Split('¬');
            Dictionary<string, string> misCtxProviders = sydanoCM.getDictStrStrFromString(wMetaDataParts[6], '¬', false);
            string campos = string.Empty;
            string valores = string.Empty;
            foreach (string keyValPar in wContextProviders)
            {
                if (keyValPar.Length > 0)
                {
                    // Splits at the first '=' only, so a value may itself contain '='.
                    string[] wKeyVal = keyValPar.Split(new[] { '=' }, 2);
                    string colName = sydanoString.getStrAsValidVarName(wKeyVal[0]);
                    // A key is skipped when "," plus its column name already occurs in the list,
                    // ignoring case, so the first value is kept.
                    if (campos.IndexOf("," + colName, StringComparison.OrdinalIgnoreCase) == -1)
                    {
                        campos = campos + "\n" + "," + colName;
                        valores = valores + "\n" + ",'";
                        string val = wKeyVal.Length > 1 ? wKeyVal[1] : string.Empty;
                        // Values longer than 3000 characters are cut to their first 2998 before
                        // escaping.
                        if (val.Length > 3000)
                        {
                            val = val.Substring(0, 2998);
                        }
                        val = sydanoString.getStringSafeForSQL(val);
                        valores = valores + val + "'";
                    }
                }
            }

            if (this.isOracle())
            {
                // UID is reserved in Oracle, so that column goes by UsID there.
                campos = campos.Replace("UID", "UsID");
            }

            aMsg = aMsg.Trim();
            // Messages longer than 46500 characters are compressed instead of escaped.
            if (aMsg.Length > 46500)
            {
                aMsg = sydanoString.compressString(aMsg);
            }
            else
            {
                aMsg = sydanoString.getStringSafeForSQL(aMsg);
            }
            aMsg = aMsg.Replace("\n", "<br/>");
            string wLogID = sydanoString.getStringSafeForSQL(wMetaDataParts[0]);
            string wLogSN = sydanoString.getStringSafeForSQL(wMetaDataParts[1]);
            string wLogPC = sydanoString.getStringSafeForSQL(wMetaDataParts[2]);
            if (isOracle())
            {
                wLogPC = sydanoDate.toString4OracleSQL(wLogPC);
            }
            string wDiag = aMsg;
            string wStat = sydanoString.getStringSafeForSQL(wMetaDataParts[3]);
            string wLice = sydanoString.getStringSafeForSQL(wMetaDataParts[4]);
            string wVLic = sydanoString.getStringSafeForSQL(wMetaDataParts[5]);
            // Template placeholders are {0} columns, {1} wLogSN, {2} wLogID, {3} wLogPC, {4}
            // wStat, {5} wLice, {6} wVLic and {7} values. Columns and values each begin with a
            // comma, so the template needs fixed columns before them.
            string mQuery = string.Format(log_GetSQLInsert(),
                campos, wLogSN, wLogID, wLogPC, wStat, wLice, wVLic, valores);

            // wDiag is aMsg, so this update is skipped only when the trimmed message is empty.
            if (wDiag.Length > 0)
            {
                mQuery = mQuery + string.Format(log_GetSQLUpdateMsgs(), wDiag, wLogSN);
            }

            mQuery = mQuery + string.Format(log_GetSQLUpdateMsgsFull(), aMsg, wLogSN);

            return mQuery;
        }

        /// <summary>
        /// An exact, case-sensitive match on "Oracle", the same test getValue4SQL makes.
        /// </summary>
        public bool isOracle()
        {
            return dbms == "Oracle";
        }

        public abstract string log_GetetSQL2CreateTable();

        protected abstract string log_GetSQLUpdateMsgsFull();

        //parAlert {0} debe ser un mensaje sacado de idParamsCodigo.Diagnostico, es decir, no mandar toda la login ni instrucciones SQL
        protected abstract string log_GetSQLUpdateMsgs();

        protected abstract string log_GetSQLInsert();

        /// <summary>
        /// Retorna el último comando SQL ejecutado, es válido solo para dbms Oracle
        /// </summary>
        /// <returns></returns>
        public abstract string log_GetSQLPrevCommands();

        #endregion

        #region INTERNOS

        /// <summary>
        /// Pairs a command with whether OUT markers or output-direction parameters were found. Only
        /// execSPWithTimeout reads the flag.
        /// </summary>
        protected sealed class TbaxDBCommandSpec
        {
            internal DbCommand cmd;
            internal bool hasOutParams;
            internal TbaxDBCommandSpec(DbCommand aCmd, bool aHasOutParams)
            {
                cmd = aCmd;
                hasOutParams = aHasOutParams;
            }
        }
        #endregion
    }
}
