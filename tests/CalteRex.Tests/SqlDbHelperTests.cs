// SqlDbHelper'ın veritabanı üzerindeki aileleri: varsayılan bağlantı, bağlantı cümlesi ve çağıranın bağlantısı; parametreli ve parametresiz.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace CalteRex.Tests
{
    /// <summary>
    /// Joining the "Veritabani" collection gives these tests the shared VeritabaniFixture server,
    /// which must be running before any SqlDbHelper call.
    /// </summary>
    [Collection("Veritabani")]
    public class SqlDbHelperTests : IDisposable
    {
        /// <summary>
        /// Ordering by CARIID makes the first row SGK (id 1), which the scalar, reader, row and
        /// cell checks expect.
        /// </summary>
        const string Sorgu = "SELECT UNVANI FROM CARI ORDER BY CARIID";
        const string ParametreliSorgu = "SELECT UNVANI FROM CARI WHERE CARIID = @CARIID";
        const string Guncelle = "UPDATE CARI SET UNVANI = @UNVANI WHERE CARIID = @CARIID";
        /// <summary>
        /// The missing table makes the server fail, which is used to check each helper's failure
        /// result.
        /// </summary>
        const string HataliSorgu = "SELECT UNVANI FROM YOKTABLO";
        /// <summary>
        /// Cumle goes to the string overloads; the overloads without a connection argument are
        /// expected to reach the same database, since they see the same seeded rows.
        /// </summary>
        static readonly string Cumle = VeritabaniFixture.BaglantiCumlesi;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own connection, opened
        /// in the constructor and disposed in Dispose.
        /// </summary>
        readonly SqlConnection baglanti = new SqlConnection(Cumle);

        /// <summary>
        /// Each test starts from exactly two rows, 1 SGK and 2 BAĞKUR, because Temizle empties the
        /// tables before seeding.
        /// </summary>
        public SqlDbHelperTests()
        {
            VeritabaniFixture.Temizle();
            foreach (var cari in new[] { Tuple.Create(1, "SGK"), Tuple.Create(2, "BAĞKUR") })
                VeritabaniFixture.Calistir("INSERT INTO CARI (CARIID, UNVANI) VALUES (@CARIID, @UNVANI)",
                    new SqlParameter("@CARIID", cari.Item1), new SqlParameter("@UNVANI", cari.Item2));
            // The connection is opened last so the tests can check whether helpers leave an open
            // caller connection open.
            baglanti.Open();
        }

        public void Dispose()
        {
            baglanti.Dispose();
        }

        static List<SqlParameter> Cari(int id, string unvan = null)
        {
            var parametreler = new List<SqlParameter> { new SqlParameter("@CARIID", id) };
            if (unvan != null) parametreler.Add(new SqlParameter("@UNVANI", unvan));
            return parametreler;
        }

        [Fact]
        public void ExecuteQueryYalnizcaSatirDegisinceTrueDonerBaglantiyiOncekiDurumundaBirakir()
        {
            // Setting UNVANI = UNVANI still counts two affected rows, so the result is true even
            // though no value changes.
            Assert.True(SqlDbHelper.ExecuteQuery("UPDATE CARI SET UNVANI = UNVANI"));
            Assert.True(SqlDbHelper.ExecuteQuery("UPDATE CARI SET UNVANI = UNVANI", CommandType.Text, Cumle));
            Assert.True(SqlDbHelper.ExecuteQuery("UPDATE CARI SET UNVANI = UNVANI", CommandType.Text, baglanti));
            // Id 1 becomes A and then B, and id 2 becomes C, so the final titles in id order are B
            // and C.
            Assert.True(SqlDbHelper.ExecuteQuery(Guncelle, CommandType.Text, Cari(1, "A")));
            Assert.True(SqlDbHelper.ExecuteQuery(Guncelle, CommandType.Text, Cari(1, "B"), Cumle));
            Assert.True(SqlDbHelper.ExecuteQuery(Guncelle, CommandType.Text, Cari(2, "C"), baglanti));
            Assert.Equal(ConnectionState.Open, baglanti.State);
            // The rows are read through the fixture's own connection, so this check does not
            // depend on SqlDbHelper.
            DataTable cariler = VeritabaniFixture.Sorgu(Sorgu);
            Assert.Equal(new object[] { "B", "C" }, new[] { cariler.Rows[0][0], cariler.Rows[1][0] });

            // No row has CARIID 99, so zero rows are affected and the result is false rather than
            // an exception.
            Assert.False(SqlDbHelper.ExecuteQuery(Guncelle, CommandType.Text, Cari(99, "D"), baglanti));

            // Kapalı bağlantı çağrı için açılır, sonra yine kapatılır.
            baglanti.Close();
            Assert.True(SqlDbHelper.ExecuteQuery(Guncelle, CommandType.Text, Cari(1, "E"), baglanti));
            Assert.Equal(ConnectionState.Closed, baglanti.State);
        }

        [Fact]
        public void ExecuteScalarIlkHucreyiDonerHatayiFirlatirKapaliBaglantiyiAcar()
        {
            // The first cell of the first ordered row is SGK.
            Assert.Equal("SGK", SqlDbHelper.ExecuteScalar(Sorgu));
            Assert.Equal("SGK", SqlDbHelper.ExecuteScalar(Sorgu, CommandType.Text, Cumle));
            Assert.Equal("SGK", SqlDbHelper.ExecuteScalar(Sorgu, CommandType.Text, baglanti));
            Assert.Equal("BAĞKUR", SqlDbHelper.ExecuteScalar(ParametreliSorgu, CommandType.Text, Cari(2)));
            Assert.Equal("BAĞKUR", SqlDbHelper.ExecuteScalar(ParametreliSorgu, CommandType.Text, Cari(2), Cumle));
            Assert.Equal("BAĞKUR", SqlDbHelper.ExecuteScalar(ParametreliSorgu, CommandType.Text, Cari(2), baglanti));
            Assert.Equal(ConnectionState.Open, baglanti.State);

            // Unlike the helpers checked in the failure test, ExecuteScalar lets SqlException
            // through instead of returning a default value.
            Assert.Throws<SqlException>(() => SqlDbHelper.ExecuteScalar(HataliSorgu, CommandType.Text, Cumle));

            baglanti.Close();
            // The closed connection still serves the call and is found closed again afterwards.
            Assert.Equal("SGK", SqlDbHelper.ExecuteScalar(Sorgu, CommandType.Text, baglanti));
            Assert.Equal(ConnectionState.Closed, baglanti.State);
        }

        /// <summary>
        /// The using block disposes the reader after one read, and the tests below expect that
        /// disposal to close a caller's connection as well.
        /// </summary>
        static object IlkHucre(SqlDataReader okuyucu)
        {
            using (okuyucu)
            {
                okuyucu.Read();
                return okuyucu[0];
            }
        }

        [Fact]
        public void GetDataReaderKapaliBaglantiyiAcarOkunurKapanincaBaglantiyiKapatir()
        {
            Assert.Equal("SGK", IlkHucre(SqlDbHelper.GetDataReader(Sorgu)));
            Assert.Equal("SGK", IlkHucre(SqlDbHelper.GetDataReader(Sorgu, CommandType.Text, Cumle)));
            Assert.Equal("SGK", IlkHucre(SqlDbHelper.GetDataReader(Sorgu, CommandType.Text, baglanti)));
            // The connection was open before the reader was made, yet it is closed once the reader
            // is disposed.
            Assert.Equal(ConnectionState.Closed, baglanti.State);
            Assert.Equal("BAĞKUR", IlkHucre(SqlDbHelper.GetDataReader(ParametreliSorgu, CommandType.Text, Cari(2))));
            Assert.Equal("BAĞKUR", IlkHucre(SqlDbHelper.GetDataReader(ParametreliSorgu, CommandType.Text, Cari(2), Cumle)));
            // The connection is closed at this point, so the reader overload must open it itself.
            Assert.Equal("BAĞKUR", IlkHucre(SqlDbHelper.GetDataReader(ParametreliSorgu, CommandType.Text, Cari(2), baglanti)));
        }

        [Fact]
        public void GetDataSetTekTabloDoner()
        {
            foreach (DataSet ds in new[] {
                SqlDbHelper.GetDataSet(Sorgu, CommandType.Text), SqlDbHelper.GetDataSet(Sorgu, CommandType.Text, Cumle),
                SqlDbHelper.GetDataSet(Sorgu, CommandType.Text, baglanti) })
            {
                // Each overload returns exactly one table holding both seeded rows.
                Assert.Single(ds.Tables);
                Assert.Equal(2, ds.Tables[0].Rows.Count);
            }
            foreach (DataSet ds in new[] {
                SqlDbHelper.GetDataSet(ParametreliSorgu, CommandType.Text, Cari(2)), SqlDbHelper.GetDataSet(ParametreliSorgu, CommandType.Text, Cari(2), Cumle),
                SqlDbHelper.GetDataSet(ParametreliSorgu, CommandType.Text, Cari(2), baglanti) })
            {
                Assert.Single(ds.Tables);
                Assert.Equal("BAĞKUR", ds.Tables[0].Rows[0][0]);
            }
            // Filling a DataSet leaves the caller's open connection open.
            Assert.Equal(ConnectionState.Open, baglanti.State);
        }

        [Fact]
        public void GetDataTableTabloyuDoner()
        {
            foreach (DataTable dt in new[] {
                SqlDbHelper.GetDataTable(Sorgu), SqlDbHelper.GetDataTable(Sorgu, CommandType.Text, Cumle),
                SqlDbHelper.GetDataTable(Sorgu, CommandType.Text, baglanti) })
                Assert.Equal(2, dt.Rows.Count);
            // Assert.Single fails unless exactly one row matches id 2, and it returns that row for
            // the value check.
            foreach (DataTable dt in new[] {
                SqlDbHelper.GetDataTable(ParametreliSorgu, CommandType.Text, Cari(2)), SqlDbHelper.GetDataTable(ParametreliSorgu, CommandType.Text, Cari(2), Cumle),
                SqlDbHelper.GetDataTable(ParametreliSorgu, CommandType.Text, Cari(2), baglanti) })
                Assert.Equal("BAĞKUR", Assert.Single(dt.Rows.Cast<DataRow>())[0]);
            Assert.Equal(ConnectionState.Open, baglanti.State);
        }

        [Fact]
        public void GetDataRowIlkSatiriSatirYoksaNullDoner()
        {
            // Each row is indexed by column name, and each overload returns the first row, SGK.
            foreach (DataRow row in new[] {
                SqlDbHelper.GetDataRow(Sorgu), SqlDbHelper.GetDataRow(Sorgu, CommandType.Text, Cumle),
                SqlDbHelper.GetDataRow(Sorgu, CommandType.Text, baglanti) })
                Assert.Equal("SGK", row["UNVANI"]);
            foreach (DataRow row in new[] {
                SqlDbHelper.GetDataRow(ParametreliSorgu, CommandType.Text, Cari(2)), SqlDbHelper.GetDataRow(ParametreliSorgu, CommandType.Text, Cari(2), Cumle),
                SqlDbHelper.GetDataRow(ParametreliSorgu, CommandType.Text, Cari(2), baglanti) })
                Assert.Equal("BAĞKUR", row["UNVANI"]);

            // When no row matches, the result is null rather than an exception.
            Assert.Null(SqlDbHelper.GetDataRow(ParametreliSorgu, CommandType.Text, Cari(99)));
        }

        [Fact]
        public void GetDataCellIlkHucreyiMetinOlarakDoner()
        {
            // GetDataCell returns text, so the results compare against a string array.
            Assert.Equal(new[] { "SGK", "SGK", "SGK", "BAĞKUR", "BAĞKUR", "BAĞKUR" }, new[] {
                SqlDbHelper.GetDataCell(Sorgu), SqlDbHelper.GetDataCell(Sorgu, CommandType.Text, Cumle),
                SqlDbHelper.GetDataCell(Sorgu, CommandType.Text, baglanti),
                SqlDbHelper.GetDataCell(ParametreliSorgu, CommandType.Text, Cari(2)),
                SqlDbHelper.GetDataCell(ParametreliSorgu, CommandType.Text, Cari(2), Cumle),
                SqlDbHelper.GetDataCell(ParametreliSorgu, CommandType.Text, Cari(2), baglanti) });
        }

        [Fact]
        public void KomutaParametreEklenipDegerVerilir()
        {
            // The command names placeholders only; the helpers add the parameters and then set
            // their values, both through ref.
            SqlCommand komut = new SqlCommand(Guncelle, baglanti);
            SqlDbHelper.AddParameter_To_SqlCommand(ref komut, "@CARIID", SqlDbType.Int);
            // NVarChar is given a size of 50 here, while Int takes no size.
            SqlDbHelper.AddParameter_To_SqlCommand(ref komut, "@UNVANI", SqlDbType.NVarChar, 50);
            SqlDbHelper.Set_SqlCommandParameter_Value(ref komut, "@CARIID", 2);
            SqlDbHelper.Set_SqlCommandParameter_Value(ref komut, "@UNVANI", "EMEKLİ SANDIĞI");
            // Olmayan bir parametrenin hatası yutulur.
            SqlDbHelper.Set_SqlCommandParameter_Value(ref komut, "@YOK", 1);

            // Only row 2 is updated, so exactly one row is affected.
            Assert.Equal(1, komut.ExecuteNonQuery());
            // The new title is read back over the same open connection.
            Assert.Equal("EMEKLİ SANDIĞI", SqlDbHelper.GetDataCell(ParametreliSorgu, CommandType.Text, Cari(2), baglanti));
        }

        [Fact]
        public void RecordCountSayarIsRecordExistKayitVarliginiSoyler()
        {
            // The count comes from the first cell: 2 rows in total, 1 for id 2.
            Assert.Equal(2, SqlDbHelper.RecordCount("SELECT COUNT(*) FROM CARI"));
            Assert.Equal(1, SqlDbHelper.RecordCount("SELECT COUNT(*) FROM CARI WHERE CARIID = @CARIID", CommandType.Text, Cari(2)));
            // A count of 1 for id 1 gives true, and a count of 0 for id 99 gives false.
            Assert.True(SqlDbHelper.IsRecordExist("SELECT COUNT(*) FROM CARI WHERE CARIID = @CARIID", CommandType.Text, Cari(1)));
            Assert.False(SqlDbHelper.IsRecordExist("SELECT COUNT(*) FROM CARI WHERE CARIID = @CARIID", CommandType.Text, Cari(99)));
        }

        [Fact]
        public void HataliSorguFalseNullBosMetinVeSifirDoner()
        {
            Assert.False(SqlDbHelper.ExecuteQuery("UPDATE YOKTABLO SET UNVANI = UNVANI"));
            Assert.Null(SqlDbHelper.GetDataSet(HataliSorgu, CommandType.Text));
            Assert.Null(SqlDbHelper.GetDataTable(HataliSorgu, CommandType.Text, Cumle));
            Assert.Null(SqlDbHelper.GetDataRow(HataliSorgu, CommandType.Text, baglanti));
            // An empty parameter list is accepted by the parameterized overload.
            Assert.Equal("", SqlDbHelper.GetDataCell(HataliSorgu, CommandType.Text, new List<SqlParameter>()));
            Assert.Equal(0, SqlDbHelper.RecordCount("SELECT COUNT(*) FROM YOKTABLO"));
            Assert.False(SqlDbHelper.IsRecordExist("SELECT COUNT(*) FROM YOKTABLO"));
        }
    }
}
