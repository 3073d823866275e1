// Veritabanı testlerinin ortamı: SQL Server yerine geçen sunucu, yeni bir dosya ve şema ile, test yapılandırmasındaki portta.
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalteRex.Tests
{
    /// <summary>
    /// Starts one StandInServer for the whole collection, on the port from the configured
    /// connection string, with a new temp file and the two SQL scripts; its static helpers let
    /// tests seed and read data without SqlDbHelper.
    /// </summary>
    public class VeritabaniFixture : IDisposable
    {
        /// <summary>
        /// Read from the test configuration's connectionStringQuadero entry; if the entry is
        /// missing, this line throws.
        /// </summary>
        public static readonly string BaglantiCumlesi = ConfigurationManager.ConnectionStrings["connectionStringQuadero"].ConnectionString;
        readonly string dosya = Path.GetTempFileName();
        readonly StandInServer sunucu;

        public VeritabaniFixture()
        {
            string sql = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sql");
            // DataSource must be "host,port": "localhost,14330" gives 14330, while a value without
            // a comma makes Split(',')[1] throw IndexOutOfRangeException.
            int port = int.Parse(new SqlConnectionStringBuilder(BaglantiCumlesi).DataSource.Split(',')[1]);
            sunucu = new StandInServer(port, dosya, Path.Combine(sql, "MEDISOFT.sql"), Path.Combine(sql, "PATIENTDB.sql"));
            sunucu.Start();
        }

        public void Dispose()
        {
            // Pooled connections are released before the server stops and its file is deleted.
            SqlConnection.ClearAllPools();
            sunucu.Stop();
            File.Delete(dosya);
        }

        public static void Calistir(string sql, params SqlParameter[] parametreler)
        {
            using (var baglanti = new SqlConnection(BaglantiCumlesi))
            using (var komut = new SqlCommand(sql, baglanti))
            {
                komut.Parameters.AddRange(parametreler);
                baglanti.Open();
                komut.ExecuteNonQuery();
            }
        }

        public static DataTable Sorgu(string sql)
        {
            var tablo = new DataTable();
            using (var adapter = new SqlDataAdapter(sql, BaglantiCumlesi))
                adapter.Fill(tablo);
            return tablo;
        }

        public static void Temizle()
        {
            // Empties every table the tests touch, including one reached by a four-part name in
            // another database.
            Calistir("DELETE FROM HKIMLIK; DELETE FROM CARI; DELETE FROM TKANGRUBU; DELETE FROM HENTEGRASYON; " +
                "DELETE FROM SERVISENTEGRASYONHATALARI; DELETE FROM [ALVIVIO].[PATIENTDB].[DBO].[PATIENT_INTERFACE]");
        }
    }

    [CollectionDefinition("Veritabani")]
    public class VeritabaniKoleksiyonu : ICollectionFixture<VeritabaniFixture>
    {
    }
}
