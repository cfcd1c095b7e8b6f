/*
 * Exercises the playlist exporters end to end: each test builds a small DataSetSonos with one
 * playlist of two tracks, runs an exporter's ExportPlaylist, saves the result with SavePlaylist
 * into a private temporary folder, and checks the text that reached disk. The Export helper ties
 * these steps together and also asserts that the file name replaces the "/" of the playlist name
 * with "_" and that the saved bytes decode back to the exported content. Options fills every
 * ExportOptions field the exporters read, so each test changes only what it checks. The folder is
 * removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SonoSaver.eto.Data;
using SonoSaver.eto.Data.Models;
using SonoSaver.eto.Export2Text;
using Xunit;

namespace SonoSaver.Tests
{
    /// <summary>
    /// The export formats on a playlist "Road/Trip" of a local file (position 0) and a Spotify track (position 1).
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// The same id appears in SPOTIFY_LOCATION and SPOTIFY_URL, so the tests can check that the
        /// exporter carries it from the Sonos location into the open URL template.
        /// </summary>
        private const string SPOTIFY_ID = "4uLU6hMCjMI75M1A2tKUQC";
        private const string LOCAL_LOCATION = "x-file-cifs://server/share/Music/a%20b.mp3";
        private const string SPOTIFY_LOCATION = "x-sonos-spotify:spotify%3atrack%3a" + SPOTIFY_ID + "?sid=9&flags=8224&sn=1";
        /// <summary>
        /// The expected local form of LOCAL_LOCATION: the scheme becomes a UNC prefix, "/" becomes
        /// the "\" set in Options, and "%20" becomes a space.
        /// </summary>
        private const string LOCAL_PATH = @"\\server\share\Music\a b.mp3";
        private const string SPOTIFY_URL = "https://open.spotify.com/track/" + SPOTIFY_ID;

        /// <summary>
        /// A new GUID per test class instance; xUnit creates one instance per test, so tests never
        /// see each other's files and a first save never overwrites.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "SonoSaverExportTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_folder))
                Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// The local track gets duration 3:45 and track number 3; the Spotify track gets 2:00 and
        /// no track number. The defaults give the playlist every format test uses, and the
        /// parameters let single tests change the title, id or name.
        /// </summary>
        private static DataSetSonos CreateDataSet(string firstTitle = "Song One", string playlistId = "SQ:1", string playlistName = "Road/Trip")
        {
            var dataSet = new DataSetSonos();
            var playlist = dataSet.Playlist.AddPlaylistRow(playlistId, playlistName, true);
            var local = AddTrack(dataSet, "S:1/1", firstTitle, "Artist A", "Album A", LOCAL_LOCATION, "0:03:45", 3);
            var spotify = AddTrack(dataSet, "S:1/2", "Song Two", "Artist B", "Album B", SPOTIFY_LOCATION, "0:02:00", 0);
            dataSet.PlaylistTrack.AddPlaylistTrackRow(playlist, spotify, 1); // added first: the export orders by position
            dataSet.PlaylistTrack.AddPlaylistTrackRow(playlist, local, 0);
            return dataSet;
        }

        /// <summary>
        /// Also builds the DIDL-Lite metadata string (MD) that the DIDL export is expected to write
        /// back: one item with the track id, its title and a res element holding the location.
        /// </summary>
        internal static DataSetSonos.TrackRow AddTrack(DataSetSonos dataSet, string id, string title, string creator, string album, string location, string duration, int trackNumber)
        {
            XNamespace didl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
            XNamespace dc = "http://purl.org/dc/elements/1.1/";
            var md = new XElement(didl + "DIDL-Lite", new XAttribute(XNamespace.Xmlns + "dc", dc.NamespaceName),
                new XElement(didl + "item", new XAttribute("id", id), new XElement(dc + "title", title), new XElement(didl + "res", location)));

            var track = dataSet.Track.NewTrackRow();
            track.Id = id;
            track.Title = title;
            track.Creator = creator;
            track.Album = album;
            track.Narrator = string.Empty;
            track.Location = location;
            track.ProtocolInfo = string.Empty;
            track.Duration = duration;
            // A track number of zero leaves OriginalTrackNumber unset, so the CSV test can show an
            // empty last field for the Spotify track.
            if (trackNumber > 0)
                track.OriginalTrackNumber = trackNumber;
            track.MD = md.ToString();
            dataSet.Track.AddTrackRow(track);
            return track;
        }

        /// <summary>
        /// Returns the same object after setting it, so callers can write Options(new
        /// ExportOptionsCSV()) and keep the derived type. Code page 65001 is UTF-8.
        /// </summary>
        private T Options<T>(T options, int codePage = 65001) where T : ExportOptions
        {
            options.ConvertToLocalPath = true;
            options.DirectorySeparator = @"\";
            options.EncodingInfo = new iEncodingInfo(Encoding.GetEncodings().First(e => e.CodePage == codePage));
            options.ExportFolder = m_folder;
            options.NewLine = "\n";
            options.OpenSpotifyUrl = "https://open.spotify.com/track/{id}";
            options.Overwrite = true;
            return options;
        }

        /// <summary>Exports and saves the playlist; returns the written file's text (checked to be the exported content).</summary>
        private string Export(Export2TextBase exporter, ExportOptions options, string expectedFileName, DataSetSonos dataSet = null)
        {
            dataSet = dataSet ?? CreateDataSet();
            string content = exporter.ExportPlaylist(dataSet.Playlist.First(), dataSet.PlaylistTrack.DefaultView, options);
            // Saves under "Road/Trip" whatever the playlist's own name is, so every test expects
            // the file name Road_Trip with the format's extension.
            string fileName = exporter.SavePlaylist("Road/Trip", content, out bool isOverwritten);

            Assert.Equal(Path.Combine(m_folder, expectedFileName), fileName);
            // The folder is new for each test, so a first save must report that it created the
            // file.
            Assert.False(isOverwritten);
            // Reads with the encoding in the options, so a mismatch between what was exported and
            // the bytes written shows up as unequal text.
            string written = File.ReadAllText(fileName, options.EncodingInfo.EncodingInfo.GetEncoding());
            Assert.Equal(content, written);
            return written;
        }

        private static XDocument ParseXml(string xml)
        {
            // DtdProcessing.Ignore is needed because the iTunes output carries a plist DOCTYPE,
            // which the default Prohibit setting would reject with an exception.
            var settings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore, IgnoreWhitespace = true };
            using (var reader = System.Xml.XmlReader.Create(new StringReader(xml), settings))
                return XDocument.Load(reader);
        }

        /// <summary>The value of the key in a plist dict.</summary>
        private static XElement Value(XElement dict, string key)
        {
            // A plist dict lists key elements each followed by its value element; First throws
            // when the key is missing, which fails the test.
            return dict.Elements("key").First(k => k.Value == key).ElementsAfterSelf().First();
        }

        [Theory]
        [InlineData(typeof(Export2TextM3U), "Road_Trip.m3u",
            LOCAL_PATH + "\n" + SPOTIFY_URL + "\n")]
        [InlineData(typeof(Export2TextM3UExtended), "Road_Trip.m3u",
            "#EXTM3U\n#EXTINF:225,Artist A - Song One\n" + LOCAL_PATH + "\n#EXTINF:120,Artist B - Song Two\n" + SPOTIFY_URL + "\n")]
        [InlineData(typeof(Export2TextPLS), "Road_Trip.pls",
            "[playlist]\nFile1=" + LOCAL_PATH + "\nTitle1=Artist A - Song One\nLength1=225\n" +
            "File2=" + SPOTIFY_URL + "\nTitle2=Artist B - Song Two\nLength2=120\nNumberOfEntries=2\nVersion=2\n")]
        public void PlaylistFormats_WriteTheLocationsInOrder(Type type, string fileName, string expected)
        {
            // The constructor argument is wrapped in an array: passing null alone would mean no
            // arguments and look for a parameterless constructor.
            var exporter = (Export2TextBase)Activator.CreateInstance(type, new object[] { null });

            Assert.Equal(expected, Export(exporter, Options(new ExportOptions()), fileName));
        }

        [Fact]
        public void PlaylistFormats_KeepSonosLocationsWithoutConversion()
        {
            var options = Options(new ExportOptions());
            options.ConvertToLocalPath = false;
            // With conversion off and no Spotify URL template, both Sonos locations are expected
            // back exactly as stored.
            options.OpenSpotifyUrl = string.Empty;

            Assert.Equal(LOCAL_LOCATION + "\n" + SPOTIFY_LOCATION + "\n", Export(new Export2TextM3U(null), options, "Road_Trip.m3u"));
        }

        [Fact]
        public void Csv_WritesTheMappedColumnsInTheFileEncoding()
        {
            // Code page 1252 stores ü as the single byte 0xFC, which UTF-8 would write as two
            // bytes; the byte check below proves the file encoding was applied.
            var options = Options(new ExportOptionsCSV(), 1252);
            options.ColumnMapping = new List<(string, string)>
            {
                ("Title", "Name"), ("Creator", "Artist"), ("TotalTime", "Seconds"), ("SpotifyID", "SpotifyID"), ("Location", "File"), ("OriginalTrackNumber", "No")
            };

            string written = Export(new Export2TextCSV(null), options, "Road_Trip.csv", CreateDataSet("Süß"));

            // TotalTime and OriginalTrackNumber are written without quotes. The local track has an
            // empty SpotifyID, and the Spotify track's missing track number leaves a trailing
            // empty field.
            Assert.Equal("\"Name\",\"Artist\",\"Seconds\",\"SpotifyID\",\"File\",\"No\"\n" +
                "\"Süß\",\"Artist A\",225,\"\",\"" + LOCAL_PATH + "\",3\n" +
                "\"Song Two\",\"Artist B\",120,\"" + SPOTIFY_ID + "\",\"" + SPOTIFY_URL + "\",\n", written);
            Assert.Contains((byte)0xFC, File.ReadAllBytes(Path.Combine(m_folder, "Road_Trip.csv")));
        }

        /// <summary>
        /// Cases in order: always enclose; enclose only if necessary (plain text stays bare); a
        /// separator forces enclosure; a backslash escape goes before each quote with ";" as
        /// separator; a newline forces enclosure; a single-quote enclosure is escaped by doubling;
        /// an empty enclosure writes the text unchanged.
        /// </summary>
        [Theory]
        [InlineData(false, "\"", "\"", ",", "Plain", "\"Plain\",225")]
        [InlineData(true, "\"", "\"", ",", "Plain", "Plain,225")]
        [InlineData(true, "\"", "\"", ",", "a,b", "\"a,b\",225")]
        [InlineData(true, "\"", "\\", ";", "say \"hi\"", "\"say \\\"hi\\\"\";225")]
        [InlineData(true, "\"", "\"", ",", "two\nlines", "\"two\nlines\",225")]
        [InlineData(false, "'", "'", ",", "it's", "'it''s',225")]
        [InlineData(false, "", "\"", ",", "a,\"b\"", "a,\"b\",225")]
        public void Csv_EnclosesAndEscapesStrings(bool onlyIfNecessary, string enclosure, string escape, string separator, string title, string expectedFirstLine)
        {
            var options = Options(new ExportOptionsCSV());
            options.ColumnMapping = new List<(string, string)> { ("Title", "Title"), ("TotalTime", "TotalTime") };
            options.EncloseStringsOnlyIfNecessary = onlyIfNecessary;
            options.StringEnclosure = enclosure;
            options.EscapeString = escape;
            options.RecordSeparator = separator;
            options.WriteHeaderRow = false;

            string written = Export(new Export2TextCSV(null), options, "Road_Trip.csv", CreateDataSet(title));

            Assert.StartsWith(expectedFirstLine + "\n", written);
        }

        [Fact]
        public void Wpl_WritesSmilWithTitleAndMedia()
        {
            var smil = ParseXml(Export(new Export2TextWPL(null), Options(new ExportOptions()), "Road_Trip.wpl")).Root;

            Assert.Equal("smil", smil.Name.LocalName);
            // The title keeps the playlist's real name with its "/", while the file name uses "_".
            Assert.Equal("Road/Trip", (string)smil.Element("head").Element("title"));
            Assert.Equal(new[] { LOCAL_PATH, SPOTIFY_URL }, smil.Element("body").Element("seq").Elements("media").Select(m => (string)m.Attribute("src")));
        }

        [Fact]
        public void ExcelXml_WritesHeaderAndTrackRows()
        {
            XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
            string written = Export(new Export2TextXMLExcel(null), Options(new ExportOptions()), "Road_Trip.xml");
            var rows = ParseXml(written).Root.Element(ss + "Worksheet").Element(ss + "Table").Elements(ss + "Row").ToList();

            Assert.Contains("<?mso-application progid=\"Excel.Sheet\"?>", written);
            // One header row plus one row per track.
            Assert.Equal(3, rows.Count);
            Assert.Equal("Title", rows[0].Elements().First().Value);
            Assert.Equal(new[] { "Song One", "Artist A", "Album A", "3", "225", LOCAL_PATH }, rows[1].Elements(ss + "Cell").Select(c => c.Value));
            // The fifth Data cell (index 4) holds the 225 seconds and must be typed Number, not
            // String.
            Assert.Equal("Number", (string)rows[1].Descendants(ss + "Data").ElementAt(4).Attribute(ss + "Type"));
            Assert.Equal(SPOTIFY_URL, rows[2].Elements(ss + "Cell").Last().Value);
        }

        [Fact]
        public void DidlXml_WritesTheItemsOfTheTracks()
        {
            XNamespace didl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
            var root = ParseXml(Export(new Export2TextXMLDidl(null), Options(new ExportOptions()), "Road_Trip.xml")).Root;

            Assert.Equal(didl + "DIDL-Lite", root.Name);
            Assert.Equal(new[] { "S:1/1", "S:1/2" }, root.Elements(didl + "item").Select(i => (string)i.Attribute("id")));
            Assert.Equal(SPOTIFY_LOCATION, (string)root.Elements(didl + "item").Last().Element(didl + "res"));
        }

        [Fact]
        public void ITunesXml_HoldsAllPlaylistsOfARunInOneLibrary()
        {
            var exporter = new Export2TextXMLiTunes(null);
            var options = Options(new ExportOptions());
            // The first playlist is exported without saving, so the library kept by this exporter
            // instance must also hold it when the second playlist is saved.
            var first = CreateDataSet(playlistName: "First");
            exporter.ExportPlaylist(first.Playlist.First(), first.PlaylistTrack.DefaultView, options);
            first.Clear(); // as FormMain does between the playlists
            string written = Export(exporter, options, "Road_Trip.xml", CreateDataSet(playlistId: "SQ:2"));

            var library = ParseXml(written).Root.Element("dict");
            var tracks = Value(library, "Tracks").Elements("dict").ToList();
            var playlists = Value(library, "Playlists").Elements("dict").ToList();
            Assert.Contains("<!DOCTYPE plist", written);
            // Both data sets use track ids S:1/1 and S:1/2, so the second playlist adds no new
            // tracks.
            Assert.Equal(2, tracks.Count); // the same tracks in both playlists
            Assert.Equal("Song One", Value(tracks[0], "Name").Value);
            Assert.Equal("Artist A", Value(tracks[0], "Artist").Value);
            // Total Time is in milliseconds: 225 seconds gives 225000.
            Assert.Equal("225000", Value(tracks[0], "Total Time").Value);
            Assert.Equal("3", Value(tracks[0], "Track Number").Value);
            Assert.StartsWith("file:", Value(tracks[0], "Location").Value);
            Assert.EndsWith("server/share/Music/a%20b.mp3", Value(tracks[0], "Location").Value);
            Assert.Equal(SPOTIFY_URL, Value(tracks[1], "Location").Value);
            Assert.Equal(new[] { "First", "Road/Trip" }, playlists.Select(p => Value(p, "Name").Value));
            // The second playlist's items point to the track ids the first export assigned, in
            // position order.
            Assert.Equal(new[] { "1", "2" }, Value(playlists[1], "Playlist Items").Elements("dict").Select(i => Value(i, "Track ID").Value));

            // the next export run starts a new library
            options = Options(new ExportOptions());
            var next = CreateDataSet(playlistName: "Next");
            string content = exporter.ExportPlaylist(next.Playlist.First(), next.PlaylistTrack.DefaultView, options);
            Assert.Equal(new[] { "Next" }, Value(ParseXml(content).Root.Element("dict"), "Playlists").Elements("dict").Select(p => Value(p, "Name").Value));
        }

        [Fact]
        public void SavePlaylist_OverwritesOrTakesAFreeName()
        {
            var exporter = new Export2TextM3U(null);
            var options = Options(new ExportOptions());
            var dataSet = CreateDataSet();
            string content = exporter.ExportPlaylist(dataSet.Playlist.First(), dataSet.PlaylistTrack.DefaultView, options);
            var results = new List<(string, bool)>();
            // Expected outcomes in order: create, overwrite the existing file, then two free names
            // with the counters (2) and (3). The folder therefore ends with three files.
            foreach (bool overwrite in new[] { true, true, false, false })
            {
                options.Overwrite = overwrite;
                string fileName = exporter.SavePlaylist("Road/Trip", content, out bool isOverwritten);
                results.Add((Path.GetFileName(fileName), isOverwritten));
            }

            Assert.Equal(new[] { ("Road_Trip.m3u", false), ("Road_Trip.m3u", true), ("Road_Trip (2).m3u", false), ("Road_Trip (3).m3u", false) }, results);
            Assert.Equal(3, Directory.GetFiles(m_folder).Length);
        }
    }
}
