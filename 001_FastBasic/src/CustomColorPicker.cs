/*
 * Builds a colour picker in code: a toggle button opens a popup with 24 default swatches and an
 * expander holding ARGB sliders, a hex box and a preview. SelectedColor is the single source of
 * truth. A swatch click, a slider move or valid hex text writes SelectedColor. Its change callback
 * then repaints every view through ShowColor and raises SelectedColorChanged. The updating flag
 * stops ShowColor's own writes from looping back into SelectedColor.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace FastBasic
{
    /// <summary>
    /// A button showing the selected colour. It opens a drop-down with the default colours and,
    /// under "more colours", the ARGB channels, the hex code and a preview of the colour.
    /// </summary>
    public class CustomColorPicker : UserControl
    {
        /// <summary>
        /// Starts as black and binds two-way by default; every change runs
        /// OnSelectedColorPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(CustomColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorPropertyChanged));

        /// <summary>
        /// 24 colours in an 8-column grid give three rows of swatches.
        /// </summary>
        private static readonly Color[] defaultColors =
        {
            Colors.Black, Colors.DimGray, Colors.Gray, Colors.Silver, Colors.White, Colors.Maroon, Colors.Red, Colors.Orange,
            Colors.Olive, Colors.Yellow, Colors.Green, Colors.Lime, Colors.Teal, Colors.Cyan, Colors.Navy, Colors.Blue,
            Colors.Purple, Colors.Magenta, Colors.Brown, Colors.DarkGreen, Colors.DarkBlue, Colors.SteelBlue, Colors.DarkViolet, Colors.Pink
        };

        private readonly ToggleButton buttonPick = new ToggleButton();
        private readonly Rectangle rectSelected = new Rectangle();
        private readonly Popup popup = new Popup();
        private readonly Rectangle rectPreview = new Rectangle();
        private readonly TextBox textHex = new TextBox();
        private readonly Slider[] sliders = new Slider[4];
        /// <summary>
        /// Set only while ShowColor writes the controls, so their change handlers ignore those
        /// writes.
        /// </summary>
        private bool updating;

        public event Action<Color> SelectedColorChanged;

        public CustomColorPicker()
        {
            rectSelected.Width = 32;
            rectSelected.Height = 14;
            rectSelected.Stroke = Brushes.Gray;
            StackPanel buttonContent = new StackPanel { Orientation = Orientation.Horizontal };
            buttonContent.Children.Add(rectSelected);
            buttonContent.Children.Add(new Image { Source = PickerIcon(), Width = 16, Height = 16, Margin = new Thickness(3, 0, 0, 0) });
            buttonPick.Content = buttonContent;
            buttonPick.Padding = new Thickness(3);
            buttonPick.Checked += (s, e) => popup.IsOpen = true;
            buttonPick.Unchecked += (s, e) => popup.IsOpen = false;

            popup.PlacementTarget = buttonPick;
            popup.Placement = PlacementMode.Bottom;
            popup.StaysOpen = false;
            // StaysOpen is false, so a click outside closes the popup; unchecking the button here
            // keeps the next click able to reopen it.
            popup.Closed += (s, e) => buttonPick.IsChecked = false;
            popup.Child = CreatePopupContent();

            StackPanel panel = new StackPanel();
            panel.Children.Add(buttonPick);
            panel.Children.Add(popup);
            Content = panel;

            // The change callback does not run for the default value, so the initial black is
            // drawn here.
            ShowColor();
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        private UIElement CreatePopupContent()
        {
            StackPanel content = new StackPanel { Margin = new Thickness(4) };

            content.Children.Add(new TextBlock { Text = Properties.Resources.ids_fb_DefaultC_Text, Margin = new Thickness(0, 0, 0, 2) });
            UniformGrid swatches = new UniformGrid { Columns = 8 };
            foreach (Color color in defaultColors)
            {
                Button swatch = new Button
                {
                    Content = new Rectangle { Width = 14, Height = 14, Fill = new SolidColorBrush(color) },
                    Padding = new Thickness(1),
                    Margin = new Thickness(1),
                    ToolTip = ColorToHex(color),
                    Tag = color
                };
                swatch.Click += (s, e) =>
                {
                    // The swatch's colour comes from its Tag, not from a captured loop variable.
                    SelectedColor = (Color)((Button)s).Tag;
                    popup.IsOpen = false;
                };
                swatches.Children.Add(swatch);
            }
            content.Children.Add(swatches);

            StackPanel more = new StackPanel();
            more.Children.Add(new TextBlock { Text = Properties.Resources.ids_fb_Argb_Text, Margin = new Thickness(0, 2, 0, 0) });
            string[] channels = { "A", "R", "G", "B" };
            for (int i = 0; i < sliders.Length; i++)
            {
                DockPanel row = new DockPanel();
                TextBlock label = new TextBlock { Text = channels[i], Width = 14 };
                DockPanel.SetDock(label, Dock.Left);
                row.Children.Add(label);
                // Snapping to whole steps in 0..255 makes the byte casts in OnSliderValueChanged
                // exact.
                sliders[i] = new Slider { Minimum = 0, Maximum = 255, Width = 160, IsSnapToTickEnabled = true, TickFrequency = 1 };
                sliders[i].ValueChanged += OnSliderValueChanged;
                row.Children.Add(sliders[i]);
                more.Children.Add(row);
            }

            DockPanel hexRow = new DockPanel { Margin = new Thickness(0, 2, 0, 0) };
            TextBlock hexLabel = new TextBlock { Text = Properties.Resources.ids_fb_Hex_Text, Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(hexLabel, Dock.Left);
            hexRow.Children.Add(hexLabel);
            textHex.TextChanged += OnHexTextChanged;
            hexRow.Children.Add(textHex);
            more.Children.Add(hexRow);

            more.Children.Add(new TextBlock { Text = Properties.Resources.ids_fb_Preview_Text, Margin = new Thickness(0, 2, 0, 0) });
            rectPreview.Height = 20;
            rectPreview.Stroke = Brushes.Gray;
            more.Children.Add(rectPreview);

            content.Children.Add(new Expander { Header = Properties.Resources.ids_fb_MoreC_Text, Content = more, Margin = new Thickness(0, 4, 0, 0) });

            return new Border
            {
                Background = SystemColors.ControlBrush,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Child = content
            };
        }

        private static void OnSelectedColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomColorPicker picker = (CustomColorPicker)d;
            picker.ShowColor();
            if (picker.SelectedColorChanged != null)
            {
                picker.SelectedColorChanged((Color)e.NewValue);
            }
        }

        /// <summary>
        /// Pushes SelectedColor into the swatch, preview, the four sliders and the hex box. Without
        /// the updating guard, setting the A slider would fire OnSliderValueChanged, which would
        /// build a colour from the new A and the old R, G and B and write it back.
        /// </summary>
        private void ShowColor()
        {
            Color color = SelectedColor;
            updating = true;
            rectSelected.Fill = new SolidColorBrush(color);
            rectPreview.Fill = rectSelected.Fill;
            sliders[0].Value = color.A;
            sliders[1].Value = color.R;
            sliders[2].Value = color.G;
            sliders[3].Value = color.B;
            // While the hex box has focus, the user's text is left alone. Otherwise typing
            // "#FF0000" would be rewritten at once to "#FFFF0000" and the caret would jump.
            if (!textHex.IsKeyboardFocusWithin)
            {
                textHex.Text = ColorToHex(color);
            }
            updating = false;
        }

        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (updating)
            {
                return;
            }
            // Any slider move rebuilds the whole colour from all four sliders.
            SelectedColor = Color.FromArgb((byte)sliders[0].Value, (byte)sliders[1].Value, (byte)sliders[2].Value, (byte)sliders[3].Value);
        }

        private void OnHexTextChanged(object sender, TextChangedEventArgs e)
        {
            if (updating)
            {
                return;
            }
            // Takes #AARRGGBB or #RRGGBB; anything else waits for more typing.
            string hex = textHex.Text.Trim().TrimStart('#');
            uint argb;
            // Example: "#80FF0000" parses to 0x80FF0000, giving A=0x80, R=0xFF, G=0 and B=0. Six
            // digits such as "FF0000" get the alpha byte set to 0xFF, so they are opaque.
            if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
            {
                if (hex.Length == 6)
                {
                    argb |= 0xFF000000;
                }
                SelectedColor = Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
        }

        /// <summary>
        /// Turns the GDI bitmap resource into a WPF image by saving it as PNG into memory. OnLoad
        /// reads the whole stream during Create, and the using block then disposes the GDI bitmap.
        /// </summary>
        private static BitmapSource PickerIcon()
        {
            using (System.Drawing.Bitmap icon = Properties.Resources.colorpicker)
            {
                MemoryStream stream = new MemoryStream();
                icon.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        /// <summary>
        /// Always gives "#AARRGGBB" in uppercase, for example "#FFFF0000" for opaque red, which
        /// OnHexTextChanged accepts back.
        /// </summary>
        private static string ColorToHex(Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }
    }
}
