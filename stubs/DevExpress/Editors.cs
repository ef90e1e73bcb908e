// Stand-in for the DevExpress WPF editors (not served): plain WPF editors with the members the
// program calls. Not the vendor's code.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    public enum MaskType { None, Numeric, RegEx }

    public class ComboBoxEdit : ComboBox
    {
        public bool IsTextEditable
        {
            get => IsEditable;
            set => IsEditable = value;
        }
    }

    public class ComboBoxEditItem : ComboBoxItem { }

    /// <summary>
    /// EditValue follows the text both ways.
    /// </summary>
    public class TextEdit : TextBox
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            nameof(EditValue), typeof(object), typeof(TextEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TextEdit)d).Text = e.NewValue?.ToString() ?? string.Empty));

        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (EditValue?.ToString() != Text)
                EditValue = Text;
        }
    }

    public class CheckEdit : CheckBox { }

    public class SpinEdit : TextBox
    {
        /// <summary>
        /// IsFloatValue is ignored here; in DevExpress, false limits the spin editor to whole
        /// numbers.
        /// </summary>
        public bool IsFloatValue { get; set; }

        public decimal MinValue { get; set; } = decimal.MinValue;

        public decimal MaxValue { get; set; } = decimal.MaxValue;

        public decimal Value
        {
            get => decimal.TryParse(Text, out var value) ? System.Math.Min(MaxValue, System.Math.Max(MinValue, value)) : MinValue;
            set => Text = value.ToString();
        }
    }

    public class ProgressBarEdit : ProgressBar
    {
        public string DisplayFormatString { get; set; }

        public void IncrementSmall()
        {
            Value += SmallChange;
        }

        public double SmallStep
        {
            get => SmallChange;
            set => SmallChange = value;
        }
    }
}

namespace DevExpress.Xpf.Editors.Settings
{
    public class BaseEditSettings : DependencyObject { }

    public class TextEditSettings : BaseEditSettings
    {
        /// <summary>
        /// MaskType and Mask are only stored in this stub; DevExpress applies them as an input
        /// mask.
        /// </summary>
        public MaskType MaskType { get; set; }

        public string Mask { get; set; }
    }
}
