namespace Cargo.MELMENO.Core.Validations
{
    public interface IValidationRule<T>
    {
        /// <summary>Shown when the value fails this rule.</summary>
        string ValidationMessage { get; set; }

        bool Check(T value);
    }
}
