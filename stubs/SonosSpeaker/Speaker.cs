// Stand-in for a Sonos speaker (a device, not rebuilt): it answers the UPnP calls that SonoSaver sends to
// port 1400 (the device description and the SOAP actions of DeviceProperties, SystemProperties,
// ZoneGroupTopology, ContentDirectory, AVTransport and RenderingControl) and SSDP searches on UDP port 1900
// of its address. Its room, Sonos ID and playlists come from its data file (see example.xml); what the calls
// change stays in memory while it runs. Each stand-in is the only room of its own Sonos system.
// Start: mono SonosSpeaker.exe <data file> [address to listen on, 127.0.0.1 by default]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace SonosSpeaker
{
    /// <summary>
    /// Imitates one Sonos speaker in memory. An HttpListener thread passes each request to the
    /// thread pool, which answers GETs of the device description and SOAP POSTs, and a second
    /// thread answers SSDP M-SEARCH messages that mention ZonePlayer. A SOAP action is accepted
    /// only when the request path matches its service's control path. It is then dispatched by
    /// action name alone under one lock, so only one request at a time changes the queue,
    /// transport, volume or playlists. Saved playlists are DIDL-Lite containers edited in place in
    /// the data element, and the play queue is a plain list of items. An unknown action or any
    /// exception gives a SOAP fault with status 500. Start must run before anything is served, and
    /// Dispose closes both sockets, which ends both threads.
    /// </summary>
    public class Speaker : IDisposable
    {
        public const int Port = 1400;
        private const string QUEUE_URI_PREFIX = "x-rincon-queue:";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Didl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
        private static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
        private static readonly XNamespace Upnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";

        private readonly string m_address;
        private readonly string m_uuid;
        // <speaker zoneName sonosID> holding DIDL-Lite containers: saved playlists (SQ:n) with their items, imported playlists (parentID A:PLAYLISTS)
        private readonly XElement m_data;
        private readonly List<XElement> m_queue = new List<XElement>();
        private readonly object m_lock = new object();
        private HttpListener m_http;
        private UdpClient m_ssdp;
        private int m_updateID;
        private string m_transportUri = string.Empty;
        private string m_transportState = "STOPPED";
        private string m_relTime = "0:00:00";
        private int m_track;
        private int m_volume = 20;
        private bool m_mute;

        public Speaker(string address, XElement data)
        {
            m_address = address;
            m_data = data;
            // RINCON_, a MAC address made from the IP address, 01400: as a speaker names itself
            m_uuid = "RINCON_000E58" + string.Concat(IPAddress.Parse(address).GetAddressBytes().Skip(1).Select(b => b.ToString("X2"))) + "01400";
        }

        public string Location { get { return "http://" + m_address + ":" + Port + "/xml/device_description.xml"; } }

        private string ZoneName { get { return (string)m_data.Attribute("zoneName"); } }

        public static void Main(string[] args)
        {
            using (var speaker = new Speaker(args.Length > 1 ? args[1] : "127.0.0.1", XElement.Load(args[0])))
            {
                speaker.Start();
                Console.WriteLine("Sonos speaker stand-in '" + speaker.ZoneName + "' answers at " + speaker.Location + " (Ctrl+C ends it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            m_http = new HttpListener();
            m_http.Prefixes.Add("http://" + m_address + ":" + Port + "/");
            m_http.Start();
            m_ssdp = new UdpClient(new IPEndPoint(IPAddress.Parse(m_address), 1900));
            new Thread(ServeHttp) { IsBackground = true }.Start();
            new Thread(AnswerSearches) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_http?.Close();
            m_ssdp?.Close();
        }

        private void ServeHttp()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = m_http.GetContext(); }
                catch (Exception) { return; } // closed
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            XElement answer;
            try { answer = Answer(context.Request); }
            catch (Exception) { answer = null; }
            if (answer == null)
            {
                // what a speaker answers to an unknown action or object, or to wrong arguments
                context.Response.StatusCode = 500;
                // This fault has no detail element with a UPnPError errorCode, unlike the UPnP
                // control error format, so a caller gets no error number to tell one failure from
                // another.
                answer = Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", "UPnPError")));
            }
            byte[] body = Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=\"utf-8\"";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private XElement Answer(HttpListenerRequest request)
        {
            if (request.HttpMethod == "GET")
                return request.Url.AbsolutePath == "/xml/device_description.xml" ? Description() : null;

            XElement action = XDocument.Load(request.InputStream).Descendants(Soap + "Body").Elements().First();
            // urn:schemas-upnp-org:service:AVTransport:1 is controlled at .../AVTransport/Control
            if (!request.Url.AbsolutePath.EndsWith("/" + action.Name.NamespaceName.Split(':')[3] + "/Control"))
                return null;
            XElement[] outArguments;
            lock (m_lock)
                outArguments = Control(action.Name.LocalName, action.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value));
            return outArguments == null ? null : Envelope(new XElement(action.Name.Namespace + (action.Name.LocalName + "Response"),
                new XAttribute(XNamespace.Xmlns + "u", action.Name.NamespaceName), outArguments));
        }

        private static XElement Envelope(XElement content)
        {
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap.NamespaceName),
                new XAttribute(Soap + "encodingStyle", "http://schemas.xmlsoap.org/soap/encoding/"), new XElement(Soap + "Body", content));
        }

        private XElement Description()
        {
            XNamespace device = "urn:schemas-upnp-org:device-1-0";
            string mac = string.Join(":", Enumerable.Range(0, 6).Select(i => m_uuid.Substring(7 + 2 * i, 2)));
            // Holds only these elements. There is no specVersion, serviceList or anything else
            // that a UPnP device description normally lists.
            return new XElement(device + "root", new XElement(device + "device",
                new XElement(device + "deviceType", "urn:schemas-upnp-org:device:ZonePlayer:1"),
                new XElement(device + "roomName", ZoneName),
                new XElement(device + "modelNumber", "S18"),
                new XElement(device + "modelName", "Sonos One"),
                new XElement(device + "hardwareVersion", "1.16.4.1-2"),
                new XElement(device + "softwareVersion", "78.1-52020"),
                new XElement(device + "swGen", 2),
                new XElement(device + "UDN", "uuid:" + m_uuid),
                new XElement(device + "serialNum", mac.Replace(':', '-') + ":A"),
                new XElement(device + "MACAddress", mac)));
        }

        private XElement[] Control(string action, Dictionary<string, string> a)
        {
            int first;
            switch (action)
            {
                // DeviceProperties, SystemProperties, ZoneGroupTopology
                case "GetZoneAttributes":
                    return Out("CurrentZoneName", ZoneName, "CurrentIcon", "x-rincon-roomicon:living", "CurrentConfiguration", 1);
                case "GetString":
                    return a["VariableName"] == "R_CustomerID" ? Out("StringValue", (string)m_data.Attribute("sonosID")) : null;
                case "GetZoneGroupState":
                    var member = new XElement("ZoneGroupMember", new XAttribute("UUID", m_uuid), new XAttribute("Location", Location), new XAttribute("ZoneName", ZoneName));
                    var group = new XElement("ZoneGroup", new XAttribute("Coordinator", m_uuid), new XAttribute("ID", m_uuid + ":1"), member);
                    return Out("ZoneGroupState", new XElement("ZoneGroups", group).ToString(SaveOptions.DisableFormatting));

                // ContentDirectory
                case "Browse":
                    return Browse(a["ObjectID"], int.Parse(a["StartingIndex"]), int.Parse(a["RequestedCount"]));
                case "UpdateObject":
                    XElement title = SavedQueue(a["ObjectID"])?.Element(Dc + "title");
                    if (title == null || TagTitle(a["CurrentTagValue"]) != title.Value)
                        return null;
                    title.Value = TagTitle(a["NewTagValue"]);
                    return Out();

                // AVTransport
                case "GetPositionInfo":
                    return Out("Track", m_track, "TrackURI", TrackUri(), "RelTime", m_relTime);
                case "GetTransportInfo":
                    return Out("CurrentTransportState", m_transportState, "CurrentTransportStatus", "OK", "CurrentSpeed", 1);
                // Only the state string changes. Unlike a playing speaker, RelTime and the track
                // number never advance here. The state becomes PLAYING even when no transport URI
                // has been set.
                case "Play":
                    m_transportState = "PLAYING";
                    return Out();
                case "Pause":
                    m_transportState = "PAUSED_PLAYBACK";
                    return Out();
                case "Stop":
                    m_transportState = "STOPPED";
                    return Out();
                case "Next":
                    return GoToTrack(m_track + 1);
                case "Previous":
                    return GoToTrack(m_track - 1);
                case "Seek":
                    if (a["Unit"] == "TRACK_NR")
                        return GoToTrack(int.Parse(a["Target"]));
                    m_relTime = a["Target"];
                    return Out();
                case "SetAVTransportURI":
                    m_transportUri = a["CurrentURI"];
                    m_track = 1;
                    m_relTime = "0:00:00";
                    return Out();
                case "RemoveAllTracksFromQueue":
                    m_queue.Clear();
                    return Out();
                case "AddURIToQueue":
                    first = Enqueue(int.Parse(a["DesiredFirstTrackNumberEnqueued"]), new[] { Item(a["EnqueuedURI"], a["EnqueuedURIMetaData"]) });
                    return Out("FirstTrackNumberEnqueued", first, "NumTracksAdded", 1, "NewQueueLength", m_queue.Count);
                case "AddMultipleURIsToQueue":
                    string[] uris = a["EnqueuedURIs"].Split(' ');
                    // a speaker takes at most 16 URIs a call
                    if (uris.Length > 16)
                        return null;
                    string[] metaData = Regex.Split(a["EnqueuedURIsMetaData"], " (?=<DIDL-Lite)");
                    first = Enqueue(int.Parse(a["DesiredFirstTrackNumberEnqueued"]), uris.Select((uri, i) => Item(uri, i < metaData.Length ? metaData[i] : null)).ToList());
                    return Out("FirstTrackNumberEnqueued", first, "NumTracksAdded", uris.Length, "NewQueueLength", m_queue.Count, "NewUpdateID", ++m_updateID);
                case "SaveQueue":
                    return Out("AssignedObjectID", NewSavedQueue(a["Title"], m_queue).Attribute("id").Value);
                case "CreateSavedQueue":
                    XElement created = NewSavedQueue(a["Title"], string.IsNullOrEmpty(a["EnqueuedURI"]) ? new XElement[0] : new[] { Item(a["EnqueuedURI"], a["EnqueuedURIMetaData"]) });
                    int length = created.Elements(Didl + "item").Count();
                    return Out("NumTracksAdded", length, "NewQueueLength", length, "AssignedObjectID", created.Attribute("id").Value, "NewUpdateID", ++m_updateID);
                case "AddURIToSavedQueue":
                    XElement savedQueue = SavedQueue(a["ObjectID"]);
                    if (savedQueue == null)
                        return null;
                    XElement before = savedQueue.Elements(Didl + "item").ElementAtOrDefault((int)Math.Min(uint.Parse(a["AddAtIndex"]), int.MaxValue));
                    XElement item = Item(a["EnqueuedURI"], a["EnqueuedURIMetaData"]);
                    if (before != null)
                        before.AddBeforeSelf(item);
                    else
                        savedQueue.Add(item);
                    return Out("NumTracksAdded", 1, "NewQueueLength", savedQueue.Elements(Didl + "item").Count(), "NewUpdateID", ++m_updateID);

                // RenderingControl
                case "GetVolume":
                    return Out("CurrentVolume", m_volume);
                case "SetVolume":
                    m_volume = int.Parse(a["DesiredVolume"]);
                    return Out();
                case "GetMute":
                    return Out("CurrentMute", m_mute ? 1 : 0);
                case "SetMute":
                    m_mute = a["DesiredMute"] == "1";
                    return Out();
                default:
                    return null;
            }
        }

        private static XElement[] Out(params object[] namesAndValues)
        {
            return Enumerable.Range(0, namesAndValues.Length / 2).Select(i => new XElement((string)namesAndValues[2 * i], namesAndValues[2 * i + 1])).ToArray();
        }

        private XElement[] Browse(string objectID, int startingIndex, int requestedCount)
        {
            List<XElement> children;
            if (objectID == "SQ:" || objectID == "A:PLAYLISTS")
            {
                children = m_data.Elements(Didl + "container").Where(c => ((string)c.Attribute("parentID") ?? "SQ:") == objectID)
                    .Select(c => new XElement(c.Name, c.Attributes(), c.Element(Dc + "title"), new XElement(Upnp + "class", "object.container.playlistContainer"))).ToList();
            }
            else
            {
                XElement savedQueue = SavedQueue(objectID);
                if (savedQueue == null)
                    return null;
                children = savedQueue.Elements(Didl + "item")
                    .Select((item, i) => new XElement(item.Name, new XAttribute("id", objectID + "/" + (i + 1)), new XAttribute("parentID", objectID), item.Elements())).ToList();
            }
            List<XElement> page = children.Skip(startingIndex).Take(requestedCount > 0 ? requestedCount : children.Count).ToList();
            var result = new XElement(Didl + "DIDL-Lite", new XAttribute(XNamespace.Xmlns + "dc", Dc.NamespaceName), new XAttribute(XNamespace.Xmlns + "upnp", Upnp.NamespaceName), page);
            return Out("Result", result.ToString(SaveOptions.DisableFormatting), "NumberReturned", page.Count, "TotalMatches", children.Count, "UpdateID", m_updateID);
        }

        private XElement SavedQueue(string id)
        {
            return m_data.Elements(Didl + "container").FirstOrDefault(c => id.StartsWith("SQ:") && (string)c.Attribute("id") == id);
        }

        private XElement NewSavedQueue(string title, IEnumerable<XElement> items)
        {
            int number = m_data.Elements(Didl + "container").Select(c => (string)c.Attribute("id")).Where(id => id.StartsWith("SQ:"))
                .Select(id => int.Parse(id.Substring(3))).DefaultIfEmpty(0).Max() + 1;
            var savedQueue = new XElement(Didl + "container", new XAttribute("id", "SQ:" + number), new XElement(Dc + "title", title), items.Select(i => new XElement(i)));
            m_data.Add(savedQueue);
            return savedQueue;
        }

        // <dc:title>name, HTML-encoded</dc:title>, the tag value of UpdateObject
        private static string TagTitle(string tagValue)
        {
            return WebUtility.HtmlDecode(Regex.Match(tagValue, "<dc:title>(.*)</dc:title>").Groups[1].Value);
        }

        // the item of the DIDL-Lite metadata, else one made from the URI
        private static XElement Item(string uri, string metaData)
        {
            XElement item = string.IsNullOrEmpty(metaData) ? null : XElement.Parse(metaData).DescendantsAndSelf(Didl + "item").FirstOrDefault();
            if (item == null)
                item = new XElement(Didl + "item", new XElement(Dc + "title", Uri.UnescapeDataString(uri.Substring(uri.LastIndexOf('/') + 1))));
            if (item.Element(Didl + "res") == null)
                item.Add(new XElement(Didl + "res", new XAttribute("protocolInfo", uri.Split(':')[0] + ":*:*:*"), uri));
            return item;
        }

        // adds to the queue at a track number (0: at the end), returns the number of the first one added
        private int Enqueue(int trackNumber, IList<XElement> items)
        {
            int index = trackNumber < 1 || trackNumber > m_queue.Count ? m_queue.Count : trackNumber - 1;
            m_queue.InsertRange(index, items);
            return index + 1;
        }

        private string TrackUri()
        {
            if (!m_transportUri.StartsWith(QUEUE_URI_PREFIX))
                return m_transportUri;
            return m_track >= 1 && m_track <= m_queue.Count ? m_queue[m_track - 1].Element(Didl + "res").Value : string.Empty;
        }

        private XElement[] GoToTrack(int track)
        {
            if (!m_transportUri.StartsWith(QUEUE_URI_PREFIX) || track < 1 || track > m_queue.Count)
                return null;
            m_track = track;
            m_relTime = "0:00:00";
            return Out();
        }

        private void AnswerSearches()
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                string search;
                try { search = Encoding.ASCII.GetString(m_ssdp.Receive(ref from)); }
                catch (Exception) { return; } // closed
                if (search.StartsWith("M-SEARCH") && search.IndexOf("ZonePlayer", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age = 1800\r\nEXT:\r\nLOCATION: " + Location +
                        "\r\nSERVER: Linux UPnP/1.0 Sonos/78.1-52020 (ZPS18)\r\nST: urn:schemas-upnp-org:device:ZonePlayer:1\r\nUSN: uuid:" + m_uuid +
                        "::urn:schemas-upnp-org:device:ZonePlayer:1\r\n\r\n");
                    m_ssdp.Send(answer, answer.Length, from);
                }
            }
        }
    }
}
