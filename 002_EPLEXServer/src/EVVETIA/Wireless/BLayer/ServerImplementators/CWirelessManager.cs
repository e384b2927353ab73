/*
 * Settings of the server. The output columns of OutputModule ship with the server as plain data:
 * OutputModuleSettings.csv next to the executable, one line per column: Type (an OutputModuleTypes
 * name), Used (true/false), Position.
 */
using System;
using System.Data;
using System.IO;
using EVVETIA.Eplex.PCMU.BLayer;

namespace EVVETIA.Wireless.BLayer.ServerImplementators
{
    public class CWirelessManager
    {
        public const string OutputModuleSettingsFile = "OutputModuleSettings.csv";

        /// <summary>
        /// One row per column: Type (int, an OutputModuleTypes value), Used (bool), Position (int).
        /// Null when the file is missing.
        /// </summary>
        public DataTable GetOutputModuleSettings()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, OutputModuleSettingsFile);
            if (!File.Exists(path))
                return null;

            DataTable table = new DataTable("OutputModuleSettings");
            table.Columns.Add("Type", typeof(int));
            table.Columns.Add("Used", typeof(bool));
            table.Columns.Add("Position", typeof(int));

            foreach (string line in File.ReadAllLines(path))
            {
                string[] fields = line.Split(',');
                if (fields.Length < 3 || line.StartsWith("Type,"))
                    continue;
                table.Rows.Add((int)(OutputModuleTypes)Enum.Parse(typeof(OutputModuleTypes), fields[0].Trim()),
                               bool.Parse(fields[1].Trim()), int.Parse(fields[2].Trim()));
            }
            return table;
        }
    }
}
