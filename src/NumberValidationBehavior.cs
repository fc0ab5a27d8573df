/*
 * Entry behavior that turns the text red while it parses as an integer outside the UserValidator
 * limits selected by the Entry's ClassId. It resets the text to the default colour once the value
 * is back in range.
 */
using System;
using Xamarin.Forms;

namespace CalriNia
{
    public class NumberValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // An unknown ClassId keeps both limits at 0, so only the text 0 counts as valid.
            int lowerLimit = 0, upperLimit = 0;
            switch(((Entry)sender).ClassId)
            {
                case "Age":
                    lowerLimit = UserValidator.AGE_MIN;
                    upperLimit = UserValidator.AGE_MAX;
                    break;
                case "ArterialLength":
                    lowerLimit = UserValidator.ARTLEN_MIN;
                    upperLimit = UserValidator.ARTLEN_MAX;
                    break;
                case "Height":
                    lowerLimit = UserValidator.HEIGHT_MIN;
                    upperLimit = UserValidator.HEIGHT_MAX;
                    break;
                case "Weight":
                    lowerLimit = UserValidator.WEIGHT_MIN;
                    upperLimit = UserValidator.WEIGHT_MAX;
                    break;
                default:
                    break;
            }
            // Text that does not parse, such as an empty field, a decimal or a number beyond int
            // range, leaves the current colour unchanged. For example, an Age of 17 turns red and
            // 18 turns back to default.
            if (Int32.TryParse(args.NewTextValue, out int val))
            {
                bool isValid = false;
                if (val >= lowerLimit && val <= upperLimit)
                {
                    isValid = true;
                }
                ((Entry)sender).TextColor = isValid ? Color.Default : Color.Red;
            }
            
        }
    }
}
