/*
 * Shows one device axis as a number and a progress bar whose range comes from ValueMin and
 * ValueMax, and keeps a record checkbox in step with RecordSelected.
 */
using System.Windows;
using FastControl;

namespace FASTDeviceTester
{
	/// <summary>
	/// Interaction logic for DisplayAxis.xaml
	/// </summary>
	public partial class DisplayAxis : HidUserControl
	{
		public DisplayAxis()
		{
			InitializeComponent();
			ValueCurrent = 0;
			CheckRecord.IsChecked = this.RecordSelected;
		}

		public override bool UpdateValue(DeviceInputValue value)
		{
			// A raw value above the capability's ValueMax is taken as a 16-bit negative and
			// sign-extended: with ValueMax 32767, 65535 (0xFFFF) becomes -1.
			if ( HidAssociatedData != null && HidAssociatedData is DeviceCapability && value.value > (HidAssociatedData as DeviceCapability).ValueMax )
				value.value |= unchecked((int)0xFFFF0000);

			// If the base rejects the value, the text and bar stay unchanged.
			if ( !base.UpdateValue(value) )
				return false;

			ValueCrtText.Text = value.value.ToString();
			Progress.Value = value.value;

			return true;
		}

		public int ValueCurrent
		{
			get
			{
				return (int)Progress.Value;
			}
			protected set
			{
				ValueCrtText.Text = value.ToString();
				Progress.Value = value;
			}
		}

		public int ValueMin
		{
			get
			{
				return (int)Progress.Minimum;
			}
			set
			{
				ValueMinText.Text = value.ToString();
				Progress.Minimum = value;
			}
		}

		public int ValueMax
		{
			get
			{
				return (int)Progress.Maximum;
			}
			set
			{
				ValueMaxText.Text = value.ToString();
				Progress.Maximum = value;
			}
		}

		public override bool RecordSelected
		{
			set
			{
				CheckRecord.IsChecked = value;
				base.RecordSelected = value;
			}
		}

		private void OnCkeckRecordClicked(object sender, RoutedEventArgs e)
		{
			// An indeterminate (null) checkbox state counts as not recording.
			this.RecordSelected = CheckRecord.IsChecked.GetValueOrDefault(false);
		}
	}
}
