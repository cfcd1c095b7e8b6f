namespace Sonos {
    /// <summary>
    /// The units for the seek command.
    /// </summary>
    public enum SeekUnit {
        /// <summary>
        /// TRACK_NR is 0 and the default; reordering members renumbers them.
        /// </summary>
        TRACK_NR,
        REL_TIME,
        TIME_DELTA
    }
}
