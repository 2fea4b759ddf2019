/*
 * Describes one game controller: its identity strings and its axis, button and hat capabilities,
 * which feed input mapping and 3D model display. Constructors set the serial number and either
 * leave the USB parameters null or load them from a config file. With null parameters, Initialize
 * reads identity strings from the service and then loads parameters by the VID/PID taken from the
 * hardware id. With a config file, it takes names from that file instead. Initialize fills the
 * three per-kind lists and then appends them to the full list, so calling it twice duplicates
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

using FastControl;

namespace FastWizard
{
	public class HIDController
	{
		/// <summary>
		/// UInt32.MaxValue means no serial number; Initialize returns false for it, so the
		/// parameterless constructor and BuildVirtualGame produce controllers with empty capability
		/// lists.
		/// </summary>
		protected uint _serialNo = UInt32.MaxValue;
		protected enTmDeviceType_t _type;
		protected string _name;
		protected string _nameOEM;
		protected string _firmwareVersion;
		protected string _firmwareSerialNo;
		protected string _controllerName;
		protected string _hardwareId;
		protected string _instanceId;
		protected HidUsbParameters _usbParams;

		protected HidEventList _capabilitesFull = new HidEventList();
		protected HidEventList _capabilitesButtons = new HidEventList();
		protected HidEventList _capabilitesAxes = new HidEventList();
		protected HidEventList _capabilitesHat = new HidEventList();
		/// <summary>
		/// Initialize replaces this with the parameters' own list, so PrintOrder hands out that
		/// shared list rather than a copy.
		/// </summary>
		protected List<int> _printOrder = new List<int>();
		protected bool _IsInitialized = false;
		private bool _isDevicePlugged = false;
		protected bool _IsDeviceFromService = false;

		public uint SerialNo
		{
			get { return _serialNo; }
		}

		public string Name
		{
			get { return _controllerName; }
		}
		public string NameOEM
		{
			get { return _nameOEM; }
		}

		public string HardwareId
		{
			get { return _hardwareId; }
		}
		public string InstanceId
		{
			get { return _instanceId; }
		}

		public string FirmwareVersion
		{
			get { return _firmwareVersion; }
		}
		public string FirmwareSerialNo
		{
			get { return _firmwareSerialNo; }
		}
		public enTmDeviceType_t Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Each capability getter returns a clone from CloneListAndEvents, so callers that edit the
		/// returned events leave the controller's lists unchanged.
		/// </summary>
		public HidEventList HidCapabilities
		{
			get { return _capabilitesFull.CloneListAndEvents(); }
		}
		public HidEventList HidCapabilitiesAxes
		{
			get { return _capabilitesAxes.CloneListAndEvents(); }
		}
		public HidEventList HidCapabilitiesButtons
		{
			get { return _capabilitesButtons.CloneListAndEvents(); }
		}
		public HidEventList HidCapabilitiesHat
		{
			get { return _capabilitesHat.CloneListAndEvents(); }
		}

		public uint HidNumButtons
		{
			get { return (uint)_capabilitesButtons.Count; }
		}
		public uint HidNumHat
		{
			// Integer division by 8: 16 hat entries report 2, and fewer than 8 entries report 0.
			get { return (uint)_capabilitesHat.Count / 8; }
		}
		public uint HidNumAxes
		{
			get { return (uint)_capabilitesAxes.Count; }
		}
		public List<int> PrintOrder
		{
			get { return _printOrder; }
		}

		public bool IsInitialized
		{
			get { return _IsInitialized; }
		}

		public bool IsDevicePlugged
		{
			get { return _isDevicePlugged; }
			set { _isDevicePlugged = value; }
		}

		public bool IsDeviceFromService
		{
			get { return _IsDeviceFromService; }
			set { _IsDeviceFromService = value; }
		}

		public HIDController()
		{
			_serialNo = UInt32.MaxValue;
			_type = enTmDeviceType_t.enTmDeviceUnknown;
		}

		public HIDController(uint serialNo)
		{
			_serialNo = serialNo;
			_type = enTmDeviceType_t.enTmDeviceUSB;

			_IsInitialized = Initialize();
		}

		public HIDController(uint serialNo, String configFilePath)
		{
			_serialNo = serialNo;
			_type = enTmDeviceType_t.enTmDeviceUSB;
			_usbParams = new HidUsbParameters(configFilePath);
			// A config that only loaded generic parameters leaves the controller uninitialized,
			// with no capabilities.
			if (_usbParams.bLoadedGeneric)
			{
				_IsInitialized = false;
				return;
			}

			_IsInitialized = Initialize();
		}

		public HIDController(string configFilePath)
		{
			_type = enTmDeviceType_t.enTmDeviceUSB;
			_usbParams = new HidUsbParameters(configFilePath);
			_serialNo = _usbParams.SerialNo;
			if (_usbParams.bLoadedGeneric)
			{
				_IsInitialized = false;
				return;
			}

			_IsInitialized = Initialize();
		}
		public static HIDController BuildVirtualGame()
		{
			HIDController ret = new HIDController();

			ret._IsInitialized = true;
			return ret;
		}

		public bool Initialize()
		{
			if (_serialNo == UInt32.MaxValue)
				return false;

			// Without parameters, the device identity comes from the service by serial number.
			if (_usbParams == null)
			{
				TmServiceControl.TmSCUsbGetHardwareIDStringEx(_serialNo, out _hardwareId);
				TmServiceControl.TmSCUsbGetInstanceIDStringEx(_serialNo, out _instanceId);
				TmServiceControl.TmSCUsbGetNameStringEx(_serialNo, out _name);
				TmServiceControl.TmSCUsbGetNameOEMStringEx(_serialNo, out _nameOEM);

				_IsDeviceFromService = true;

				_controllerName = _nameOEM;
				if (_name == _nameOEM)
					_controllerName = _name;

				if (_hardwareId == null || _hardwareId == "")
					return false;

				// Example: "usb\vid_1234&pid_5678" becomes "USB\VID_1234&PID_5678", then
				// "VID_1234&PID_5678" once the prefix and any remaining backslashes are removed.
				string DeviceVidPid = _hardwareId.ToUpper();
				DeviceVidPid = DeviceVidPid.Replace("USB\\", "");
				DeviceVidPid = DeviceVidPid.Replace("\\", "");

				_usbParams = new HidUsbParameters(DeviceVidPid);
				if (_usbParams.bLoadedGeneric)
				{
					return false;
				}
			}
			else
			{
				// A config file supplies a single device name for the controller, native and OEM
				// names, and its VID/PID serves as the hardware id.
				_controllerName = _usbParams.DeviceName;
				_hardwareId = _usbParams.DeviceVidPid;
				_name = _controllerName;
				_nameOEM = _controllerName;
			}

			// Eleven axis slots are scanned and empty or null names skip a slot; each axis takes
			// its index from AxisIndexes, not from its slot position.
			for (int i = 0; i < 11; i++)
			{
				if (_usbParams.AxisNames[i] != "" && _usbParams.AxisNames[i] != null)
				{
					HidEvent capability = new HidEvent(HidEvent.enHidType.Game,
						HidEvent.enControlType.Axis,
						_usbParams.AxisIndexes[i]);
					capability.Name = _usbParams.AxisNames[i];
					capability.deviceNumber = (int)SerialNo;
					_capabilitesAxes.Add(capability);
				}
			}

			for (int i = 0; i < _usbParams.ButtonsNumber; i++)
			{
				// Buttons are numbered from 1, and only those with a matching ButtonNames entry
				// get a name.
				HidEvent newButton = new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, (uint)(i + 1));
				if (i < _usbParams.ButtonNames.Count)
				{
					newButton.Name = _usbParams.ButtonNames[i];
				}
				newButton.deviceNumber = (int)SerialNo;
				_capabilitesButtons.Add(newButton);
			}
			_printOrder = _usbParams.PrintOrderList;

			for (int i = 0; i < _usbParams.HatsNumber; i++)
			{
				// Hats follow the same numbering and naming rule as buttons.
				HidEvent newHat = new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Hat, (uint)(i + 1));
				if (i < _usbParams.HatNames.Count)
				{
					newHat.Name = _usbParams.HatNames[i];
				}
				newHat.deviceNumber = (int)SerialNo;
				_capabilitesHat.Add(newHat);
			}
			// The full list keeps the order axes, then buttons, then hats.
			_capabilitesFull.AddRange(_capabilitesAxes);
			_capabilitesFull.AddRange(_capabilitesButtons);
			_capabilitesFull.AddRange(_capabilitesHat);
			return true;
		}

		public void RequestFirmware()
		{
			// Empty strings from the service are turned into null so callers only have to test for
			// null.
			TmServiceControl.TmSCUsbGetFirmwareInfoStringEx(_serialNo, out _firmwareSerialNo, out _firmwareVersion);

			if (_firmwareVersion == "")
				_firmwareVersion = null;

			if (_firmwareSerialNo == "")
				_firmwareSerialNo = null;
		}

		public bool IsWarthogJoystick
		{
			get
			{
				// The substring match runs on the uppercased hardware id, so it matches both
				// service ids with a "USB\" prefix and the bare VID/PID ids taken from config
				// files.
				return _hardwareId.ToUpperInvariant().Contains("VID_044F&PID_0402") ||
					_hardwareId.ToUpperInvariant().Contains("VID_044F&PID_0403");
			}
		}

		public bool IsWarthogThrottle
		{
			get { return _hardwareId.ToUpperInvariant().Contains("VID_044F&PID_0404"); }
		}

		public bool IsMFDDevice
		{
			get { return IsMFD1Device || IsMFD2Device; }
		}

		public bool IsMFD1Device
		{
			get { return _hardwareId.ToUpperInvariant().Contains("VID_044F&PID_B351"); }
		}

		public bool IsMFD2Device
		{
			get { return _hardwareId.ToUpperInvariant().Contains("VID_044F&PID_B352"); }
		}

		public bool IsFirmwareAvailable
		{
			get { return IsWarthogJoystick || IsWarthogThrottle; }
		}

		public bool IsDeadzonesAvailable
		{
			get { return IsWarthogJoystick; }
		}

		public int[] LEDControlCount
		{
			get
			{
				// The throttle check comes first, so a device matching both tests gets the
				// throttle values; other devices get null here and 0 below, meaning no LED
				// control.
				if (IsWarthogThrottle)
					return new int[] { 0, 1, 2, 3, 4, 5 };
				else if (IsMFDDevice)
					return new int[] { 1, 2 };

				return null;
			}
		}

		public int LEDIntensityStep
		{
			get
			{
				if (IsWarthogThrottle)
					return 0x2B;
				else if (IsMFDDevice)
					return 10;

				return 0;
			}
		}

		public int LEDMaxValue
		{
			get
			{
				if (IsWarthogThrottle)
					return 0xD7;
				else if (IsMFDDevice)
					return 0xFF;

				return 0;
			}
		}

		/// <summary>
		/// Returns null if the service already reports a filter serial for this device, true if
		/// adding a filter returns 0, and false otherwise.
		/// </summary>
		public bool? CheckFilteredAddIfNeeded()
		{
			if (TmServiceControl.TmSCFilterGetSerialNoForUsb(SerialNo) != UInt32.MaxValue)
				return null;

			uint nRet = TmServiceControl.TmSCUsbAddHidUsbFilter(SerialNo, 1, Parameters.WaitMs);
			return nRet == 0 ? true : false;
		}

		public List<GameModel3D> Create3DModels()
		{
			// Button indexes start at 1 to match the button events; each model's ButtonsFirstIndex
			// is a running total, so models with 12 and 8 buttons start at 1 and 13.
			uint currentOffset = 1;
			// The axis offset runs the same way but starts at 0, so the second model's axes begin
			// after the first model's AxesCount.
			int axesOffset = 0;

			List<GameModel3D> ret = new List<GameModel3D>();
			for (int i = 0; i < _usbParams.GameModelFile.Count; i++)
			{
				GameModel3D newModel = GameModel3D.LoadModel(_usbParams.GameModelFile[i], false);
				// Models that fail to load are skipped without moving either offset.
				if (newModel != null)
				{
					newModel.DeviceNumber = (int)_serialNo;
					newModel.DeviceName = NameOEM;
					newModel.ButtonsFirstIndex = currentOffset;
					currentOffset += newModel.ButtonsCount;

					// The camera lists may be shorter than the model list; a model with no entry
					// keeps its own camera settings.
					if (_usbParams.cameraButtons.Count > i)
						newModel.SetButtonsCamera(_usbParams.cameraButtons[i]);
					if (_usbParams.cameraHat.Count > i)
						newModel.SetHatCamera(_usbParams.cameraHat[i]);
					if (_usbParams.cameraAxes.Count > i)
						newModel.SetAxesCamera(_usbParams.cameraAxes[i]);

					ret.Add(newModel);

					// The internal lists are passed here, not the clones the public getters
					// return.
					newModel.AssociateButtonKeys(_capabilitesButtons);
					newModel.AssociateHatKeys(_capabilitesHat);
					newModel.SetAxesKeys(_capabilitesAxes, axesOffset);
					axesOffset += (int)newModel.AxesCount;
				}
			}
			return ret;
		}

		public override string ToString()
		{
			// Returns _controllerName, which stays null when initialization stopped before setting
			// it.
			return Name;
		}

	}
}
