using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace Sonos
{
	/// <summary>
	/// Locates the ZonePlayers on the local network.
	/// </summary>
	public class Discovery
	{

		private static string 					m_broadcastIP 	= "239.255.255.250";
		private static int 						m_broadcastPort = 1900;
		private static System.TimeSpan 			m_timeout 		= new TimeSpan(0, 0, 10);
		private static List<Zone> 				m_zones 		= new List<Zone>();
		private static List<ZoneGroup>			m_zoneGroups 	= new List<ZoneGroup>();
		private static List<SonosSystem>		m_sonosSystems 	= new List<SonosSystem>();
	
		public static TimeSpan TimeOut 				{ get { return m_timeout; } 	set { m_timeout = value; } }
		public static string BroadcastIP 			{ get { return m_broadcastIP; } 	set { m_broadcastIP = value; } }
		public static List<Zone> Zones 				{ get { return m_zones; } 		set { m_zones = value; } }
		public static List<ZoneGroup> ZoneGroups 	{ get { return m_zoneGroups; } 	set { m_zoneGroups = value; } }
		public static List<SonosSystem> SonosSystems { get { return m_sonosSystems; } 	set { m_sonosSystems = value; } }

        /// <summary>
		/// Broadcasts the search request to locate all the UPnP 'ZonePlayers' on the network
		/// </summary>
		/// <param name="timeoutInSeconds">the time in seconds to listen for replies, 0 will use the default timeout</param>
		public static void Discover(int timeoutInSeconds = 0)
		{
            // A zero or negative argument falls back to the shared TimeOut, so Discover() listens
            // for 10 seconds by default.
            TimeSpan timeout = timeoutInSeconds > 0 ? new TimeSpan(0, 0, timeoutInSeconds) : m_timeout;

            Socket sock = new Socket(
                AddressFamily.InterNetwork, 
                SocketType.Dgram,
                ProtocolType.Udp);

            sock.SetSocketOption(
                SocketOptionLevel.Socket, 
                SocketOptionName.Broadcast, 
                1);

            //format the UPnP 1.0 multicast message
            string message =
                "M-SEARCH * HTTP/1.1\r\n" +
                String.Format("HOST: {0}:{1}\r\n", 
                    m_broadcastIP, 
                    m_broadcastPort) +
                    "ST:upnp:rootdevice\r\n" +
                    "MAN:\"ssdp:discover\"\r\n" +
                    "MX:1\r\n" +
                    "ST:urn:schemas-upnp-org:device:ZonePlayer:1\r\n\r\n" +
                    "HeaderEnd: CRLF";

            //convert the string to a byte array
            byte[] packet = Encoding.ASCII.GetBytes(message);

            IPEndPoint remoteEP = new IPEndPoint(
                IPAddress.Parse(m_broadcastIP), 
                m_broadcastPort);

            // Each Receive reads one reply datagram into this 32768-byte buffer.
            byte[] buffer = new byte[32768];

            //a list that stores all the returned information
            ArrayList resultList = new ArrayList();

            DateTime timeSent = DateTime.Now;
            try
            {
                sock.SendTo(packet, remoteEP);

                int available = 0;
                string foundNode;
                DateTime timeReceived;

            
                // The loop polls Available rather than blocking in Receive, so it always runs for
                // the full timeout, however early the last reply arrives.
                do
                {
                    if (sock.Available > 0)
                    {
                        available = sock.Receive(buffer);
                        // Replies are lowercased here, so the Location kept for each zone is
                        // lowercase as well.
                        foundNode = Encoding.ASCII.GetString(buffer, 0, available).ToLower();
                        resultList.Add(foundNode);
                    }

                    //get the current time
                    timeReceived = DateTime.Now;
                }
                while ((timeReceived.Subtract(timeSent)) < timeout);
            }
            finally
            {
                //shutdown the socket
                try
                {
                    // Shutdown can throw on a connectionless socket; the exception is ignored so
                    // that Close still runs.
                    sock.Shutdown(SocketShutdown.Both);
                }
                catch { }
                sock.Close();
            }

            //loop over the returned results to find ZonePlayer devices
            for (int index = 0; index < resultList.Count; index++)
            {
                string foundSpeaker = resultList[index].ToString();
                //a string in the return value indicating a Sonos ZonePlayer
                if (foundSpeaker.ToLower().Contains("zoneplayer:1") && foundSpeaker.ToLower().Contains("sonos"))
                {
                    //get the URI to the control
                    string location = foundSpeaker.Substring(foundSpeaker.ToLower().IndexOf("location:") + 9);
                    location = location.Substring(0, location.IndexOf('\r')).Trim();

                    // Zones persist across calls, so a repeated discovery only adds players whose
                    // Location is new, and existing entries keep their queried details.
                    if (m_zones.Where(z => z.Location.Equals(location)).FirstOrDefault() == null)
                    {
                        // The name starts empty; QueryZoneAttributes fills it in later.
                        m_zones.Add(new Zone(location, string.Empty));
                    }
                }
            }
        }
    }
}
