/*
 * Shows an animated GDI+ bitmap, such as a GIF, in a WPF Image by turning its current frame into
 * the Source. Setting AnimatedBitmap stops any running animation and shows the first frame.
 * StartAnimate registers with ImageAnimator, whose frame ticks are passed to the UI thread, and
 * each tick redraws the frame.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace FastBasic
{
    /// <summary>
    /// An Image that plays the frames of an animated System.Drawing.Bitmap (a GIF).
    /// </summary>
    public class AnimatedImage : System.Windows.Controls.Image
    {
        private Bitmap animatedBitmap;
        private bool animating;

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public Bitmap AnimatedBitmap
        {
            get { return animatedBitmap; }
            set
            {
                // Stopping first unregisters the handler from the old bitmap; otherwise its ticks
                // would keep arriving after the swap.
                StopAnimate();
                animatedBitmap = value;
                ShowFrame();
            }
        }

        public void StartAnimate()
        {
            if (animatedBitmap != null && !animating && ImageAnimator.CanAnimate(animatedBitmap))
            {
                ImageAnimator.Animate(animatedBitmap, OnFrameChanged);
                animating = true;
            }
        }

        public void StopAnimate()
        {
            if (animatedBitmap != null && animating)
                ImageAnimator.StopAnimate(animatedBitmap, OnFrameChanged);
            animating = false;
        }

        private void OnFrameChanged(object sender, EventArgs e)
        {
            // ImageAnimator raises frame changes off the UI thread, so ShowFrame is queued on the
            // Dispatcher before it touches Source.
            Dispatcher.BeginInvoke(new Action(ShowFrame));
        }

        private void ShowFrame()
        {
            if (animatedBitmap == null)
                return;

            ImageAnimator.UpdateFrames(animatedBitmap);
            // GetHbitmap creates a new GDI handle that the caller has to free; the finally block
            // frees it even if the conversion throws.
            IntPtr hBitmap = animatedBitmap.GetHbitmap();
            try
            {
                Source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }
    }
}
