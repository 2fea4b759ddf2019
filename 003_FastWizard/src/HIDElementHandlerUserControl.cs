using System.Windows.Controls;
using System.Windows;

namespace FastWizard
{
	/// <summary> Base class for routing HidElement selection, deletion and click events.
	/// </summary>
	public class HidElementHandlerUserControl : UserControl
	{
		public delegate void HidElementSelectedEventHandler(object sender, HidElementSelectedEventArgs e);
		/// <summary>
		/// Registered once per owner type when the class is first used. Registering the same name
		/// for the same owner again throws.
		/// </summary>
		public static readonly RoutedEvent HidElementSelectedEvent = EventManager.RegisterRoutedEvent("HidElementSelected", RoutingStrategy.Bubble, typeof(HidElementSelectedEventHandler), typeof(HidElementHandlerUserControl));
		public event HidElementSelectedEventHandler HidElementSelected
		{
			add { AddHandler(HidElementSelectedEvent, value); }
			remove { RemoveHandler(HidElementSelectedEvent, value); }
		}
		/// <summary> Raise an HidElementSelected event (bubbled up to parent containers)
		///		Received events are processed in OnHidElementReceived() override
		/// </summary>
		protected void RaiseHidElementSelectedEvent(HidEvent ev, HidCommand cmd)
		{
			// All three events share HidElementSelectedEventArgs; only the RoutedEvent passed in
			// decides which handlers run.
			HidElementSelectedEventArgs newEventArgs = new HidElementSelectedEventArgs(ev, cmd, HidElementSelectedEvent);
			RaiseEvent(newEventArgs);
		}

		public delegate void HidElementDeletedEventHandler(object sender, HidElementSelectedEventArgs e);
		public static readonly RoutedEvent HidElementDeletedEvent = EventManager.RegisterRoutedEvent("HidElementDeleted", RoutingStrategy.Bubble, typeof(HidElementDeletedEventHandler), typeof(HidElementHandlerUserControl));
		public event HidElementDeletedEventHandler HidElementDeleted
		{
			add { AddHandler(HidElementDeletedEvent, value); }
			remove { RemoveHandler(HidElementDeletedEvent, value); }
		}
		/// <summary> Raise an HidElementDeleted event (bubbled up to parent containers)
		///		Received events are processed in OnHidElementDeleted() override
		/// </summary>
		protected void RaiseHidElementDeletedEvent(HidEvent ev, HidCommand cmd)
		{
			HidElementSelectedEventArgs newEventArgs = new HidElementSelectedEventArgs(ev, cmd, HidElementDeletedEvent);
			RaiseEvent(newEventArgs);
		}

		public delegate void HidElementClickedEventHandler(object sender, HidElementSelectedEventArgs e);
		public static readonly RoutedEvent HidElementClickedEvent = EventManager.RegisterRoutedEvent("HidElementClicked", RoutingStrategy.Bubble, typeof(HidElementClickedEventHandler), typeof(HidElementHandlerUserControl));
		public event HidElementClickedEventHandler HidElementClicked
		{
			add { AddHandler(HidElementClickedEvent, value); }
			remove { RemoveHandler(HidElementClickedEvent, value); }
		}
		/// <summary> Raise an HidElementClicked event (bubbled up to parent containers)
		///		Received events are processed in OnHidElementClicked() override
		/// </summary>
		protected void RaiseHidElementClickedEvent(HidEvent ev, HidCommand cmd)
		{
			HidElementSelectedEventArgs newEventArgs = new HidElementSelectedEventArgs(ev, cmd, HidElementClickedEvent);
			RaiseEvent(newEventArgs);
		}

		/// <summary> Add event listener for HidElementSelected, HidElementDeleted and HidElementClicked.
		///		Used so that child containers ListBoxHid (HidList) events can be handled
		///		without having to subscribe to new KeyElement's created after construction.
		/// </summary>
		/// <param name="from"></param>
		public void AddHidElementSource(HidElementHandlerUserControl from)
		{
			// The handlers are attached to the source control itself. Because the events bubble,
			// events raised by children added to it later also reach these handlers.
			from.HidElementSelected += new HidElementSelectedEventHandler(OnHidElementReceived);
			from.HidElementDeleted += new HidElementDeletedEventHandler(OnHidElementDeleted);
			from.HidElementClicked += new HidElementClickedEventHandler(OnHidElementClicked);
		}

		/// <summary> This implementation calls OnHidElementReceived(HidEvent ev, HidCommand cmd) override.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnHidElementReceived(object sender, HidElementSelectedEventArgs e)
		{
			OnHidElementReceived(e.KeyEvent, e.KeyCommand);
			// Marking the event handled after the override runs stops it bubbling past the source
			// control, so ancestors of that source never receive it.
			e.Handled = true;
		}
		/// <summary> Virtual method to process HidEvent and HidCommand events raised by KeyElement children.
		/// </summary>
		protected virtual void OnHidElementReceived(HidEvent ev, HidCommand cmd) { }

		/// <summary> This implementation calls OnHidElementDeleted(HidEvent ev, HidCommand cmd) override.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnHidElementDeleted(object sender, HidElementSelectedEventArgs e)
		{
			OnHidElementDeleted(e.KeyEvent, e.KeyCommand);
			e.Handled = true;
		}
		/// <summary> Virtual method to process HidEvent and HidCommand events raised by KeyElement children.
		/// </summary>
		protected virtual void OnHidElementDeleted(HidEvent ev, HidCommand cmd) { }

		/// <summary> This implementation calls OnHidElementClicked(HidEvent ev, HidCommand cmd) override.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnHidElementClicked(object sender, HidElementSelectedEventArgs e)
		{
			OnHidElementClicked(e.KeyEvent, e.KeyCommand);
			e.Handled = true;
		}
		/// <summary> Virtual method to process HidEvent and HidCommand events raised by KeyElement children.
		/// </summary>
		protected virtual void OnHidElementClicked(HidEvent ev, HidCommand cmd) { }
	}
}
