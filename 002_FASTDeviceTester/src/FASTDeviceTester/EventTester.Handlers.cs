/*
 * Keeps the window's device views in step with the device service and handles the ribbon commands.
 * RefreshDevices runs on load, from the enumerate command and from service notifications. It reads
 * whether a script is running and sets the layout to match, then reconciles the game, filter
 * (tree) and virtual device lists against the ids the service reports. Each list first drops ids
 * that are no longer reported, then creates controls for new ids and wires them to
 * Device_RecordToFile. That handler appends values to the chosen log while recording and feeds the
 * graph window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using Microsoft.Win32;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
namespace FASTDeviceTester
{
	/// <summary>
	/// Interaction logic for EventTester.xaml
	/// </summary>
	public partial class EventTester : Microsoft.Windows.Controls.Ribbon.RibbonWindow
	{
		#region  Main Ribbon event handlers

		private void OnBnClickedSave(object sender, ExecutedRoutedEventArgs e)
		{

		}
		private void OnBnClickedUndo(object sender, ExecutedRoutedEventArgs e)
		{

		}

		private void OnBnClickedRedo(object sender, ExecutedRoutedEventArgs e)
		{

		}

		private void OnBnClickedHelp(object sender, ExecutedRoutedEventArgs e)
		{

		}

		#endregion
		#region Device menu event handlers
		private void OnDevicesMenuEnumerateDevices(object sender, ExecutedRoutedEventArgs e)
		{
			// Wait is handed to the wait dialog as its callback with no arguments; RefreshDevices
			// is called once ShowWaitDialog returns.
			WaitDialog.ShowWaitDialog(new WaitDialog.WaitCallbackDelegate(Wait), null, this);
			RefreshDevices();
		}

		/// <summary>
		/// Ignores its arguments, sleeps the calling thread for two seconds and returns true as the
		/// callback result.
		/// </summary>
		object Wait(object[] param)
		{
			int nSec = 2;
			TimeSpan timeToWait = new TimeSpan(0, 0, nSec);
			Thread.Sleep(timeToWait);
			return true;
		}
		private void AddDeviceToMenu(DisplayDevice devInst, ImageSource img)
		{
		}
		object thisLock = new object();
		private void RefreshDevices()
		{
			// Serializes refreshes that reach this method from different threads; a C# lock is
			// reentrant, so a nested call on the same thread is not held back.
			lock (thisLock)
			{
				byte onOff = 0;
				// A nonzero flag means a script is running; only then are the filter-device column
				// and the graph command made available, and otherwise an open graph is closed.
				FastControl.TmHidRaw.TmHRFilterGetScriptRunning(out onOff);
				IsScriptRunning = (onOff != 0);
				if (!IsScriptRunning)
				{
					GridDisabledDevices.Visibility = Visibility.Hidden;
					expanderSplitter.Visibility = Visibility.Hidden;
					expanderGrid.ColumnDefinitions[0].MinWidth = 0;
					expanderGrid.ColumnDefinitions[0].Width = GridLength.Auto;
					expanderGrid.ColumnDefinitions[1].Width = GridLength.Auto;
					DevicesExpander.IsExpanded = false;
					CreateGraph.IsEnabled = false;
					if (graph.IsVisible)
						graph.Close();
				}
				else
				{
					GridDisabledDevices.Visibility = Visibility.Visible;
					expanderSplitter.Visibility = Visibility.Visible;
					expanderGrid.ColumnDefinitions[0].Width = GridLength.Auto;
					expanderGrid.ColumnDefinitions[1].Width = GridLength.Auto;
					// The expander is opened and enabled only when the grid already shows a
					// device.
					DevicesExpander.IsExpanded = SelectedDevice != null;
					DevicesExpander.IsEnabled = SelectedDevice != null;
					CreateGraph.IsEnabled = true;
				}

				// After the three lists are refreshed, the first menu item, if any, is selected,
				// which rebuilds the device grid through SelectDeviceFromMenu.
				RefreshGameDevices();
				RefreshFilterDevices();
				RefreshVirtualDevices();

				if (DevicesList.Items.Count > 0)
					SelectDeviceFromMenu(DevicesList.Items[0] as HidDevice);
			}
		}
		private void RefreshGameDevices()
		{
			FastControl.TmHidRaw.TmHRUpdateHidDevicesList();

			uint[] devicesIds = null;
			FastControl.TmHidRaw.TmHRGetDevicesListEx(out devicesIds);

			//remove outdated dev
			for (int i = 0; i < HidDisplayDevicesList.Count; i++)
			{
				bool bFound = false;
				for (int j = 0; j < devicesIds.Length; j++)
				{
					if (HidDisplayDevicesList[i].DeviceId == devicesIds[j])
					{
						bFound = true;
						break;
					}
				}
				if (!bFound)
				{
					// A vanished device leaves the grid if shown there, then both lists, then is
					// cleaned up.
					if (IsDeviceInGrid(HidDisplayDevicesList[i]))
						RemoveDeviceFromGrid(HidDisplayDevicesList[i]);
					DisplayDevice dev = HidDisplayDevicesList[i];
					// HidDisplayDevicesList and hDevicesList are kept in the same order, so index
					// i names the same device in both; i is decremented so the entry shifted into
					// slot i is still checked.
					HidDisplayDevicesList.RemoveAt(i);
					hDevicesList.RemoveAt(i);
					dev.CleanUp();
					i--;
				}
			}

			for (int i = 0; i < devicesIds.Length; i++)
			{
				if (GetDevicebyId(devicesIds[i]) == null)
				{
					DisplayDevice dev = new DisplayDevice(devicesIds[i]);
					// Devices reported with the generic name are stored in neither list, so they
					// never reach the menu.
					if (dev.DeviceName == "HID Device") //Unsupported
						dev = null;
					else
					{
						dev.RecordToFile += new HidDeviceControl.RecordToFileEvent(Device_RecordToFile);
						HidDisplayDevicesList.Add(dev);
						hDevicesList.Add(dev);
					}
				}
			}
		}

		private void RefreshFilterDevices()
		{
			uint[] devicesIds = null;
			FastControl.TmHidRaw.TmHRFilterGetDevicesListEx(out devicesIds);

			// With no ids the tree panel is emptied, stopping early if a child is not a tree
			// device. Every tree device then stops monitoring and is cleaned up.
			if (devicesIds.Length == 0)
			{
				while (DevicesTreePanel.Children.Count > 0)
				{
					bool removed = RemoveDeviceFromTree(DevicesTreePanel.Children[0] as DisplayDeviceTree);
					if (!removed)
						break;
				}
				for (int i = 0; i < HidDisplayDevicesTreeList.Count; i++)
				{
					HidDisplayDevicesTreeList[i].IsMonitoring = false;
					HidDisplayDevicesTreeList[i].CleanUp();
				}
				HidDisplayDevicesTreeList.Clear();
				return;
			}

			//remove outdated dev
			for (int i = HidDisplayDevicesTreeList.Count - 1; i >= 0; i--)
			{
				// The loop runs from the end, so RemoveAt(i) never shifts an entry still to be
				// checked.
				DisplayDeviceTree dev = HidDisplayDevicesTreeList[i];
				bool bFound = false;
				for (int j = 0; j < devicesIds.Length; j++)
				{
					if (dev.DeviceId == devicesIds[j])
					{
						bFound = true;
						break;
					}
				}
				if (!bFound)
				{
					RemoveDeviceFromTree(dev);
					HidDisplayDevicesTreeList.RemoveAt(i);
					dev.IsMonitoring = false;
					dev.CleanUp();
				}
			}

			for (int i = 0; i < devicesIds.Length; i++)
			{
				if (GetDeviceTreebyId(devicesIds[i]) == null)
				{
					DisplayDeviceTree dev = new DisplayDeviceTree(devicesIds[i]);
					if (GetDeviceTreebyId(devicesIds[i]) == null)
					{
						dev.RecordToFile += new HidDeviceControl.RecordToFileEvent(Device_RecordToFile);
						HidDisplayDevicesTreeList.Add(dev);
						AddDeviceToTree(dev);
					}
				}
			}
		}
		private void RefreshVirtualDevices()
		{
			uint[] devicesIds = null;
			FastControl.TmHidRaw.TmHRDirectInputGetVirtualDevicesListEx(out devicesIds);
			// Removals are gathered first, because removing from HidVirtualDevicesList inside its
			// own foreach would throw InvalidOperationException.
			List<DisplayDevice> DevicesToRemove = new List<DisplayDevice>();
			//remove outdated dev
			foreach (DisplayDevice dev in HidVirtualDevicesList)
			{
				bool bFound = false;
				for (int j = 0; j < devicesIds.Length; j++)
				{
					if (dev.DeviceId == devicesIds[j])
					{
						bFound = true;
						break;
					}
				}
				if (!bFound)
				{
					DevicesToRemove.Add(dev);
				}
			}
			foreach (DisplayDevice dev in DevicesToRemove)
			{
				RemoveDeviceFromGrid(dev);
				HidVirtualDevicesList.Remove(dev);
				dev.CleanUp();
			}

			for (int i = 0; i < devicesIds.Length; i++)
			{
				bool bFound = false;
				foreach (DisplayDevice dev in HidVirtualDevicesList)
				{
					if (dev.DeviceId == devicesIds[i])
					{
						bFound = true;
						break;
					}
				}
				if (!bFound)
				{
					// New virtual devices are only stored here; SelectDevice places them in the
					// grid when a virtual device is chosen.
					DisplayDevice dev = new DisplayDevice(devicesIds[i]);
					dev.RecordToFile += new HidDeviceControl.RecordToFileEvent(Device_RecordToFile);
					dev.ShowEventsOnly(true);
					HidVirtualDevicesList.Add(dev);
				}
			}
		}

		private void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			RefreshDevices();
		}
		private void OnDeviceSelected(object sender, Microsoft.Windows.Controls.Ribbon.MostRecentFileSelectedEventArgs e)
		{
			HidDevice currentDevice = e.SelectedItem as HidDevice;
			SelectDeviceFromMenu(currentDevice);
		}

		private void SelectDeviceFromMenu(HidDevice currentDevice)
		{
			RecordToFile.IsEnabled = true;
			ImageSourceConverter imgConv = new ImageSourceConverter();
			// The scan starts after DeviceSeparator, or at 0 when IndexOf returns -1. The item
			// matching by device id gets the check image and goes to SelectDevice; all others lose
			// theirs.
			for (int i = DevicesList.Items.IndexOf(DeviceSeparator) + 1; i < DevicesList.Items.Count; i++)
			{
				HidDevice device = (HidDevice)DevicesList.Items[i];
				if (device.Device.DeviceId == currentDevice.Device.DeviceId)
				{
					currentDevice.Checked = (ImageSource)imgConv.ConvertFromString("pack://application:,,,/TARGETDeviceAnalyzer;component/Images/bifa.png");
					SelectDevice(currentDevice.Device);
				}
				else
					device.Checked = null;
			}
		}

		#endregion

		string filePath = "";
		private void OnBnClickedRecord(object sender, RoutedEventArgs e)
		{
			SaveFileDialog fileDlg = new SaveFileDialog();
			fileDlg.Filter = "Log file(*.log*) | *.log*";
			fileDlg.FileName = "TARGET_Device.log";
			bool? bRet = fileDlg.ShowDialog();
			// A cancelled dialog leaves filePath unchanged, so an earlier path still starts
			// recording.
			if (bRet.HasValue && bRet.Value)
				filePath = fileDlg.FileName;

			if (filePath == null || filePath == "")
			{
				bRecording = false;
				return;
			}
			else
				bRecording = true;

			RecordToFile.Visibility = Visibility.Hidden;
			StopRecord.Visibility = Visibility.Visible;
		}

		private void Device_RecordToFile(object sender, HidDeviceControl.LogEventArgs e)
		{
			string strLog = e.InputValue.ToString();
			StreamWriter file = null;
			// Each event opens the file in append mode, writes one line and closes it, so every
			// line is on disk before the next event.
			if (bRecording && e.IsRecording) //does not stop immediately the device recording
			{
				try
				{
					file = new StreamWriter(filePath, true);
				}
				catch (Exception f)
				{
					// On an open failure the handler returns here, so this value does not reach
					// the graph either.
					MessageBox.Show(f.Message, "TARGET Device Analyzer", MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}
				if (file != null)
				{
					file.WriteLine(strLog);
					file.Flush();
					file.Close();
				}
			}

			if (graph.IsVisible)
			{
				graph.AddInputValues(sender as HidDeviceControl, e.InputValue);
			}
		}

		private void OnBnClickedStopRecord(object sender, RoutedEventArgs e)
		{
			RecordToFile.Visibility = Visibility.Visible;
			StopRecord.Visibility = Visibility.Hidden;
			bRecording = false;
		}

		private void OnBnClickedCreateGraph(object sender, RoutedEventArgs e)
		{
			// Tree devices supply the graph's input axes and game devices its output axes; Owner
			// lets OnClosing find the graph among OwnedWindows.
			graph.ReInit();
			foreach (DisplayDeviceTree dev in HidDisplayDevicesTreeList)
			{
				graph.SetInputAxisList(dev, dev.AxesSorted);
			}
			foreach (DisplayDevice dev in HidDisplayDevicesList)
			{
				graph.SetOutputAxisList(dev, dev.AxesSorted);
			}
			graph.Owner = this;
			graph.Show();
		}
	}
}
