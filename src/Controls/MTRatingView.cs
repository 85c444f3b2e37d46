/*
 * An empty MAUI View that implements IMTRatingView, with no members beyond a parameterless
 * constructor and its base class.
 */
using Plugin.CaltaFen.Interfaces;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Primitives;

namespace Plugin.CaltaFen.Controls
{
    public class MTRatingView: View, IMTRatingView
    {
        public MTRatingView()
        {
        }
    }
}
