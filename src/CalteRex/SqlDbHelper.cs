/*
 * Static helpers that run SQL text or stored procedures against SQL Server. There are seven result
 * families (affected-row check, scalar, data reader, DataSet, DataTable, first row, first cell),
 * each with six overloads that differ by connection source and by whether a parameter list is
 * supplied. The connection source is the default from SqlConnHelper, a caller's SqlConnection, or
 * a connection string. All commands are built by KomutNesnesiOlustur. GetDataRow and GetDataCell
 * are layered on GetDataTable, and RecordCount and IsRecordExist on ExecuteScalar. Failures
 * surface differently per family: false, a rethrown exception, null or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace CalteRex
{
    /// <summary>
    /// Declares no fields, so each call builds its own SqlCommand and calls share nothing held in
    /// this class.
    /// </summary>
    public class SqlDbHelper
    {
        #region Properties
        #region Komut Nesnesi
        /// <summary>
        /// Chooses the connection in this order: a supplied SqlConnection wins; otherwise an empty
        /// connection string selects SqlConnHelper.SQLBaglanti() and any other string goes to its
        /// string overload. The connection is not opened here, so each caller decides whether to
        /// open it. Example: (sql, Text, null, "") uses the default connection.
        /// </summary>
        private static SqlCommand KomutNesnesiOlustur(string sSorgu,
                                                      CommandType ctSorguTipi,
                                                      SqlConnection scSQLBaglanti = null,
                                                      string sBaglantiCumlesi = "")
        {
            SqlCommand sqlKomut;

            if (scSQLBaglanti == null)
            {
                // Only the exact empty string selects the default; a null string fails this
                // comparison and is handed to SQLBaglanti(string) as is.
                if (sBaglantiCumlesi == "")
                    sqlKomut = SqlConnHelper.SQLBaglanti().CreateCommand();
                else
                    sqlKomut = SqlConnHelper.SQLBaglanti(sBaglantiCumlesi).CreateCommand();
            }
            else
            {
                sqlKomut = scSQLBaglanti.CreateCommand();
            }
            sqlKomut.CommandType = ctSorguTipi;
            sqlKomut.CommandText = sSorgu;
            return sqlKomut;
        }
        #endregion
        #endregion

        #region Metodlar
        #region ExecuteQuery
        /// <summary>
        /// Returns true only when ExecuteNonQuery reports more than zero affected rows. An UPDATE
        /// matching no rows, a statement reporting -1 (DDL, or a procedure under SET NOCOUNT ON)
        /// and any exception all give false, so false alone does not say which happened.
        /// </summary>
        public static bool ExecuteQuery(string sSorgu,
                                        CommandType ctSorguTipi = CommandType.Text)
        {
            try
            {
                // No Open call is made, so execution only succeeds if the connection from
                // SqlConnHelper is already open; a closed one makes ExecuteNonQuery throw, which
                // ends as false.
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi);
                bool sonuc = komut.ExecuteNonQuery() > 0;
                // This connection came from SqlConnHelper rather than the caller, so the method
                // closes it itself once the row count is known.
                if (komut.Connection.State != ConnectionState.Closed) komut.Connection.Close();
                return sonuc;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Works on the caller's connection and, on success, returns it in the same open or closed
        /// state it had on entry.
        /// </summary>
        public static bool ExecuteQuery(string sSorgu,
                                        CommandType ctSorguTipi,
                                        SqlConnection scSqlBaglanti)
        {
            // acikmi remembers whether the caller had the connection open already; only a
            // connection this method opened is closed again.
            var acikmi = false;
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, scSqlBaglanti);
                // A null scSqlBaglanti makes KomutNesnesiOlustur fall back to the default
                // connection, but this State read then throws and the call returns false.
                if (scSqlBaglanti.State == ConnectionState.Open) acikmi = true;
                else scSqlBaglanti.Open();
                bool sonuc = komut.ExecuteNonQuery() > 0;
                if (acikmi) return sonuc;
                if (scSqlBaglanti.State != ConnectionState.Closed) scSqlBaglanti.Close();
                return sonuc;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Same flow as the default overload, with the connection built from sBaglantiCumlesi;
        /// passing "" behaves exactly like the default overload.
        /// </summary>
        public static bool ExecuteQuery(string sSorgu,
                                        CommandType ctSorguTipi,
                                        string sBaglantiCumlesi)
        {
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, null, sBaglantiCumlesi);
                bool sonuc = komut.ExecuteNonQuery() > 0;
                if (komut.Connection.State != ConnectionState.Closed) komut.Connection.Close();
                return sonuc;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Each parameter object is moved onto the command. A null list throws in the loop and
        /// becomes false. An SqlParameter can belong to only one command's collection at a time, so
        /// passing the same parameter objects to a second call also throws and yields false.
        /// </summary>
        public static bool ExecuteQuery(string sSorgu,
                                        CommandType ctSorguTipi,
                                        List<SqlParameter> lstParametre)
        {
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi);

                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                bool sonuc = komut.ExecuteNonQuery() > 0;
                if (komut.Connection.State != ConnectionState.Closed) komut.Connection.Close();
                return sonuc;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Parameters are attached before the state check, so an exception while adding them
        /// returns false without ever opening the caller's connection.
        /// </summary>
        public static bool ExecuteQuery(string sSorgu,
                                        CommandType ctSorguTipi,
                                        List<SqlParameter> lstParametre,
                                        SqlConnection scSqlBaglanti)
        {
            var acikmi = false;
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, scSqlBaglanti);

                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                // The state is read before execution; a closed connection is opened here and closed
                // again after the call.
                if (scSqlBaglanti.State == ConnectionState.Open) acikmi = true;
                else scSqlBaglanti.Open();
                bool sonuc = komut.ExecuteNonQuery() > 0;
                if (acikmi) return sonuc;
                if (scSqlBaglanti.State != ConnectionState.Closed) scSqlBaglanti.Close();
                return sonuc;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Parameterised variant on a connection built from sBaglantiCumlesi; that connection is
        /// closed after a successful call.
        /// </summary>
        public static bool ExecuteQuery(string sSorgu,
                                        CommandType ctSorguTipi,
                                        List<SqlParameter> lstParametre,
                                        string sBaglantiCumlesi)
        {
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, null, sBaglantiCumlesi);

                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                bool sonuc = komut.ExecuteNonQuery() > 0;
                if (komut.Connection.State != ConnectionState.Closed) komut.Connection.Close();
                return sonuc;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
        #region ExecuteScalar
        /// <summary>
        /// Returns the first column of the first row: null when the query yields no rows,
        /// DBNull.Value when that cell is NULL. Unlike ExecuteQuery, every ExecuteScalar overload
        /// rethrows failures to the caller.
        /// </summary>
        public static Object ExecuteScalar(string sSorgu,
                                           CommandType ctSorguTipi = CommandType.Text)
        {
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi);
                // As in ExecuteQuery, the helper's connection is used without an Open call.
                object scalar = komut.ExecuteScalar();
                if (komut.Connection.State != ConnectionState.Closed) komut.Connection.Close();
                return scalar;
            }
            catch (Exception)
            {
                // The bare throw keeps the original exception and stack trace, so callers such as
                // RecordCount receive the real error.
                throw;
            }
        }
        /// <summary>
        /// Opens the caller's connection only if it is not open yet, and closes it after the call
        /// only in that case.
        /// </summary>
        public static Object ExecuteScalar(string sSorgu,
                                           CommandType ctSorguTipi,
                                           SqlConnection scSqlBaglanti)
        {
            var acikmi = false;
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, scSqlBaglanti);
                if (scSqlBaglanti.State == ConnectionState.Open) acikmi = true;
                else scSqlBaglanti.Open();
                object scalar = komut.ExecuteScalar();
                // A connection that was open on entry is handed back still open for further use by
                // the caller.
                if (acikmi) return scalar;
                if (scSqlBaglanti.State != ConnectionState.Closed) scSqlBaglanti.Close();
                return scalar;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Connection-string variant; the connection built from sBaglantiCumlesi is closed after a
        /// successful read.
        /// </summary>
        public static Object ExecuteScalar(string sSorgu,
                                           CommandType ctSorguTipi,
                                           string sBaglantiCumlesi)
        {
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, null, sBaglantiCumlesi);
                object scalar = komut.ExecuteScalar();
                if (komut.Connection.State != ConnectionState.Closed) komut.Connection.Close();
                return scalar;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// A null parameter list throws inside the loop and, unlike in ExecuteQuery, that exception
        /// reaches the caller.
        /// </summary>
        public static Object ExecuteScalar(string sSorgu,
                                           CommandType ctSorguTipi,
                                           List<SqlParameter> lstParametre)
        {
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi);

                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                object scalar = komut.ExecuteScalar();
                if (komut.Connection.State != ConnectionState.Closed) komut.Connection.Close();
                return scalar;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Combines parameters with the caller's connection, using the same open-only-if-closed
        /// rule as the overload without parameters.
        /// </summary>
        public static Object ExecuteScalar(string sSorgu,
                                           CommandType ctSorguTipi,
                                           List<SqlParameter> lstParametre,
                                           SqlConnection scSqlBaglanti)
        {
            var acikmi = false;
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, scSqlBaglanti);

                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                // Because parameters are added first, a failure while adding them rethrows without
                // having opened the connection.
                if (scSqlBaglanti.State == ConnectionState.Open) acikmi = true;
                else scSqlBaglanti.Open();
                object scalar = komut.ExecuteScalar();
                if (acikmi) return scalar;
                if (scSqlBaglanti.State != ConnectionState.Closed) scSqlBaglanti.Close();
                return scalar;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Parameterised connection-string variant; a null list or a parameter already owned by
        /// another command throws to the caller.
        /// </summary>
        public static Object ExecuteScalar(string sSorgu,
                                           CommandType ctSorguTipi,
                                           List<SqlParameter> lstParametre,
                                           string sBaglantiCumlesi)
        {
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, null, sBaglantiCumlesi);

                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                object scalar = komut.ExecuteScalar();
                if (komut.Connection.State != ConnectionState.Closed) komut.Connection.Close();
                return scalar;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region GetDataReader
        /// <summary>
        /// Returns a live reader. CommandBehavior.CloseConnection ties the connection's lifetime to
        /// the reader, so the caller must close or dispose the reader to release the connection.
        /// Errors are rethrown.
        /// </summary>
        public static SqlDataReader GetDataReader(string sSorgu,
                                                  CommandType ctSorguTipi = CommandType.Text)
        {
            try
            {
                // No Open call here, so the reader can only be created if SqlConnHelper's
                // connection is already open.
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi);

                SqlDataReader dr = komut.ExecuteReader(
                CommandBehavior.CloseConnection);

                return dr;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Because the reader uses CloseConnection, closing it also closes this caller-owned
        /// connection, even when the connection was open before the call.
        /// </summary>
        public static SqlDataReader GetDataReader(string sSorgu,
                                                  CommandType ctSorguTipi,
                                                  SqlConnection scSqlBaglanti)
        {
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, scSqlBaglanti);

                // Only a state other than Open triggers Open(); an already open connection is
                // reused as it is.
                if (scSqlBaglanti.State != ConnectionState.Open) scSqlBaglanti.Open();
                SqlDataReader dr = komut.ExecuteReader(
                CommandBehavior.CloseConnection);

                return dr;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Connection-string variant; the connection is not opened here, so the reader only works
        /// if SQLBaglanti(string) returns an open one.
        /// </summary>
        public static SqlDataReader GetDataReader(string sSorgu,
                                                  CommandType ctSorguTipi,
                                                  string sBaglantiCumlesi)
        {
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu,
                                                       ctSorguTipi, null,
                                                       sBaglantiCumlesi);
                SqlDataReader dr = komut.ExecuteReader(
                CommandBehavior.CloseConnection);

                return dr;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Parameters are added before ExecuteReader; a null list throws to the caller before any
        /// reader exists.
        /// </summary>
        public static SqlDataReader GetDataReader(string sSorgu,
                                                  CommandType ctSorguTipi,
                                                  List<SqlParameter> lstParametre)
        {
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi);

                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                SqlDataReader dr = komut.ExecuteReader(
                CommandBehavior.CloseConnection);

                return dr;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Parameters are attached first, then the caller's connection is opened if needed; closing
        /// the returned reader closes that connection.
        /// </summary>
        public static SqlDataReader GetDataReader(string sSorgu,
                                                  CommandType ctSorguTipi,
                                                  List<SqlParameter> lstParametre,
                                                  SqlConnection scSqlBaglanti)
        {
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, scSqlBaglanti);

                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                if (scSqlBaglanti.State != ConnectionState.Open) scSqlBaglanti.Open();
                SqlDataReader dr = komut.ExecuteReader(
                CommandBehavior.CloseConnection);

                return dr;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Parameterised connection-string variant; the same reader-owns-connection rule applies.
        /// </summary>
        public static SqlDataReader GetDataReader(string sSorgu,
                                          CommandType ctSorguTipi,
                                          List<SqlParameter> lstParametre,
                                          string sBaglantiCumlesi)
        {
            try
            {
                SqlCommand komut = KomutNesnesiOlustur(sSorgu,
                                                       ctSorguTipi, null,
                                                       sBaglantiCumlesi);

                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                SqlDataReader dr = komut.ExecuteReader(
                CommandBehavior.CloseConnection);

                return dr;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region GetDataSet
        /// <summary>
        /// Fills one DataTable and wraps it in a new DataSet, so a successful result holds exactly
        /// one table, loaded from the first result set only. Any exception from Fill returns null
        /// rather than a partly filled set.
        /// </summary>
        public static DataSet GetDataSet(string sSorgu,
                                         CommandType ctSorguTipi)
        {
            DataTable dt = new DataTable();
            DataSet ds = new DataSet();
            // Command creation sits outside the try, so exceptions from KomutNesnesiOlustur or
            // SqlConnHelper reach the caller instead of becoming null. The using disposes the
            // command but not its connection.
            using (SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi))
            {
                using (SqlDataAdapter da = new SqlDataAdapter(komut))
                {
                    try
                    {
                        // Fill opens a closed connection and closes it afterwards, but leaves an
                        // already open one open, so the connection ends in the state it started
                        // in.
                        da.Fill(dt);
                        // The table is added only after Fill succeeds; on failure ds becomes null
                        // and the partly filled table is dropped.
                        ds.Tables.Add(dt);
                    }
                    catch (Exception)
                    {
                        ds = null;
                    }
                }
            }
            return ds;
        }
        /// <summary>
        /// The caller's connection keeps its open or closed state through Fill, and disposing the
        /// command does not close it.
        /// </summary>
        public static DataSet GetDataSet(string sSorgu,
                                         CommandType ctSorguTipi,
                                         SqlConnection scSqlBaglanti)
        {
            DataTable dt = new DataTable();
            DataSet ds = new DataSet();
            using (SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, scSqlBaglanti))
            {
                using (SqlDataAdapter da = new SqlDataAdapter(komut))
                {
                    try
                    {
                        da.Fill(dt);
                        ds.Tables.Add(dt);
                    }
                    catch (Exception)
                    {
                        ds = null;
                    }
                }
            }
            return ds;
        }
        /// <summary>
        /// Connection-string variant of the single-table DataSet load; failure inside Fill gives
        /// null.
        /// </summary>
        public static DataSet GetDataSet(string sSorgu,
                                         CommandType ctSorguTipi,
                                         string sBaglantiCumlesi)
        {
            DataTable dt = new DataTable();
            DataSet ds = new DataSet();
            using (SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, null, sBaglantiCumlesi))
            {
                using (SqlDataAdapter da = new SqlDataAdapter(komut))
                {
                    try
                    {
                        da.Fill(dt);
                        ds.Tables.Add(dt);
                    }
                    catch (Exception)
                    {
                        ds = null;
                    }
                }
            }
            return ds;
        }
        /// <summary>
        /// Parameters are added outside the try, so a null list or a parameter already owned by
        /// another command throws to the caller instead of returning null.
        /// </summary>
        public static DataSet GetDataSet(string sSorgu,
                                         CommandType ctSorguTipi,
                                         List<SqlParameter> lstParametre)
        {
            DataTable dt = new DataTable();
            DataSet ds = new DataSet();
            using (SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi))
            {
                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                using (SqlDataAdapter da = new SqlDataAdapter(komut))
                {
                    try
                    {
                        da.Fill(dt);
                        ds.Tables.Add(dt);
                    }
                    catch (Exception)
                    {
                        ds = null;
                    }
                }
            }
            return ds;
        }
        /// <summary>
        /// Parameterised load on the caller's connection; only exceptions raised by Fill are turned
        /// into null.
        /// </summary>
        public static DataSet GetDataSet(string sSorgu,
                                         CommandType ctSorguTipi,
                                         List<SqlParameter> lstParametre,
                                         SqlConnection scSqlBaglanti)
        {
            DataTable dt = new DataTable();
            DataSet ds = new DataSet();
            using (SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, scSqlBaglanti))
            {
                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                using (SqlDataAdapter da = new SqlDataAdapter(komut))
                {
                    try
                    {
                        da.Fill(dt);
                        ds.Tables.Add(dt);
                    }
                    catch (Exception)
                    {
                        ds = null;
                    }
                }
            }
            return ds;
        }
        /// <summary>
        /// Parameterised connection-string variant with the same null-on-Fill-failure rule.
        /// </summary>
        public static DataSet GetDataSet(string sSorgu,
                                         CommandType ctSorguTipi,
                                         List<SqlParameter> lstParametre,
                                         string sBaglantiCumlesi)
        {
            DataTable dt = new DataTable();
            DataSet ds = new DataSet();
            using (SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, null, sBaglantiCumlesi))
            {
                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                using (SqlDataAdapter da = new SqlDataAdapter(komut))
                {
                    try
                    {
                        da.Fill(dt);
                        ds.Tables.Add(dt);
                    }
                    catch (Exception)
                    {
                        ds = null;
                    }
                }
            }
            return ds;
        }
        #endregion
        #region GetDataTable
        /// <summary>
        /// Loads the whole result into a new DataTable. An empty result still gives a table with
        /// its columns and zero rows; any exception from Fill gives null instead.
        /// </summary>
        public static DataTable GetDataTable(string sSorgu,
                                             CommandType ctSorguTipi = CommandType.Text)
        {
            DataTable data = new DataTable();
            using (SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi))
            {
                using (SqlDataAdapter da = new SqlDataAdapter(komut))
                {
                    try
                    {
                        // The table is filled in place, so on success the caller receives the same
                        // instance created above.
                        da.Fill(data);
                    }
                    catch (Exception)
                    {
                        data = null;
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// Uses the caller's connection; Fill restores that connection's open or closed state when
        /// it finishes.
        /// </summary>
        public static DataTable GetDataTable(string sSorgu,
                                             CommandType ctSorguTipi,
                                             SqlConnection scSqlBaglanti)
        {
            DataTable data = new DataTable();
            using (SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, scSqlBaglanti))
            {
                using (SqlDataAdapter da = new SqlDataAdapter(komut))
                {
                    try
                    {
                        da.Fill(data);
                    }
                    catch (Exception)
                    {
                        data = null;
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// Connection-string variant; exceptions while building the command escape, and Fill
        /// exceptions become null.
        /// </summary>
        public static DataTable GetDataTable(string sSorgu,
                                             CommandType ctSorguTipi,
                                             string sBaglantiCumlesi)
        {
            DataTable data = new DataTable();
            using (SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, null, sBaglantiCumlesi))
            {
                using (SqlDataAdapter da = new SqlDataAdapter(komut))
                {
                    try
                    {
                        da.Fill(data);
                    }
                    catch (Exception)
                    {
                        data = null;
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// Unlike the other overloads, this one catches only SqlException around Fill, so any other
        /// exception type propagates to the caller and through the GetDataRow and GetDataCell
        /// overloads that use it.
        /// </summary>
        public static DataTable GetDataTable(string sSorgu,
                                             CommandType ctSorguTipi,
                                             List<SqlParameter> lstParametre)
        {
            DataTable data = new DataTable();
            using (SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi))
            {
                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                using (SqlDataAdapter da = new SqlDataAdapter(komut))
                {
                    try
                    {
                        da.Fill(data);
                    }
                    catch (SqlException)
                    {
                        data = null;
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// Parameterised variant on the caller's connection that catches every exception from Fill.
        /// </summary>
        public static DataTable GetDataTable(string sSorgu,
                                             CommandType ctSorguTipi,
                                             List<SqlParameter> lstParametre,
                                             SqlConnection scSqlBaglanti)
        {
            DataTable data = new DataTable();
            using (SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, scSqlBaglanti))
            {
                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                using (SqlDataAdapter da = new SqlDataAdapter(komut))
                {
                    try
                    {
                        da.Fill(data);
                    }
                    catch (Exception)
                    {
                        data = null;
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// Parameterised connection-string variant that catches every exception from Fill.
        /// </summary>
        public static DataTable GetDataTable(string sSorgu,
                                             CommandType ctSorguTipi,
                                             List<SqlParameter> lstParametre,
                                             string sBaglantiCumlesi)
        {
            DataTable data = new DataTable();
            using (SqlCommand komut = KomutNesnesiOlustur(sSorgu, ctSorguTipi, null, sBaglantiCumlesi))
            {
                foreach (SqlParameter prm in lstParametre)
                    komut.Parameters.Add(prm);

                using (SqlDataAdapter da = new SqlDataAdapter(komut))
                {
                    try
                    {
                        da.Fill(data);
                    }
                    catch (Exception)
                    {
                        data = null;
                    }
                }
            }
            return data;
        }
        #endregion
        #region GetDataRow
        /// <summary>
        /// Returns the first row of GetDataTable's result. null means either a failed query or no
        /// rows, and the two cases cannot be told apart here.
        /// </summary>
        public static DataRow GetDataRow(string sSorgu,
                                         CommandType ctSorguTipi = CommandType.Text)
        {
            DataTable dt = new DataTable();
            DataRow row = null;
            dt = GetDataTable(sSorgu, ctSorguTipi);

            if (dt == null) return null;
            if (dt.Rows.Count > 0)
                row = dt.Rows[0];
            // Clearing the local does not detach the row; the returned DataRow still reaches its
            // table through DataRow.Table.
            dt = null;
            return row;
        }
        /// <summary>
        /// Same first-row rule on the caller's connection.
        /// </summary>
        public static DataRow GetDataRow(string sSorgu,
                                         CommandType ctSorguTipi,
                                         SqlConnection scSqlBaglanti)
        {
            DataTable dt = new DataTable();
            DataRow row = null;
            dt = GetDataTable(sSorgu, ctSorguTipi, scSqlBaglanti);

            if (dt == null) return null;
            if (dt.Rows.Count > 0)
                row = dt.Rows[0];
            dt = null;
            return row;
        }
        /// <summary>
        /// Same first-row rule on a connection built from sBaglantiCumlesi.
        /// </summary>
        public static DataRow GetDataRow(string sSorgu,
                                         CommandType ctSorguTipi,
                                         string sBaglantiCumlesi)
        {
            DataTable dt = new DataTable();
            DataRow row = null;
            dt = GetDataTable(sSorgu, ctSorguTipi, sBaglantiCumlesi);

            if (dt == null) return null;
            if (dt.Rows.Count > 0)
                row = dt.Rows[0];
            dt = null;
            return row;
        }
        /// <summary>
        /// Goes through the SqlException-only GetDataTable overload, so failures of other exception
        /// types escape from here instead of giving null.
        /// </summary>
        public static DataRow GetDataRow(string sSorgu,
                                         CommandType ctSorguTipi,
                                         List<SqlParameter> lstParametre)
        {
            DataTable dt = new DataTable();
            DataRow row = null;
            dt = GetDataTable(sSorgu, ctSorguTipi, lstParametre);

            if (dt == null) return null;
            if (dt.Rows.Count > 0)
                row = dt.Rows[0];
            dt = null;
            return row;
        }
        /// <summary>
        /// Parameterised variant on the caller's connection; any Fill failure gives null.
        /// </summary>
        public static DataRow GetDataRow(string sSorgu,
                                         CommandType ctSorguTipi,
                                         List<SqlParameter> lstParametre,
                                         SqlConnection scSqlBaglanti)
        {
            DataTable dt = new DataTable();
            DataRow row = null;
            dt = GetDataTable(sSorgu, ctSorguTipi, lstParametre, scSqlBaglanti);

            if (dt == null) return null;
            if (dt.Rows.Count > 0)
                row = dt.Rows[0];
            dt = null;
            return row;
        }
        /// <summary>
        /// Parameterised connection-string variant; any Fill failure gives null.
        /// </summary>
        public static DataRow GetDataRow(string sSorgu,
                                 CommandType ctSorguTipi,
                                 List<SqlParameter> lstParametre,
                                 string sBaglantiCumlesi)
        {
            DataTable dt = new DataTable();
            DataRow row = null;
            dt = GetDataTable(sSorgu, ctSorguTipi, lstParametre, sBaglantiCumlesi);

            if (dt == null) return null;
            if (dt.Rows.Count > 0)
                row = dt.Rows[0];
            dt = null;
            return row;
        }
        #endregion
        #region GetDataCell
        /// <summary>
        /// Returns the first cell as text using ToString, which formats numbers and dates with the
        /// current culture. Failure, no rows and a NULL cell (DBNull.ToString() is empty) all give
        /// "". Example: a first cell holding the integer 42 gives "42".
        /// </summary>
        public static string GetDataCell(string sSorgu,
                                         CommandType ctSorguTipi = CommandType.Text)
        {
            DataTable dt = new DataTable();
            string Sonuc = "";
            dt = GetDataTable(sSorgu, ctSorguTipi);
            if (dt == null) return "";

            Sonuc = (dt.Rows.Count == 0) ? "" : dt.Rows[0][0].ToString();

            dt = null;
            return Sonuc;
        }
        /// <summary>
        /// Same first-cell rule on the caller's connection.
        /// </summary>
        public static string GetDataCell(string sSorgu,
                                         CommandType ctSorguTipi,
                                         SqlConnection scSqlBaglanti)
        {
            DataTable dt = new DataTable();
            string Sonuc = "";
            dt = GetDataTable(sSorgu, ctSorguTipi, scSqlBaglanti);
            if (dt == null) return "";

            Sonuc = (dt.Rows.Count == 0) ? "" : dt.Rows[0][0].ToString();

            dt = null;
            return Sonuc;
        }
        /// <summary>
        /// Same first-cell rule on a connection built from sBaglantiCumlesi.
        /// </summary>
        public static string GetDataCell(string sSorgu,
                                         CommandType ctSorguTipi,
                                         string sBaglantiCumlesi)
        {
            DataTable dt = new DataTable();
            string Sonuc = "";
            dt = GetDataTable(sSorgu, ctSorguTipi, sBaglantiCumlesi);
            if (dt == null) return "";

            Sonuc = (dt.Rows.Count == 0) ? "" : dt.Rows[0][0].ToString();

            dt = null;
            return Sonuc;
        }
        /// <summary>
        /// Uses the SqlException-only GetDataTable overload, so failures of other exception types
        /// propagate instead of becoming "".
        /// </summary>
        public static string GetDataCell(string sSorgu,
                                         CommandType ctSorguTipi,
                                         List<SqlParameter> lstParametre)
        {
            DataTable dt = new DataTable();
            string Sonuc = "";
            dt = GetDataTable(sSorgu, ctSorguTipi, lstParametre);
            if (dt == null) return "";

            Sonuc = (dt.Rows.Count == 0) ? "" : dt.Rows[0][0].ToString();

            dt = null;
            return Sonuc;
        }
        /// <summary>
        /// Parameterised variant on the caller's connection; any Fill failure gives "".
        /// </summary>
        public static string GetDataCell(string sSorgu,
                                         CommandType ctSorguTipi,
                                         List<SqlParameter> lstParametre,
                                         SqlConnection scSqlBaglanti)
        {
            DataTable dt = new DataTable();
            string Sonuc = "";
            dt = GetDataTable(sSorgu, ctSorguTipi, lstParametre, scSqlBaglanti);
            if (dt == null) return "";

            Sonuc = (dt.Rows.Count == 0) ? "" : dt.Rows[0][0].ToString();

            dt = null;
            return Sonuc;
        }
        /// <summary>
        /// Parameterised connection-string variant; any Fill failure gives "".
        /// </summary>
        public static string GetDataCell(string sSorgu,
                                         CommandType ctSorguTipi,
                                         List<SqlParameter> lstParametre,
                                         string sBaglantiCumlesi)
        {
            DataTable dt = new DataTable();
            string Sonuc = "";
            dt = GetDataTable(sSorgu, ctSorguTipi, lstParametre, sBaglantiCumlesi);
            if (dt == null) return "";

            Sonuc = (dt.Rows.Count == 0) ? "" : dt.Rows[0][0].ToString();

            dt = null;
            return Sonuc;
        }
        #endregion
        #region Parametre İşlemleri
        /// <summary>
        /// Adds a parameter with a name and type but no value. Any exception, such as a null
        /// objCommand, is swallowed and leaves the command unchanged, so the caller gets no signal.
        /// </summary>
        public static void AddParameter_To_SqlCommand(ref SqlCommand objCommand,
                                                      string paramName,
                                                      SqlDbType paramType)
        {
            try
            {
                objCommand.Parameters.Add(new SqlParameter(paramName, paramType));
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// paramLength becomes the parameter's Size, for example 50 for an NVarChar(50) column.
        /// </summary>
        public static void AddParameter_To_SqlCommand(ref SqlCommand objCommand,
                                                     string paramName,
                                                     SqlDbType paramType,
                                                     int paramLength)
        {
            try
            {
                objCommand.Parameters.Add(new SqlParameter(paramName, paramType, paramLength));
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Finds the parameter by name, so it must already have been added, for instance with
        /// AddParameter_To_SqlCommand. An unknown name makes the indexer throw; the exception is
        /// swallowed and no value is set.
        /// </summary>
        public static void Set_SqlCommandParameter_Value(ref SqlCommand objCommand,
                                                         string paramName,
                                                         object objValue)
        {
            try
            {
                objCommand.Parameters[paramName].Value = objValue;
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region RecordCount-IsRecordExist
        /// <summary>
        /// İstenilen tablodaki satır sayısını döndürür.
        /// </summary>
        /// <param name="sSorgu"> Sorgu metini.</param>
        /// <param name="ctSorguTipi"> Sorgu Tipi="Text,StoredProcedure,TableDirect".</param>
        /// <param name="lstParametre"> varsa parametreler</param>
        public static long RecordCount(string sSorgu,
                                       CommandType ctSorguTipi = CommandType.Text,
                                       List<SqlParameter> lstParametre = null)
        {
            // Converts the first cell to a count rather than counting rows, so the query must
            // return the count itself, e.g. SELECT COUNT(*). A null list selects the overload
            // without parameters. A cell of 7 gives 7, no rows (null) gives 0 through
            // Convert.ToInt64, and a NULL or non-numeric cell throws inside Convert and becomes 0.
            // ExecuteScalar's rethrown errors also become 0.
            long kaydet = 0;
            try
            {
                kaydet = (lstParametre == null)
                    ? Convert.ToInt64(ExecuteScalar(sSorgu, ctSorguTipi))
                    : Convert.ToInt64(ExecuteScalar(sSorgu, ctSorguTipi, lstParametre));
            }
            catch (Exception)
            {
                kaydet = 0;
            }
            return kaydet;
        }

        /// <summary>
        /// İstenilen tabloda kayıt olup olmadığını öğrenmek için kullanılır.
        /// </summary>
        /// <param name="sSorgu"> Sorgu metini.</param>
        /// <param name="ctSorguTipi"> Sorgu Tipi="Text,StoredProcedure,TableDirect".</param>
        /// <param name="lstParametre"> Varsa metametreler</param>
        public static bool IsRecordExist(string sSorgu,
                                         CommandType ctSorguTipi = CommandType.Text,
                                         List<SqlParameter> lstParametre = null)
        {
            bool recordIsExist = false;
            try
            {
                // Any count above zero means true. Because the first cell is converted, a query
                // like SELECT Id that returns an Id of 0 yields false even though a row exists.
                long lSatirSayisi = RecordCount(sSorgu, ctSorguTipi, lstParametre);
                recordIsExist = (lSatirSayisi > 0);
            }
            catch (Exception)
            {
                recordIsExist = false;
            }
            return recordIsExist;
        }
        #endregion
        #region SQLInjection
        /// <summary>
        /// Strips characters rather than escaping them: removes ', \, =, -- and %, and turns commas
        /// into periods. Replacements run in sequence, so "-'-" loses its quote to become "--",
        /// which the next step removes, leaving "". Other examples: "O'Brien" gives "OBrien" and
        /// "1,5" gives "1.5". A null input throws.
        /// </summary>
        public static string SQLInjection(string sGelen)
        {
            sGelen = sGelen.Replace("'", "");
            sGelen = sGelen.Replace(@"\", "");
            sGelen = sGelen.Replace("=", "");
            sGelen = sGelen.Replace("--", "");
            sGelen = sGelen.Replace("%", "");
            sGelen = sGelen.Replace(",", ".");
            return sGelen;
        }
        #endregion
        #region Type To DBType
        /// <summary>
        /// Parses the type's short name as a DbType member name. typeof(int).Name is "Int32",
        /// giving DbType.Int32, and typeof(string) gives DbType.String. Names with no matching
        /// member, such as "Nullable`1" for int? or "Byte[]" for byte[], land in the catch and give
        /// DbType.Object. A null t also ends there.
        /// </summary>
        public static DbType TypeToDbType(Type t)
        {
            DbType type;
            try
            {
                type = (DbType)Enum.Parse(typeof(DbType), t.Name);
            }
            catch
            {
                type = DbType.Object;
            }
            return type;
        }
        #endregion
        #endregion
    }
}
