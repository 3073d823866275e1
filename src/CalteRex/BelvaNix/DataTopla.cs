/*
 * Copies patient records that were recently created or changed in the local database into a
 * partner interface table, and logs each transfer that went through back in the local database.
 * CollectDataToBeSend reads local patients touched in the last 20 minutes, then reads the protocol
 * numbers the interface table received in the same window. It uses those numbers to split the
 * local rows into new admissions and already-sent patients. Each group is inserted into the
 * interface table one row at a time, with an event label that tells admissions from updates. Rows
 * whose insert failed are pruned from parallel copies, and those copies drive the HENTEGRASYON log
 * inserts; database errors are caught and logged through HataKaydet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace CalteRex.BelvaNix
{
    /// <summary>
    /// Reads two connection strings inherited from Base: connectionStringQuadero serves the local
    /// patient tables and the HENTEGRASYON log, and connectionStringVelbedex serves the
    /// PATIENT_INTERFACE table.
    /// </summary>
    public class DataTopla:Base
    {
        /// <summary>
        /// Runs one full transfer pass. Every step opens and disposes its own connection, so a call
        /// leaves no connection open and shares none with the next call.
        /// </summary>
        public void CollectDataToBeSend(string peryot,string v1)
        {
                // Picks patients whose KYTTARIH or SGTARIH is later than the database server clock
                // minus 20 minutes. The LEFT JOINs keep patients that have no matching CARI or
                // TKANGRUBU row; for those patients the joined columns come back as DBNull.
                string query = "SELECT HKIMLIKID, HADI, HSOYADI, HDYERI, HDTARIHI, HCINSIYETI, HANAADI, HBABAADI, KANGRUBU, UNVANI, HTCKIMLIKNO, HCEP, HEMAIL, HEVADRES, HEVULKE, HEVIL, HEVILCE, HEVPKODU, KYTTARIH, UYRUKKODU, HKIL, HKILCE, SGTARIH " +
                    "FROM HKIMLIK AS HK " +
                    "LEFT JOIN CARI ON CARI.CARIID = HK.HKCARIID " +
                    "LEFT JOIN TKANGRUBU ON TKANGRUBU.KANGRUBUID = HK.HKANGRUBUID " +
                    "WHERE KYTTARIH> DATEADD(MINUTE, -20, GETDATE()) OR SGTARIH >DATEADD(MINUTE,-20,GETDATE())";
                // If the local read below fails, myTable stays empty, because that catch only logs
                // the error and carries on.
                DataTable myTable = new DataTable();

                try
                {
                    using (SqlConnection MyCnnct = new SqlConnection(connectionStringQuadero)) //Open connection to Local DB
                    {
                        using (SqlCommand MyCmnd = new SqlCommand(query, MyCnnct))
                        {
                            MyCmnd.CommandType = CommandType.Text;
                            // CommandTimeout counts seconds, so 6000 lets a command run for 100
                            // minutes before SqlClient gives up.
                            MyCmnd.CommandTimeout = 6000;
                            MyCnnct.Open();
                            using (SqlDataReader dReader = MyCmnd.ExecuteReader())
                            {
                                myTable.Load(dReader);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // A failed local read does not end the pass. With myTable empty, every later
                    // table is empty too, and no insert runs.
                    HataKaydet.SistemHataKaydet(exc.Message);
                }
                // Fetches the protocol numbers that reached the interface table within the same
                // 20-minute window. These numbers decide which local rows count as already sent.
                query = "SELECT  PROTOKOLNO FROM [ALVIVIO].[PATIENTDB].[DBO].[PATIENT_INTERFACE] WHERE CREATEDATE >DATEADD(MINUTE,-20,GETDATE())";

                DataTable myTableOutSide = new DataTable();

                try
                {
                    using (SqlConnection MyCnnct = new SqlConnection(connectionStringVelbedex))
                    {
                        using (SqlCommand MyCmnd = new SqlCommand(query, MyCnnct))
                        {
                            MyCmnd.CommandType = CommandType.Text;
                            MyCmnd.CommandTimeout = 6000;
                            MyCnnct.Open();
                            using (SqlDataReader dReader = MyCmnd.ExecuteReader())
                            {
                                myTableOutSide.Load(dReader);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    HataKaydet.SistemHataKaydet(exc.Message);
                    // Unlike the first read, a failure here ends the pass, because the split into
                    // new and already-sent rows depends on this list.
                    return;
                }

                // Clone copies only the schema. All four tables therefore start empty with
                // myTable's columns, which lets rows be copied in through ItemArray.
                DataTable myAddTable = myTable.Clone();
                DataTable myUpTable = myTable.Clone();
                // The HEntegrasyon copies get the same rows as the send tables. They are pruned
                // when a send fails, and the log inserts read them afterwards.
                DataTable HEntegrasyonAddTable = myTable.Clone(); //HENTEGRASYON data kopyalama
                DataTable HEntegrasyonUpTable = myTable.Clone(); //HENTEGRASYON data kopyalama

                string syntax = "";
                bool hastaVar = false;


                // Builds an IN list from the protocol numbers. For example, rows 101 and 205 give
                // "(101,205)", with Remove dropping the trailing comma. With no rows, "(" loses
                // its only character and the string ends as ")". hastaVar then stays false, and
                // the list is not used.
                syntax = "(";
                for (int i = 0; i < myTableOutSide.Rows.Count; i++)
                {
                    hastaVar = true;
                    syntax = syntax + myTableOutSide.Rows[i]["PROTOKOLNO"] + ",";
                }
                syntax = syntax.Remove(syntax.Length - 1);
                syntax += ")";

                if (hastaVar == true)
                {
                    // DataTable.Select takes a filter expression, so myRecords holds the local
                    // patients whose HKIMLIKID is not among the recent protocol numbers. These
                    // rows are sent as admissions.
                    DataRow[] myRecords = myTable.Select("HKIMLIKID NOT IN" + syntax);

                    foreach (DataRow row in myRecords)
                    {
                        myAddTable.Rows.Add(row.ItemArray);
                        HEntegrasyonAddTable.Rows.Add(row.ItemArray);
                    }

                    // Rebuilds the list from the same unchanged rows, so it yields the same string
                    // as the first loop.
                    syntax = "(";
                    for (int i = 0; i < myTableOutSide.Rows.Count; i++)
                    {
                        syntax = syntax + myTableOutSide.Rows[i]["PROTOKOLNO"] + ",";
                    }

                    syntax = syntax.Remove(syntax.Length - 1);
                    syntax += ")";

                    // Local rows whose id already appears among the recent interface rows go to
                    // the update group instead.
                    DataRow[] myUpdateRecords = myTable.Select("HKIMLIKID IN " + syntax);

                    foreach (DataRow row in myUpdateRecords)
                    {
                        myUpTable.Rows.Add(row.ItemArray);
                        HEntegrasyonUpTable.Rows.Add(row.ItemArray);
                    }
                }
                else
                {
                    // With no recent interface rows, every local row is treated as new. Select()
                    // without a filter returns all rows.
                    DataRow[] myRecords = myTable.Select();

                    foreach (DataRow row in myRecords)
                    {
                        myAddTable.Rows.Add(row.ItemArray);
                        HEntegrasyonAddTable.Rows.Add(row.ItemArray);
                    }
                }
                // The list is replaced for every row below. Clear after each command only empties
                // that row's own list.
                List<SqlParameter> parameters = new List<SqlParameter>();

                foreach (DataRow row in myAddTable.Rows)
                {
                    // Sends one insert per patient. Values travel as SqlParameters rather than
                    // inside the statement text, so quotes in names do not change the SQL.
                    string sql = "INSERT INTO [ALVIVIO].[PATIENTDB].[DBO].[PATIENT_INTERFACE]" +
                        "(HOSPITAL_ID, PROTOKOLNO,NAME, SURNAME, BIRTHPLACE,  BIRTHDATE, GENDER, MOTHERNAME, FATHERNAME " +
                        ",BLOODGROUP, INSURANCE, PRIMARY_DOCTOR, TCNO, PHONE, EMAIL, ADDRESS, COUNTRY, CITY, TOWN, POSTCODE" +
                        ",  NATIONALITY, IDENTITYCITY, IDENTITYTOWN, TRANSFEREVENT, TRANSFERSTATUS)" +
                        "VALUES" +
                        "(@HOSPITAL_ID, @PROTOKOLNO, @NAME, @SURNAME, @BIRTHPLACE, @BIRTHDATE, @GENDER, @MOTHERNAME, @FATHERNAME" +
                        ", @BLOODGROUP, @INSURANCE, @PRIMARY_DOCTOR, @TCNO, @PHONE, @EMAIL, @ADDRESS, @COUNTRY, @CITY, @TOWN, @POSTCODE" +
                        ", @NATIONALITY, @IDENTITYCITY, @IDENTITYTOWN, @TRANSFEREVENT, @TRANSFERSTATUS)";

                    // Maps local columns to interface columns. HOSPITAL_ID is a fixed 4,
                    // PRIMARY_DOCTOR is always empty, and TRANSFEREVENT "HASTA KABUL" marks an
                    // admission. PROTOKOLNO takes the local HKIMLIKID, which is what the IN list
                    // above is matched against. A DataRow indexer returns DBNull.Value rather than
                    // null, and DBNull.ToString() is empty, so missing text columns arrive as
                    // empty strings. BIRTHDATE is the only column compared with DBNull; it is sent
                    // as SQL NULL when missing.
                    parameters = new List<SqlParameter>(){
                    new SqlParameter("@HOSPITAL_ID", 4),
                    new SqlParameter("@PROTOKOLNO", row["HKIMLIKID"] == null ? 0 : Convert.ToInt32( row["HKIMLIKID"].ToString())),
                    new SqlParameter("@NAME",  row["HADI"] == null ? "" :  row["HADI"].ToString()),
                    new SqlParameter("@SURNAME",  row["HSOYADI"]==null ? "" : row["HSOYADI"].ToString() ),
                    new SqlParameter("@BIRTHPLACE", row["HDYERI"]==null ? "" : row["HDYERI"].ToString()),
                    new SqlParameter("@BIRTHDATE", row["HDTARIHI"] == DBNull.Value ? (object)DBNull.Value : Convert.ToDateTime(row["HDTARIHI"].ToString())),
                    new SqlParameter("@GENDER",  row["HCINSIYETI"]==null ? "" : row["HCINSIYETI"].ToString()),
                    new SqlParameter("@MOTHERNAME", row["HANAADI"]==null ? "" : row["HANAADI"].ToString() ),
                    new SqlParameter("@FATHERNAME",  row["HBABAADI"] == null ? "" : row["HBABAADI"].ToString()),
                    new SqlParameter("@BLOODGROUP",  row["KANGRUBU"]==null ? "" : row["KANGRUBU"].ToString()),
                    new SqlParameter("@INSURANCE",  row["UNVANI"] == null ? "" : row["UNVANI"].ToString() ),
                    new SqlParameter("@PRIMARY_DOCTOR","" ),
                    new SqlParameter("@TCNO", row["HTCKIMLIKNO"].ToString()),
                    new SqlParameter("@PHONE", row["HCEP"]==null ? "" : row["HCEP"].ToString()),
                    new SqlParameter("@EMAIL", row["HEMAIL"] == null ? "" : row["HEMAIL"].ToString()),
                    new SqlParameter("@ADDRESS", row["HEVADRES"]==null ? "" : row["HEVADRES"].ToString()),
                    new SqlParameter("@COUNTRY", row["HEVULKE"]==null ? "" : row["HEVULKE"].ToString()),
                    new SqlParameter("@CITY", row["HEVIL"]==null ? "" : row["HEVIL"].ToString()),
                    new SqlParameter("@TOWN", row["HEVILCE"]==null ? "" : row["HEVILCE"].ToString()),
                    new SqlParameter("@POSTCODE", row["HEVPKODU"]==null ? "" : row["HEVPKODU"].ToString()),
                    new SqlParameter("@NATIONALITY", row["UYRUKKODU"]==null ? "" : row["UYRUKKODU"].ToString()),
                    new SqlParameter("@IDENTITYCITY", row["HKIL"]==null ? "" : row["HKIL"].ToString() ),
                    new SqlParameter("@IDENTITYTOWN", row["HKILCE"]==null ? "" : row["HKILCE"].ToString() ),
                    new SqlParameter("@TRANSFEREVENT", "HASTA KABUL"),
                    new SqlParameter("@TRANSFERSTATUS", "NEW")
                    };
                    // Each row gets its own connection and try block, so one failed insert does
                    // not stop the remaining rows.
                    try
                    {
                        using (SqlConnection MyCnnct = new SqlConnection(connectionStringVelbedex)) //Open connection to remote DB
                        {
                            using (SqlCommand MyCmnd = new SqlCommand(sql, MyCnnct))
                            {
                                MyCmnd.Parameters.AddRange(parameters.ToArray());

                                MyCmnd.CommandType = CommandType.Text;
                                MyCmnd.CommandTimeout = 6000;
                                MyCnnct.Open();
                                MyCmnd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        HataKaydet.SistemHataKaydet(ex.Message);
                        // Removes the failed patient from HEntegrasyonAddTable by a filter such as
                        // "HKIMLIKID = 123". Delete on a row still in the Added state detaches it
                        // at once, so the log loop below never sees that row. Index [0] relies on
                        // the row being present, which holds because both tables were filled from
                        // the same records.
                        HEntegrasyonAddTable.Select("HKIMLIKID = " + row["HKIMLIKID"])[0].Delete();
                    }
                    parameters.Clear();
                }


                // A log row is written only for a patient whose partner insert worked.
                foreach (DataRow row in HEntegrasyonAddTable.Rows)
                {
                    // Logs the admission locally with the patient's own KYTTARIH as the record
                    // date. A failure here is only logged, and the interface row already sent
                    // stays in place.
                    string sql = "INSERT INTO HENTEGRASYON (HKIMLIKID, KAYITTARIHI, DURUM)" +
                        "VALUES" +
                        "(@HKIMLIKID, @KAYITTARIHI, @DURUM)";
                    parameters = new List<SqlParameter>(){
                    new SqlParameter("@HKIMLIKID",Convert.ToInt32(row["HKIMLIKID"].ToString())),
                    new SqlParameter("@KAYITTARIHI", Convert.ToDateTime(row["KYTTARIH"].ToString())),
                    new SqlParameter("@DURUM","HASTA KABUL")
                    };
                    try
                    {
                        using (SqlConnection MyCnnct = new SqlConnection(connectionStringQuadero)) //Open connection to Quadero DB
                        {
                            using (SqlCommand MyCmnd = new SqlCommand(sql, MyCnnct))
                            {
                                MyCmnd.Parameters.AddRange(parameters.ToArray());

                                MyCmnd.CommandType = CommandType.Text;
                                MyCmnd.CommandTimeout = 6000;
                                MyCnnct.Open();
                                MyCmnd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex) { HataKaydet.SistemHataKaydet(ex.Message); }
                    parameters.Clear();
                }



                // Updates repeat the same insert with TRANSFEREVENT "HASTA GUNCELLEME". Because
                // the statement is an INSERT, the interface table gets an additional row rather
                // than a change to the earlier one.
                foreach (DataRow row in myUpTable.Rows)
                {
                    string sql = "INSERT INTO [ALVIVIO].[PATIENTDB].[DBO].[PATIENT_INTERFACE]" +
                        "(HOSPITAL_ID, PROTOKOLNO,NAME, SURNAME, BIRTHPLACE,  BIRTHDATE, GENDER, MOTHERNAME, FATHERNAME " +
                        ",BLOODGROUP, INSURANCE, PRIMARY_DOCTOR, TCNO, PHONE, EMAIL, ADDRESS, COUNTRY, CITY, TOWN, POSTCODE" +
                        ",  NATIONALITY, IDENTITYCITY, IDENTITYTOWN, TRANSFEREVENT, TRANSFERSTATUS)" +
                        "VALUES" +
                        "(@HOSPITAL_ID, @PROTOKOLNO, @NAME, @SURNAME, @BIRTHPLACE, @BIRTHDATE, @GENDER, @MOTHERNAME, @FATHERNAME" +
                        ", @BLOODGROUP, @INSURANCE, @PRIMARY_DOCTOR, @TCNO, @PHONE, @EMAIL, @ADDRESS, @COUNTRY, @CITY, @TOWN, @POSTCODE" +
                        ", @NATIONALITY, @IDENTITYCITY, @IDENTITYTOWN, @TRANSFEREVENT, @TRANSFERSTATUS)";

                    parameters = new List<SqlParameter>(){
                    new SqlParameter("@HOSPITAL_ID", 4),
                    new SqlParameter("@PROTOKOLNO", row["HKIMLIKID"] == null ? 0 : Convert.ToInt32( row["HKIMLIKID"].ToString())),
                    new SqlParameter("@NAME",  row["HADI"] == null ? "" :  row["HADI"].ToString()),
                    new SqlParameter("@SURNAME",  row["HSOYADI"]==null ? "" : row["HSOYADI"].ToString() ),
                    new SqlParameter("@BIRTHPLACE", row["HDYERI"]==null ? "" : row["HDYERI"].ToString()),
                    new SqlParameter("@BIRTHDATE", row["HDTARIHI"] == DBNull.Value ? (object)DBNull.Value : Convert.ToDateTime(row["HDTARIHI"].ToString())),
                    new SqlParameter("@GENDER",  row["HCINSIYETI"]==null ? "" : row["HCINSIYETI"].ToString()),
                    new SqlParameter("@MOTHERNAME", row["HANAADI"]==null ? "" : row["HANAADI"].ToString() ),
                    new SqlParameter("@FATHERNAME",  row["HBABAADI"] == null ? "" : row["HBABAADI"].ToString()),
                    new SqlParameter("@BLOODGROUP",  row["KANGRUBU"]==null ? "" : row["KANGRUBU"].ToString()),
                    new SqlParameter("@INSURANCE",  row["UNVANI"] == null ? "" : row["UNVANI"].ToString() ),
                    new SqlParameter("@PRIMARY_DOCTOR","" ),
                    new SqlParameter("@TCNO", row["HTCKIMLIKNO"].ToString()),
                    new SqlParameter("@PHONE", row["HCEP"]==null ? "" : row["HCEP"].ToString()),
                    new SqlParameter("@EMAIL", row["HEMAIL"] == null ? "" : row["HEMAIL"].ToString()),
                    new SqlParameter("@ADDRESS", row["HEVADRES"]==null ? "" : row["HEVADRES"].ToString()),
                    new SqlParameter("@COUNTRY", row["HEVULKE"]==null ? "" : row["HEVULKE"].ToString()),
                    new SqlParameter("@CITY", row["HEVIL"]==null ? "" : row["HEVIL"].ToString()),
                    new SqlParameter("@TOWN", row["HEVILCE"]==null ? "" : row["HEVILCE"].ToString()),
                    new SqlParameter("@POSTCODE", row["HEVPKODU"]==null ? "" : row["HEVPKODU"].ToString()),
                    new SqlParameter("@NATIONALITY", row["UYRUKKODU"]==null ? "" : row["UYRUKKODU"].ToString()),
                    new SqlParameter("@IDENTITYCITY", row["HKIL"]==null ? "" : row["HKIL"].ToString() ),
                    new SqlParameter("@IDENTITYTOWN", row["HKILCE"]==null ? "" : row["HKILCE"].ToString() ),
                    new SqlParameter("@TRANSFEREVENT", "HASTA GUNCELLEME"),
                    new SqlParameter("@TRANSFERSTATUS", "NEW")
                    };

                    try
                    {
                        using (SqlConnection MyCnnct = new SqlConnection(connectionStringVelbedex)) //Open connection to remote DB
                        {
                            using (SqlCommand MyCmnd = new SqlCommand(sql, MyCnnct))
                            {
                                MyCmnd.Parameters.AddRange(parameters.ToArray());

                                MyCmnd.CommandType = CommandType.Text;
                                MyCmnd.CommandTimeout = 6000;
                                MyCnnct.Open();
                                MyCmnd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        HataKaydet.SistemHataKaydet(ex.Message);
                        // Applies the same pruning as for admissions, so only updates that reached
                        // the interface table are logged.
                        HEntegrasyonUpTable.Select("HKIMLIKID = " + row["HKIMLIKID"])[0].Delete();
                    }
                    parameters.Clear();
                }

                foreach (DataRow row in HEntegrasyonUpTable.Rows)
                {
                    // Update log rows also carry GUNCELLEMETARIHI, taken from SGTARIH, together
                    // with a status text marking a change to patient data.
                    string sql = "INSERT INTO HENTEGRASYON (HKIMLIKID, KAYITTARIHI, DURUM, GUNCELLEMETARIHI)" +
                        "VALUES" +
                        "(@HKIMLIKID, @KAYITTARIHI, @DURUM, @GUNCELLEMETARIHI)";
                    // Parameters bind by name, so listing @GUNCELLEMETARIHI before @DURUM does not
                    // matter. A DBNull SGTARIH is sent as SQL NULL.
                    parameters = new List<SqlParameter>(){
                    new SqlParameter("@HKIMLIKID",Convert.ToInt32(row["HKIMLIKID"].ToString())),
                    new SqlParameter("@KAYITTARIHI", Convert.ToDateTime(row["KYTTARIH"].ToString())),
                    new SqlParameter("@GUNCELLEMETARIHI", row["SGTARIH"] == DBNull.Value ? (object)DBNull.Value : Convert.ToDateTime(row["SGTARIH"].ToString())),
                    new SqlParameter("@DURUM","HASTA BİLGİLERİ GÜNCELLEME")
                    };
                    try
                    {
                        using (SqlConnection MyCnnct = new SqlConnection(connectionStringQuadero)) //Open connection to Quadero DB
                        {
                            using (SqlCommand MyCmnd = new SqlCommand(sql, MyCnnct))
                            {
                                MyCmnd.Parameters.AddRange(parameters.ToArray());

                                MyCmnd.CommandType = CommandType.Text;
                                MyCmnd.CommandTimeout = 6000;
                                MyCnnct.Open();
                                MyCmnd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex) { HataKaydet.SistemHataKaydet(ex.Message); }
                    parameters.Clear();
                }
        }
    }
}
