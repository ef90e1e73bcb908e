/*
 * A topmost progress window whose bar range is fixed at construction. Each StepProgress call
 * advances the bar by one unit, so the caller makes one call per finished item.
 */
using DevExpress.Xpf.Core;

namespace ERespondentN.Forms
{
    /// <summary>
    /// Логика взаимодействия для ProgressBar.xaml
    /// </summary>
    public partial class ProgressBar : DXWindow
    {
        private double _minValue;
        private double _maxValue;

        public ProgressBar(string title, double maxValue, double minValue = 0.0)
        {
            _maxValue = maxValue;
            _minValue = minValue;

            InitializeComponent();
            progressLayoutGroup.Header = title;
            Topmost = true;

            // BeginInit and EndInit batch the minimum, maximum and step changes so the editor
            // applies them together.
            progressBarEdit.BeginInit();
            progressBarEdit.Minimum = minValue;
            progressBarEdit.Maximum = maxValue;
            progressBarEdit.SmallStep = 1;
            progressBarEdit.DisplayFormatString = "{0}%";
            progressBarEdit.EndInit();
        }

        public void StepProgress()
        {
            // SmallStep is 1, so with maxValue 50 and minValue 0, fifty calls fill the bar.
            progressBarEdit.IncrementSmall();
        }
    }
}
