using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SonoSaver.Base;
using SonoSaver.eto.Data;

namespace SonoSaver.eto.Export2Text
{
    /// <summary>
    /// Base of the export formats: converts the tracks of a playlist to the format's text and writes it to a file.
    /// </summary>
    public abstract class Export2TextBase
    {
        protected FormMain m_formMain;
        protected ExportOptions m_exportOptions;
        private readonly string m_name;
        private readonly string m_extension;

        /// <param name="name">The format's name (shown in the export type list).</param>
        /// <param name="extension">Extension of the written files (with the dot).</param>
        protected Export2TextBase(FormMain formMain, string name, string extension)
        {
            m_formMain = formMain;
            m_name = name;
            m_extension = extension;
        }

        public override string ToString()
        {
            return m_name;
        }

        /// <summary>True if the format holds all exported playlists in one file (saved after the last playlist).</summary>
        public virtual bool ContainsMultiplePlaylists
        {
            get { return false; }
        }

        /// <summary>Returns the file content of the playlist (playlistTracks: the PlaylistTrack rows).</summary>
        public string ExportPlaylist(DataSetSonos.PlaylistRow playlistRow, DataView playlistTracks, ExportOptions options)
        {
            // The options are kept for SavePlaylist and the helpers. SavePlaylist therefore needs
            // a preceding ExportPlaylist call with the run's options.
            m_exportOptions = options;
            // The view may hold rows of other playlists. Only this playlist's rows are exported,
            // in position order.
            var tracks = playlistTracks.Cast<DataRowView>()
                .Select(v => (DataSetSonos.PlaylistTrackRow)v.Row)
                .Where(r => r.PlaylistId == playlistRow.Id)
                .OrderBy(r => r.Position)
                .Select(r => r.TrackRow)
                .ToList();

            return Export(playlistRow.Name, tracks);
        }

        protected abstract string Export(string playlistName, List<DataSetSonos.TrackRow> tracks);

        /// <summary>Writes the content into the export folder and returns the full file name.</summary>
        public string SavePlaylist(string playlistName, string content, out bool isOverwritten)
        {
            string folder = m_exportOptions.ExportFolder;
            Directory.CreateDirectory(folder);

            string name = Func.CleanFileName(playlistName);
            string fileName = Path.Combine(folder, name + m_extension);
            // True only if a file of that name exists and is replaced.
            isOverwritten = File.Exists(fileName) && m_exportOptions.Overwrite;
            // Without Overwrite, a number is added until the name is free: "Rock.m3u", then "Rock
            // (2).m3u", then "Rock (3).m3u".
            for (int i = 2; File.Exists(fileName) && !m_exportOptions.Overwrite; i++)
            {
                fileName = Path.Combine(folder, string.Format("{0} ({1}){2}", name, i, m_extension));
            }

            File.WriteAllText(fileName, content, Encoding);
            return fileName;
        }

        protected Encoding Encoding
        {
            get { return m_exportOptions.EncodingInfo.EncodingInfo.GetEncoding(); }
        }

        /// <summary>The track's location as exported: Spotify tracks as OpenSpotifyUrl, local files as local paths (if set).</summary>
        protected string GetLocation(DataSetSonos.TrackRow track)
        {
            // A Spotify track takes precedence over local path conversion. Without OpenSpotifyUrl,
            // its location stays as read.
            string location = track.Location ?? string.Empty;
            string spotifyId = Func.GetSpotifyIdFromLocation(location);
            if (spotifyId.Length > 0)
            {
                return string.IsNullOrEmpty(m_exportOptions.OpenSpotifyUrl) ? location : m_exportOptions.OpenSpotifyUrl.Replace("{id}", spotifyId);
            }

            if (m_exportOptions.ConvertToLocalPath && location.StartsWith(Sonos.QueryDevice.LOCATION_PREFIX_LOCAL))
            {
                location = Func.ConvertLocationToLocalPath(location);
                if (!string.IsNullOrEmpty(m_exportOptions.DirectorySeparator))
                {
                    // This takes two steps. Platform separators become the Sonos separator first,
                    // and then every Sonos separator becomes DirectorySeparator, so both kinds end
                    // up the same.
                    location = location.Replace(Path.DirectorySeparatorChar.ToString(), Sonos.QueryDevice.SONOS_DIRECTORY_SEPARATOR)
                        .Replace(Sonos.QueryDevice.SONOS_DIRECTORY_SEPARATOR, m_exportOptions.DirectorySeparator);
                }
            }
            return location;
        }

        protected static int GetSeconds(DataSetSonos.TrackRow track)
        {
            // Whole seconds only. Any fraction is cut off.
            return (int)Func.ConvertDurationStringToSeconds(track.Duration);
        }

        /// <summary>"Creator - Title" (only the title without creator).</summary>
        protected static string GetDisplayTitle(DataSetSonos.TrackRow track)
        {
            return string.IsNullOrEmpty(track.Creator) ? track.Title : track.Creator + " - " + track.Title;
        }

        /// <summary>The lines, each ending with NewLine.</summary>
        protected string JoinLines(IEnumerable<string> lines)
        {
            // The last line also ends with NewLine, and no lines give an empty string.
            return string.Concat(lines.Select(line => line + m_exportOptions.NewLine));
        }

        /// <summary>The document as indented text, declaring the file's encoding.</summary>
        protected string ToXml(XDocument document, bool omitXmlDeclaration = false)
        {
            var settings = new XmlWriterSettings
            {
                Indent = true,
                NewLineChars = m_exportOptions.NewLine,
                NewLineHandling = NewLineHandling.Replace,
                OmitXmlDeclaration = omitXmlDeclaration
            };
            // A plain StringWriter reports UTF-16. This writer reports the export encoding
            // instead, so the XML declaration matches the bytes SavePlaylist writes.
            using (var stringWriter = new EncodedStringWriter(Encoding))
            {
                using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    document.Save(xmlWriter);
                }
                // The XML writer ends without a line break after the last line.
                return stringWriter.ToString() + m_exportOptions.NewLine;
            }
        }

        private class EncodedStringWriter : StringWriter
        {
            private readonly Encoding m_encoding;

            public EncodedStringWriter(Encoding encoding)
            {
                m_encoding = encoding;
            }

            public override Encoding Encoding
            {
                get { return m_encoding; }
            }
        }
    }
}
