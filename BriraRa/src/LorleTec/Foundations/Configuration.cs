/*
 * Holds one process-wide settings object whose database factory starts as a new
 * ReflectionDatabaseFactory and can be replaced through its setter.
 */
using LorleTec.Foundations.Data;

namespace LorleTec.Foundations
{
    public class Configuration
    {
        public static Configuration Default { get; private set; } = new Configuration();

        public IDatabaseFactory DatabaseFactory { get; set; }

        private Configuration()
        {
            DatabaseFactory = new ReflectionDatabaseFactory();
        }
    }
}
