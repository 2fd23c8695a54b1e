// Stand-in for the InputKit.Maui library's validations (no registry here serves it): the rules
// the pages put on their fields, each checking a field's value for real.
using System.Text.RegularExpressions;

namespace InputKit.Shared.Validations;

public interface IValidation
{
    bool Validate(object value);
}

/// <summary>A field whose validations a FormView checks.</summary>
public interface IValidatable
{
    bool IsValid { get; }
}

public class RequiredValidation : IValidation
{
    public bool Validate(object value) => !string.IsNullOrWhiteSpace(value?.ToString());
}

public class RegexValidation : IValidation
{
    public string Pattern { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;

    public bool Validate(object value) => Regex.IsMatch(value?.ToString() ?? string.Empty, Pattern);
}

public class MinLengthValidation : IValidation
{
    public int MinLength { get; set; }

    public bool Validate(object value) => (value?.ToString() ?? string.Empty).Length >= MinLength;
}

public class LettersOnlyValidation : IValidation
{
    public bool AllowSpaces { get; set; }

    public bool Validate(object value) =>
        (value?.ToString() ?? string.Empty).All(c => char.IsLetter(c) || (AllowSpaces && c == ' '));
}
