/*
 * Event data with no fields, raised for consent-update, form-shown and form-dismissed events.
 */
using System;

namespace Plugin.CaltaFen.Extra;

public class MTEventArgs : EventArgs
{
    public MTEventArgs()
    {

    }
}
