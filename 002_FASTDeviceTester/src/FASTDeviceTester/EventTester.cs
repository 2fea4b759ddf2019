/*
 * Builds the window, connects it to the device service and lays out the device controls. The
 * constructor initializes the service and exits the application if that fails. Otherwise it
 * registers TmHRNotificationCallback, which queues RefreshDevices on the dispatcher for add,
 * remove and script-state notifications. Game and virtual devices sit in GridDevices rows and
 * filter devices in DevicesTreePanel, with add and remove helpers keeping row numbers, monitoring
 * flags and placeholder text in step. OnClosing stops monitoring, releases the callback and
 * disconnects from the service.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace FASTDeviceTester
{
	/// <summary>
	/// Interaction logic for EventTester.xaml
	/// </summary>
	public partial class EventTester : Microsoft.Windows.Controls.Ribbon.RibbonWindow
	{
		/// <summary>
		/// Remembered expanderGrid column widths, indexed by column, restored when an expander
		/// opens.
		/// </summary>
		GridLength[] starHeight;
		private HidDevices hDevicesList;
		GraphGenerator graph;
		protected bool IsScriptRunning;
		private bool bRecording;
		private List<DisplayDevice> HidDisplayDevicesList = new List<DisplayDevice>();
		private List<DisplayDeviceTree> HidDisplayDevicesTreeList = new List<DisplayDeviceTree>();
		private List<DisplayDevice> HidVirtualDevicesList = new List<DisplayDevice>();
		delegate void RefreshDelegate();
		private RefreshDelegate refreshDel;
		System.Runtime.InteropServices.GCHandle TmHRCallbackHandle;
		public EventTester()
		{
			InitializeComponent();
			graph = new GraphGenerator();

			// Only columns 0 and 2 get a starting width; slot 1 keeps its default until a collapse
			// stores one.
			starHeight = new GridLength[expanderGrid.ColumnDefinitions.Count];
			starHeight[0] = expanderGrid.ColumnDefinitions[0].Width;
			starHeight[2] = expanderGrid.ColumnDefinitions[2].Width;

			// Called once directly so the columns match the expander's initial state before any
			// event fires.
			ExpandedOrCollapsed(DevicesExpander);
			DevicesExpander.Expanded += new RoutedEventHandler(ExpandedOrCollapsed);
			DevicesExpander.Collapsed += new RoutedEventHandler(ExpandedOrCollapsed);

			hDevicesList = DevicesList.ItemsSource as HidDevices;

			UInt32 ret = FastControl.TmHidRaw.TmHRInitialize();
			// On failure the app exits with code 1 and the constructor returns before the handler
			// is set, leaving TmHRCallbackHandle unallocated.
			if (ret != 0)
			{
				string ErrorInfo = null;
				string strIndic = String.Format("\n\nError Code: 0x{0:X8}", ret);
				if (ErrorInfo != null && ErrorInfo != "")
					strIndic += "\nError Info: " + ErrorInfo;
				MessageBox.Show("Cannot start/communicate with Garbenix FAST service.\nPlease check your configuration, manually start the service, run with administrative privileges or reinstall." + strIndic, "Garbenix service error", MessageBoxButton.OK, MessageBoxImage.Hand);
				Application.Current.Shutdown(1);
				return;
			}

			refreshDel = new RefreshDelegate(RefreshDevices);

			FastControl.TmHidRaw.TmHRNotificationHandlerDelegate cb = new FastControl.TmHidRaw.TmHRNotificationHandlerDelegate(TmHRNotificationCallback);
			// Keep the delegate alive to avoid garbage collection
			TmHRCallbackHandle = System.Runtime.InteropServices.GCHandle.Alloc(cb);
			// The handle is freed in OnClosing.
			FastControl.TmHidRaw.TmHRSetNotificationHandler(cb, System.IntPtr.Zero);

		}

		private void ExpandedOrCollapsed(object sender, RoutedEventArgs e)
		{
			ExpandedOrCollapsed(sender as Expander);
		}

		/// <summary>
		/// On expand the column regains its remembered width and a minimum of 50; on collapse its
		/// width is saved and it shrinks to content. The last block always follows DevicesExpander,
		/// whichever expander fired.
		/// </summary>
		private void ExpandedOrCollapsed(Expander expander)
		{
			int column = Grid.GetColumn(expander);
			ColumnDefinition colDef1 = expanderGrid.ColumnDefinitions[column];
			ColumnDefinition colDefRight = expanderGrid.ColumnDefinitions[2];
			if (expander.IsExpanded)
			{
				colDef1.Width = starHeight[column];
				colDef1.MinWidth = 50;
				colDefRight.MinWidth = 100;
			}
			else
			{
				starHeight[column] = colDef1.Width;
				colDef1.Width = GridLength.Auto;
				colDef1.MinWidth = 0;
				colDefRight.MinWidth = 100;
			}

			if (DevicesExpander.IsExpanded)
			{
				expanderGrid.ColumnDefinitions[0].MinWidth = DevicesTreePanel.MinWidth;
				expanderSplitter.Visibility = Visibility.Visible;
			}
			else
			{
				expanderGrid.ColumnDefinitions[0].MinWidth = 0;
				expanderSplitter.Visibility = Visibility.Hidden;
			}
		}

		protected void AddDeviceToTree(DisplayDeviceTree device)
		{
			device.HorizontalAlignment = HorizontalAlignment.Stretch;
			device.VerticalAlignment = VerticalAlignment.Stretch;

			DevicesTreePanel.Children.Add(device);

			device.IsMonitoring = true;
		}
		protected bool RemoveDeviceFromTree(DisplayDeviceTree dev)
		{
			int index = 0;
			bool found = false;
			foreach (object child in DevicesTreePanel.Children)
			{
				index++;
				if (child is DisplayDeviceTree)
					if ((child as DisplayDeviceTree) == dev)
					{
						found = true;
						break;
					}
			}
			if (!found)
				return false;

			// index is one past the match: a match at the third child leaves 3, decremented to 2.
			index--;
			dev.IsMonitoring = false;
			DevicesTreePanel.Children.RemoveAt(index);

			return true;
		}
		protected void AddDeviceToGrid(DisplayDevice dispDev)
		{
			TextBoxSelect.Visibility = Visibility.Collapsed;
			RowDefinition row = new RowDefinition();
			// Each device gets an auto-height row of at least 20; devices after the first get a
			// top margin of 10.
			row.Height = new GridLength(0, GridUnitType.Auto);
			row.MinHeight = 20;
			GridDevices.RowDefinitions.Add(row);

			if (GridDevices.Children.Count != 0)
				dispDev.Margin = new Thickness(0, 10, 0, 0);

			int rowAdded = GridDevices.Children.Add(dispDev);
			// The child index from Add becomes its row, which holds while rows and children stay
			// in the same order.
			Grid.SetRow(dispDev, rowAdded);

			dispDev.IsMonitoring = true;
		}
		protected bool RemoveDeviceFromGrid(DisplayDevice dev)
		{
			int index = 0;
			bool found = false;
			foreach (object child in GridDevices.Children)
			{
				index++;
				if (child is DisplayDevice)
					if ((child as DisplayDevice) == dev)
					{
						found = true;
						break;
					}
			}
			if (!found)
				return false;

			index--;
			dev.IsMonitoring = false;
			GridDevices.Children.RemoveAt(index);

			// Removing the last child clears all rows and shows the placeholder again; otherwise
			// later children move up one row and one row definition is dropped, keeping both
			// counts equal.
			if (GridDevices.Children.Count == 0)
			{
				GridDevices.RowDefinitions.Clear();
				TextBoxSelect.Visibility = Visibility.Visible;
				return true;
			}

			for (int i = index; i < GridDevices.Children.Count; i++)
				Grid.SetRow(GridDevices.Children[i], i);
			GridDevices.RowDefinitions.RemoveAt(index);

			return true;
		}
		/// <summary>
		/// First DisplayDevice among the grid children, or null when there is none.
		/// </summary>
		protected DisplayDevice SelectedDevice
		{
			get
			{
				int i = 0;
				for (i = 0; i < GridDevices.Children.Count; i++)
				{
					if (GridDevices.Children[i] is DisplayDevice)
						return GridDevices.Children[i] as DisplayDevice;
				}
				return null;
			}
		}

		protected void SelectDevice(DisplayDevice dev)
		{
			// Leading DisplayDevice children are removed until the grid is empty or starts with
			// something else.
			while (GridDevices.Children.Count > 0)
			{
				if (!(GridDevices.Children[0] is DisplayDevice))
					break;
				RemoveDeviceFromGrid(GridDevices.Children[0] as DisplayDevice);
			}
			AddDeviceToGrid(dev);

			// Only a virtual device opens the expander, and then every stored virtual device is
			// added below it.
			DevicesExpander.IsExpanded = dev.IsVirtual;
			DevicesExpander.IsEnabled = dev.IsVirtual;


			if (dev.IsVirtual)
			{
				for (int i = 0; i < HidVirtualDevicesList.Count; i++)
					AddDeviceToGrid(HidVirtualDevicesList[i]);
			}
		}

		protected void SelectTreeDevice(DisplayDeviceTree dev)
		{
			while (DevicesTreePanel.Children.Count > 0)
			{
				if (!(DevicesTreePanel.Children[0] is DisplayDeviceTree))
					break;
				RemoveDeviceFromTree(DevicesTreePanel.Children[0] as DisplayDeviceTree);
			}
			AddDeviceToTree(dev);
		}

		private DisplayDevice GetDevicebyId(uint devId)
		{
			foreach (DisplayDevice dev in HidDisplayDevicesList)
				if (dev.DeviceId == devId)
					return dev;
			return null;
		}

		private bool IsDeviceInGrid(uint devId)
		{
			DisplayDevice dev = GetDevicebyId(devId);

			if (dev == null)
				return false;

			return IsDeviceInGrid(dev);
		}

		/// <summary>
		/// Matches by DeviceId, not by reference.
		/// </summary>
		private bool IsDeviceInGrid(DisplayDevice dev)
		{
			foreach (object child in GridDevices.Children)
			{
				if ((child is DisplayDevice) && (child as DisplayDevice).DeviceId == dev.DeviceId)
					return true;
			}

			return false;
		}

		private DisplayDeviceTree GetDeviceTreebyId(uint devId)
		{
			foreach (DisplayDeviceTree dev in HidDisplayDevicesTreeList)
				if (dev.DeviceId == devId)
					return dev;
			return null;
		}

		private bool IsDeviceTreeInGrid(uint devId)
		{
			DisplayDeviceTree dev = GetDeviceTreebyId(devId);

			if (dev == null)
				return false;

			return IsDeviceTreeInGrid(dev);
		}

		private bool IsDeviceTreeInGrid(DisplayDeviceTree dev)
		{
			foreach (object child in DevicesTreePanel.Children)
			{
				if ((child is DisplayDeviceTree) && (child as DisplayDeviceTree).DeviceId == dev.DeviceId)
					return true;
			}

			return false;
		}
		int TmHRNotificationCallback(FastControl.TmHRNotifType notif, UInt32 notifParam, IntPtr lParam)
		{
			// Other notifications are ignored; BeginInvoke queues the refresh without waiting, and
			// 0 is always returned.
			switch (notif)
			{
				case FastControl.TmHRNotifType.DeviceAdd:
				case FastControl.TmHRNotifType.DeviceRemoved:
				case FastControl.TmHRNotifType.ScriptStateChanged:
					Dispatcher.BeginInvoke(refreshDel);
					break;
			}
			return 0;
		}
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Owned windows are closed; if none are owned, the graph, which gets an owner only
			// when shown, is closed directly.
			if (graph != null)
				graph.bReallyClose = true;
			foreach (Window graph in this.OwnedWindows)
			{
				graph.Close();
			}
			if (this.OwnedWindows.Count == 0)
			{
				graph.Close();
			}
			foreach (DisplayDevice dev in HidDisplayDevicesList)
			{
				dev.IsMonitoring = false;
			}
			foreach (DisplayDeviceTree dev in HidDisplayDevicesTreeList)
			{
				dev.IsMonitoring = false;
			}
			// IsAllocated is false when the constructor's initialization failed, so Free is
			// skipped then.
			if (TmHRCallbackHandle.IsAllocated)
				TmHRCallbackHandle.Free();
			base.OnClosing(e);
			FastControl.TmHidRaw.TmHRUnInitialize();
		}
	}
}
