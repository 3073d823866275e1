/*
 * Copies two named connection strings from the application configuration into static fields; each
 * construction reads them again and overwrites the values shared by all instances.
 */
using System.Configuration;

namespace CalteRex.BelvaNix
{
    public class Base
    {
        static public string connectionStringQuadero;
        static public string connectionStringVelbedex;

        public Base()
        {
            connectionStringQuadero = ConfigurationManager.ConnectionStrings["connectionStringQuadero"].ConnectionString;
            connectionStringVelbedex = ConfigurationManager.ConnectionStrings["connectionStringVelbedex"].ConnectionString;
        }
    }
}
