/*
 * Holds a group of zones with its coordinator and the system it belongs to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sonos
{
    public class ZoneGroup
    {
        public ZoneGroup(String id)
        {
            Id = id;
        }

        public String Id;
        /// <summary>
        /// Recomputed on every read by joining member names with ", ".
        /// </summary>
        public String Name { get { return String.Join(", ", Members.Select(z => z.Name).ToList()); } }
        public Zone Coordinator;
        public List<Zone> Members = new List<Zone>();
        public SonosSystem SonosSystem;
        /// <summary>
        /// Keeps the zone's back link in step; adding to Members directly skips it, and Coordinator
        /// is never set here.
        /// </summary>
        public void AddMember(Zone zone)
        {
            Members.Add(zone);
            zone.ZoneGroup = this;
        }
    }
}
