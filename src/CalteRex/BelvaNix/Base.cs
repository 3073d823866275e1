namespace CalteRex.BelvaNix
{
    /// <summary>
    /// Holds connection strings for two databases in static fields shared across the process.
    /// </summary>
    public class Base
    {
        static public string connectionStringMedisoft;
        static public string connectionStringVelbedex;

        /// <summary>
        /// The fields stay null until the first instance is created, and each new instance writes
        /// them again.
        /// </summary>
        public Base()
        {
            {

                connectionStringMedisoft = "Password = <password>; User ID = <user>; Initial Catalog = MEDISOFT; Data Source = 203.0.113.10";
                connectionStringVelbedex = "Password = <password>; User ID = <user>; Initial Catalog = MEDISOFT; Data Source = 203.0.113.10";

            }
        }
    }
}
