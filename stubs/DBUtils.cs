// Stand-in for the host platform's data access: runs each call on PostgreSQL through Npgsql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Kingdee.BOS.Orm.DataEntity;
using Npgsql;

namespace Kingdee.BOS.App.Data
{
    public static class DBUtils
    {
        public static int Execute(Context ctx, string sql, params SqlParam[] paramList)
        {
            using (NpgsqlConnection connection = Open(ctx))
            using (NpgsqlCommand command = CreateCommand(connection, sql, paramList))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static T ExecuteScalar<T>(Context ctx, string sql, T defaultValue, params SqlParam[] paramList)
        {
            using (NpgsqlConnection connection = Open(ctx))
            using (NpgsqlCommand command = CreateCommand(connection, sql, paramList))
            {
                object value = command.ExecuteScalar();
                return value == null || value == DBNull.Value ? defaultValue : (T)Convert.ChangeType(value, typeof(T));
            }
        }

        public static IEnumerable<DynamicObject> ExecuteEnumerable(Context ctx, string sql, CommandType commandType, params SqlParam[] paramList)
        {
            // commandType is ignored in this stub and the text always runs as plain SQL, whereas
            // the platform's version honours it, for example for stored procedures.
            return ExecuteDynamicObject(ctx, sql, paramList);
        }

        public static DynamicObjectCollection ExecuteDynamicObject(Context ctx, string sql, params SqlParam[] paramList)
        {
            DynamicObjectCollection rows = new DynamicObjectCollection();
            foreach (DataRow dataRow in ExecuteDataSet(ctx, sql, paramList.ToList()).Tables[0].Rows)
            {
                DynamicObject row = new DynamicObject();
                foreach (DataColumn column in dataRow.Table.Columns)
                {
                    row[column.ColumnName] = dataRow[column] == DBNull.Value ? null : dataRow[column];
                }
                rows.Add(row);
            }
            return rows;
        }

        public static DataSet ExecuteDataSet(Context ctx, string sql, List<SqlParam> paramList)
        {
            DataTable table = new DataTable();
            using (NpgsqlConnection connection = Open(ctx))
            using (NpgsqlCommand command = CreateCommand(connection, sql, paramList))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                }
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            table.AcceptChanges();
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(table);
            return dataSet;
        }

        /// <summary>Inserts the rows into the table named by TableName, by column name.</summary>
        public static void BulkInserts(Context ctx, DataTable dataTable)
        {
            string columns = string.Join(",", dataTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            string values = string.Join(",", dataTable.Columns.Cast<DataColumn>().Select(c => "@p" + c.Ordinal));
            string sql = "INSERT INTO " + dataTable.TableName + " (" + columns + ") VALUES (" + values + ")";
            using (NpgsqlConnection connection = Open(ctx))
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    SqlParam[] paramList = dataTable.Columns.Cast<DataColumn>()
                        .Select(c => new SqlParam("@p" + c.Ordinal, KDDbType.String, row[c])).ToArray();
                    using (NpgsqlCommand command = CreateCommand(connection, sql, paramList))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private static NpgsqlConnection Open(Context ctx)
        {
            NpgsqlConnection connection = new NpgsqlConnection(ctx.ConnectionString);
            connection.Open();
            return connection;
        }

        private static NpgsqlCommand CreateCommand(NpgsqlConnection connection, string sql, IEnumerable<SqlParam> paramList)
        {
            NpgsqlCommand command = new NpgsqlCommand(ToPostgres(sql), connection);
            foreach (SqlParam param in paramList)
            {
                // The declared KDDbType of each SqlParam is dropped here, so Npgsql infers the
                // type from the value; the platform's data layer passes the declared type on.
                command.Parameters.Add(new NpgsqlParameter(param.Name.TrimStart('@'), param.Value ?? DBNull.Value));
            }
            return command;
        }

        /// <summary>The three dialect forms the plug-ins' SQL uses, in PostgreSQL's words.</summary>
        private static string ToPostgres(string sql)
        {
            sql = Regex.Replace(sql, "NVARCHAR", "VARCHAR", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bISNULL\(", "COALESCE(", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bTO_CHAR\(([^(),]+)\)", "CAST($1 AS VARCHAR)", RegexOptions.IgnoreCase);
        }
    }
}
