/*
 * Tests the data layer against MariaDB over ODBC and against a SQL Server connection that never
 * opens. TPerson and TPersonHired declare a table, attributes, stored procedures and a command.
 * TxpDBConnSQLServerOffline exposes the last SqlCommand, so tests can read the procedure calls and
 * parameters built for insert and delete. Cases cover connection files, plain SQL and
 * transactions, SQL Server and Oracle builder text, saved filters, the data-warehouse matrix,
 * Excel export and the Excel loader.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Brivivio.BusinessMetaObjects;
using Brivivio.DAL;
using Brivivio.DTS;
using Brivivio.Foundation;
using Xunit;

namespace XpData.Tests
{
    // A business class written the way the framework's generated classes are: table, PK, FK,
    // data attributes, its POST/DELETE stored procedures and a command.
    public class TPerson : TxpClass
    {
        public TPerson(TxpUser aUser, TxpDBConnection aCx) : base(aUser)
        {
            ClassID = "20"; NameForCode = "Person"; NameUI = "Person"; NameUIPlural = "People";
            TableName = "xpdata_person";
            DBCx = aCx;
            // The builder comes from the connection, so the generated SELECT follows that
            // connection's dialect.
            SQLBuilder = aCx.GetSQLBuilder(aUser.IdUser);
            spPOSTName = "spPersonPOST";
            spDELETEName = "spPersonDELETE";
            // Id is the primary key. When it is unset, its value is TxpClass.cPKNull, which is
            // what the insert sends.
            CreateAttributePK("1", "Id", "Id");
            CreateAttribute("2", "Name", "Name", "Name", "Name", TiSmartType.String, 40, "", TiRequired.Yes,
                TiAllowDuplicity.Yes, TiVisible.Yes, TiReadOnly.No, TiNominal.Yes, TiFastLookup.No);
            CreateAttribute("3", "Region", "Region", "Region", "Region", TiSmartType.String, 20, "", TiRequired.No,
                TiAllowDuplicity.Yes, TiVisible.Yes, TiReadOnly.No, TiNominal.No, TiFastLookup.No);
            CreateAttribute("4", "Year", "Year", "Year", "Year", TiSmartType.Integer, 0, "", TiRequired.No,
                TiAllowDuplicity.Yes, TiVisible.Yes, TiReadOnly.No, TiNominal.No, TiFastLookup.No);
            CreateAttribute("5", "Amount", "Amount", "Amount", "Amount", TiSmartType.Float, 0, "", TiRequired.No,
                TiAllowDuplicity.Yes, TiVisible.Yes, TiReadOnly.No, TiNominal.No, TiFastLookup.No);
            CreateAttributeFK("6", "CountryId", "CountryId");
            // Greet is looked up later through both Commands and GetCommandByName.
            AddCommandDef("7", "Greet", "Greet", "", false, true, null);
        }
    }

    public class TPersonHired : TPerson
    {
        /// <summary>
        /// Adds a Date attribute to TPerson's, which the date filter test uses.
        /// </summary>
        public TPersonHired(TxpUser aUser, TxpDBConnection aCx) : base(aUser, aCx)
        {
            CreateAttribute("8", "Hired", "Hired", "Hired", "Hired", TiSmartType.Date, 0, "", TiRequired.No,
                TiAllowDuplicity.Yes, TiVisible.Yes, TiReadOnly.No, TiNominal.No, TiFastLookup.No);
        }
    }

    // SQL Server is not on this host: the connection keeps what it would send (no server is
    // opened, so the SqlCommand fails and the class reports the error as it does on a server error).
    public sealed class TxpDBConnSQLServerOffline : TxpDBConnSQLServer
    {
        public TxpDBConnSQLServerOffline() : base("Server=127.0.0.1;Database=x;User Id=u;Password=p;") { }
        /// <summary>
        /// SQLCmd is the command the base class built last, so tests can read its procedure name,
        /// parameters and directions.
        /// </summary>
        public SqlCommand LastCmd { get { return SQLCmd; } }
        public override void Open() { }
        public override void Close() { }
        public override void BeginTran() { }
        public override void Rollback() { }
    }

    public class DataTests
    {
        [Fact]
        public void X1_ConnPool_LoadsFolderOfConnectionFiles_EncryptsPlainOnes_SkipsUnknownDBMS()
        {
            // StartApp prepares a fresh root with a main connection file, and legacy.config names
            // a DBMS the pool does not know.
            string root = XpEnv.StartApp(XpEnv.NewRoot());
            File.WriteAllText(xpApp.PathDBConnections + "legacy.config", "DBMS=Sybase;Server=127.0.0.1;");
            TxpDBConnPool pool = new TxpDBConnPool();

            // Connection names are matched without regard to case: MAIN finds main.
            Assert.Equal("ODBC", pool.GetDBMSFor("MAIN"));
            // The unknown DBMS gives an empty name and no inventory entry, and it does not stop
            // the pool from loading.
            Assert.Equal("", pool.GetDBMSFor("legacy"));
            Assert.Null(pool.GetDBConnectionWithNameFromInventory("legacy"));
            Assert.Equal("main", pool.MainDBCx.Name);
            string onDisk = File.ReadAllText(xpApp.PathDBConnections + "main.config");
            // Loading encrypted the plain main.config in place, so it no longer starts with DBMS=
            // and decrypts back to the original text.
            Assert.False(onDisk.StartsWith("DBMS="));
            Assert.Equal(XpEnv.OdbcConnFileText, xpCrypt.DecryptString(onDisk));

            // Loaded again from the encrypted file: the connection reaches MariaDB.
            TxpDBConnection cx = new TxpDBConnPool().GetDBConnectionWithName("Main");
            Assert.Equal("ODBC", cx.DBMS);
            Assert.Equal(3, cx.ExecScalar("SELECT 1 + 2"));
        }

        [Fact]
        public void X2_SQL_ThroughTxpDBConnection_OnMariaDB()
        {
            XpEnv.StartApp(XpEnv.NewRoot());
            TxpDBConnection cx = XpEnv.MainCx();
            // The table is dropped first so every run starts from an empty one.
            cx.ExecSQL("DROP TABLE IF EXISTS xpdata_people");
            cx.ExecSQL("CREATE TABLE xpdata_people (Id INT PRIMARY KEY, Name VARCHAR(40), Born DATETIME)");
            Assert.Equal(1, cx.ExecSQL("INSERT INTO xpdata_people VALUES (2, 'Luis', '1999-12-31 00:00:00')"));
            // Parameters fill the ? placeholders in the order AddParam is called, and the varchar
            // overload takes a length before the value.
            cx.PrepareSQLToExecute("INSERT INTO xpdata_people (Id, Name, Born) VALUES (?, ?, ?)");
            cx.AddParam("Id", "int", 1);
            cx.AddParam("Name", "varchar", 40, "Ana");
            cx.AddParam("Born", "datetime", new DateTime(2020, 3, 5, 14, 7, 0));
            // ExecSQL with no text runs the prepared statement.
            Assert.Equal(1, cx.ExecSQL());

            Assert.Equal(2, cx.ExecScalar("SELECT COUNT(*) FROM xpdata_people"));
            DataSet ds = cx.LoadDataSet("SELECT Id, Name, Born FROM xpdata_people ORDER BY Id");
            Assert.Equal("Ana", ds.Tables[0].Rows[0]["Name"]);
            Assert.Equal(new DateTime(2020, 3, 5, 14, 7, 0), ds.Tables[0].Rows[0]["Born"]);
            Assert.Equal("Luis", cx.GetSingleSELECTResult("SELECT Name FROM xpdata_people WHERE Id = 2"));
            // No row gives an empty string, while one row with several columns gives an object
            // array.
            Assert.Equal("", cx.GetSingleSELECTResult("SELECT Name FROM xpdata_people WHERE Id = 9"));
            object[] row = (object[])cx.GetSingleSELECTResult("SELECT Id, Name FROM xpdata_people WHERE Id = 1");
            Assert.Equal("Ana", row[1]);
            DataSet named = new DataSet();
            // The result table is named People inside the DataSet passed in.
            cx.FillDataSetWithSQL(named, "People", "SELECT * FROM xpdata_people");
            Assert.Equal(2, named.Tables["People"].Rows.Count);

            // Commit/Rollback act on the session the caller keeps open.
            cx.Open();
            try
            {
                cx.ExecSQL("SET autocommit = 0");
                cx.ExecSQL("DELETE FROM xpdata_people WHERE Id = 2");
                cx.Rollback();
                // The rolled-back delete left both rows in place.
                Assert.Equal(2, cx.ExecScalar("SELECT COUNT(*) FROM xpdata_people"));
                cx.ExecSQL("DELETE FROM xpdata_people WHERE Id = 2");
                cx.Commit();
            }
            finally
            {
                cx.Close();
            }
            // A new connection sees one row, so the commit took effect.
            Assert.Equal(1, XpEnv.MainCx().ExecScalar("SELECT COUNT(*) FROM xpdata_people"));
        }

        [Fact]
        public void X3_SQLBuilder_SQLServerText()
        {
            TxpSQLBuilder sb = new TxpDBConnSQLServerOffline().GetSQLBuilder("s1");
            // Fields are given as alias#column#output name, and tables as name#alias#.
            sb.AddField("c#Id#Id");
            sb.AddField("c#Name#CustName");
            sb.AddTable("Customer#c#");
            sb.AddWHERECondition("c.Id > 5");
            sb.AddOrderBySpec("c.Name", "D");
            // The row limit becomes TOP 10 in the SQL Server text.
            sb.NumOfRowsToLimit = 10;

            string sel = sb.GetSELECT();
            Assert.StartsWith("SET DATEFORMAT YMD\nSELECT \nTOP 10\n       c.Id AS Id,\n       c.Name AS CustName\n", sel);
            Assert.Contains(" FROM \nCustomer AS c (NOLOCK) \n", sel);
            Assert.Contains(" WHERE \n   c.Id > 5\n", sel);
            Assert.EndsWith("ORDER BY\nc.Name DESC", sel);
            // The COUNT form starts with the same SET DATEFORMAT and FROM text but has no ORDER
            // BY.
            string count = sb.GetSELECTForCOUNT();
            Assert.StartsWith("SET DATEFORMAT YMD\nSELECT COUNT(*)\n FROM \nCustomer AS c (NOLOCK) \n", count);
            Assert.DoesNotContain("ORDER BY", count);
            Assert.Equal("if exists (select * from dbo.sysobjects where id = object_id(N'[t1]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)\n\t\tdrop table [t1]\n",
                sb.GetDROPTable("t1"));
        }

        [Fact]
        public void X3_OracleConnection_GivesOracleBuilder()
        {
            // The Oracle connection yields the Oracle builder, whose FROM has no NOLOCK hint and
            // whose timestamp function is SYSDATE.
            TxpSQLBuilder sb = new TxpDBConnOracle("Data Source=127.0.0.1/XE;User Id=u;Password=p;").GetSQLBuilder("s1");
            sb.AddField("c#Id#Id");
            sb.AddTable("Customer#c#");
            Assert.IsType<TxpSQLBuilderOracle>(sb);
            Assert.Equal("SYSDATE", sb.GetTIMESTAMPFunction4SQL());
            Assert.Contains(" FROM \nCustomer AS c\n", sb.GetSELECT());
        }

        [Fact]
        public void X4_BusinessClass_SelectText_PostAndDeleteParams()
        {
            XpEnv.StartApp(XpEnv.NewRoot());
            TxpDBConnSQLServerOffline cx = new TxpDBConnSQLServerOffline();
            TPerson p = new TPerson(XpEnv.NewUser(), cx);
            // A sort is set before CreateSQL, so the text ends with the ORDER BY.
            p.SetOrderByAttr("Name", "A");
            p.CreateSQL();
            // The SELECT lists s_RowNo before the attributes, each qualified by the NameForCode
            // alias.
            Assert.StartsWith("SET DATEFORMAT YMD\nSELECT \n       Person.s_RowNo,\n       Person.Id,\n       Person.Name,\n", p.SQL);
            Assert.Contains("xpdata_person AS Person (NOLOCK)", p.SQL);
            Assert.EndsWith("ORDER BY\nPerson.Name ASC", p.SQL);
            Assert.Same(p.Commands["Greet"], p.GetCommandByName("Greet"));

            p["Name"].AsString = "Ana";
            p["Year"].AsInt = 2020;
            // The insert runs spPOSTName. With no server the call returns false, but the command
            // it built is still readable through LastCmd.
            Assert.False(p.InsertRecordNoEvents());   // no SQL Server: the error comes back
            SqlCommand post = cx.LastCmd;
            Assert.Equal(CommandType.StoredProcedure, post.CommandType);
            Assert.Equal("spPersonPOST", post.CommandText);
            Assert.Equal("Ana", post.Parameters["@Name"].Value);
            // @_IsInsert is 1 on insert, and @Id is sent as cPKNull in the Output direction, the
            // same as @_Response.
            Assert.Equal(1, post.Parameters["@_IsInsert"].Value);
            Assert.Equal(TxpClass.cPKNull, post.Parameters["@Id"].Value);
            Assert.Equal(ParameterDirection.Output, post.Parameters["@Id"].Direction);
            Assert.Equal(ParameterDirection.Output, post.Parameters["@_Response"].Direction);

            p["Id"].AsInt = 12;
            // Delete runs spDELETEName with @Id first, then @_Tabla, @_Num and @_Response in that
            // order.
            Assert.False(p.Delete(false));
            SqlCommand del = cx.LastCmd;
            Assert.Equal("spPersonDELETE", del.CommandText);
            Assert.Equal(12, Convert.ToInt32(del.Parameters["@Id"].Value));
            Assert.Equal(new[] { "@Id", "@_Tabla", "@_Num", "@_Response" },
                new[] { del.Parameters[0].ParameterName, del.Parameters[1].ParameterName, del.Parameters[2].ParameterName, del.Parameters[3].ParameterName });
        }

        [Fact]
        public void X4_SavedFilterNamingAGoneField_Loads()
        {
            string root = XpEnv.StartApp(XpEnv.NewRoot());
            TPerson p = new TPerson(XpEnv.NewUser(), new TxpDBConnSQLServerOffline());
            // The first line is the filter's name and each further line is a condition, where Gone
            // matches no attribute of TPerson.
            File.WriteAllText(Path.Combine(root, "f.flt"), "Mine\n[Name] = Ana\n[Gone] = 3");
            TxpFilter f = new TxpFilter(p);
            f.LoadFilterData(Path.Combine(root, "f.flt"));
            Assert.Equal("Mine", f.Name);
            // The unknown field stays in the rebuild text instead of stopping the load. Conditions
            // are joined by ~ as field:operator:value.
            Assert.StartsWith("Name:=:'Ana'~Gone:=:", f.GetForRebuildInIU());
        }

        [Fact]
        public void X4_SavedFilter_DateCondition_SameSQLEachTime()
        {
            string root = XpEnv.StartApp(XpEnv.NewRoot());
            TPersonHired p = new TPersonHired(XpEnv.NewUser(), new TxpDBConnSQLServerOffline());
            File.WriteAllText(Path.Combine(root, "f.flt"), "Mine\n[Hired] > 2020-05-06");
            p.ActiveFilter = new TxpFilter(p);
            p.ActiveFilter.LoadFilterData(Path.Combine(root, "f.flt"));
            string first;
            xpApp.IsConsoleApp = false;   // a web page's class: its active filter is applied
            // CreateSQL runs twice so the second text can be compared with the first, and the flag
            // is restored even if it throws.
            try { p.CreateSQL(); first = p.SQL; p.CreateSQL(); } finally { xpApp.IsConsoleApp = true; }
            // The date becomes a full timestamp literal: 2020-05-06 gives '2020-05-06
            // 00:00:00.000'.
            Assert.Contains("(Person.Hired > '2020-05-06 00:00:00.000')", first);
            Assert.Equal(first, p.SQL);   // the value is read as a date each time
        }

        [Fact]
        public void X5_DWMatrix_HTMLFromRows()
        {
            TxpDBConnection cx = XpEnv.StartWithTable("xpdata_sales", "Region VARCHAR(20), Year INT, Amount DOUBLE",
                "('North', 2020, 10), ('North', 2021, 5), ('North', 2021, 7), ('South', 2020, 3)");
            TPerson p = new TPerson(XpEnv.NewUser(), cx);
            // Region is the row dimension, Year the column dimension and Amount the summed
            // measure.
            p.dwRows = new ArrayList { p["Region"] };
            p.dwCols = new ArrayList { p["Year"] };
            p.dwMedi = new ArrayList { p["Amount"] };
            // The SQL Server builder turns these into a SELECT ... INTO dwTable01 that sums the
            // measure.
            Assert.Contains("SUM(Person.Amount) AS Amount\nINTO dwTable01\n",
                new TxpDBConnSQLServerOffline().GetSQLBuilder("s").CreateSQLForDWQueryTable(p.dwCols, p.dwRows, p.dwMedi));

            // The grouped rows give North 10 for 2020 and 5+7=12 for 2021, while South has only
            // 2020 with 3.
            p.TheDataSet = cx.LoadDataSet("SELECT Region, Year, SUM(Amount) FROM xpdata_sales GROUP BY Region, Year ORDER BY Region, Year");
            p.dwCreateMatrixWithTheDataSet();
            string html = p.dwMatrix.GetFullHTMLTable();
            // Two regions make two matrix rows, and two years make two columns.
            Assert.Equal(2, p.dwMatrix.Rows.Count);
            Assert.Equal(2, p.dwMatrix.Cols.Count);
            Assert.Matches("id='HeadersFR0'>\\s*2020\\s*</td>", html);
            Assert.Matches("id='DataRow0'>.*?North.*?>\\s*10\\s*</td>.*?>\\s*12\\s*</td>", html.Replace("\n", " "));
            // A cell with no data shows '-', here South for 2021.
            Assert.Matches("id='DataRow1'>.*?South.*?>\\s*3\\s*</td>.*?>\\s*-\\s*</td>", html.Replace("\n", " "));
        }

        [Fact]
        public void X6_ExportToXL_WritesTheRowsAsExcelTable()
        {
            // The table has s_RowNo and every TPerson column, so the export can read each
            // attribute.
            TxpDBConnection cx = XpEnv.StartWithTable("xpdata_person",
                "s_RowNo INT, Id INT, Name VARCHAR(40), Region VARCHAR(20), Year INT, Amount DOUBLE, CountryId INT", "(1, 1, 'Ana', 'North', 2020, 1.5, 3)");
            TxpUser user = XpEnv.NewUser();
            xpApp.IsConsoleApp = false;   // a web page's export: attributes are visible by the user's directives
            TPerson p;
            try { p = new TPerson(user, cx); } finally { xpApp.IsConsoleApp = true; }
            p.SQL = "SELECT * FROM xpdata_person";   // the SQL Server select of CreateSQL is followed
            // ExportToXL writes ClassName.xls under the user's web temp folder and returns its
            // virtual path.
            Assert.Equal(user.PathTempForWebAccessVirtual + "Person.xls", p.ExportToXL());
            string xls = File.ReadAllText(user.PathTempForWebAccess + "Person.xls");
            Assert.StartsWith("<table border=1>", xls);
            // Text values get a leading apostrophe, and each cell ends with a tab inside its td.
            Assert.Contains("<td>'Ana\t</td>", xls);
            Assert.Contains("<td>2020\t</td>", xls);
        }

        [Fact]
        public void X21_XLLoader_MissingFile_ReturnsFalse()
        {
            XpEnv.StartApp(XpEnv.NewRoot());
            TxpXLLoader loader = new TxpXLLoader(XpEnv.NewUser());
            // A missing file makes Load return false, and the first error is "File not found "
            // with its trailing space.
            Assert.False(loader.Load(Path.Combine(XpEnv.NewRoot(), "none.xls"), "xpdata_xl", "Sheet1"));
            Assert.Equal("File not found ", loader.Errors[0]);
        }
    }
}
