using System.Text.RegularExpressions;

namespace Cargo.MELMENO.Core.Validations
{
    /// <summary>Fails for null or a value whose text is empty or blank.</summary>
    public class IsNotNullOrEmptyRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return value != null && !string.IsNullOrWhiteSpace(value.ToString());
        }
    }

    /// <summary>Passes when the value's text length lies between MinimunLenght and MaximunLenght, both included.</summary>
    public class IsLenghtValidRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public int MaximunLenght { get; set; }

        public int MinimunLenght { get; set; }

        public bool Check(T value)
        {
            int length = value?.ToString().Length ?? 0;
            return length >= MinimunLenght && length <= MaximunLenght;
        }
    }

    /// <summary>Passes for a plain name@domain.tld address.</summary>
    public class EmailRule : IValidationRule<string>
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public string ValidationMessage { get; set; } = "Please enter a valid email address";

        public bool Check(string value)
        {
            return value != null && EmailPattern.IsMatch(value.Trim());
        }
    }
}
