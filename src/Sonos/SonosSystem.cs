/*
 * Wraps a list of zone groups as one system and points each group back to it. Name and Location
 * are computed from the members on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sonos
{
    public class SonosSystem
    {
        public SonosSystem(List<ZoneGroup> members)
        {
            Members.AddRange(members);

            foreach (var zoneGroup in Members)
            {
                zoneGroup.SonosSystem = this;
            }
        }

        /// <summary>
        /// Groups "Kitchen" and "Living, Bath" give "Kitchen, Living, Bath".
        /// </summary>
        public String Name { get { return String.Join(", ", Members.Select(z => z.Name).ToList()); } }
        /// <summary>
        /// Uses the first group's coordinator; null when there are no groups.
        /// </summary>
        public String Location { get { return Members.Select(z => z.Coordinator.Location).FirstOrDefault(); } }
        public List<ZoneGroup> Members = new List<ZoneGroup>();
    }
}
