using FluentValidation;

namespace CalriNia
{
    /// <summary>
    /// Blood-pressure limits are inclusive, and the diastolic value must be strictly below the
    /// systolic value.
    /// </summary>
    public class BPValidator : AbstractValidator<BloodPressure>
    {
        public BPValidator()
        {
            RuleFor(bp => bp.Systolic).InclusiveBetween(70, 250).WithMessage(AppResources.BP_Validator_Systolic + " " + 70 + " - " + 250);
            RuleFor(bp => bp.Diastolic).InclusiveBetween(30, 150).WithMessage(AppResources.BP_Validator_Diastolic + " " + 30 + " - " + 150).LessThan(bp => bp.Systolic).WithMessage(AppResources.BP_Validator_Smaller);
        }

        /// <summary>
        /// These are the same rules without the localized messages, so unit tests do not need
        /// AppResources.
        /// </summary>
        public BPValidator(bool test) // Used for Unit Testing
        {
            RuleFor(bp => bp.Systolic).InclusiveBetween(70, 250);
            RuleFor(bp => bp.Diastolic).InclusiveBetween(30, 150).LessThan(bp => bp.Systolic);
        }
    }
}
