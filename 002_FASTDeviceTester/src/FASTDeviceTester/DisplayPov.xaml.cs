/*
 * Displays a POV hat reading by keeping one of nine grids visible: UpdateValue and the Position
 * setter hide the grid for the old value and show the grid for the new one, and AdjustValue maps
 * any value outside 0–8 to the last grid.
 */
using System.Xml.XPath;
using System.Xml.Schema;
using System.Windows;
using System.Windows.Controls;
using WPF = System.Windows.Input;
using System.Xml.Xsl;
using System.Xml.Serialization;

namespace FASTDeviceTester
{
    /// <summary>
    /// Interaction logic for DisplayPov.xaml
    /// </summary>
    public partial class DisplayPov : HidUserControl
    {
        private int _position;
        private Grid[] PovPositions;

        public DisplayPov()
        {
            InitializeComponent();

            // Value 0 selects POV1 and value 7 selects POV8; POV0 sits last so that index 8 and
            // every out-of-range value land on it.
            PovPositions = new Grid[]
            {
                POV1,
                POV2,
                POV3,
                POV4,
                POV5,
                POV6,
                POV7,
                POV8,
                POV0
            };

            foreach (Grid gr in PovPositions) gr.Visibility = Visibility.Hidden;
            // _position is still 0 here, so POV1 starts visible and the following Position = 0
            // returns without changing anything.
            PovPositions[AdjustValue(_position)].Visibility = Visibility.Visible;

            Position = 0;
        }

        private int AdjustValue(int value)
        {
            if (value < 0 || value >= PovPositions.Length)
            {
                return PovPositions.Length - 1;
            }
            return value;
        }
        public override bool UpdateValue(FastControl.DeviceInputValue value)
        {
            if (!base.UpdateValue(value)) return false;

            // Raw values are stored, so a held 8 and an incoming -1 both map to POV0 and count as
            // unchanged, returning false.
            if (_position == value.value || _position == AdjustValue(value.value))
            {
                return false;
            }

            PovPositions[AdjustValue(_position)].Visibility = Visibility.Hidden;
            _position = value.value;
            PovPositions[AdjustValue(_position)].Visibility = Visibility.Visible;

            return true;
        }

        public int Position
        {
            get { return _position; }
            protected set
            {
                if (_position == value || _position == AdjustValue(value))
                {
                    return;
                }

                PovPositions[AdjustValue(_position)].Visibility = Visibility.Hidden;
                _position = value;
                PovPositions[AdjustValue(_position)].Visibility = Visibility.Visible;
            }
        }
    }
}
