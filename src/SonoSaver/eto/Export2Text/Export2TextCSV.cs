/*
 * Writes a playlist as CSV with one line per track. ColumnMapping picks and orders the fields, and
 * the mapping's headers can be written first. GetValue resolves each field, adding computed
 * columns and otherwise reading the Track column of that name. FormatValue then encloses the
 * field, and JoinLines ends each line with the chosen NewLine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SonoSaver.Base;
using SonoSaver.eto.Data;

namespace SonoSaver.eto.Export2Text
{
    /// <summary>
    /// CSV: the mapped columns of the Track table (plus TotalTime and SpotifyID), optionally with a header row.
    /// </summary>
    public class Export2TextCSV : Export2TextBase
    {
        private const string COLUMN_TOTAL_TIME = "TotalTime";
        private const string COLUMN_SPOTIFY_ID = "SpotifyID";

        public Export2TextCSV(FormMain formMain) : base(formMain, "CSV", ".csv")
        {
        }

        protected override string Export(string playlistName, List<DataSetSonos.TrackRow> tracks)
        {
            // The options passed to ExportPlaylist must be ExportOptionsCSV, or this cast throws
            // InvalidCastException.
            var options = (ExportOptionsCSV)m_exportOptions;
            var lines = new List<string>();
            if (options.WriteHeaderRow)
            {
                // Headers also pass through FormatValue, so they are enclosed like any other
                // string.
                lines.Add(string.Join(options.RecordSeparator, options.ColumnMapping.Select(c => FormatValue(c.Item2))));
            }
            foreach (var track in tracks)
            {
                lines.Add(string.Join(options.RecordSeparator, options.ColumnMapping.Select(c => FormatValue(GetValue(track, c.Item1)))));
            }

            return JoinLines(lines);
        }

        private object GetValue(DataSetSonos.TrackRow track, string column)
        {
            switch (column)
            {
                case COLUMN_TOTAL_TIME:
                    return Func.ConvertDurationStringToSeconds(track.Duration);
                case COLUMN_SPOTIFY_ID:
                    return Func.GetSpotifyIdFromLocation(track.Location ?? string.Empty);
                case "Location":
                    return GetLocation(track);
                default:
                    // An unknown column name yields null, which FormatValue writes as an empty
                    // field rather than throwing.
                    return track.Table.Columns.Contains(column) ? track[column] : null;
            }
        }

        /// <summary>A string enclosed (and its enclosures escaped) as set; other values as they are.</summary>
        private string FormatValue(object value)
        {
            var options = (ExportOptionsCSV)m_exportOptions;
            if (value == null || value is DBNull)
            {
                return string.Empty;
            }
            if (!(value is string text))
            {
                // Non-string values are never enclosed and use the invariant culture, so a
                // fractional number keeps a dot as its decimal separator.
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            string enclosure = options.StringEnclosure ?? string.Empty;
            if (enclosure.Length == 0)
            {
                return text;
            }
            // Enclosing is needed if the text holds the enclosure, a line break or the separator.
            // With the defaults, a,b becomes "a,b" and 5" becomes "5""".
            bool necessary = text.Contains(enclosure) || text.IndexOfAny(new[] { '\r', '\n' }) >= 0
                || (!string.IsNullOrEmpty(options.RecordSeparator) && text.Contains(options.RecordSeparator));
            if (options.EncloseStringsOnlyIfNecessary && !necessary)
            {
                return text;
            }

            return enclosure + text.Replace(enclosure, options.EscapeString + enclosure) + enclosure;
        }
    }
}
