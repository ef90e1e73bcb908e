// Stand-in for the DevExpress WPF controls (not served): plain WPF controls with the members the
// program calls, mapped to the DevExpress XAML namespaces. Not the vendor's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors.Settings")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/ribbon", "DevExpress.Xpf.Ribbon")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/layoutcontrol", "DevExpress.Xpf.LayoutControl")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid.LookUp")]

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
}

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// A filter text of terms joined by AND: [Field] = value, [Field] != 'value' and
    /// IsNullOrEmpty([Field]); an empty text lets every row through.
    /// </summary>
    public class CriteriaOperator
    {
        private static readonly Regex Compare = new Regex(@"^\[(\w+)\]\s*(!=|=)\s*'?([^']*?)'?$");
        private static readonly Regex NullOrEmpty = new Regex(@"^IsNullOrEmpty\(\[(\w+)\]\)$");
        private readonly string[] _terms;

        private CriteriaOperator(string text)
        {
            _terms = (text ?? string.Empty).Split(new[] { " AND " }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => t.Trim()).Where(t => t.Length > 0).ToArray();
        }

        public static CriteriaOperator Parse(string text) => new CriteriaOperator(text);

        public static explicit operator CriteriaOperator(string text) => Parse(text);

        public bool Fit(object row) => _terms.All(t => FitTerm(row, t));

        private static bool FitTerm(object row, string term)
        {
            var match = NullOrEmpty.Match(term);
            if (match.Success)
                return string.IsNullOrEmpty(Value(row, match.Groups[1].Value));
            match = Compare.Match(term);
            if (!match.Success)
                throw new FormatException($"Unsupported filter term: {term}");
            // In this stub only these term forms are read, any other throws FormatException, and
            // values match as text ignoring case. DevExpress parses its whole criteria language.
            var equal = string.Equals(Value(row, match.Groups[1].Value), match.Groups[3].Value, StringComparison.OrdinalIgnoreCase);
            return match.Groups[2].Value == "=" ? equal : !equal;
        }

        private static string Value(object row, string field) =>
            row?.GetType().GetProperty(field)?.GetValue(row)?.ToString();
    }
}

namespace DevExpress.Xpf.Core
{
    public class DXWindow : Window { }

    public class ThemedWindow : Window { }

    public class SimpleButton : Button { }
}

namespace DevExpress.Xpf.LayoutControl
{
    public enum LayoutGroupView { Group, GroupBox, Tabs }

    /// <summary>
    /// Stacks its children; a GroupBox view shows the header above them.
    /// </summary>
    public class LayoutGroup : StackPanel
    {
        private readonly Label _header = new Label { FontWeight = FontWeights.Bold };

        public LayoutGroup()
        {
            Margin = new Thickness(4);
            Children.Add(_header);
        }

        public object Header
        {
            get => _header.Content;
            set => _header.Content = value;
        }

        /// <summary>
        /// View is only stored in this stub and the header is always shown; DevExpress draws a
        /// group box or tabs for it.
        /// </summary>
        public LayoutGroupView View { get; set; }
    }

    public class LayoutControl : LayoutGroup { }

    public class LayoutItem : HeaderedContentControl
    {
        public object Label
        {
            get => Header;
            set => Header = value;
        }
    }
}
