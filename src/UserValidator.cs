/*
 * FluentValidation rules for a User: a non-empty username and four numeric measures within the
 * limits declared here. NumberValidationBehavior also reads these limits to colour entry fields
 * while the user types. The bool constructor has the same rules without the localized messages.
 */
using FluentValidation;

namespace CalriNia
{
    public class UserValidator : AbstractValidator<User>
    {
        /// <summary>
        /// These bounds are inclusive; the messages take their units from the User_Unit resources.
        /// </summary>
        public const int AGE_MIN = 18;
        public const int AGE_MAX = 127;
        public const int HEIGHT_MIN = 50;
        public const int HEIGHT_MAX = 255;
        public const int WEIGHT_MIN = 10;
        public const int WEIGHT_MAX = 255;
        public const int ARTLEN_MIN = 40;
        public const int ARTLEN_MAX = 200;

        public UserValidator()
        {
            RuleFor(user => user.Username).NotNull().NotEmpty().WithMessage(AppResources.User_Validator_Username);
            // WithMessage applies only to InclusiveBetween, so NotNull and NotEmpty failures keep
            // FluentValidation's default text, and NotEmpty also rejects a default value such as
            // 0. For example, an age of 17 gives the age message with the range 18 - 127 and the
            // age unit.
            RuleFor(user => user.Age).NotNull().NotEmpty().InclusiveBetween(AGE_MIN, AGE_MAX).WithMessage(AppResources.User_Validator_Age + " (" + AGE_MIN + " - " + AGE_MAX + " " + AppResources.User_Unit_Age + ")");
            RuleFor(user => user.Height).NotNull().NotEmpty().InclusiveBetween(HEIGHT_MIN, HEIGHT_MAX).WithMessage(AppResources.User_Validator_Height + " (" + HEIGHT_MIN + " - " + HEIGHT_MAX + " " + AppResources.User_Unit_Height + ")");
            RuleFor(user => user.Weight).NotNull().NotEmpty().InclusiveBetween(WEIGHT_MIN, WEIGHT_MAX).WithMessage(AppResources.User_Validator_Weight + " (" + WEIGHT_MIN + " - " + WEIGHT_MAX + " " + AppResources.User_Unit_Weight + ")");
            RuleFor(user => user.ArterialLength).NotNull().NotEmpty().InclusiveBetween(ARTLEN_MIN, ARTLEN_MAX).WithMessage(AppResources.User_Validator_ArterialLength + " (" + ARTLEN_MIN + " - " + ARTLEN_MAX + " " + AppResources.User_Unit_ArterialLength + ")");
        }

        public UserValidator(bool test) // Used for Unit Testing
        {
            RuleFor(user => user.Username).NotNull().NotEmpty();
            RuleFor(user => user.Age).NotNull().NotEmpty().InclusiveBetween(AGE_MIN, AGE_MAX);
            RuleFor(user => user.Height).NotNull().NotEmpty().InclusiveBetween(HEIGHT_MIN, HEIGHT_MAX);
            RuleFor(user => user.Weight).NotNull().NotEmpty().InclusiveBetween(WEIGHT_MIN, WEIGHT_MAX);
            RuleFor(user => user.ArterialLength).NotNull().NotEmpty().InclusiveBetween(ARTLEN_MIN, ARTLEN_MAX);
        }
    }
}
