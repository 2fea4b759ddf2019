/*
 * Collects HID events into three pending text buffers and shows them in three side-by-side text
 * boxes (event, value, time), flushing the buffers on a one-second dispatcher timer instead of
 * writing each event at once. The three boxes share one context menu whose Enable item starts or
 * stops that timer and whose Clear item empties the boxes. The scroll handlers keep the boxes at
 * the same vertical offset, and the time box also tracks whether the view sits at the bottom so
 * new text auto-scrolls only then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace FASTDeviceTester
{
	/// <summary>
	/// Interaction logic for DisplayEvents.xaml
	/// </summary>
	public partial class DisplayEvents : HidUserControl
	{
		public ObservableCollection<HidEvent> events = new ObservableCollection<HidEvent>();
		System.Windows.Threading.DispatcherTimer eventsTimer;
		/// <summary>
		/// True while the time box is scrolled to the bottom; set only from the time box's scroll
		/// handler and read at each flush to decide on auto-scrolling.
		/// </summary>
		private bool bScrollEnd = true;

		/// <summary>
		/// Pending text for each column, filled by AddEvent and moved into the boxes by the timer;
		/// each event adds one line to all three, so the columns stay row-aligned.
		/// </summary>
		private string eventText;
		private string valueText;
		private string timeText;


		public DisplayEvents()
		{
			InitializeComponent();
			// One menu instance serves all three boxes, so its Enable check state is shared.
			ContextMenu cm = CreateContextMenu();	// create a context menu for the text boxes
			TextEvent.ContextMenu = cm;
			TextValue.ContextMenu = cm;
			TextTime.ContextMenu = cm;
			eventsTimer = new System.Windows.Threading.DispatcherTimer();
			eventsTimer = new System.Windows.Threading.DispatcherTimer();
			// Batches display updates to at most one per 1000 ms.
			eventsTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
			eventsTimer.IsEnabled = true;
			eventsTimer.Tick += new EventHandler(eventsTimer_Tick);

		}

		void eventsTimer_Tick(object sender, EventArgs e)
		{
            // Returns early once a flush has reset the buffers and nothing has arrived since.
            if (eventText == "")
                return;
			TextEvent.AppendText(eventText);
			TextValue.AppendText(valueText);
			TextTime.AppendText(timeText);
            eventText = "";
            valueText = ""; 
            timeText = "";
			if (bScrollEnd)
				TextTime.ScrollToEnd();
		}

		private void OnTextEventScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			TextValue.ScrollToVerticalOffset(e.VerticalOffset);
			TextTime.ScrollToVerticalOffset(e.VerticalOffset);
		}

		private void OnTextValueScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			TextTime.ScrollToVerticalOffset(e.VerticalOffset);
			TextEvent.ScrollToVerticalOffset(e.VerticalOffset);
		}

		private void OnTextTimeScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			TextValue.ScrollToVerticalOffset(e.VerticalOffset);
			TextEvent.ScrollToVerticalOffset(e.VerticalOffset);
			//user scrolled to the bottom
			bScrollEnd = (e.VerticalOffset + e.ViewportHeight) >= e.ExtentHeight;
		}
		private ContextMenu CreateContextMenu()
		{
			ContextMenu cm = new ContextMenu();
			MenuItem miClear = new MenuItem();
			miClear.Header = "Clear";
			miClear.Click += new RoutedEventHandler(OnItemClearClick);
			MenuItem miEnable = new MenuItem();
			miEnable.Header = "Enable";
			miEnable.IsCheckable = true;
			miEnable.IsChecked = true;
			miEnable.Click += new RoutedEventHandler(OnItemEnableClick);
			cm.Items.Add(miClear);
			cm.Items.Add(miEnable);

			return cm;
		}

		private void OnItemEnableClick(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			// A checkable item has already toggled IsChecked when Click fires. Stopping the timer
			// does not drop events: AddEvent keeps filling the buffers, and they are shown on the
			// first tick after re-enabling.
			if (mi.IsChecked)
				eventsTimer.Start();
			else
				eventsTimer.Stop();
		}

		private void OnItemClearClick(object sender, RoutedEventArgs e)
		{
            // Empties only the displayed text; any buffered lines still appear on the next tick.
            TextTime.Text =  "";
            TextEvent.Text = "";
            TextValue.Text = ""; 
		}
		public Collection<HidEvent> Events
		{
			get
			{
				return this.events;
			}
		}

		public void ClearEvents()
		{
			events.Clear();
		}

		public void AddEvent(HidEvent ev)
		{
			eventText += ev.Event + "\n";
			// Right-aligns values to six characters, so "42" becomes four spaces then "42"; longer
			// values are not cut.
			valueText += ev.Value.PadLeft(6, ' ') + "\n";
			timeText += ev.TimeMs + "\n";
		}

		public void AddEvent(string strEvent, string strValue, string strTime)
		{
			AddEvent(new HidEvent(strEvent, strValue, strTime));
		}

		public void AddEvent(string strEvent, string strValue, uint uTime)
		{
			AddEvent(new HidEvent(strEvent, strValue, uTime));
		}

        public void AddEvent(FastControl.DeviceInputValue inputValue)
		{
			AddEvent(new HidEvent(inputValue));
		}
	}
}
