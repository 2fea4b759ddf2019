using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Resources;

using FastControl;

namespace FastWizard
{
	/// <summary> Provides a collection of HIDControllers that have been filtered. Use class DeviceFilter for filtering.
	/// </summary>
	public class HIDControllers
	{

		/// <summary> HidDevice elements that have been initialized and our present as USB 
		///		elements in windows HID service list.
		/// </summary>
		protected List<HIDController> HidControllers = new List<HIDController>();
		protected List<HIDController> HidPresentControllers = new List<HIDController>();	// All present devices currently using service
		protected List<HIDController> VirtualControllers = new List<HIDController>();		// All virtual controllers

		public HIDControllers()
		{
		}

		/// <summary> Updates the HidControllers filtered listing available.
		///		The present devices list is rebuilt, supported devices are added.
		/// </summary>
		public void Update()
		{
			// Present devices must be rebuilt first, because UpdateSupported sets IsDevicePlugged
			// by scanning HidPresentControllers.
			UpdateUSBPresent(true);
			// The supported list is not cleared, so controllers already listed by hardware id are
			// kept and not added again.
			UpdateSupported(false);
		}

		/// <summary> Returns the full listing of HidElements filtered
		/// </summary>
		public List<HIDController> Devices
		{
			get { return HidControllers; }
		}

		/// <summary> Returns the full listing of present HidElements filtered
		/// </summary>
		public List<HIDController> DevicesPresent
		{
			get
			{
				// A new list is built on every read, so CountPresentDevices scans again each time.
				// Only controllers filled from the service are included.
				List<HIDController> presentControllers = new List<HIDController>();
				foreach (HIDController controller in HidPresentControllers)
				{
					if (controller.IsDeviceFromService)
						presentControllers.Add(controller);
				}
				return presentControllers;
			}
		}

		/// <summary> Returns the full listing of virtual HidElements
		/// </summary>
		public List<HIDController> DevicesVirtual
		{
			get { return VirtualControllers; }
		}

		/// <summary> Returns the number of supported devices
		/// </summary>
		public int CountDevices
		{
			get { return HidControllers.Count; }
		}

		/// <summary> Returns the number of present devices
		/// </summary>
		public int CountPresentDevices
		{
			get { return DevicesPresent.Count; }
		}

		protected void BuildVirtualDevices()
		{
		}

		/// <summary> Returns the index of the HIDElement matching the specified devicenumber
		/// </summary>
		/// <param name="deviceNumber"></param>
		/// <returns></returns>
		public int GetIndexByDeviceNumber(int deviceNumber)
		{
			for (int i = 0; i < HidControllers.Count; i++)
			{
				if (HidControllers[i].SerialNo == deviceNumber)
				{
					return i;
				}
			}
			// Returns -1 when no supported controller has this serial; the first match wins.
			return -1;
		}

		/// <summary> Returns a HIDElement matching the specified devicenumber
		/// </summary>
		/// <param name="deviceNumber"></param>
		/// <returns></returns>
		public HIDController GetDeviceByDeviceNumber(int deviceNumber)
		{
			int nDeviceIndex = GetIndexByDeviceNumber(deviceNumber);
			if (nDeviceIndex == -1)
				return null;
			return HidControllers[nDeviceIndex];
		}

		/// <summary> Returns a HIDElement matching the specified Hardware Id
		/// </summary>
		/// <param name="HardwareId"></param>
		/// <returns></returns>
		public HIDController GetDeviceByHardwareId(string HardwareId)
		{
			for (int i = 0; i < HidControllers.Count; i++)
			{
				// Substring match: a shorter id matches any longer id that contains it, and the
				// first such entry is returned.
				if (HidControllers[i].HardwareId.Contains(HardwareId))
				{
					return HidControllers[i];
				}
			}
			return null;
		}

		#region Service Related Update Routines

		/// <summary> Updates the USB present devices and adds new devices to the list.
		/// </summary>
		/// <returns></returns>
		protected void UpdateUSBPresent(bool clear = false)
		{
			// Nothing is queried before Parameters is initialized or while shutting down, and the
			// lists stay as they were.
			if (!Parameters.Initialized || Parameters.IsShuttingDown)
			{
				return;
			}

			UInt32[] pOutDevices;
			int pOutDevicesCount;

			uint nRes = TmServiceControl.TmSCUsbUpdatePresentDevices();

			nRes = TmServiceControl.TmSCUsbGetPresentDevicesEx(out pOutDevices, out pOutDevicesCount);
			if (nRes != 0)
			{
				// On a service failure this returns before clearing, so the previous present list
				// remains.
				return;
			}

			if (clear)
			{
				HidPresentControllers.Clear();
			}
			foreach (UInt32 device in pOutDevices)
			{
				// UInt32.MaxValue is the no-serial marker; HIDController.Initialize() rejects it
				// as well.
				if (device != UInt32.MaxValue)
				{
					if (GetDeviceByDeviceNumber((int)device) == null)
					{
						HIDController HidController = new HIDController(device);
						if (HidController.IsInitialized) HidPresentControllers.Add(HidController);
					}
				}
			}
		}

		/// <summary> Checks a list of supported devices in the Enumeration List directory.
		///				A .ini file is the main identifier.
		/// </summary>
		/// <returns></returns>
		protected void UpdateSupported(bool clear = false)
		{
			List<string> ConfigFileList;

			HidUsbParameters.GetDeviceConfigFiles(out ConfigFileList);

			if (clear)
			{
				HidControllers.Clear();
			}
			foreach (string ConfigFile in ConfigFileList)
			{
				HIDController HidController = new HIDController(ConfigFile);
				string HwPIDVID;
				if (HidController.IsInitialized)
				{
					if (GetDeviceByHardwareId(HidController.HardwareId) == null)
					{
						foreach (HIDController Controller in HidPresentControllers)
						{
							// Matching is a substring test on the uppercased service id with
							// "USB\" removed, so a config hardware id matches only in that
							// uppercase form.
							HwPIDVID = Controller.HardwareId.ToUpper().Replace("USB\\", "");
							if (HwPIDVID.Contains(HidController.HardwareId))
							{
								HidController.IsDevicePlugged = true;
							}
						}
						HidControllers.Add(HidController);
					}
				}
			}
		}
		#endregion Service Related Update Routines
	}
}
