/*
 * A small user control pairing an image with a text label; its properties read and write the inner
 * image source, the image tooltip and the label content directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FastWizard
{
    public partial class LabelIcon : UserControl
    {
        public LabelIcon()
		{
			this.InitializeComponent();
		}

        public ImageSource Image {
            get
            {
                return LabelImage.Source;
            }
            set
            {
                LabelImage.Source = value;
            }
        }

        public string ImageToolTip{
            get
            {
                // Returns null when no tooltip is set, otherwise the tooltip object's ToString.
                return LabelImage.ToolTip == null ? null : LabelImage.ToolTip.ToString();
            }
            set
            {
                LabelImage.ToolTip = value;
            }
        }

        public string Text {
            get
            {
                // Returns null when the content is not a string.
                return LabelText.Content as string;
            }
            set
            {
                LabelText.Content = value;
            }
        }
    }
}
