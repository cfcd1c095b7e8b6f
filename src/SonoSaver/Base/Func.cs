/*
 * Static helpers for version strings, file names, the application name used for the settings
 * folder, and turning media location strings into durations, local paths and track IDs. The
 * methods share no state; each works only on its arguments or on the running process and platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using Eto;

namespace SonoSaver.Base {
    public class Func {
        public static string GetVersionString(Assembly assembly) {
            string result = assembly.GetName().Version.ToString();
            result = result.Substring(0, result.LastIndexOf('.'));
            return result;
        }

        /// <summary>
        /// Compares against the three-part current version and is true only when sVersionToCompare
        /// parses and is greater. For example, 1.3.0 against 1.2.3 is true, and an unparsable
        /// string gives false.
        /// </summary>
        public static bool IsVersionHigher(Assembly assembly, string sVersionToCompare) {
            bool result = false;
            string version = GetVersionString(assembly);

            Version versionToCompare;
            Version currentVersion;
            if (Version.TryParse(sVersionToCompare, out versionToCompare) && Version.TryParse(version, out currentVersion)) {
                result = versionToCompare > currentVersion;
            }
            return result;
        }

        public static string CleanFileName(string dirty) {
            return CleanFileName(dirty, true);
        }
        /// <summary>
        /// Every invalid file-name character becomes an underscore. With cleanBackSlash false, the
        /// platform's directory separator is kept, so a relative path survives.
        /// </summary>
        public static string CleanFileName(string dirty, bool cleanBackSlash) {
            List<char> invalidChars = new List<char>(Path.GetInvalidFileNameChars());
            if (!cleanBackSlash) {
                invalidChars.Remove(Path.DirectorySeparatorChar);
            }
            foreach (char invalidFileNameChar in invalidChars) {
                dirty = dirty.Replace(invalidFileNameChar, '_');
            }
            return dirty;
        }


        public static string GetApplicationName() {
            // Backslashes are turned into the platform separator first, so a Windows-style name
            // still yields its bare name without extension on other systems.
            return Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName.Replace('\\', Path.DirectorySeparatorChar));
        }
        public static string GetApplicationNameForFileSystem() {
            string result = Func.GetApplicationName();

            const string tmpEndStringTrim = "Free";
            // A trailing Free is removed, so PlayerFree gives Player and both names use the same
            // settings folder.
            if (result.EndsWith(tmpEndStringTrim)) {
                result = result.Substring(0, result.Length - tmpEndStringTrim.Length);
            }

            return result;
        }

        #region "Media Location convert functions"
        public static double ConvertDurationStringToSeconds(string duration) {
            double result = 0;
            if (string.IsNullOrWhiteSpace(duration) == false) {
                TimeSpan ts;
                // A time text such as 0:03:25 gives 205 seconds; blank or unparsable input gives
                // 0.
                if (TimeSpan.TryParse(duration, out ts)) {
                    result = ts.TotalSeconds;
                }
            }
            return result;
        }

        public static string ConvertLocationToLocalPath(string location) {
            string result = location;
            // Other locations are returned unchanged. After the prefix is removed and the rest
            // unescaped, the rest must be a valid URI, or the Uri constructor throws to the
            // caller.
            if (result.StartsWith("x-file-cifs:")) {
                result = Uri.UnescapeDataString(result.Substring("x-file-cifs:".Length));
                Uri fileLocation = new Uri(result);
                result = fileLocation.LocalPath;
                if (Platform.Detect.IsMac) {
                    // Unter Mac wird für Netzwerk-Pfade ein anderer Pfad zugewiesen "/Volumes/"
                    if ((fileLocation.Segments.Length > 2) && (fileLocation.Segments[0] == "/") && (fileLocation.Segments[1] == "/")) {
                        result = result.Replace(fileLocation.Segments[0] + fileLocation.Segments[1] + fileLocation.Segments[2], "/Volumes/");
                    }
                }
            }
            return result;
        }

        public static string GetSpotifyIdFromLocation(string location) {
            string result = String.Empty;
            if (location.StartsWith("x-sonos-spotify:")) {
                location = Uri.UnescapeDataString(location.Substring("x-sonos-spotify:".Length));

                // Returns the text between spotify:track: and the first question mark, so
                // spotify:track:abc123?sid=1 gives abc123. Anything else gives an empty string.
                if (location.StartsWith("spotify:track:") && location.Contains("?")) {
                    result = location.Substring("spotify:track:".Length, location.IndexOf("?") - "spotify:track:".Length);
                }
            }
            return result;
        }
        #endregion
    }
}
