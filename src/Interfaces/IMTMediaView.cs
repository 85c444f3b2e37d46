/*
 * Gives the media view to its handler, adding no members to IView.
 */
using Microsoft.Maui;

namespace Plugin.CaltaFen.Interfaces
{
    public interface IMTMediaView : IView
    {
    }
}
