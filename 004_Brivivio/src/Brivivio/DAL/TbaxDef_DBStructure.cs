using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using Brivivio.foundation;
using MySql.Data.MySqlClient;
using Oracle.ManagedDataAccess.Client;

namespace Brivivio.DAL {
    /// <summary>
    /// Builds table definitions, with columns and relations, from SQL Server metadata and writes
    /// them as text to a file.
    /// </summary>
    public sealed class TbaxDef_DBStructure {
        private readonly List<TbaxDefTable> tables = new List<TbaxDefTable>();

        /*-------------------------------------------------------------- */
        public List<TbaxDefTable> getDBSchema() {
            // Cleared so that repeated calls don't duplicate tables.
            tables.Clear();

            DbConnection cx = new SqlConnection();
            cx.ConnectionString = "Data Source=.;User ID=sa;Password=YOUR_PASSWORD; Initial Catalog=TNCFormulario";
            cx.Open();
            List<string> tableNames = ListTables(cx);
            foreach (var tableName in tableNames)
                doListStructure(cx, tableName);
            cx.Close();
            // Relations are resolved only after every table's columns are loaded, since each table
            // searches the full list. The origin pass runs before the target pass.
            foreach (var t in tables)
                t.getRelationsWithOtherTablesAsOrigin(tables);
            foreach (var t in tables)
                t.getRelationsWithOtherTablesAsTarget(tables);

            //---------------------
            var sb = new StringBuilder(20000);
            foreach (var t in tables)
                t.writeDefToStr(sb);
            sydanoString.write(sb.ToString(), @"D:\DBSchemaTest.json");

            return tables;
        }

        //-----------------------------------------------------------------
        private void doListStructure(DbConnection aCx, string aTbl) {
            var tdefTabla = new TbaxDefTable(aTbl);
            tables.Add(tdefTabla);
            DbCommand cmd = new SqlCommand();
            cmd.Connection = aCx;
            cmd.CommandText = "SELECT * FROM [" + aTbl.Replace("]", "]]") + "]";
            // KeyInfo adds key and base-table details to the schema table. Only the schema is
            // used, and no rows are read.
            DbDataReader rs = cmd.ExecuteReader(CommandBehavior.KeyInfo);

            DataTable esquema = rs.GetSchemaTable();

            tdefTabla.getMetaData(esquema);
            rs.Close();
        }


        //---------------------------------------------------------------
        private List<string> ListTables(DbConnection aCx) {
            List<string> lt = new List<string>();
            DataTable tablas = aCx.GetSchema("Tables");
            foreach (DataRow row in tablas.Rows) {
                // Column 2 of the "Tables" collection is TABLE_NAME. Views are listed too.
                var tableName = (string) row[2];
                lt.Add(tableName);
            }

            return lt;
        }
    }
}
