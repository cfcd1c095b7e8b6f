/*
 * Checks conversion rules on their own, without starting the program: version comparison, location
 * and duration parsing, ControlHelper's settings value conversions, and Lic's refusal of a key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Eto.Drawing;
using Eto.Forms;
using SonoSaver.Base;
using Xunit;

namespace SonoSaver.Tests
{
    /// <summary>
    /// The rules the program rests on: Func, ControlHelper's conversions (CSettings) and the licence check.
    /// </summary>
    [Collection("Program")]
    public class RulesTests
    {
        [Fact]
        public void FuncComparesVersionsAndReadsLocations()
        {
            var assembly = typeof(eto.FormMain).Assembly; // version 1.0.0.0
            Assert.True(Func.IsVersionHigher(assembly, "1.1.0"));
            Assert.True(Func.IsVersionHigher(assembly, "2.0"));
            // An equal version is not higher, and text that is no version gives false rather than
            // throwing.
            Assert.False(Func.IsVersionHigher(assembly, "1.0.0"));
            Assert.False(Func.IsVersionHigher(assembly, "no version"));

            // The x-file-cifs: scheme is dropped and %20 is decoded, while other locations come
            // back unchanged.
            Assert.Equal("//nas/music/A B.mp3", Func.ConvertLocationToLocalPath("x-file-cifs://nas/music/A%20B.mp3"));
            Assert.Equal("x-sonos-http:track.mp3", Func.ConvertLocationToLocalPath("x-sonos-http:track.mp3"));

            // The id is taken from after the escaped "track:" up to the "?", and a location
            // without one gives an empty string.
            Assert.Equal("4uLU6hMCjMI75M1A2tKUQC", Func.GetSpotifyIdFromLocation("x-sonos-spotify:spotify%3atrack%3a4uLU6hMCjMI75M1A2tKUQC?sid=12&flags=8224&sn=1"));
            Assert.Equal(string.Empty, Func.GetSpotifyIdFromLocation("x-file-cifs://nas/music/a.mp3"));

            // 1:02:03 is 1 times 3600 plus 2 times 60 plus 3, which is 3723 seconds; text that is
            // no time gives 0.
            Assert.Equal(3723, Func.ConvertDurationStringToSeconds("1:02:03"));
            Assert.Equal(0, Func.ConvertDurationStringToSeconds("NOT_IMPLEMENTED"));
        }

        [Fact]
        public void ControlHelperConvertsSettingValuesBothWays()
        {
            iMessageBox.m_ThrowExceptionInsteadMessageBox = true;
            var zones = new List<string> { "http://a:1400/x.xml", "http://b:1400/x.xml" };
            Assert.Equal(zones, ControlHelper.ConvertToType(ControlHelper.ConvertToString(zones), typeof(List<string>)));
            // An empty string gives an empty list, not null.
            Assert.Empty((List<string>)ControlHelper.ConvertToType(string.Empty, typeof(List<string>)));
            Assert.Equal(new Point(10, -20), ControlHelper.ConvertToType(ControlHelper.ConvertToString(new Point(10, -20)), typeof(Point)));
            Assert.Equal(new Size(800, 600), ControlHelper.ConvertToType(ControlHelper.ConvertToString(new Size(800, 600)), typeof(Size)));
            // Enum names are accepted in lower case.
            Assert.Equal(WindowState.Maximized, ControlHelper.ConvertToType("maximized", typeof(WindowState)));
            Assert.Equal((bool?)true, ControlHelper.ConvertToType("True", typeof(bool?)));
            Assert.Null(ControlHelper.ConvertToType(null, typeof(bool?)));
            Assert.Null(ControlHelper.ConvertToString(null));

            // a value that doesn't fit its type is reported
            Assert.ThrowsAny<FormatException>(() => ControlHelper.ConvertToType("1;x", typeof(Size)));
        }

        [Fact]
        public void LicRefusesKeyWithWrongCheckSum()
        {
            // A well-formed Base64 key whose content fails the check. The message quotes the
            // decoded text, not the Base64 form.
            var lic = new Lic();
            string key = Convert.ToBase64String(Encoding.UTF8.GetBytes("1g53g6fg6e"));
            var refused = Assert.ThrowsAny<Exception>(() => lic.FromIntHexString(key));
            Assert.Equal("Decryption of string '1g53g6fg6e' failed!", refused.Message);
            // The refused key sets no app name, but it is kept as KeyStr just as it was given.
            Assert.Equal(string.Empty, lic.AppName);
            Assert.Equal(key, lic.KeyStr);
        }
    }
}
