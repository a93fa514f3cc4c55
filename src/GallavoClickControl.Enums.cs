namespace BranoNex {
    /// <summary>
    /// Enum to determine what GallavoClickControl does with the mouseclick/doubleclick mouseevent.
    /// </summary>
    public enum clickControlCancelClickMode {
        /// <summary>
        /// Only the mouseclick mouseevent gets suppressed.
        /// </summary>
        cancelMouseclickClick = 0,

        /// <summary>
        /// Only the doubleclick mouseevent gets suppressed.
        /// </summary>
        cancelDoubleclickClick = 1,

        /// <summary>
        /// Both mouse events get suppressed.
        /// </summary>
        cancelBothClicks = 2,

        /// <summary>
        /// Neither mouse event gets suppressed.
        /// </summary>
        cancelNoClick = 3
    }
}
