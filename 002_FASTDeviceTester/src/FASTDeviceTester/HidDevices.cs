/*
 * Collection of HidDevice entries, each wrapping a DisplayDevice with a null first argument;
 * Remove(DisplayDevice) drops the first entry holding that same instance and returns false if
 * there is none.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Microsoft.Win32;

namespace FASTDeviceTester
{
	public class HidDevices : ObservableCollection<HidDevice>
	{
		public HidDevices()
		{

		}
		public void Add(List<DisplayDevice> dictDev)
		{
			foreach (DisplayDevice dev in dictDev)
			{
				Add(new HidDevice(null, dev));
			}
		}
		public void Add(DisplayDevice dev)
		{
			Add(new HidDevice(null, dev));
		}
		public bool Remove(DisplayDevice dev)
		{
			for (int i = 0; i < Count; i++)
				if (this[i].Device == dev)
				{
					Remove(this[i]);
					return true;
				}
			return false;
		}
	}
}
