/*
 * Writes an error message as a row in SERVISENTEGRASYONHATALARI on the local database, with the
 * fixed function name 'sistemHata' and the server time from GETDATE(). Nothing here catches
 * exceptions, so a failure while logging reaches the caller, even when the caller is inside its
 * own catch block.
 */
using System.Data.SqlClient;
using System.Data;

namespace CalteRex.BelvaNix
{
    class HataKaydet : Base
    {
        public static void SistemHataKaydet(string Err)
        {
            using (SqlConnection MyCnnct = new SqlConnection(connectionStringQuadero)) //Open connection to Local DB
            {      
                using (SqlCommand MyCmnd = new SqlCommand("INSERT INTO SERVISENTEGRASYONHATALARI "
                + "(SERVISGONDERIMFONKSIYONADI,HATA,TARIH) VALUES "
                + "('sistemHata',@HATA,GETDATE())", MyCnnct))
                {
                    MyCmnd.Parameters.AddWithValue("@HATA", Err);
                    MyCmnd.CommandType = CommandType.Text;
                    MyCmnd.CommandTimeout = 6000;
                    MyCnnct.Open();//Open connection to Local DB
                    MyCmnd.ExecuteNonQuery();
                }
            }
        }
    }
}
