// Stand-in for Microsoft SQL Server: runs each statement on one SQLite database, supplying the
// T-SQL it lacks (GETDATE, DATEADD, names of three or four parts).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SqliteDatabase
    {
        const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        readonly SqliteConnection connection;

        static SqliteDatabase()
        {
            SqliteFunction.RegisterFunction(typeof(GetDate));
            SqliteFunction.RegisterFunction(typeof(DateAdd));
        }

        public SqliteDatabase(string file)
        {
            connection = new SqliteConnection("Data Source=" + file);
            connection.Open();
        }

        public void Close()
        {
            lock (connection) connection.Close();
        }

        /// <summary>
        /// Runs the T-SQL text with its parameters; each result set is added to results, and the
        /// rows changed, as SQLite's reader counts them, are returned.
        /// </summary>
        public int Execute(string sql, IDictionary<string, object> parameters, List<DataTable> results)
        {
            // One lock serializes the statements of every client, where SQL Server runs sessions
            // side by side.
            lock (connection)
            {
                using (var command = new SqliteCommand(ToSqlite(sql), connection))
                {
                    foreach (var parameter in parameters)
                        command.Parameters.Add(new SqliteParameter(parameter.Key, ToSqlite(parameter.Value)));
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount > 0)
                                results.Add(ReadTable(reader));
                        } while (reader.NextResult());
                        return reader.RecordsAffected;
                    }
                }
            }
        }

        static DataTable ReadTable(SqliteDataReader reader)
        {
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }
            var table = new DataTable();
            for (int i = 0; i < reader.FieldCount; i++)
                table.Columns.Add(reader.GetName(i), ColumnType(reader.GetDataTypeName(i), rows, i));
            foreach (object[] values in rows)
            {
                for (int i = 0; i < values.Length; i++)
                    if (values[i] != DBNull.Value)
                        values[i] = Convert.ChangeType(values[i], table.Columns[i].DataType, CultureInfo.InvariantCulture);
                table.Rows.Add(values);
            }
            return table;
        }

        // The declared type decides; an expression, which has none, takes the type of its first value.
        static Type ColumnType(string declared, List<object[]> rows, int column)
        {
            declared = (declared ?? "").ToUpperInvariant();
            if (declared.Contains("BIGINT")) return typeof(long);
            if (declared.Contains("INT")) return typeof(int);
            if (declared.Contains("DATE")) return typeof(DateTime);
            if (declared.Contains("FLOAT") || declared.Contains("REAL")) return typeof(double);
            // Other declared types, such as BIT or DECIMAL, come back as strings, where SQL Server
            // would return bool or decimal.
            if (declared != "") return typeof(string);
            foreach (object[] values in rows)
            {
                if (values[column] is long) return typeof(long);
                if (values[column] is double) return typeof(double);
                if (values[column] != DBNull.Value) break;
            }
            return typeof(string);
        }

        static object ToSqlite(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is DateTime) return ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
            return value;
        }

        // DATEADD's unit is quoted, and [server].[database].[schema].[table] becomes [table]: all
        // databases are the one SQLite file.
        static string ToSqlite(string sql)
        {
            sql = Regex.Replace(sql, @"\bDATEADD\s*\(\s*(\w+)\s*,", "DATEADD('$1',", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"(?:(?:\[[^\]]*\]|\w+)?\.){2,3}(\[[^\]]*\]|\w+)", "$1");
        }

        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        class GetDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // Returns text, not a datetime as SQL Server does, so a bare SELECT GETDATE()
                // reads back as a string column rather than a DateTime.
                return DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
            }
        }

        [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
        class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime date = Convert.ToDateTime(args[2], CultureInfo.InvariantCulture);
                double n = Convert.ToDouble(args[1], CultureInfo.InvariantCulture);
                // Only these six unit names are known; SQL Server's others, such as WEEK, QUARTER
                // or MILLISECOND, and abbreviations such as dd, throw here.
                switch (args[0].ToString().ToUpperInvariant())
                {
                    case "YEAR": date = date.AddYears((int)n); break;
                    case "MONTH": date = date.AddMonths((int)n); break;
                    case "DAY": date = date.AddDays(n); break;
                    case "HOUR": date = date.AddHours(n); break;
                    case "MINUTE": date = date.AddMinutes(n); break;
                    case "SECOND": date = date.AddSeconds(n); break;
                    default: throw new ArgumentException("DATEADD: unknown unit " + args[0]);
                }
                return date.ToString(DateFormat, CultureInfo.InvariantCulture);
            }
        }
    }
}
