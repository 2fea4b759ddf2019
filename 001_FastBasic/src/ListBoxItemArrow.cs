/*
 * Gives ListBoxItemArrow a content template that docks a green right-pointing triangle at the
 * item's right edge, with the content filling the rest. The arrow's tool tip is bound to the
 * item's ToolTipArrow, apart from the item's own ToolTip. One template is built on first use and
 * shared by every item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FastBasic
{
    /// <summary>
    /// A list box item that shows an arrow after its content. The arrow has its own tool tip,
    /// ToolTipArrow; the item keeps its ToolTip.
    /// </summary>
    public class ListBoxItemArrow : ListBoxItem
    {
        /// <summary>
        /// Plain string property with no default and no change callback; the template reads it
        /// through a binding.
        /// </summary>
        public static readonly DependencyProperty ToolTipArrowProperty = DependencyProperty.Register("ToolTipArrow", typeof(string), typeof(ListBoxItemArrow));

        /// <summary>
        /// Built lazily once by ArrowTemplate and then shared by all instances.
        /// </summary>
        private static DataTemplate arrowTemplate;

        public ListBoxItemArrow()
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            // Stretching the content makes the docked arrow sit at the item's right edge rather
            // than just after short text.
            ContentTemplate = ArrowTemplate;
        }

        public string ToolTipArrow
        {
            get { return (string)GetValue(ToolTipArrowProperty); }
            set { SetValue(ToolTipArrowProperty, value); }
        }

        private static DataTemplate ArrowTemplate
        {
            get
            {
                if (arrowTemplate == null)
                {
                    FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
                    panel.SetValue(DockPanel.LastChildFillProperty, true);

                    FrameworkElementFactory arrow = new FrameworkElementFactory(typeof(Path));
                    arrow.SetValue(DockPanel.DockProperty, Dock.Right);
                    // A closed triangle 6 wide and 8 tall, pointing right.
                    arrow.SetValue(Path.DataProperty, Geometry.Parse("M 0,0 L 6,4 L 0,8 Z"));
                    arrow.SetValue(Shape.FillProperty, Brushes.ForestGreen);
                    arrow.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 2, 0));
                    arrow.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                    // The arrow looks up to the nearest ListBoxItemArrow, so its tool tip follows
                    // that item's ToolTipArrow.
                    arrow.SetBinding(FrameworkElement.ToolTipProperty, new Binding("ToolTipArrow")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ListBoxItemArrow), 1)
                    });
                    panel.AppendChild(arrow);

                    FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
                    // A binding with no path passes the item's content, which is the template's
                    // data, to the presenter.
                    content.SetBinding(ContentPresenter.ContentProperty, new Binding());
                    content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                    panel.AppendChild(content);

                    arrowTemplate = new DataTemplate { VisualTree = panel };
                    // Sealing fixes the shared template so it can be reused by every item.
                    arrowTemplate.Seal();
                }
                return arrowTemplate;
            }
        }
    }
}
