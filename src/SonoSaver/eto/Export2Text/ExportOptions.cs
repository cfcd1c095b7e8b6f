using System;
using System.Collections.Generic;
using System.IO;
using SonoSaver.eto.Data.Models;

namespace SonoSaver.eto.Export2Text
{
    /// <summary>
    /// Options of an export to files (taken from the export options page).
    /// </summary>
    public class ExportOptions
    {
        public bool ConvertToLocalPath { get; set; } = true;
        public string DirectorySeparator { get; set; } = Path.DirectorySeparatorChar.ToString();
        /// <summary>
        /// No default. It stays null unless set.
        /// </summary>
        public iEncodingInfo EncodingInfo { get; set; }
        /// <summary>
        /// No default. It stays null unless set.
        /// </summary>
        public string ExportFolder { get; set; }
        /// <summary>
        /// Defaults to the platform line ending, the same entry FillCBs preselects.
        /// </summary>
        public string NewLine { get; set; } = Environment.NewLine;
        /// <summary>URL a Spotify track is converted to ("{id}" is replaced by the Spotify ID); empty: no conversion.</summary>
        public string OpenSpotifyUrl { get; set; } = string.Empty;
        public bool Overwrite { get; set; }
        public bool Registered { get; set; }
    }

    /// <summary>
    /// Options of a CSV export.
    /// </summary>
    public class ExportOptionsCSV : ExportOptions
    {
        /// <summary>The exported columns in their order: (column name, header).</summary>
        public List<(string, string)> ColumnMapping { get; set; } = new List<(string, string)>();
        /// <summary>
        /// Same default as StringEnclosure. The options page describes using one string for both as
        /// usual.
        /// </summary>
        public string EscapeString { get; set; } = "\"";
        public string RecordSeparator { get; set; } = ",";
        public string StringEnclosure { get; set; } = "\"";
        public bool EncloseStringsOnlyIfNecessary { get; set; }
        /// <summary>
        /// On by default. The headers come from ColumnMapping.
        /// </summary>
        public bool WriteHeaderRow { get; set; } = true;
    }
}
