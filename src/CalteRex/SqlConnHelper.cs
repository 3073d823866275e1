using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace CalteRex
{
    /// <summary>
    ///Bu Sınfı Sql Server Bağlantısını Kurmasını ve
    ///önceden açılmış bağlantı bilgisinden tekrar
    ///bağlantı kurulması için yazılmıştır.
    /// </summary>

    public class SqlConnHelper
    {
        /// <summary>
        /// Aynı bağlantı üzerınden yazılan sql'lerinin
        /// bağlantı kurmadan tekrar kullanılması için
        /// </summary>
        private static SqlConnection scSQLBaglanti;
        /// <summary>
        /// SQL Server bağlantısı kurmak için
        /// Bir tane constructur talebinde bulunulmuştur
        /// bu durum class pool olarak isimlendirilmektedir.
        /// </summary>
        public static SqlConnection SQLBaglanti()
        {
            // Reuses one static connection for all callers; a closed one is reopened rather than
            // rebuilt, so its connection string never changes here.
            if (scSQLBaglanti != null)
            {
                if (scSQLBaglanti.State != ConnectionState.Open)
                    scSQLBaglanti.Open();
            }
            else
            {
                scSQLBaglanti = new SqlConnection(Saglayici());
                if (scSQLBaglanti.State != ConnectionState.Open)
                    scSQLBaglanti.Open();

            }
            return scSQLBaglanti;
        }

        /// <summary>
        /// Replaces the shared connection with a new one without closing the previous one; later
        /// calls to the parameterless overload then reuse this string.
        /// </summary>
        public static SqlConnection SQLBaglanti(string sBaglantiCumlesi)
        {
            scSQLBaglanti = new SqlConnection(sBaglantiCumlesi);
            if (scSQLBaglanti.State != ConnectionState.Open)
                scSQLBaglanti.Open();

            return scSQLBaglanti;
        }

        private static string Saglayici()
        {
            // Throws if the named entry is missing from the configuration file, since the indexer
            // then returns null.
            return ConfigurationManager.ConnectionStrings["connectionStringQuadero"].ConnectionString;
        }
    }
}
