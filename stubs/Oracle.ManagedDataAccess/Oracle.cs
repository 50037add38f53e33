// Stand-in for Oracle.ManagedDataAccess (Oracle's ADO.NET provider: not served for net48, and no
// Oracle server exists here). Written from its callers in 004_Brivivio (TbaxDBConnOracle): the
// classes and members they name. Commands and parameters are built as usual; opening a
// connection fails saying no Oracle provider is available, so nothing is ever run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        BFile = 101, Blob = 102, Byte = 103, Char = 104, Clob = 105, Date = 106, Decimal = 107,
        Double = 108, Long = 109, LongRaw = 110, Int16 = 111, Int32 = 112, Int64 = 113,
        IntervalDS = 114, IntervalYM = 115, NClob = 116, NChar = 117, NVarchar2 = 119, Raw = 120,
        RefCursor = 121, Single = 122, TimeStamp = 123, TimeStampLTZ = 124, TimeStampTZ = 125,
        Varchar2 = 126, XmlType = 127, BinaryDouble = 132, BinaryFloat = 133, Boolean = 134
    }

    public sealed class OracleConnection : DbConnection
    {
        string connectionString;
        public OracleConnection() { }
        public OracleConnection(string aConnectionString) { connectionString = aConnectionString; }

        public override string ConnectionString { get { return connectionString; } set { connectionString = value; } }
        public override string Database { get { return string.Empty; } }
        public override string DataSource { get { return string.Empty; } }
        public override string ServerVersion { get { return string.Empty; } }
        /// <summary>
        /// State is always Closed here because Open throws; a real connection reports Open after a
        /// successful Open.
        /// </summary>
        public override ConnectionState State { get { return ConnectionState.Closed; } }
        public override void ChangeDatabase(string aDatabaseName) { throw noProvider(); }
        public override void Close() { }
        public override void Open() { throw noProvider(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel aIsolationLevel) { throw noProvider(); }
        protected override DbCommand CreateDbCommand() { return new OracleCommand { Connection = this }; }

        internal static Exception noProvider()
        {
            return new InvalidOperationException("No Oracle provider is available: Oracle.ManagedDataAccess is a stand-in here.");
        }
    }

    public sealed class OracleCommand : DbCommand
    {
        readonly OracleParameterCollection parameters = new OracleParameterCollection();
        public OracleCommand() { }
        public OracleCommand(string aCommandText) { CommandText = aCommandText; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new OracleParameterCollection Parameters { get { return parameters; } }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel() { }
        public override int ExecuteNonQuery() { throw OracleConnection.noProvider(); }
        public override object ExecuteScalar() { throw OracleConnection.noProvider(); }
        public override void Prepare() { throw OracleConnection.noProvider(); }
        protected override DbParameter CreateDbParameter() { return new OracleParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior aBehavior) { throw OracleConnection.noProvider(); }
    }

    /// <summary>
    /// Fill runs through the select command's reader, which throws in this stub, so no table is
    /// ever filled, unlike the real adapter.
    /// </summary>
    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter() { }
        public OracleDataAdapter(OracleCommand aSelectCommand) { SelectCommand = aSelectCommand; }
    }

    public sealed class OracleParameter : DbParameter
    {
        OracleDbType oracleDbType = OracleDbType.Varchar2;

        public OracleParameter() { }
        public OracleParameter(string aName, OracleDbType aType, int aSize)
        {
            ParameterName = aName;
            OracleDbType = aType;
            Size = aSize;
        }

        public OracleDbType OracleDbType { get { return oracleDbType; } set { oracleDbType = value; } }
        public override DbType DbType
        {
            get
            {
                switch (oracleDbType)
                {
                    case OracleDbType.Int16: return DbType.Int16;
                    case OracleDbType.Int32: return DbType.Int32;
                    case OracleDbType.Int64: return DbType.Int64;
                    case OracleDbType.Byte: return DbType.Byte;
                    case OracleDbType.Double: return DbType.Double;
                    case OracleDbType.Single: return DbType.Single;
                    case OracleDbType.Decimal: return DbType.Decimal;
                    case OracleDbType.Date: case OracleDbType.TimeStamp: return DbType.DateTime;
                    case OracleDbType.Raw: case OracleDbType.Blob: return DbType.Binary;
                    default: return DbType.String;
                }
            }
            set
            {
                switch (value)
                {
                    case DbType.Int16: oracleDbType = OracleDbType.Int16; break;
                    case DbType.Int32: oracleDbType = OracleDbType.Int32; break;
                    case DbType.Int64: oracleDbType = OracleDbType.Int64; break;
                    case DbType.Byte: oracleDbType = OracleDbType.Byte; break;
                    case DbType.Double: oracleDbType = OracleDbType.Double; break;
                    case DbType.Single: oracleDbType = OracleDbType.Single; break;
                    case DbType.Decimal: oracleDbType = OracleDbType.Decimal; break;
                    case DbType.Date: case DbType.DateTime: oracleDbType = OracleDbType.Date; break;
                    case DbType.Binary: oracleDbType = OracleDbType.Raw; break;
                    default: oracleDbType = OracleDbType.Varchar2; break;
                }
            }
        }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { oracleDbType = OracleDbType.Varchar2; }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        readonly List<OracleParameter> items = new List<OracleParameter>();
        readonly object syncRoot = new object();

        public new OracleParameter this[string aName]
        {
            get { int i = IndexOf(aName); return i < 0 ? null : items[i]; }
            set { SetParameter(aName, value); }
        }
        public new OracleParameter this[int aIndex]
        {
            get { return items[aIndex]; }
            set { items[aIndex] = value; }
        }

        public OracleParameter Add(string aName, OracleDbType aType, int aSize)
        {
            var p = new OracleParameter(aName, aType, aSize);
            items.Add(p);
            return p;
        }

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return syncRoot; } }
        public override int Add(object aValue) { items.Add((OracleParameter)aValue); return items.Count - 1; }
        public override void AddRange(Array aValues) { foreach (object v in aValues) Add(v); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object aValue) { return items.Contains(aValue as OracleParameter); }
        public override bool Contains(string aName) { return IndexOf(aName) >= 0; }
        public override void CopyTo(Array aArray, int aIndex) { ((ICollection)items).CopyTo(aArray, aIndex); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object aValue) { return items.IndexOf(aValue as OracleParameter); }
        public override int IndexOf(string aName)
        {
            return items.FindIndex(p => string.Equals(p.ParameterName, aName, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int aIndex, object aValue) { items.Insert(aIndex, (OracleParameter)aValue); }
        public override void Remove(object aValue) { items.Remove(aValue as OracleParameter); }
        public override void RemoveAt(int aIndex) { items.RemoveAt(aIndex); }
        public override void RemoveAt(string aName) { int i = IndexOf(aName); if (i >= 0) items.RemoveAt(i); }
        protected override DbParameter GetParameter(int aIndex) { return items[aIndex]; }
        protected override DbParameter GetParameter(string aName) { return this[aName]; }
        protected override void SetParameter(int aIndex, DbParameter aValue) { items[aIndex] = (OracleParameter)aValue; }
        protected override void SetParameter(string aName, DbParameter aValue)
        {
            int i = IndexOf(aName);
            if (i < 0) items.Add((OracleParameter)aValue); else items[i] = (OracleParameter)aValue;
        }
    }
}

namespace Oracle.ManagedDataAccess.Types
{
    /// <summary>An Oracle text value as the provider hands it back in output parameters.</summary>
    public struct OracleString
    {
        readonly string value;
        public OracleString(string aValue) { value = aValue; }
        public bool IsNull { get { return value == null; } }
        public string Value { get { return value; } }
        public override string ToString() { return value ?? "null"; }
    }
}
