/*
 * Lists the Axes values, numbered from 0 in declared order, with None last.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace CalriNia
{
    public enum Axes
    {
        Min=0,
        Mins_10,
        Hr,
        Day,
        Week,
        Mon,
        None
    }
}
