using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Cargo.MELMENO.Core.Validations
{
    /// <summary>
    /// A value with its rules. IsValid and ErrorMsg (the first failing rule's message) always
    /// reflect the current Value, so an untouched value is not taken as valid.
    /// </summary>
    public class ValidatableObject<T> : INotifyPropertyChanged
    {
        private T value;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<IValidationRule<T>> Validations { get; set; } = new List<IValidationRule<T>>();

        public T Value
        {
            get { return value; }
            set
            {
                this.value = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsValid));
                OnPropertyChanged(nameof(ErrorMsg));
            }
        }

        public bool IsValid
        {
            get { return Validations.All(rule => rule.Check(Value)); }
        }

        public string ErrorMsg
        {
            get { return Validations.FirstOrDefault(rule => !rule.Check(Value))?.ValidationMessage; }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
