/*
 * Sends UPnP control requests to networked speaker zones over HTTP and turns the XML replies into
 * zone, group, system and playlist state held in Discovery and in this class's static lists. Each
 * SOAP command passes through SendCommand, which builds the envelope and uses the first master
 * zone when no zone URI is given. SendCommand stores any exception in m_LastException and returns
 * null instead of throwing. The discovery steps rely on each other in order: QueryZoneAttributes
 * sets names, QueryZonePlayerXml sets UUIDs from device descriptions, FindMasters sets IsMaster,
 * and FindSystems groups the masters using the topology matched by UUID and Location. GetPlaylists
 * and GetImportedPlaylists rebuild the shared playlist lists from paged Browse results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Linq;        

namespace Sonos
{
    public static class QueryDevice
    {
        /// <summary>
        /// Saved queues of every known system, rebuilt by GetPlaylists; backed by the public field
        /// m_playlists, so both names reach the same list unless the setter replaces it.
        /// </summary>
        public static List<Playlist> Playlists
        {
            get { return m_playlists; }
            set { m_playlists = value; }
        }

        /// <summary>
        /// Playlist entries browsed under A:PLAYLISTS on the default master zone, rebuilt by
        /// GetImportedPlaylists.
        /// </summary>
        public static List<Playlist> ImportedPlaylists
        {
            get { return m_importedPlaylists; }
            set { m_importedPlaylists = value; }
        }

        /// <summary>
        /// Returns the whole text of the wrapped reply rather than one element, or null when the
        /// command fails; a null zone means the first master zone.
        /// </summary>
        public static string GetSystemProperty(string variableName, string zone = null)
        {
            Hashtable request = new Hashtable();
            request.Add("VariableName", variableName);
            XmlDocument resp = QueryDevice.SendCommand(zone, "SystemProperties", "GetString", request);
            return resp == null ? null : resp.InnerText;
        }
               
        /// <summary>
        /// With refresh true only zones that still lack a name are queried; with refresh false
        /// every zone is asked again. The timeout is in milliseconds and goes to
        /// HttpWebRequest.Timeout, so unreachable zones can be dropped quickly.
        /// </summary>
        public static void QueryZoneAttributes(bool refresh = true, int? timeout = null)
        {           
            List<Zone> removeList = new List<Zone>();
            foreach (Zone zone in Discovery.Zones)
            {
                if (!refresh || string.IsNullOrEmpty(zone.Name))
                {
                    XmlDocument resp = QueryDevice.SendCommand(zone.Location, "DeviceProperties", "GetZoneAttributes", null, timeout);

                    if (resp != null)
                        zone.Name = QueryDevice.GetSingleNodeValue(resp, "//CurrentZoneName");
                    else
                        removeList.Add(zone);
                }
            }

            // Zones that gave no reply are removed only after the loop, because removing from
            // Discovery.Zones while enumerating it would make the foreach throw.
            foreach (Zone zone in removeList)
                Discovery.Zones.Remove(zone);
        }   
        
        /// <summary>
        /// Uses the same refresh rule, keyed on ModelNumber. Zone.Name must be set first because
        /// ToLower is called on it, and exceptions from the description fetch are not caught here.
        /// A zone whose name contains "bridge" only gets ModelNumber "ZoneBridge" and receives no
        /// request.
        /// </summary>
        public static void QueryZonePlayerXml(bool refresh = true)
        {
            foreach (Zone zone in Discovery.Zones)
            {
                // Get name and serial number
                if(!refresh || string.IsNullOrEmpty(zone.ModelNumber))
                {
                    if (!zone.Name.ToLower().Contains("bridge"))
                    {
                        string path = "/xml/device_description.xml";
                        Uri zoneUri = new Uri(zone.Location);
                        // Keeps only the scheme, host and port of the zone location, so the fixed
                        // description path replaces whatever path the location carried.
                        string host = String.Format("{0}://{1}:{2}", zoneUri.Scheme, zoneUri.Host, zoneUri.Port);
                        XmlDocument xml = GetWebResponse(path, host);

                        // Namespace handling                
                        XmlNamespaceManager ns = new XmlNamespaceManager(xml.NameTable);
                        // The description elements live in the UPnP device namespace, so XPath
                        // needs a prefix bound to it; unprefixed names such as //modelNumber would
                        // match nothing.
                        ns.AddNamespace("zp", "urn:schemas-upnp-org:device-1-0"); // add new prefix                

                        zone.ModelNumber = GetSingleNodeValue(xml, "//zp:modelNumber", ns);
                        zone.ModelName = GetSingleNodeValue(xml, "//zp:modelName", ns);
                        zone.HardwareVersion = GetSingleNodeValue(xml, "//zp:hardwareVersion", ns);
                        zone.SoftwareVersion = GetSingleNodeValue(xml, "//zp:softwareVersion", ns);
                        zone.SoftwareGeneration = GetSingleNodeValue(xml, "//zp:swGen", ns);
                        string uuid = GetSingleNodeValue(xml, "//zp:UDN", ns);
                        // The UDN text begins with "uuid:", and stripping it makes UUID comparable
                        // with the Coordinator attribute that GetZoneGroupState matches against.
                        zone.UUID = uuid.Substring("uuid:".Length);
                        zone.SerialNumber = GetSingleNodeValue(xml, "//zp:serialNum", ns);
                        zone.MACAddress = GetSingleNodeValue(xml, "//zp:MACAddress", ns);
                    }
                    else
                        zone.ModelNumber = "ZoneBridge";
                }                
                
            }
        }

        /// <summary>
        /// Yields an empty string, never null, when the document is null or the node is absent, so
        /// callers can use StartsWith, == or int.Parse on the result directly.
        /// </summary>
        private static string GetSingleNodeValue(XmlDocument resp, string nodeName, XmlNamespaceManager nsm = null)
        {
            XmlNode node = resp?.SelectSingleNode(nodeName, nsm);
            return node == null ? string.Empty : node.InnerText;
        }
   
        /// <summary>
        /// A zone counts as master when the TrackURI from GetPositionInfo does not point at another
        /// player's x-rincon:RINCON stream. For example "x-rincon:RINCON_X" gives false and a file
        /// or stream URI gives true. A failed reply or a bridge gives false, and refresh skips
        /// zones whose IsMaster already has a value.
        /// </summary>
        public static void FindMasters(bool refresh = true)
        {
            foreach (Zone zone in Discovery.Zones)
            {
                if (!refresh || !zone.IsMaster.HasValue)
                {
                    // No getPositionInfo command for bridge.
                    // None of the bridges I have seen are masters
                    if (!zone.Name.ToLower().Contains("bridge"))
                    {
                        XmlDocument xml = QueryDevice.GetPositionInfo(zone.Location);

                        if (xml != null)
                        {
                            string trackUri = QueryDevice.GetSingleNodeValue(xml, "//TrackURI");

                            // The non-short-circuit | yields the same result as || here. An empty
                            // TrackURI, which is also what a missing node produces, makes the zone
                            // a master.
                            zone.IsMaster = !trackUri.StartsWith("x-rincon:RINCON") | trackUri == string.Empty;
                        }
                        else
                            zone.IsMaster = false;
                    }
                    else
                        zone.IsMaster = false;
                }
            }
        }

        /// <summary>
        /// Does nothing when no zone is a master, leaving SonosSystems and ZoneGroups as they were.
        /// Otherwise the first master's topology becomes the main system and replaces ZoneGroups.
        /// For example, with masters A, B and C, if A's groups hold A and B then 2 != 3 and the
        /// other masters are asked.
        /// </summary>
        public static void FindSystems()
        {
            List<Zone> masterZones = GetMasterZones();

            if (masterZones.Count > 0)
            {
                Discovery.SonosSystems.Clear();

                Discovery.ZoneGroups = GetZoneGroupState(masterZones[0].Location);

                List<Zone> accountedFor = new List<Zone>();
                foreach (ZoneGroup group in Discovery.ZoneGroups)
                    accountedFor.AddRange(group.Members);

                SonosSystem mainSystem = new SonosSystem(Discovery.ZoneGroups);
                Discovery.SonosSystems.Add(mainSystem);

                // Compares the number of member zones found so far with the number of masters.
                // Index 0 is skipped because it was already used, and each later master's topology
                // is adopted only if one of its groups has a coordinator not yet accounted for.
                if (accountedFor.Count != masterZones.Count)
                {
                    for (int i = 1; i < masterZones.Count; ++i)
                    {
                        List<ZoneGroup> groups = GetZoneGroupState(masterZones[i].Location);
                        foreach (ZoneGroup group in groups)
                        {
                            if (!accountedFor.Contains(group.Coordinator))
                            {
                                SonosSystem newSystem = new SonosSystem(groups);
                                Discovery.SonosSystems.Add(newSystem);
                                Discovery.ZoneGroups.AddRange(groups);

                                foreach (ZoneGroup memberGroup in groups)
                                    accountedFor.AddRange(memberGroup.Members);
                                // Once a system is added and its members are recorded, the
                                // remaining groups of that topology are not scanned; later masters
                                // belonging to it are then recognised through accountedFor.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty until FindMasters has set IsMaster, because zones with a null IsMaster are
        /// excluded.
        /// </summary>
        public static List<Zone> GetMasterZones()
        {
            return Discovery.Zones.Where( z => z.IsMaster.HasValue && z.IsMaster.Value ).ToList();
        }

        /// <summary>
        /// A null result makes SendCommand skip the request and return null for every call that
        /// passes no zone.
        /// </summary>
        public static Uri GetFirstMasterZoneUri()
        {
            Zone z = GetMasterZones().FirstOrDefault();
            return z == null ? null : new Uri(z.Location);
        }

        /// <summary>
        /// Null until FindSystems has added a system.
        /// </summary>
        public static Uri GetFirstSystemUri()
        {
            SonosSystem system = Discovery.SonosSystems.FirstOrDefault();
            return system == null ? null : new Uri(system.Location);
        }

        /// <summary>
        /// The list is cleared first so entries from an earlier call do not linger. A failed or
        /// empty browse leaves the list empty, and duplicate ids in the result are added only once.
        /// </summary>
        public static void GetImportedPlaylists(  )
        {
            m_importedPlaylists.Clear();

            string resp = GetByIdString(null, "A:PLAYLISTS");
            if (!string.IsNullOrEmpty(resp))
            {
                // Parse the result and create the list items        
                XmlDocument xml = new XmlDocument();
                // The browse result can contain characters that XML forbids, and LoadXml would
                // throw on them, so they are stripped first.
                xml.LoadXml(SanitizeXmlString(resp));

                XmlNamespaceManager ns = new XmlNamespaceManager(xml.NameTable);
                ns.AddNamespace("didl", "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/"); // add new prefix 
                ns.AddNamespace("dc", "http://purl.org/dc/elements/1.1/"); // add new prefix

                // Each dc:title sits inside the DIDL item or container element, whose id attribute
                // is taken as the playlist id.
                foreach (XmlNode node in xml.SelectNodes("//dc:title", ns))
                {
                    // Check the playlists we have already imported
                    string id = node.ParentNode.Attributes["id"].Value;
                    if (m_importedPlaylists.Find((pl) => { return pl.Id == id; }) == null)
                        m_importedPlaylists.Add(new Playlist(id, node.InnerText));
                }
            }
        }

        /// <summary>
        /// Browses the SQ: saved queues of each system at its own location. Because a match needs
        /// both id and system, the same id on two systems yields two entries.
        /// </summary>
        public static void GetPlaylists()
        {
            m_playlists.Clear();

            foreach (SonosSystem system in Discovery.SonosSystems)
            {
                string resp = GetByIdString(system.Location, "SQ:");
                if (!string.IsNullOrEmpty(resp))
                {
                    // Parse the result and create the list items        
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(SanitizeXmlString(resp));

                    XmlNamespaceManager ns = new XmlNamespaceManager(xml.NameTable);
                    ns.AddNamespace("didl", "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/"); // add new prefix 
                    ns.AddNamespace("dc", "http://purl.org/dc/elements/1.1/"); // add new prefix

                    foreach (XmlNode node in xml.SelectNodes("//dc:title", ns))
                    {
                        // Here id is only part of the location
                        string id = node.ParentNode.Attributes["id"].Value;
                        // Check the playlists we have already added
                        if (m_playlists.Find((pl) => { return pl.Id == id && pl.SonosSystem == system; }) == null)
                            m_playlists.Add(new Playlist(id, node.InnerText, system));
                    }
                }
            }
        }

        /// <summary>
        /// Pages through Browse results by recursion, with StartingIndex = 100 × index. For
        /// example, with TotalMatches 250, index 0 covers items 0–99, and since 250 &gt; 100 it
        /// recurses; index 1 covers 100–199, and since 250 &gt; 200 it recurses; index 2 covers
        /// 200–299 and returns. Each level then merges the deeper pages into one DIDL string, and a
        /// failed first request gives an empty string.
        /// </summary>
        public static string GetByIdString(string zone, string id, int index = 0)
        {
            // Recursively requests 100 playlists until we find them all - because Sonos is an amazing user interface
            string results = string.Empty;
            // Query for 100 playlists per call
            Hashtable request = new Hashtable() { 
                    { "ObjectID", id},{ "BrowseFlag", "BrowseDirectChildren"}, 
                    { "Filter", string.Empty}, { "StartingIndex", m_maxPlaylistPagingResults*index}, 
                    { "RequestedCount", m_maxPlaylistPagingResults},{ "SortCriteria", string.Empty }};

            // The Result element of the reply carries the DIDL-Lite document as escaped text, so
            // its InnerText is itself an XML string.
            XmlDocument resp = QueryDevice.SendCommand(zone, "MediaServer/ContentDirectory", "Browse", request);
            if (resp != null)
            {                
                // Parse for the number of total results and the playlist results - nested within another xml string
                XmlNamespaceManager ns = new XmlNamespaceManager(resp.NameTable);
                ns.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");

                if (int.Parse(resp.SelectSingleNode("*//TotalMatches").InnerText) > m_maxPlaylistPagingResults * (index + 1))
                {
                    // Need to call for more results, the custom playlists max out at 101 because why wouldn't they?
                    ++index;
                    XDocument results2 = XDocument.Parse(QueryDevice.GetByIdString(zone, id, index));
                    XDocument results1 = XDocument.Parse(resp.SelectSingleNode("*//Result").InnerText);                    
                    // Later pages' elements are appended after this page's own, so the merged
                    // order follows StartingIndex.
                    results1.Root.Add(results2.Root.Elements());
                    results = results1.ToString();
                }
                else
                    results = resp.SelectSingleNode("*//Result").InnerText;
            }

            return results;
        }


        /// <summary>
        /// Replaces the zone's current queue: it empties the queue, appends each URI with its
        /// metadata when one exists at that index, then saves the queue under name. The results of
        /// the individual steps are not checked.
        /// </summary>
        public static void ImportPlaylist( string zone, string name, List<string> enqueuedURIs, List<string> enqueuedURIsMetaData = null)
        {
            QueryDevice.RemoveAllTracksFromQueue(zone);
            for (int i = 0; i < enqueuedURIs.Count; ++i)
                // Add to the end of the queue, no need to specify the index a priori
                QueryDevice.AddURIToQueue(zone, enqueuedURIs[i],(enqueuedURIsMetaData != null && enqueuedURIsMetaData.Count > i) ?  enqueuedURIsMetaData[i] : null);
            QueryDevice.SaveQueue(zone, name);
        }


        /// <summary>
        /// UpdateObject needs both the current and the new title tag, so the current name comes
        /// from Playlists. The method returns false without sending anything when no master is
        /// known or the id is not in Playlists, which means GetPlaylists must have run first.
        /// </summary>
        public static bool RenamePlaylist(string zone, string id, string newName)
        {
            bool success = false;

            if (QueryDevice.GetMasterZones().Count() > 0)
            {               
                Playlist p = Playlists.Find((pl) => { return pl.Id == id; });
                if (p != null)
                {
                    // Sonos wants original names with a new name, Ahh, Sonoooooos
                    string origName = p.Name;

                    // Names are encoded twice, once as title text and then as the whole tag, so
                    // the tag travels as text inside the SOAP element. For example "A & B" becomes
                    // "A &amp; B" and then "&lt;dc:title&gt;A &amp;amp; B&lt;/dc:title&gt;".
                    Hashtable command = new Hashtable() {
                        { "ObjectID", id},
                        { "CurrentTagValue", HttpUtility.HtmlEncode("<dc:title>" + HttpUtility.HtmlEncode(origName) + "</dc:title>")}, 
                        { "NewTagValue", HttpUtility.HtmlEncode("<dc:title>" + HttpUtility.HtmlEncode(newName) + "</dc:title>")}};

                    success = (QueryDevice.SendCommand(zone, "MediaServer/ContentDirectory", "UpdateObject", command)) != null;                    
                }
            }

            return success;           
        }

        /// <summary>
        /// Get each zone group of the connected network, must refresh if line goes low, e.g., wifi issue
        /// </summary>
        /// <returns></returns>
        public static List<ZoneGroup> GetZoneGroupState(string zone)
        {           
            // Coordinators are matched to known zones by UUID and members by exact Location
            // string. Unknown members are dropped, groups with no known member are left out, and a
            // group's Coordinator is null when its UUID is unknown.
            List<ZoneGroup> zoneGroups = new List<ZoneGroup>();

            XmlDocument xml = QueryDevice.SendCommand(zone, "ZoneGroupTopology", "GetZoneGroupState");
            if (xml != null)
            {
                // Reloading the document from its own InnerText turns the escaped topology text
                // into a parsed document and discards the SOAP envelope in the same object.
                xml.LoadXml(xml.InnerText);               

                // Get the zone group elements
                foreach (XmlNode group in xml.SelectNodes("//ZoneGroup"))
                {
                    ZoneGroup zoneGroup = new ZoneGroup(group.Attributes["ID"].Value);
                    string coordinatorUUID = group.Attributes["Coordinator"].Value;
                    zoneGroup.Coordinator = Discovery.Zones.Where(z => z.UUID == coordinatorUUID).FirstOrDefault();
                    foreach (XmlNode memberNode in group.SelectNodes("ZoneGroupMember"))
                    {
                        Zone zoneItem = Discovery.Zones.Where(z => z.Location == memberNode.Attributes["Location"].Value).FirstOrDefault();
                        if (zoneItem != null)
                            zoneGroup.AddMember(zoneItem);
                    }
                    if (zoneGroup.Members.Count > 0)
                        zoneGroups.Add(zoneGroup);
                }
            }

            return zoneGroups;
        }

        /// <summary>
        /// Send AVTransport Service command to a Sonos zone.  Returns null if unsuccessful.
        /// </summary>
        /// <param name="zone"></param>
        /// <param name="command"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static XmlDocument SendAVTransportCommand(string zone, string command, Hashtable parameters = null)
        {
            // Service:  AVTransport.  Parameters default to 0 so add those first
            if (parameters == null)
                parameters = new Hashtable();
            // The caller's Hashtable is modified, so a table reused across calls keeps InstanceID;
            // a caller-supplied InstanceID is left untouched.
            if (!parameters.ContainsKey("InstanceID"))
                parameters.Add("InstanceID", 0);
            return QueryDevice.SendCommand(zone, "MediaRenderer/AVTransport", command, parameters);
        }

        /// <summary>
        /// Send RenderingControl Service command to a Sonos zone.  Returns null if unsuccessful.
        /// </summary>
        /// <param name="zone"></param>
        /// <param name="command"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static XmlDocument SendControlCommand(string zone, string command, Hashtable parameters = null)
        {
            // Service:  RenderingControl.  Parameters default to 0 so add those first
            if (parameters == null)
                parameters = new Hashtable();
            // The string "0" serialises to the same element text as the integer 0 used for
            // AVTransport.
            if (!parameters.ContainsKey("InstanceID"))
                parameters.Add("InstanceID", "0");
            return QueryDevice.SendCommand(zone, "MediaRenderer/RenderingControl", command, parameters);
        }

        /// <summary>
        /// Send generic Service command to a Sonos zone.  Returns null if unsuccessful.
        /// </summary>
        /// <param name="zone"></param>
        /// <param name="path"></param>
        /// <param name="command"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static XmlDocument SendCommand(string zone, string path, string command, Hashtable parameters = null, int? timeout = null)
        {            
            // Each entry becomes <key>value</key>, so {"InstanceID",0} gives
            // <InstanceID>0</InstanceID> and a null value gives an empty element. Hashtable
            // enumeration order is unspecified, so element order need not match insertion order.
            // Values are inserted as is, which is why callers HTML-encode text that may contain
            // markup.
            string commandParameters = string.Empty;

            if (parameters != null)
            {
                foreach (object key in parameters.Keys)
                {
                    string val = parameters[key] != null ? parameters[key].ToString() : string.Empty;
                    commandParameters += string.Format("<{0}>{1}</{2}>", key, val, key);
                }
            }

            XmlDocument resp = null;

            // A zone string that is not an absolute URI throws UriFormatException here, outside
            // the try block, while an empty zone falls back to the first master.
            Uri zoneURI = string.IsNullOrEmpty(zone) ? QueryDevice.GetFirstMasterZoneUri() : new Uri(zone);

            if (zoneURI != null)
            {
                string host = String.Format("{0}://{1}:{2}", zoneURI.Scheme, zoneURI.Host, zoneURI.Port);
                string servicePath = "/" + path + "/Control";
                // The service class is the last path segment. For "MediaRenderer/AVTransport" and
                // Play this gives the control path /MediaRenderer/AVTransport/Control and the SOAP
                // action urn:schemas-upnp-org:service:AVTransport:1#Play.
                string[] pathParts = path.Split('/');
                string className = pathParts[pathParts.Length - 1];
                string intent = @"urn:schemas-upnp-org:service:" + className + ":1#" + command;
                string messageBody = "<u:" + command + " xmlns:u=\"urn:schemas-upnp-org:service:" + className + ":1\">" +
                    commandParameters + "</u:" + command + ">";

                // Network failures, timeouts, HTTP error statuses raised by GetResponse and XML
                // parse errors all end here. They leave resp null, and a later success does not
                // clear the stored exception.
                try
                {
                    resp = QueryDevice.SOAPRequest(servicePath, host, messageBody, intent, timeout);
                }
                catch (Exception ex)
                {
                    QueryDevice.m_LastException = ex;
                }
            }

            return resp;
        }

        /// <summary>
        /// Return any exceptions from API calls, typically network errors.
        /// </summary>
        /// <returns></returns>
        public static string GetLastExceptionMessage(bool resetException = false)
        {
            // Joins the stored exception's message with each inner exception message, outermost
            // first and one per line; the result is empty when nothing is stored.
            string msg = string.Empty;
            Exception e = QueryDevice.m_LastException;
            while (e != null)
            {
                if (msg.Length > 0)
                    msg += Environment.NewLine;
                msg += e.Message;
                e = e.InnerException;
            }
            
            // Clearing is optional, so without it the same message is returned by every later call
            // until another failure overwrites it.
            if (resetException)
                QueryDevice.m_LastException = null;

            return msg;
        }

        public enum PlaylistAction
        {
            Count = 0,
            Save = 1
        }        

        public static void Stop( string zone )
        {
            QueryDevice.SendAVTransportCommand( zone, "Stop" );
        }

        public static void Pause(string zone)
        {
            QueryDevice.SendAVTransportCommand( zone, "Pause" );
        }

        public static void Play( string zone )
        {
            Hashtable request = new Hashtable();
            // Queue is not agnostic to speaker rates, requires default of 1
            request.Add( "Speed", 1 );
            QueryDevice.SendAVTransportCommand( zone, "Play", request);
        }
        /// <summary>
        /// SetAVTransportURI replaces what the zone plays, and Play is sent afterwards whatever the
        /// first reply was.
        /// </summary>
        public static void PlayUri( string zone, string currentUri )
        {
            Hashtable request = new Hashtable();
            request.Add( "CurrentURI", currentUri );
            // Must include empty string even for simple cases            
            request.Add( "CurrentURIMetaData", string.Empty ); 
            QueryDevice.SendAVTransportCommand( zone, "SetAVTransportURI", request );
            QueryDevice.Play( zone );
        }

        /// <summary>
        /// Costs two requests: TRANSITIONING counts as playing, so a zone that is starting gets
        /// paused.
        /// </summary>
        public static void PlayPause( string zone )
        {
            if (QueryDevice.IsPlaying(zone))
                QueryDevice.Pause( zone );
            else
                QueryDevice.Play( zone );
        }

        /// <summary>
        /// The enum member's name becomes the Unit text, for example REL_TIME, and target is sent
        /// through ToString.
        /// </summary>
        public static void Seek( string zone, SeekUnit unit, object target )
        {
            Hashtable request = new Hashtable();
            request.Add( "Unit", unit.ToString() );
            request.Add( "Target", target );               
            QueryDevice.SendAVTransportCommand( zone, "Seek", request );
        }

        public static void Restart( string zone )
        {
            // A relative-time seek to zero returns to the start of the current track, not of the
            // queue.
            QueryDevice.Seek(zone, SeekUnit.REL_TIME, "00:00:00");
        }

        public static void Previous( string zone )
        {
            QueryDevice.SendAVTransportCommand( zone, "Previous" );
        }

        public static void Next( string zone )
        {
            QueryDevice.SendAVTransportCommand( zone, "Next" );
        }

        public static void Mute( string zone, bool value )
        {
            Hashtable request = new Hashtable();
            // Only thing this applies to is the LFE surround sub channel, 'Master' is the zones master volume channel
            request.Add("Channel", "Master");
            // The flag is sent as 1 or 0 rather than True or False.
            request.Add("DesiredMute", value ? 1 : 0 );
            QueryDevice.SendControlCommand( zone, "SetMute", request );
        }

        public static void ToggleMute( string zone )
        {
            QueryDevice.Mute(zone, !IsMuted(zone));
        }

        /// <summary>
        /// A failed request yields an empty value, which is not "1", so the zone is reported
        /// unmuted.
        /// </summary>
        public static bool IsMuted(string zone)
        {
            Hashtable request = new Hashtable();
            request.Add("Channel", "Master");
            return GetSingleNodeValue(QueryDevice.SendControlCommand( zone, "GetMute", request ), "//CurrentMute") == "1";            
        }

        /// <summary>
        /// When the command fails the value is empty and int.Parse throws FormatException instead
        /// of returning a default.
        /// </summary>
        public static int GetVolume(string zone)
        {
            Hashtable request = new Hashtable();
            request.Add("Channel", "Master");
            return int.Parse(GetSingleNodeValue(QueryDevice.SendControlCommand(zone, "GetVolume", request), "//CurrentVolume"));
        }

        /// <summary>
        /// Out-of-range values are clamped before sending, so 120 becomes 100 and −5 becomes 0.
        /// </summary>
        public static void SetVolume(string zone, int vol)
        {
            if (vol < 0) vol = 0;
            if (vol > 100) vol = 100;
            Hashtable request = new Hashtable();
            request.Add("Channel", "Master");
            request.Add("DesiredVolume", vol);
            QueryDevice.SendControlCommand(zone, "SetVolume", request);
        }

        public static void VolumeIncrease(string zone, int step = 1)
        {
            // Reads the volume and then writes it, so it costs two requests. For example 98 + 5 =
            // 103, which is clamped to 100; a negative step is still bounded below by SetVolume.
            int vol = GetVolume(zone) + step;
            if (vol > 100) vol = 100;
            QueryDevice.SetVolume(zone, vol);
        }
        public static void VolumeDecrease(string zone, int step = 1)
        {
            int vol = GetVolume(zone) - step;
            if (vol < 0) vol = 0;
            QueryDevice.SetVolume(zone, vol);
        }

        /// <summary>
        /// Used in responses to send meaningful text only to the console
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static string GetXMLString(XmlDocument xml)
        {
            // The writer is flushed before the builder is read so that buffered output reaches the
            // StringWriter.
            using (StringWriter sw = new StringWriter())
            using (XmlWriter xw = XmlWriter.Create(sw))
            {
                xml.WriteTo(xw);
                xw.Flush();
                return sw.GetStringBuilder().ToString();
            }
        }

        /// <summary>
        /// CurrentTransportState is parsed by exact member name. A failed command gives an empty
        /// string, which makes Enum.Parse throw ArgumentException.
        /// </summary>
        public static PlayState GetPlayState( string zone )
        {
            XmlDocument resp = QueryDevice.SendAVTransportCommand( zone, "GetTransportInfo" );
            string play_state = GetSingleNodeValue(resp, "//CurrentTransportState");
            return (PlayState) Enum.Parse( typeof( PlayState ), play_state );
        }
        
        public static bool IsPlaying(string zone)
        {
            PlayState state = GetPlayState(zone);
            return state == PlayState.PLAYING || state == PlayState.TRANSITIONING;
        }

        public static bool IsPaused(string zone)
        {
            return GetPlayState(zone) == PlayState.PAUSED_PLAYBACK;
        }

        public static bool IsStopped(string zone)
        {
            return GetPlayState(zone) == PlayState.STOPPED;
        }

        public static XmlDocument GetPositionInfo(string zone)
        {
            // Channel is sent alongside the InstanceID that SendAVTransportCommand adds. The raw
            // reply is returned, and FindMasters reads TrackURI from it.
            Hashtable request = new Hashtable() { { "Channel", "Master" } };
            return QueryDevice.SendAVTransportCommand(zone, "GetPositionInfo", request);
        }

        public static bool RemoveAllTracksFromQueue(string zone)
        {
            XmlDocument resp = QueryDevice.SendAVTransportCommand(zone, "RemoveAllTracksFromQueue");
            return resp != null;
        }

        /// <summary>
        /// The URI is HTML-encoded so that characters such as &amp; in query strings survive inside
        /// the XML element. Empty or null metadata is sent as an empty element, and the method
        /// returns true exactly when a reply arrived.
        /// </summary>
        public static bool AddURIToQueue(string zone, string enqueuedURI, string enqueuedURIMetaData = null, 
            int desiredFirstTrackNumberEnqueued = 0, bool enqueueAsNext = false)
        {
            // Process the rest of the string into a meta-data list with new lines interspersed
            Hashtable request = new Hashtable() { { "EnqueuedURI", HttpUtility.HtmlEncode(enqueuedURI) },
                { "EnqueuedURIMetaData", string.IsNullOrEmpty(enqueuedURIMetaData) ? string.Empty : HtmlEncodeURIMetaData(enqueuedURIMetaData) },
                { "DesiredFirstTrackNumberEnqueued", desiredFirstTrackNumberEnqueued }, { "EnqueueAsNext", enqueueAsNext ? 1 : 0 } };

            XmlDocument resp = QueryDevice.SendAVTransportCommand(zone, "AddURIToQueue", request);
            return resp != null;
        }

        /// <summary>
        /// The caller's metadata list is padded in place with empty strings up to the URI count.
        /// URIs go in batches of at most 16, so 40 URIs are sent at i = 0, 16 and 32 with 16, 16
        /// and 8 items. The first failed batch stops the loop and yields false, and an empty URI
        /// list sends nothing and returns true.
        /// </summary>
        public static bool AddMultipleURIsToQueue(string zone, List<string> enqueuedURIs, List<string> enqueuedURIsMetaData = null, 
            int desiredFirstTrackNumberEnqueued = 0, bool enqueueAsNext = false)
        {
            bool success = true;
            int batchSize = 16; // Use 16 batch size due to DLNA constraint
            string newUpdateID = "0"; // Is always returned as 0 by examples, however

            if (enqueuedURIsMetaData == null)
                enqueuedURIsMetaData = new List<string>();

            // Pad with empty strings, can't be null
            while( enqueuedURIs.Count > enqueuedURIsMetaData.Count )
                enqueuedURIsMetaData.Add(string.Empty);

            // No matter how don't want to exceed the batch size because DLNA                
            for (int i = 0; i < enqueuedURIs.Count && success; i += batchSize )
            {
                // And in case we have any remainder
                List<string> tempURIs = enqueuedURIs.GetRange(i, Math.Min(enqueuedURIs.Count-i, batchSize));
                // The range length follows the URI count, so metadata entries beyond the URIs are
                // ignored. Within a batch, URIs and metadata are each joined by spaces, and the
                // container fields take the batch's first entry.
                List<string> tempURIsMetaData = enqueuedURIsMetaData.GetRange(i, Math.Min(enqueuedURIs.Count - i, batchSize));

                // Process the rest of the string into a meta-data list with new lines interspersed
                Hashtable request = new Hashtable() { 
                    { "UpdateID", newUpdateID },
                    { "NumberOfURIs", tempURIs.Count },
                    { "EnqueuedURIs", string.Join( " ", tempURIs.Select(e => HttpUtility.HtmlEncode(e)).ToList()) },
                    { "EnqueuedURIsMetaData", string.Join(" ", tempURIsMetaData.Select(e => HtmlEncodeURIMetaData(e)).ToList()).Trim()},
                    { "ContainerURI", HttpUtility.HtmlEncode(tempURIs[0])},
                    { "ContainerMetaData", HtmlEncodeURIMetaData(tempURIsMetaData[0])},
                    { "DesiredFirstTrackNumberEnqueued", desiredFirstTrackNumberEnqueued }, { "EnqueueAsNext", enqueueAsNext ? 1 : 0 }};

                XmlDocument resp = QueryDevice.SendAVTransportCommand(zone, "AddMultipleURIsToQueue", request);
                success = resp != null;
                // The NewUpdateID from each reply becomes the UpdateID of the next batch, starting
                // from "0".
                newUpdateID = success ? resp.SelectSingleNode("//NewUpdateID").InnerText : string.Empty;
            }         

            return success;
        }

        /// <summary>
        /// An empty ObjectID is sent with the title, and the reply's whole text is returned, or
        /// null on failure.
        /// </summary>
        public static string SaveQueue(string zone, string title)
        {
            Hashtable request = new Hashtable { { "Title", HttpUtility.HtmlEncode(title) }, { "ObjectID", string.Empty } };

            XmlDocument resp = QueryDevice.SendAVTransportCommand(zone, "SaveQueue", request);

            return (resp == null) ? null : resp.InnerText;
        }

        /// <summary>
        /// HtmlEncode of a null URI gives null, which SendCommand sends as an empty element. Both
        /// tuple members stay null when the request fails.
        /// </summary>
        public static (string assignedObjectID, string newUpdateID) CreateSavedQueue(string zone, string title, string enqueuedURI = null)
        {
            Hashtable request = new Hashtable { { "Title", HttpUtility.HtmlEncode(title) }, { "ObjectID", string.Empty }, 
                { "EnqueuedURI", HttpUtility.HtmlEncode(enqueuedURI) }, { "EnqueuedURIMetaData", string.Empty } };

            XmlDocument resp = QueryDevice.SendAVTransportCommand(zone, "CreateSavedQueue", request);

            string assignedObjectID = null; // SQ:##
            string newUpdateID = null;
            if (resp != null)
            {
                assignedObjectID = resp.SelectSingleNode("//AssignedObjectID").InnerText;
                newUpdateID = resp.SelectSingleNode("//NewUpdateID").InnerText;
            }
            return (assignedObjectID, newUpdateID);
        }

        /// <summary>
        /// updateId should be the latest NewUpdateID, for example from CreateSavedQueue. Unless the
        /// caller passes an index, AddAtIndex is sent as 4294967295, and the method returns the
        /// reply's NewUpdateID or null on failure.
        /// </summary>
        public static string AddURIToSavedQueue(string zone, string queueId, string enqueuedURI, string updateId = "0", uint addAtIndex = uint.MaxValue)
        {
            Hashtable request = new Hashtable { 
                { "ObjectID", queueId }, 
                { "UpdateID", updateId },
                { "EnqueuedURI", HttpUtility.HtmlEncode(enqueuedURI) }, 
                {"EnqueuedURIMetaData", string.Empty }, 
                { "AddAtIndex", addAtIndex }
            };

            XmlDocument resp = QueryDevice.SendAVTransportCommand(zone, "AddURIToSavedQueue", request);

            // Returns 0 just like it was appended
            return resp != null ? resp.SelectSingleNode("//NewUpdateID").InnerText : null;
        }        

        /// <summary>
        /// Performs a plain GET and loads the sanitised body as XML. Unlike SOAPRequest it has no
        /// timeout override, and HTTP or parse exceptions propagate to the caller.
        /// </summary>
        private static XmlDocument GetWebResponse(string path, string host)
        {            
            // Establish the WebRequest object to call the HTTP service for the XML fragment requested by path
            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(host + path);
            wr.Method = "GET";

            // Receive our HTTP response and get the XML back with the correct encoding
            using (HttpWebResponse wresp = (HttpWebResponse)wr.GetResponse())
            using (Stream WebRespStream = wresp.GetResponseStream())
            using (StreamReader WebReader = new StreamReader(WebRespStream))
            {
                string resp = WebReader.ReadToEnd();

                XmlDocument xml = new XmlDocument();
                // Sonos screws up the xml encoding, need to strip out the bad XML chars before loading
                xml.LoadXml(SanitizeXmlString(resp));

                WebReader.Close();
                WebRespStream.Close();
                wresp.Close();            

                return xml;
            }
        }
        

        /// <summary>
        /// Return value depends on the responses in the list obtained from the service:
        /// 
        /// 1.  Null - Exception occurred in the command and assigned to QueryDevice.m_LastException
        /// 2.  Null - We didn't get back a response, or the length was zero
        /// 3.  Content - Requested service executed and we received requested data
        /// 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="host"></param>
        /// <param name="soapBody"></param>
        /// <param name="soapAction"></param>
        /// <returns></returns>
        private static XmlDocument SOAPRequest(string path, string host, string soapBody, string soapAction, int? timeout = null)
        {
            // Namespace declarations that must be in the header of every sent SOAP message
            string soapNamespace = @"<?xml version=""1.0"" encoding=""utf-8""?>" +
                @"<s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"" " +
                @"s:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/"">";

            // Establish the WebRequest object with our URL, handle timeout issues
            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(host + path);
            // Posts the envelope to host + path. The optional timeout is in milliseconds and is
            // applied only when given.
            wr.Method = "POST";

            // The rest of the SOAP envelope is placed in our request
            string xmlstring = soapNamespace + "<s:Body>" + soapBody + "</s:Body></s:Envelope>";

            // Add the SOAP action and the rest of the request information, and place the message into 
            // an array of bytes to send to the Sonos Player            
            byte[] xmlbytes = Encoding.UTF8.GetBytes(xmlstring);
            // The SOAPACTION header carries service URN#action, which must agree with the body
            // element built in SendCommand.
            wr.Headers.Add("SOAPACTION", soapAction);
            wr.ContentType = "text/xml; charset=\"utf-8\"";
            // ContentLength is the UTF-8 byte count rather than the character count, because
            // characters such as é take two bytes.
            wr.ContentLength = xmlbytes.Length;

            // Handle timeout overrides.  Default for HttpWebRequest is 100 seconds
            if (timeout != null)
                wr.Timeout = (int)timeout;

            // Send the request and wait for the response.
            using (Stream requestStream = wr.GetRequestStream())
            {
                // Place the request bytes onto the requestStream                
                requestStream.Write(xmlbytes, 0, xmlbytes.Length);
                requestStream.Close();
            }

            // Blocking call, if the device isn't responding we get an exception here 
            using (HttpWebResponse wresp = (HttpWebResponse)wr.GetResponse())
            {
                using (Stream responseStream = wresp.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(responseStream))
                    {
                        string resp = reader.ReadToEnd();
                        // An empty body yields null rather than an exception.
                        if (resp.Length > 0)
                        {
                            XmlDocument xml = new XmlDocument();
                            xml.LoadXml("<root>" + SanitizeXmlString(resp) + "</root>");

                            reader.Close();
                            responseStream.Close();
                            wresp.Close();

                            return xml;
                        }
                    }
                }
            }


            // Only reached when the reply body was empty; failures before this point throw and are
            // caught in SendCommand.
            return null;
        }

        /// <summary>
        /// Take the Sonos devices "invalid" Xml and strip the bad chars.  Ugh.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static string SanitizeXmlString(string xml)
        {
            // Drops each character that XmlConvert.IsXmlChar rejects, so U+0001 is removed and a
            // tab is kept. Surrogate halves are kept even though IsXmlChar rejects them singly, so
            // characters beyond U+FFFF survive.
            if (xml == null)
                throw new ArgumentNullException("xml");

            StringBuilder sb = new StringBuilder(xml.Length);
            foreach (char c in xml)
            {
                if (XmlConvert.IsXmlChar(c) || char.IsSurrogate(c))
                    sb.Append(c);
            }
            return sb.ToString();
        }
        /// <summary>
        /// HTML Encode weird meta-data strings, replace unicode chars with "Safe" HTML tags
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string HtmlEncodeURIMetaData(string text)
        {
            // Send input thru HtmlEncoding first
            string encodedDIDL = HttpUtility.HtmlEncode(text);
            // A character outside the basic plane (a surrogate pair) becomes one reference
            encodedDIDL = Regex.Replace(encodedDIDL, @"[\uD800-\uDBFF][\uDC00-\uDFFF]", m => String.Format("&#{0};", char.ConvertToUtf32(m.Value, 0)));

            // Swap out weird unicode chars, at http://unicode-table.com/en/#7598
            List<int> asciiList = new List<int>();
            // After pairs become references, each remaining character above U+00FF is replaced by
            // a decimal reference, so Ω (U+03A9) becomes "&#937;". Duplicates in the list are
            // harmless because Replace already changed every occurrence on the first pass.
            foreach (char c in encodedDIDL)
            {
                if (c > 0xFF)
                    asciiList.Add((int)c);
            }
            foreach (int i in asciiList)
                encodedDIDL = encodedDIDL.Replace(String.Format("{0}", (char)i), String.Format("&#{0};", i));

            return encodedDIDL;
        }

        /// <summary>
        /// Holds the last exception caught by SendCommand; each new failure overwrites it, and only
        /// GetLastExceptionMessage(true) clears it.
        /// </summary>
        public static Exception m_LastException = null;

        public const string SONOS_DIRECTORY_SEPARATOR = @"/";
        public const string LOCATION_PREFIX_LOCAL = @"x-file-cifs:";
        public const string LOCATION_PREFIX_SPOTIFY = @"x-sonos-spotify:";

        public static List<Playlist> m_playlists = new List<Playlist>();
        public static List<Playlist> m_importedPlaylists = new List<Playlist>();

        /// <summary>
        /// Serves both as the RequestedCount per Browse page and as the step that GetByIdString
        /// multiplies by index.
        /// </summary>
        private static int m_maxPlaylistPagingResults = 100;
    }
}
