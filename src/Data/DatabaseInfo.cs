/*
 * Holds a stored version string with an identifier and reserved text.
 */
using System;

namespace ERespondentN.Data
{
    public class DatabaseInfo
    {
        public int IdDatabaseInfo { get; set; }

        public string Version { get; set; }

        public string Reserved { get; set; }
    }
}
