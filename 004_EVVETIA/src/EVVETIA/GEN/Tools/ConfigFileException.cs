using System;

namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// Thrown when a setting of the configuration file does not lead where it should.
    /// </summary>
    public class ConfigFileException : Exception
    {
        public ConfigFileException(string message) : base(message)
        {
        }
    }
}
