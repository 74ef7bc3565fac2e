/*
 * Holds the settings for one conversion run, such as IDs, paths, connection text and tuning
 * numbers, with no logic of its own. [Serializable] lets runtime serialization copy it whole, and
 * unset members stay null or zero.
 */
using System;

namespace Ixlano.Service
{
    [Serializable()]
    public class ProcessContext
    {
        public string ConvertID { get; set; }
        public string ServiceStationUri { get; set; }
        public string ConnectionString { get; set; }
        public string OriginFilePath { get; set; }
        public string SaveDirectory { get; set; }
        public string TempDirectory { get; set; }
        public int MultiThreadMaxPages { get; set; }
        public long ReleaseWorkMemory { get; set; }
        public int MinFontSize { get; set; }
        public int UseResolution { get; set; }
        public int SendStatusInterval { get; set; }
    }
}
