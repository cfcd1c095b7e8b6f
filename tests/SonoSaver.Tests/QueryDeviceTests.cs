/*
 * Calls QueryDevice's static methods directly, with no window, against a TestSpeaker started on a
 * loopback address of its own, and checks what the speaker reports back. Each test uses a
 * different 127.0.0.x address, and each call names the zone by the speaker's Location. The
 * imported playlists test replaces Discovery.Zones, which is shared static state, and the
 * "Program" collection keeps it from running in parallel with the program tests, whose Run clears
 * that list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sonos;
using Xunit;

namespace SonoSaver.Tests
{
    /// <summary>
    /// QueryDevice's calls that no window makes, against a speaker stand-in.
    /// </summary>
    [Collection("Program")]
    public class QueryDeviceTests
    {
        /// <summary>
        /// Reads one field of the position info. The XPath "//" + name finds the first element of
        /// that name, and a missing one throws on InnerText.
        /// </summary>
        private static string Position(string zone, string name)
        {
            return QueryDevice.GetPositionInfo(zone).SelectSingleNode("//" + name).InnerText;
        }

        [Fact]
        public void PlaybackFollowsTheCalls()
        {
            using (var speaker = TestSpeaker.Start("127.0.0.31", TestSpeaker.Data("Den")))
            {
                string zone = speaker.Location;
                // The queue holds a.mp3 then b.mp3, and queueing alone does not start playback.
                QueryDevice.AddURIToQueue(zone, "x-file-cifs://nas/a.mp3");
                QueryDevice.AddURIToQueue(zone, "x-file-cifs://nas/b.mp3");
                Assert.True(QueryDevice.IsStopped(zone));

                QueryDevice.PlayUri(zone, "x-rincon-queue:RINCON_000E58000000001F01400#0");
                Assert.True(QueryDevice.IsPlaying(zone));
                Assert.Equal("x-file-cifs://nas/a.mp3", Position(zone, "TrackURI"));
                QueryDevice.Next(zone);
                Assert.Equal("x-file-cifs://nas/b.mp3", Position(zone, "TrackURI"));
                QueryDevice.Previous(zone);
                Assert.Equal("x-file-cifs://nas/a.mp3", Position(zone, "TrackURI"));
                // Track numbers count from 1, so track 2 is b.mp3.
                QueryDevice.Seek(zone, SeekUnit.TRACK_NR, 2);
                Assert.Equal("x-file-cifs://nas/b.mp3", Position(zone, "TrackURI"));
                QueryDevice.Seek(zone, SeekUnit.REL_TIME, "0:01:30");
                Assert.Equal("0:01:30", Position(zone, "RelTime"));
                // Restart puts the time back to zero, read as 00:00:00, while the seek above was
                // given as 0:01:30.
                QueryDevice.Restart(zone);
                Assert.Equal("00:00:00", Position(zone, "RelTime"));

                QueryDevice.PlayPause(zone);
                Assert.True(QueryDevice.IsPaused(zone));
                QueryDevice.PlayPause(zone);
                Assert.Equal(PlayState.PLAYING, QueryDevice.GetPlayState(zone));
                QueryDevice.Stop(zone);
                Assert.True(QueryDevice.IsStopped(zone));
            }
        }

        [Fact]
        public void VolumeStaysWithinZeroToHundredAndMuteToggles()
        {
            using (var speaker = TestSpeaker.Start("127.0.0.32", TestSpeaker.Data("Den")))
            {
                string zone = speaker.Location;
                // Values are read back limited to 0 to 100: 150 gives 100 and -5 gives 0.
                QueryDevice.SetVolume(zone, 150);
                Assert.Equal(100, QueryDevice.GetVolume(zone));
                QueryDevice.SetVolume(zone, -5);
                Assert.Equal(0, QueryDevice.GetVolume(zone));
                QueryDevice.VolumeIncrease(zone, 30);
                Assert.Equal(30, QueryDevice.GetVolume(zone));
                // From 30, a decrease of 50 stops at 0 rather than -20. From 90, an increase of 20
                // stops at 100.
                QueryDevice.VolumeDecrease(zone, 50);
                Assert.Equal(0, QueryDevice.GetVolume(zone));
                QueryDevice.SetVolume(zone, 90);
                QueryDevice.VolumeIncrease(zone, 20);
                Assert.Equal(100, QueryDevice.GetVolume(zone));

                QueryDevice.Mute(zone, true);
                Assert.True(QueryDevice.IsMuted(zone));
                QueryDevice.ToggleMute(zone);
                Assert.False(QueryDevice.IsMuted(zone));
                // a speaker that doesn't answer: not muted
                Assert.False(QueryDevice.IsMuted(ProgramRunner.NoSpeakerZone));
            }
        }

        [Fact]
        public void ImportedPlaylistsAreListedAndImported()
        {
            XElement data = TestSpeaker.Data("Den");
            // Adds an imported playlist to the speaker's data: a container under A:PLAYLISTS with
            // its id and title.
            data.Add(new XElement(TestSpeaker.Didl + "container", new XAttribute("id", "S://nas/Party.m3u"), new XAttribute("parentID", "A:PLAYLISTS"),
                new XElement(TestSpeaker.Dc + "title", "Party.m3u")));
            using (var speaker = TestSpeaker.Start("127.0.0.33", data))
            {
                // without a zone the call goes to the first master zone
                Discovery.Zones.Clear();
                // Discovery.Zones stays changed after this test, and the next program start
                // through Run clears it.
                Discovery.Zones.Add(new Zone(speaker.Location, "Den") { IsMaster = true });
                QueryDevice.GetImportedPlaylists();
                Assert.Equal("S://nas/Party.m3u Party.m3u", string.Join(", ", QueryDevice.ImportedPlaylists.Select(p => p.Id + " " + p.Name)));

                QueryDevice.ImportPlaylist(speaker.Location, "Party", new List<string> { "x-file-cifs://nas/one.mp3", "x-file-cifs://nas/two.mp3" });
                // ImportPlaylist is expected to create the speaker's first saved queue, SQ:1,
                // whose items carry the file names of the URIs as titles.
                XDocument saved = XDocument.Parse(QueryDevice.GetByIdString(speaker.Location, "SQ:1"));
                Assert.Equal(new[] { "one.mp3", "two.mp3" }, saved.Descendants(TestSpeaker.Dc + "title").Select(t => t.Value));
                Assert.Contains("<dc:title>Party</dc:title>", QueryDevice.GetByIdString(speaker.Location, "SQ:"));
            }
        }

        [Fact]
        public void QueueingInBatchesAndSavedQueues()
        {
            using (var speaker = TestSpeaker.Start("127.0.0.34", TestSpeaker.Data("Den")))
            {
                string zone = speaker.Location;
                // the speaker takes 16 URIs a call at most; the saved queue is then read in pages of 100
                List<string> uris = Enumerable.Range(1, 101).Select(n => "x-file-cifs://nas/" + n + ".mp3").ToList();
                // 101 URIs need seven calls of at most 16 each (six of 16 and one of 5), and they
                // are read back in two pages, 100 and 1.
                Assert.True(QueryDevice.AddMultipleURIsToQueue(zone, uris));
                Assert.Equal("SQ:1", QueryDevice.SaveQueue(zone, "Long"));
                Assert.Equal(101, TestSpeaker.CountItems(QueryDevice.GetByIdString(zone, "SQ:1")));

                // The update id that comes back with the new object is passed on to the next
                // change of that saved queue.
                var (assignedObjectID, newUpdateID) = QueryDevice.CreateSavedQueue(zone, "Short", uris[0]);
                Assert.Equal("SQ:2", assignedObjectID);
                Assert.NotNull(QueryDevice.AddURIToSavedQueue(zone, assignedObjectID, uris[1], newUpdateID));
                Assert.Equal(2, TestSpeaker.CountItems(QueryDevice.GetByIdString(zone, "SQ:2")));
                // an unknown object: the speaker answers with an error
                Assert.Null(QueryDevice.AddURIToSavedQueue(zone, "SQ:9", uris[1]));

                // a title and a URI with characters that XML escapes
                Assert.Equal("SQ:3", QueryDevice.CreateSavedQueue(zone, "Rock & Roll", "x-sonos-spotify:spotify%3atrack%3a1?sid=12&flags=8224").assignedObjectID);
                // The & is escaped exactly once in the listing, as &amp;, not twice.
                Assert.Contains("<dc:title>Rock &amp; Roll</dc:title>", QueryDevice.GetByIdString(zone, "SQ:"));

                // metadata with a character outside the basic plane is queued, saved and read back whole
                QueryDevice.RemoveAllTracksFromQueue(zone);
                Assert.True(QueryDevice.AddURIToQueue(zone, uris[0], "<DIDL-Lite xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><item><dc:title>Party \U0001F389</dc:title></item></DIDL-Lite>"));
                // The 101 tracks were removed, so this fourth saved queue holds the one track
                // only.
                Assert.Equal("SQ:4", QueryDevice.SaveQueue(zone, "Party"));
                // The character outside the basic plane is a surrogate pair in .NET strings, and
                // both halves must come back.
                Assert.Contains("<dc:title>Party \U0001F389</dc:title>", QueryDevice.GetByIdString(zone, "SQ:4"));
            }
        }
    }
}
