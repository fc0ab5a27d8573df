/*
 * FluentValidation rules for a BloodPressure reading: both values must lie in the Globals ranges,
 * and diastolic must be below systolic. The bool constructor keeps the same rules with default
 * messages instead of the localized text.
 */
using FluentValidation;
using static CalriNia.Globals;

namespace CalriNia
{
    public class BPValidator : AbstractValidator<BloodPressure>
    {
        public BPValidator()
        {
            RuleFor(bp => bp.Systolic).InclusiveBetween(SYS_MIN, SYS_MAX).WithMessage(AppResources.BP_Validator_Systolic + " " + SYS_MIN + " - " + SYS_MAX);
            // Each WithMessage replaces the message of the rule just before it, so a reading of
            // 130 over 120 fails LessThan with the BP_Validator_Smaller text.
            RuleFor(bp => bp.Diastolic).InclusiveBetween(DIA_MIN, DIA_MAX).WithMessage(AppResources.BP_Validator_Diastolic + " " + DIA_MIN + " - " + DIA_MAX).LessThan(bp => bp.Systolic).WithMessage(AppResources.BP_Validator_Smaller);
        }

        public BPValidator(bool test) // Used for Unit Testing
        {
            RuleFor(bp => bp.Systolic).InclusiveBetween(SYS_MIN, SYS_MAX);
            RuleFor(bp => bp.Diastolic).InclusiveBetween(DIA_MIN, DIA_MAX).LessThan(bp => bp.Systolic);
        }
    }
}
