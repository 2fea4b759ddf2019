using System.Windows;
using System.Windows.Controls;

namespace FASTDeviceTester
{
	/// <summary>
	/// User control displaying the device capabilities as a tree view
	/// </summary>
	public partial class DisplayDeviceTree : HidDeviceControl
	{
		/// <summary>
		/// The all-ones id is passed to the base when no device id is given.
		/// </summary>
		public DisplayDeviceTree() : base(Device.INVALID_DEVICE_ID)
		{
			InitializeComponent();
		}

		public DisplayDeviceTree(uint devId) : base(devId)
		{
			InitializeComponent();
		}

		/// <summary>
		/// Calls the base method then constructs the user controls for all device capabilities  ( such as axes, buttons, pov )
		/// </summary>
		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);

			// Without an associated device the tree stays empty and its header stays unset.
			if ( null == AssociatedDevice )
				return;

			foreach ( FastControl.DeviceCapability button in AssociatedDevice.Buttons )
			{
				HidUserControl butn = CreateControl(button, new DisplayButton());
				// The tree is display-only, so recording is turned off for each control it
				// creates.
				butn.CanRecord = false;
				TreeButtonsPanel.Children.Add(butn);
			}

			foreach ( FastControl.DeviceCapability axis in AssociatedDevice.AxesSorted )
			{
				HidUserControl axs = CreateControl(axis, new DisplayAxis());
				axs.CanRecord = false;
				AxesTreePanel.Children.Add(axs);
			}

			// Only the first hat is shown even when the device reports more than one.
			if ( AssociatedDevice.Hats.Count > 0 )
			{
				HidUserControl pov = CreateControl(AssociatedDevice.Hats[0], new DisplayPov());
				pov.CanRecord = false;
				TreePovPanel.Children.Add(pov);
			}

			DeviceTree.Header = AssociatedDevice.DeviceName;
		}
	}
}
