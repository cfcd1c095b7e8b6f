/*
 * Three text playlist formats share the base class. Plain M3U writes one location per line.
 * Extended M3U puts an #EXTINF line of seconds and display title before each location. PLS writes
 * numbered File, Title and Length keys followed by the entry count. Each builds a list of lines
 * and hands it to JoinLines.
 */
using System.Collections.Generic;
using System.Linq;
using SonoSaver.eto.Data;

namespace SonoSaver.eto.Export2Text
{
    /// <summary>
    /// M3U: a location a line.
    /// </summary>
    public class Export2TextM3U : Export2TextBase
    {
        public Export2TextM3U(FormMain formMain) : base(formMain, "M3U", ".m3u")
        {
        }

        protected override string Export(string playlistName, List<DataSetSonos.TrackRow> tracks)
        {
            // No #EXTM3U header is written, and an empty playlist gives an empty string.
            return JoinLines(tracks.Select(GetLocation));
        }
    }

    /// <summary>
    /// Extended M3U: #EXTM3U, then each location preceded by #EXTINF:seconds,creator - title.
    /// </summary>
    public class Export2TextM3UExtended : Export2TextBase
    {
        public Export2TextM3UExtended(FormMain formMain) : base(formMain, "M3U extended", ".m3u")
        {
        }

        protected override string Export(string playlistName, List<DataSetSonos.TrackRow> tracks)
        {
            var lines = new List<string> { "#EXTM3U" };
            foreach (var track in tracks)
            {
                lines.Add(string.Format("#EXTINF:{0},{1}", GetSeconds(track), GetDisplayTitle(track)));
                lines.Add(GetLocation(track));
            }

            return JoinLines(lines);
        }
    }

    /// <summary>
    /// PLS (version 2): [playlist], FileN, TitleN and LengthN of each track, NumberOfEntries, Version.
    /// </summary>
    public class Export2TextPLS : Export2TextBase
    {
        public Export2TextPLS(FormMain formMain) : base(formMain, "PLS", ".pls")
        {
        }

        protected override string Export(string playlistName, List<DataSetSonos.TrackRow> tracks)
        {
            var lines = new List<string> { "[playlist]" };
            // Entries are numbered from 1 while list indexes start at 0, hence tracks[i - 1]. Two
            // tracks give File1, Title1, Length1, File2, Title2, Length2 and NumberOfEntries=2.
            for (int i = 1; i <= tracks.Count; i++)
            {
                lines.Add(string.Format("File{0}={1}", i, GetLocation(tracks[i - 1])));
                lines.Add(string.Format("Title{0}={1}", i, GetDisplayTitle(tracks[i - 1])));
                lines.Add(string.Format("Length{0}={1}", i, GetSeconds(tracks[i - 1])));
            }
            lines.Add("NumberOfEntries=" + tracks.Count);
            lines.Add("Version=2");

            return JoinLines(lines);
        }
    }
}
