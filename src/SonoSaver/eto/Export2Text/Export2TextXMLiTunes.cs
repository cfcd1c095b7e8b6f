/*
 * Builds one iTunes library plist that grows across the playlists of an export run. Each Export
 * call appends the playlist and any tracks not seen before, then returns the whole document so
 * far. The library lives in fields and is reset when a different options object arrives. Because
 * ContainsMultiplePlaylists is true, the content of the last call holds every playlist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SonoSaver.Base;
using SonoSaver.eto.Data;

namespace SonoSaver.eto.Export2Text
{
    /// <summary>
    /// iTunes XML: an iTunes library (plist) holding all exported playlists and their tracks in one file.
    /// </summary>
    public class Export2TextXMLiTunes : Export2TextBase
    {
        private ExportOptions m_libraryOptions;
        private XElement m_tracks;
        private XElement m_playlists;
        private Dictionary<string, int> m_trackIds;

        public Export2TextXMLiTunes(FormMain formMain) : base(formMain, "iTunes XML", ".xml")
        {
        }

        public override bool ContainsMultiplePlaylists
        {
            get { return true; }
        }

        /// <summary>Adds the playlist to the library and returns the whole library.</summary>
        protected override string Export(string playlistName, List<DataSetSonos.TrackRow> tracks)
        {
            // This is a reference comparison: reusing one ExportOptions instance for two runs
            // merges their libraries.
            if (m_libraryOptions != m_exportOptions)
            {
                // first playlist of an export run (FormMain gets new options for each run): a new library
                m_libraryOptions = m_exportOptions;
                m_tracks = new XElement("dict");
                m_playlists = new XElement("array");
                m_trackIds = new Dictionary<string, int>();
            }

            var items = new XElement("array");
            foreach (var track in tracks)
            {
                // Tracks are shared by Location, or by Id when Location is null. The same file in
                // two playlists gets one Track ID: 1 for the first new track, 2 for the next.
                string key = track.Location ?? track.Id;
                if (!m_trackIds.TryGetValue(key, out int trackId))
                {
                    trackId = m_trackIds.Count + 1;
                    m_trackIds.Add(key, trackId);
                    // Total Time is in milliseconds, so 205 seconds is stored as 205000.
                    m_tracks.Add(new XElement("key", trackId), BuildDict(
                        ("Track ID", trackId),
                        ("Name", track.Title),
                        ("Artist", track.Creator),
                        ("Album", track.Album),
                        ("Total Time", (int)(Func.ConvertDurationStringToSeconds(track.Duration) * 1000)),
                        ("Track Number", track.OriginalTrackNumber),
                        ("Location", GetFileUrl(track))));
                }
                items.Add(BuildDict(("Track ID", trackId)));
            }
            // The count is taken before this dict is added, so the first playlist gets ID 1.
            m_playlists.Add(BuildDict(
                ("Name", playlistName),
                ("Playlist ID", m_playlists.Elements().Count() + 1),
                ("All Items", true),
                ("Playlist Items", items)));

            var document = new XDocument(
                new XDocumentType("plist", "-//Apple Computer//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null),
                new XElement("plist", new XAttribute("version", "1.0"),
                    BuildDict(("Major Version", 1), ("Minor Version", 1), ("Tracks", m_tracks), ("Playlists", m_playlists))));

            return ToXml(document);
        }

        /// <summary>A local file as file URL, other tracks as exported by the other formats.</summary>
        private string GetFileUrl(DataSetSonos.TrackRow track)
        {
            string location = track.Location ?? string.Empty;
            if (location.StartsWith(Sonos.QueryDevice.LOCATION_PREFIX_LOCAL))
            {
                // Uri turns the local path into a file URL and escapes characters such as spaces
                // as %20.
                return new Uri(Func.ConvertLocationToLocalPath(location)).AbsoluteUri;
            }
            return GetLocation(track);
        }

        /// <summary>A plist dict of the entries (empty strings and zeros left out).</summary>
        private static XElement BuildDict(params (string Key, object Value)[] entries)
        {
            var dict = new XElement("dict");
            foreach (var (key, value) in entries)
            {
                // Each entry's element depends on its value's type: a positive int becomes
                // integer, a non-empty string becomes string, a bool becomes true or false, and an
                // XElement is copied. Null, 0, negative numbers, empty strings and other types add
                // no key at all.
                if (value is int number && number > 0)
                {
                    dict.Add(new XElement("key", key), new XElement("integer", number));
                }
                else if (value is string text && text.Length > 0)
                {
                    dict.Add(new XElement("key", key), new XElement("string", text));
                }
                else if (value is bool flag)
                {
                    dict.Add(new XElement("key", key), new XElement(flag ? "true" : "false"));
                }
                else if (value is XElement element)
                {
                    // Copying leaves m_tracks and m_playlists without a parent, so the next call
                    // can wrap them again.
                    dict.Add(new XElement("key", key), new XElement(element));
                }
            }
            return dict;
        }
    }
}
