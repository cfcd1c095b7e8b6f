namespace Sonos {
    /// <summary>
    /// Current playback state of the speaker
    /// </summary>
    public enum PlayState {
        /// <summary>
        /// STOPPED is 0, so an unset PlayState field or default reads as stopped.
        /// </summary>
        STOPPED,
        PLAYING,
        PAUSED_PLAYBACK,
        TRANSITIONING,
    }
}
