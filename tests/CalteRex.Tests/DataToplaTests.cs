// On dakikalık hasta aktarımının ve okuma hatası kaydının testleri.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using CalteRex.BelvaNix;
using Xunit;

namespace CalteRex.Tests
{
    /// <summary>
    /// xUnit runs the tests of the Veritabani collection one after another and makes a new instance
    /// per test, so the constructor's Temizle empties the shared database before every test.
    /// </summary>
    [Collection("Veritabani")]
    public class DataToplaTests
    {
        // PATIENT_INTERFACE alanı = HKIMLIK alanı
        static readonly string[][] Eslesmeler =
        {
            new[] { "NAME", "HADI" }, new[] { "SURNAME", "HSOYADI" }, new[] { "BIRTHPLACE", "HDYERI" },
            new[] { "GENDER", "HCINSIYETI" }, new[] { "MOTHERNAME", "HANAADI" }, new[] { "FATHERNAME", "HBABAADI" },
            new[] { "TCNO", "HTCKIMLIKNO" }, new[] { "PHONE", "HCEP" }, new[] { "EMAIL", "HEMAIL" },
            new[] { "ADDRESS", "HEVADRES" }, new[] { "COUNTRY", "HEVULKE" }, new[] { "CITY", "HEVIL" },
            new[] { "TOWN", "HEVILCE" }, new[] { "POSTCODE", "HEVPKODU" }, new[] { "NATIONALITY", "UYRUKKODU" },
            new[] { "IDENTITYCITY", "HKIL" }, new[] { "IDENTITYTOWN", "HKILCE" }
        };
        static readonly DateTime DogumTarihi = new DateTime(1980, 5, 17);
        // Kod tarihleri metinden saniyesiyle geri okur.
        static readonly DateTime KayitTarihi = SaniyeyeKadar(DateTime.Now.AddMinutes(-5));

        public DataToplaTests()
        {
            VeritabaniFixture.Temizle();
        }

        static DateTime SaniyeyeKadar(DateTime tarih)
        {
            // Drops the part below one second: 10:15:30.734 becomes 10:15:30.000.
            return new DateTime(tarih.Ticks - tarih.Ticks % TimeSpan.TicksPerSecond);
        }

        static void HastaEkle(int id, object cariId, object kanGrubuId)
        {
            var parametreler = new List<SqlParameter>
            {
                new SqlParameter("@HKIMLIKID", id), new SqlParameter("@HDTARIHI", DogumTarihi),
                new SqlParameter("@HKCARIID", cariId), new SqlParameter("@HKANGRUBUID", kanGrubuId),
                new SqlParameter("@KYTTARIH", KayitTarihi), new SqlParameter("@SGTARIH", KayitTarihi)
            };
            // Each mapped HKIMLIK column gets its own name plus the id, such as HADI101 for
            // patient 101, so the tests can see which PATIENT_INTERFACE column each value lands
            // in.
            foreach (string[] eslesme in Eslesmeler)
                parametreler.Add(new SqlParameter("@" + eslesme[1], eslesme[1] + id));
            // Column names without the @; the VALUES list puts it back, so "HKIMLIKID, HDTARIHI"
            // becomes "@HKIMLIKID, @HDTARIHI" and columns and parameters stay in the same order.
            string alanlar = string.Join(", ", parametreler.Select(p => p.ParameterName.Substring(1)));
            VeritabaniFixture.Calistir("INSERT INTO HKIMLIK (" + alanlar + ") VALUES (@" + alanlar.Replace(", ", ", @") + ")",
                parametreler.ToArray());
        }

        static DataRow[] Gonderilenler(string olay)
        {
            // Filters the whole table in memory by TRANSFEREVENT; callers compare PROTOKOLNO lists
            // in the order set by the ORDER BY.
            return VeritabaniFixture.Sorgu("SELECT * FROM [ALVIVIO].[PATIENTDB].[DBO].[PATIENT_INTERFACE] ORDER BY PROTOKOLNO")
                .Select("TRANSFEREVENT = '" + olay + "'");
        }

        static DataRow[] Kayitlar(string durum)
        {
            // The same for HENTEGRASYON, where each sent patient is expected to leave a row whose
            // DURUM names the event.
            return VeritabaniFixture.Sorgu("SELECT * FROM HENTEGRASYON ORDER BY HKIMLIKID").Select("DURUM = '" + durum + "'");
        }

        [Fact]
        public void AktarimYeniHastalariKabulAyniPenceredeGuncellenenleriGuncellemeOlarakGonderir()
        {
            // Only patient 101 gets an insurer (CARI 1) and a blood group (TKANGRUBU 2); 102 has
            // nulls, which must arrive as empty strings.
            VeritabaniFixture.Calistir("INSERT INTO CARI (CARIID, UNVANI) VALUES (@ID, @UNVANI)",
                new SqlParameter("@ID", 1), new SqlParameter("@UNVANI", "SGK"));
            VeritabaniFixture.Calistir("INSERT INTO TKANGRUBU (KANGRUBUID, KANGRUBU) VALUES (@ID, @KANGRUBU)",
                new SqlParameter("@ID", 2), new SqlParameter("@KANGRUBU", "0 Rh+"));
            HastaEkle(101, 1, 2);
            HastaEkle(102, DBNull.Value, DBNull.Value);

            new DataTopla().CollectDataToBeSend("10min", "");

            DataRow[] kabul = Gonderilenler("HASTA KABUL");
            Assert.Equal(new[] { 101, 102 }, kabul.Select(r => (int)r["PROTOKOLNO"]));
            foreach (DataRow satir in kabul)
            {
                Assert.Equal(4, satir["HOSPITAL_ID"]);
                Assert.Equal("NEW", satir["TRANSFERSTATUS"]);
                Assert.Equal("", satir["PRIMARY_DOCTOR"]);
                Assert.Equal(DogumTarihi, satir["BIRTHDATE"]);
                foreach (string[] eslesme in Eslesmeler)
                    Assert.Equal(eslesme[1] + satir["PROTOKOLNO"], satir[eslesme[0]]);
            }
            Assert.Equal(new object[] { "SGK", "0 Rh+", "", "" },
                new[] { kabul[0]["INSURANCE"], kabul[0]["BLOODGROUP"], kabul[1]["INSURANCE"], kabul[1]["BLOODGROUP"] });
            DataRow[] kabulKayitlari = Kayitlar("HASTA KABUL");
            Assert.Equal(new[] { 101, 102 }, kabulKayitlari.Select(r => (int)r["HKIMLIKID"]));
            // Both HASTA KABUL records carry the patient's KYTTARIH as their KAYITTARIHI.
            Assert.All(kabulKayitlari, r => Assert.Equal(KayitTarihi, r["KAYITTARIHI"]));

            // Truncated like KayitTarihi so it can be compared with GUNCELLEMETARIHI once that is
            // read back.
            DateTime guncelleme = SaniyeyeKadar(DateTime.Now);
            VeritabaniFixture.Calistir("UPDATE HKIMLIK SET HADI = @HADI, SGTARIH = @SGTARIH WHERE HKIMLIKID = @ID",
                new SqlParameter("@HADI", "YENIAD"), new SqlParameter("@SGTARIH", guncelleme), new SqlParameter("@ID", 101));

            new DataTopla().CollectDataToBeSend("10min", "");

            // The second run must not send either patient again as HASTA KABUL, so there are still
            // two rows.
            Assert.Equal(2, Gonderilenler("HASTA KABUL").Length);
            DataRow[] guncellenen = Gonderilenler("HASTA GUNCELLEME");
            // 102 was not changed, yet it is expected among the updates: its SGTARIH, set to
            // KayitTarihi at insert, still falls in the span of this run.
            Assert.Equal(new[] { 101, 102 }, guncellenen.Select(r => (int)r["PROTOKOLNO"]));
            Assert.Equal(new object[] { "YENIAD", "SGK", "NEW" },
                new[] { guncellenen[0]["NAME"], guncellenen[0]["INSURANCE"], guncellenen[0]["TRANSFERSTATUS"] });
            DataRow[] guncellemeKayitlari = Kayitlar("HASTA BİLGİLERİ GÜNCELLEME");
            Assert.Equal(new[] { 101, 102 }, guncellemeKayitlari.Select(r => (int)r["HKIMLIKID"]));
            // 101 keeps its first KAYITTARIHI and takes the new SGTARIH as its update time; 102's
            // update time is its unchanged SGTARIH, which is KayitTarihi.
            Assert.Equal(new object[] { KayitTarihi, guncelleme, KayitTarihi },
                new[] { guncellemeKayitlari[0]["KAYITTARIHI"], guncellemeKayitlari[0]["GUNCELLEMETARIHI"], guncellemeKayitlari[1]["GUNCELLEMETARIHI"] });
        }

        [Fact]
        public void DogumVeGuncellemeTarihiOlmayanHastaIkiYoldanDaGonderilir()
        {
            HastaEkle(301, DBNull.Value, DBNull.Value);
            // With no WHERE, this clears the dates of every HKIMLIK row, and 301 is the only one.
            VeritabaniFixture.Calistir("UPDATE HKIMLIK SET HDTARIHI = NULL, SGTARIH = NULL");

            new DataTopla().CollectDataToBeSend("10min", "");
            // Across two runs the patient must be sent once as HASTA KABUL and once as HASTA
            // GUNCELLEME, although it has neither HDTARIHI nor SGTARIH.
            new DataTopla().CollectDataToBeSend("10min", "");

            // An empty filter with sort TRANSFEREVENT orders the rows by event, so "HASTA
            // GUNCELLEME" comes before "HASTA KABUL".
            DataRow[] gonderilen = VeritabaniFixture.Sorgu("SELECT * FROM [ALVIVIO].[PATIENTDB].[DBO].[PATIENT_INTERFACE]").Select("", "TRANSFEREVENT");
            Assert.Equal(new[] { "HASTA GUNCELLEME", "HASTA KABUL" }, gonderilen.Select(r => (string)r["TRANSFEREVENT"]));
            Assert.All(gonderilen, r => Assert.Equal(DBNull.Value, r["BIRTHDATE"]));
            Assert.Single(Kayitlar("HASTA KABUL"));
            // The update record has no GUNCELLEMETARIHI, since SGTARIH is null.
            Assert.Equal(DBNull.Value, Assert.Single(Kayitlar("HASTA BİLGİLERİ GÜNCELLEME"))["GUNCELLEMETARIHI"]);
        }

        [Fact]
        public void OrtakTabloKaydiReddedinceHataKaydedilirHastaKaydiYazilmaz()
        {
            HastaEkle(401, DBNull.Value, DBNull.Value);
            HastaEkle(402, DBNull.Value, DBNull.Value);
            // Ortak tablonun 401'i geri çevirmesi.
            VeritabaniFixture.Calistir("CREATE TRIGGER REDDET BEFORE INSERT ON PATIENT_INTERFACE WHEN NEW.PROTOKOLNO = 401 " +
                "BEGIN SELECT RAISE(ABORT, 'ortak tablo reddetti'); END");
            // The trigger uses SQLite syntax, as SQL Server has no BEFORE triggers; finally drops
            // it even if the run throws, so it cannot reach later tests.
            try
            {
                new DataTopla().CollectDataToBeSend("10min", "");
            }
            finally
            {
                VeritabaniFixture.Calistir("DROP TRIGGER REDDET");
            }

            // One refused insert gives one error row with the database's message, and the run goes
            // on: 402 is still sent, while 401 gets no HENTEGRASYON record.
            Assert.Contains("ortak tablo reddetti", (string)Assert.Single(VeritabaniFixture.Sorgu("SELECT * FROM SERVISENTEGRASYONHATALARI").Rows.Cast<DataRow>())["HATA"]);
            Assert.Equal(new[] { 402 }, Gonderilenler("HASTA KABUL").Select(r => (int)r["PROTOKOLNO"]));
            Assert.Equal(new[] { 402 }, Kayitlar("HASTA KABUL").Select(r => (int)r["HKIMLIKID"]));
        }

        [Fact]
        public void OrtakTabloOkunamayincaHataKaydedilirHastaGonderilmez()
        {
            HastaEkle(201, DBNull.Value, DBNull.Value);
            var dataTopla = new DataTopla();
            // Hiçbir şeyin dinlemediği bir port.
            Base.connectionStringVelbedex = "Data Source=127.0.0.1,1; Connect Timeout=1; Initial Catalog=PATIENTDB; User ID=velbedex; Password=velbedex";
            // Opening a connection with the same string captures the exact SqlException message
            // the service should record; Connect Timeout=1 keeps the failure short.
            var beklenen = Assert.Throws<SqlException>(() => new SqlConnection(Base.connectionStringVelbedex).Open());

            // The run must catch the failure itself, since a throw here fails the test.
            dataTopla.CollectDataToBeSend("10min", "");

            DataTable hatalar = VeritabaniFixture.Sorgu("SELECT * FROM SERVISENTEGRASYONHATALARI");
            Assert.Single(hatalar.Rows);
            Assert.Equal("sistemHata", hatalar.Rows[0]["SERVISGONDERIMFONKSIYONADI"]);
            Assert.Contains(beklenen.Message, (string)hatalar.Rows[0]["HATA"]);
            // TARIH must fall in the minute before this check, so it is stamped at the time of the
            // failure.
            Assert.InRange((DateTime)hatalar.Rows[0]["TARIH"], DateTime.Now.AddMinutes(-1), DateTime.Now);
            // Nothing is recorded or sent when the shared table cannot be reached.
            Assert.Empty(Kayitlar("HASTA KABUL"));
            Assert.Empty(VeritabaniFixture.Sorgu("SELECT * FROM [ALVIVIO].[PATIENTDB].[DBO].[PATIENT_INTERFACE]").Rows);
        }
    }
}
