/*
 * Displays one HID button as a rectangle that is filled orange-red while its reported value is
 * nonzero and left empty otherwise, so the fill doubles as the stored pressed state.
 */
using System.Xml.XPath;
using System.Xml.Schema;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WPF = System.Windows.Input;
using System.Xml.Xsl;
using System.Xml.Serialization;

namespace FASTDeviceTester
{
    /// <summary>
    /// Interaction logic for DisplayButton.xaml
    /// </summary>
    public partial class DisplayButton : HidUserControl
    {
        private SolidColorBrush backBrush = new SolidColorBrush(Colors.OrangeRed);

        public DisplayButton()
        {
            InitializeComponent();
        }

        public override bool UpdateValue(FastControl.DeviceInputValue value)
        {
            // When the base class rejects the value, the fill is left unchanged and false is
            // returned.
            if (!base.UpdateValue(value)) return false;

            ButtonRect.Fill = (value.value != 0) ? backBrush : null;

            return true;
        }

        public bool IsPressed
        {
            get { return ButtonRect.Fill != null; }
            protected set { ButtonRect.Fill = (value) ? backBrush : null; }
        }
    }
}
