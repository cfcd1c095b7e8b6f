/*
 * Holds a playlist's ID and name; the two-argument constructor leaves SonosSystem null.
 */
using System;

namespace Sonos
{
    public class Playlist
    {
        public Playlist(String id, String name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Sets ID and name through the other constructor, then links the system.
        /// </summary>
        public Playlist(String id, String name, SonosSystem sonosSystem)
            : this(id, name)
        {
            SonosSystem = sonosSystem;
        }

        public String Id;
        public String Name;
        public SonosSystem SonosSystem;

    }
}
