// Stand-in for the DevExpress WPF bars and ribbon (not served): plain WPF buttons and item
// controls with the members the program calls. Not the vendor's code.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Bars
{
    public enum RibbonItemStyles { Default, Large, SmallWithText, SmallWithoutText }

    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(FrameworkElement item)
        {
            Item = item;
        }

        public FrameworkElement Item { get; }
    }

    public class BarButtonItem : Button
    {
        /// <summary>
        /// RibbonStyle is only stored in this stub; DevExpress uses it to pick a large or small
        /// glyph, with or without text.
        /// </summary>
        public RibbonItemStyles RibbonStyle { get; set; }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        protected override void OnClick()
        {
            base.OnClick();
            ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }
    }

    /// <summary>
    /// Items with the same GroupIndex check one another out, like radio buttons.
    /// </summary>
    public class BarCheckItem : RadioButton
    {
        public int GroupIndex
        {
            get => int.TryParse(GroupName, out var index) ? index : 0;
            set => GroupName = value.ToString();
        }

        public event EventHandler<ItemClickEventArgs> CheckedChanged;

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            CheckedChanged?.Invoke(this, new ItemClickEventArgs(this));
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            CheckedChanged?.Invoke(this, new ItemClickEventArgs(this));
        }
    }
}

namespace DevExpress.Xpf.Ribbon
{
    public enum RibbonStyle { Office2007, Office2010, Office2019 }

    public class DXRibbonWindow : Window { }

    public class RibbonControl : ItemsControl
    {
        /// <summary>
        /// RibbonStyle and ShowApplicationButton are only stored here; DevExpress draws the ribbon
        /// in that style and shows or hides its application button.
        /// </summary>
        public RibbonStyle RibbonStyle { get; set; }

        public bool ShowApplicationButton { get; set; }
    }

    public class RibbonDefaultPageCategory : ItemsControl { }

    public class RibbonPage : HeaderedItemsControl
    {
        public RibbonPage()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
        }

        public object Caption
        {
            get => Header;
            set => Header = value;
        }
    }

    public class RibbonPageGroup : HeaderedItemsControl
    {
        public RibbonPageGroup()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
            Margin = new Thickness(4, 0, 4, 0);
        }

        public object Caption
        {
            get => Header;
            set => Header = value;
        }

        public new bool IsVisible
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
