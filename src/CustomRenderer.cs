/*
 * Entry and picker subclasses adding nothing beyond their base controls.
 */
using Xamarin.Forms;

namespace CalriNia
{
    public class CustomEntry : Entry
    {
        public CustomEntry() : base() { }
    }

    public class CustomPicker : Picker
    {
        public CustomPicker() : base() { }
    }
}
