// Stand-in for Syncfusion's progress bars (a paid package, not available here), as plain Forms
// views: a circular bar that holds a progress value and shows its Content, and a step bar whose
// steps each hold a StepStatus.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public enum StepStatus { NotStarted, InProgress, Completed }

    /// <summary>Progress runs from 0 to 100; Content (for example a percentage label) is shown inside.</summary>
    public class SfCircularProgressBar : ContentView
    {
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(SfCircularProgressBar), 0.0,
                coerceValue: (b, v) => System.Math.Max(0.0, System.Math.Min(100.0, (double)v)));

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }
    }

    /// <summary>The steps of a process, laid out in a row or column (Orientation), each a StepView.</summary>
    public class SfStepProgressBar : StackLayout
    {
    }

    public class StepView : ContentView
    {
        public static readonly BindableProperty StatusProperty =
            BindableProperty.Create(nameof(Status), typeof(StepStatus), typeof(StepView), StepStatus.NotStarted);

        public StepStatus Status
        {
            get => (StepStatus)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }
    }
}
