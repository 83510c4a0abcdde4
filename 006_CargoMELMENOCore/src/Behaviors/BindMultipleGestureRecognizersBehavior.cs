using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cargo.MELMENO.Core.Behaviors
{
    /// <summary>
    /// Attached RecognizerCommands: a list of commands, each given to its host view as a tap
    /// gesture recognizer. A new list replaces the recognizers of the old one; null adds none.
    /// </summary>
    public static class BindMultipleGestureRecognizersBehavior
    {
        public static readonly BindableProperty RecognizerCommandsProperty =
            BindableProperty.CreateAttached("RecognizerCommands", typeof(IEnumerable), typeof(BindMultipleGestureRecognizersBehavior), null, propertyChanged: OnRecognizerCommandsChanged);

        private static readonly BindableProperty AddedRecognizersProperty =
            BindableProperty.CreateAttached("AddedRecognizers", typeof(List<TapGestureRecognizer>), typeof(BindMultipleGestureRecognizersBehavior), null);

        public static IEnumerable GetRecognizerCommands(BindableObject view)
        {
            return (IEnumerable)view.GetValue(RecognizerCommandsProperty);
        }

        public static void SetRecognizerCommands(BindableObject view, IEnumerable value)
        {
            view.SetValue(RecognizerCommandsProperty, value);
        }

        private static void OnRecognizerCommandsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Xamarin.Forms.View view))
            {
                return;
            }
            if (view.GetValue(AddedRecognizersProperty) is List<TapGestureRecognizer> added)
            {
                foreach (TapGestureRecognizer recognizer in added)
                {
                    view.GestureRecognizers.Remove(recognizer);
                }
            }
            List<TapGestureRecognizer> recognizers = (newValue as IEnumerable)?.OfType<ICommand>()
                .Select(command => new TapGestureRecognizer { Command = command }).ToList() ?? new List<TapGestureRecognizer>();
            foreach (TapGestureRecognizer recognizer in recognizers)
            {
                view.GestureRecognizers.Add(recognizer);
            }
            view.SetValue(AddedRecognizersProperty, recognizers);
        }
    }
}
