namespace Plugin.CaltaFen.Extra
{
    /// <summary>
    /// This Enum value are linked to real AdChoicesCOrner Enum from Android Admob.
    /// They cannot be changed without changing the Enum from Android ADmob.
    /// To understand why, see AdLogoOverlay.java in Play Services
    /// </summary>
    public enum AdChoicesCorner
    {
        /// <summary>
        /// The integer, not the name, goes to the native side. Reordering or inserting members
        /// silently moves the icon to another corner.
        /// </summary>
        ADCHOICES_TOP_LEFT = 0, // The Ad Choice will be displayed in top left corner of the Materials of a Native Ad
        ADCHOICES_TOP_RIGHT = 1, // The Ad Choice will be displayed in top right corner of the Materials of a Native Ad
        ADCHOICES_BOTTOM_RIGHT = 2, // The Ad Choice will be displayed in bottom right corner of the Materials of a Native Ad
        ADCHOICES_BOTTOM_LEFT = 3, // The Ad Choice will be displayed in bottom left corner of the Materials of a Native Ad
    }
}
