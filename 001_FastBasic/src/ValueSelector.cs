/*
 * Builds a numeric up/down from a text box and two repeat buttons. Text edits parse into Value
 * only when they fall within ValueMin..ValueMax. Arrow keys and the buttons step Value and clamp
 * it. When Value changes, the text is rewritten unless it already reads as the new number.
 * ValueChanged is raised both for real changes and for invalid text, so handlers can check
 * ValueIsValid.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace FastBasic
{
    /// <summary>
    /// A numeric up/down: a text box with up and down buttons. Typed text and the buttons keep
    /// the value within ValueMin..ValueMax; a value set from code is taken as it is (e.g. -1).
    /// </summary>
    public class ValueSelector : UserControl
    {
        /// <summary>
        /// Binds two-way by default; every change runs OnValuePropertyChanged. The range is not
        /// checked here, so code can set values outside it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(ValueSelector),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged));
        public static readonly DependencyProperty ValueMinProperty = DependencyProperty.Register("ValueMin", typeof(int), typeof(ValueSelector),
            new FrameworkPropertyMetadata(0));
        /// <summary>
        /// With the default limits, any non-negative int is accepted.
        /// </summary>
        public static readonly DependencyProperty ValueMaxProperty = DependencyProperty.Register("ValueMax", typeof(int), typeof(ValueSelector),
            new FrameworkPropertyMetadata(int.MaxValue));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ValueSelector));

        private readonly TextBox textValue = new TextBox();

        public ValueSelector()
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());

            textValue.MinWidth = 40;
            textValue.VerticalContentAlignment = VerticalAlignment.Center;
            textValue.Text = "0";
            textValue.TextChanged += OnTextChanged;
            textValue.LostFocus += OnTextLostFocus;
            textValue.PreviewKeyDown += OnTextKeyDown;
            Grid.SetRowSpan(textValue, 2);
            grid.Children.Add(textValue);

            // Not focusable, so clicking a button leaves focus in the text box and does not
            // trigger OnTextLostFocus.
            RepeatButton btnUp = new RepeatButton { Content = "\u25B2", FontSize = 6, Padding = new Thickness(3, 0, 3, 0), Focusable = false };
            btnUp.Click += (s, e) => Step(1);
            Grid.SetColumn(btnUp, 1);
            grid.Children.Add(btnUp);

            RepeatButton btnDown = new RepeatButton { Content = "\u25BC", FontSize = 6, Padding = new Thickness(3, 0, 3, 0), Focusable = false };
            btnDown.Click += (s, e) => Step(-1);
            Grid.SetColumn(btnDown, 1);
            Grid.SetRow(btnDown, 1);
            grid.Children.Add(btnDown);

            Content = grid;
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int ValueMin
        {
            get { return (int)GetValue(ValueMinProperty); }
            set { SetValue(ValueMinProperty, value); }
        }

        public int ValueMax
        {
            get { return (int)GetValue(ValueMaxProperty); }
            set { SetValue(ValueMaxProperty, value); }
        }

        /// <summary>
        /// True when the text is a number within ValueMin..ValueMax.
        /// </summary>
        public bool ValueIsValid
        {
            get
            {
                int parsed;
                return TryParseText(out parsed) && parsed >= ValueMin && parsed <= ValueMax;
            }
        }

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueSelector selector = (ValueSelector)d;
            // Text being typed that already reads as the new value stays as it is.
            int parsed;
            // Example: if the user types "007", Value becomes 7. The text parses to 7, so it is
            // not rewritten to "7" while the user is still typing.
            if (!selector.TryParseText(out parsed) || parsed != (int)e.NewValue)
            {
                selector.ShowValue();
            }
            selector.RaiseEvent(new RoutedEventArgs(ValueChangedEvent, selector));
        }

        private bool TryParseText(out int parsed)
        {
            return int.TryParse(textValue.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out parsed);
        }

        private void ShowValue()
        {
            textValue.Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            int parsed;
            bool isNumber = TryParseText(out parsed);
            // This also catches the TextChanged that ShowValue's own write causes, which prevents
            // a loop.
            if (isNumber && parsed == Value)
            {
                return;
            }
            if (isNumber && parsed >= ValueMin && parsed <= ValueMax)
            {
                Value = parsed;
            }
            else
            {
                // The value stays; the handlers see ValueIsValid false.
                RaiseEvent(new RoutedEventArgs(ValueChangedEvent, this));
            }
        }

        private void OnTextLostFocus(object sender, RoutedEventArgs e)
        {
            // On leaving the box, invalid or out-of-range text is replaced by the last good Value.
            if (!ValueIsValid)
            {
                ShowValue();
            }
        }

        private void OnTextKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                Step(1);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                Step(-1);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                // Enter rewrites the text in its standard form, for example "007" becomes "7".
                ShowValue();
            }
        }

        private void Step(int delta)
        {
            // Working in long avoids overflow when Value is already int.MaxValue or int.MinValue.
            long next = (long)Value + delta;
            // Example: with ValueMax 10 and Value 10, Step(1) gives 11, which clamps back to 10. A
            // value of -1 set from code with ValueMin 0 steps to 0 either way.
            Value = Clamp(next > int.MaxValue ? int.MaxValue : next < int.MinValue ? int.MinValue : (int)next);
            // When clamping leaves Value unchanged, no change callback runs, so the text is
            // refreshed here explicitly.
            ShowValue();
        }

        private int Clamp(int value)
        {
            if (value < ValueMin)
            {
                return ValueMin;
            }
            if (value > ValueMax)
            {
                return ValueMax;
            }
            return value;
        }
    }
}
