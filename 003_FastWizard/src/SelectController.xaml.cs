using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FastWizard
{
    /// <summary>
    /// Select Controller Usercontrol
    /// Displays controller or group of connected controllers data based on layout
    /// </summary>
    public partial class SelectController : HidElementHandlerUserControl
    {

        /// <summary>
        /// 3D Model dictionary, serialno -> Models. A Serial No might have more than one model for related controllers, like WH left and right, 
        /// or Rudder left and right.
        /// </summary>
        public Dictionary<uint, List<Grid>> CachedModelsDict = new Dictionary<uint, List<Grid>>();

        /// <summary>
        /// Instantiate using InitializeComponent and call InitializeModels
        /// </summary>
        public SelectController()
        {

            // The named elements must exist before the models are cached and displayed.
            InitializeComponent();
            // The model cache is filled once here, from the devices listed at construction time.
            InitializeModels();
        }

      

        /// <summary>
        /// Initializeds the models after all other 3D initialization has been done, on startup.
        /// </summary>
        public  void InitializeModels()
        {
            // Dictionary.Add throws if two devices report the same SerialNo.
            foreach ( HIDController device in Parameters.Controllers.Devices)
            {

                List<GameModel3D> modelList = device.Create3DModels();
                List<Grid> gridList = new List<Grid>();

                foreach (GameModel3D model in modelList)
                {
                    Grid newGrid = new Grid();
                    // The model starts visible but its wrapper grid is hidden. AddModel decides
                    // which grid is actually shown.
                    model.Visibility = Visibility.Visible;
                    newGrid.Children.Add(model);
                    AddHidElementSource( model);
                    newGrid.Visibility = Visibility.Hidden;
                    gridList.Add(newGrid);
                }

                // The same Grid instances are handed out on every GetModels call. They are never
                // rebuilt.
                CachedModelsDict.Add(device.SerialNo, gridList);
            }
        }
        /// <summary>
        /// Get 3D models for the selected controller
        /// </summary>
        /// <param name="controller"></param>
        /// <returns></returns>
        public List<Grid> GetModels(HIDController controller)
        {
            // Model instantiation failed
            if (CachedModelsDict.Keys.Count == 0)
                return new List<Grid>();

            // Selected Controller unknown
            if (!CachedModelsDict.ContainsKey(controller.SerialNo))
                return new List<Grid>();

            // Correct
            return CachedModelsDict[controller.SerialNo];
        }

        /// <summary>
        /// The first visible model controller model
        /// </summary>
        public GameModel3D SelectedModel
        {
            get
            {

                // Child 0 of each grid is taken to be the model. This returns null when no grid is
                // visible or none has been added.
                foreach (Grid grid in GridController3DModel.Children)
                    if (grid.Visibility == Visibility.Visible)
                        return grid.Children[0] as GameModel3D;
                return null;
            }

        }


        /// <summary>
        /// Index of the visible model grid; setting it hides the visible model and shows the one at the new index, wrapping to the first past the end.
        /// </summary>
        protected int SelectedModelGridIndex
        {
            get
            {

                // Returns -1 when no grid is visible, for example after ClearModels.
                for (int ix = 0; ix < GridController3DModel.Children.Count; ix++)
                    if (GridController3DModel.Children[ix].Visibility == Visibility.Visible)
                        return ix;
                return -1;
            }
            set
            {
                // The setter only acts while some grid is visible. With none visible, any value is
                // ignored.
                if (GridController3DModel.Children.Count == 0)
                    return;

                // Only a value equal to Count wraps to 0. With 3 grids, index 2 plus 1 gives 3,
                // which becomes 0.
                int ix3d = value;
                for (int ix = 0; ix < GridController3DModel.Children.Count; ix++)
                    if (GridController3DModel.Children[ix].Visibility == Visibility.Visible)
                    {
                        // Set Invisible
                        GridController3DModel.Children[ix].Visibility = Visibility.Hidden;
                        (((GridController3DModel.Children[ix] as Grid).Children[0]) as GameModel3D ).Visibility = Visibility.Hidden;

                        // Get next
                        if (value == GridController3DModel.Children.Count)
                            ix3d = 0;

                        // Set visible
                        GridController3DModel.Children[ix3d].Visibility = Visibility.Visible;
                        ((GridController3DModel.Children[ix3d] as Grid).Children[0] as GameModel3D).Visibility = Visibility.Visible;

                        // Stopping at the first visible grid keeps exactly one model shown.
                        return;
                    }
            }
        }


        /// <summary>
        /// Clears textboxes
        /// </summary>
        public void Clear()
        {
            TextAxesFile.Text = "";
            TextCalibrationFile.Text = "";
            TextConfigFile.Text = "";
            TextController.Text = "";
            TextEvents.Text = "";
            TextGame.Text = "";
            TextFileType.Text = "";
            TextControlsActivated.Text = "";
            TextLaunch.Text = "";
            // The slider maximum is reset, but the models and the slider panel stay as they are.
            SliderChangeController.Maximum = 0;
         }

        public void ClearModels()
        {
            SliderChangeController.Maximum = 0;
            // Detaching the cached grids lets them be added again. A WPF element cannot have two
            // parents, so re-adding without this throws.
            GridController3DModel.Children.Clear();
            StackChangeController.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Adds stored models to 3d model screen
        /// </summary>
        /// <param name="device"></param>
        public void AddModel(HIDController device)
        {
            // An unknown or uncached controller yields an empty list, and only the buttons and
            // text are refreshed.
            List<Grid> models = GetModels( device);

            AddModel(models);


        }


        /// <summary>
        /// Adds stored models to 3d model screen
        /// </summary>
        /// <param name="models"></param>
        public void AddModel(List<Grid> models)
        {

            foreach (Grid grid in models)
            {
                GameModel3D gameModel = grid.Children[0] as GameModel3D;
                // Each model starts from its default camera whenever it is added.
                gameModel.ResetView(true);

                // Only the first grid on an empty panel is shown. Later grids, including those
                // from a second call, stay hidden.
                if (GridController3DModel.Children.Count > 0)
                {
                    grid.Visibility = Visibility.Hidden;
                    foreach (GameModel3D model in grid.Children)
                        model.Visibility = Visibility.Hidden;
                }
                else
                {
                    grid.Visibility = Visibility.Visible;
                    foreach (GameModel3D model in grid.Children)
                        model.Visibility = Visibility.Visible;
                }

                GridController3DModel.Children.Add(grid);
            }


            // Switching is only offered when there are at least two grids to cycle through.
            if (GridController3DModel.Children.Count > 1)
                BtnChangeController.IsEnabled = true;
            else
                BtnChangeController.IsEnabled = false;

            // The name announced here comes from the first visible grid, which may come from an
            // earlier call.
            if (SelectedModel != null)
            {
                TextController.Text = SelectedModel.DeviceName;
                SendSelectedModelName(SelectedModel.DeviceName);
            }


            // With 3 grids the maximum is 2, so slider values 0 to 2 map directly to grid indices.
            // An empty panel keeps 0.
            SliderChangeController.Maximum = Math.Max(0, GridController3DModel.Children.Count - 1);


            // The slider is shown only when there are two or more models.
            if (SliderChangeController.Maximum >= 1)
                StackChangeController.Visibility = Visibility.Visible;
            else
                StackChangeController.Visibility = Visibility.Hidden;
        }



        /// <summary>
        /// Toggles model auto rotation on/off
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickBtnPan(object sender, RoutedEventArgs e)
        {
            if (SelectedModel != null)
                SelectedModel.AutoRotateToggle();
        }

        /// <summary>
        /// Zooms the model in
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickBtnZoomIn(object sender, RoutedEventArgs e)
        {
            ZoomModel(-1);
        }

        /// <summary>
        /// Zooms the Model Out
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickBtnZoomOut(object sender, RoutedEventArgs e)
        {
            ZoomModel(1);
        }


        /// <summary>
        /// Zoom routine
        /// </summary>
        /// <param name="delta"></param>
        private void ZoomModel(double delta)
        {
            GameModel3D modelView3D = null;
            foreach (Grid grid in GridController3DModel.Children)
                if (grid.Visibility == Visibility.Visible && grid.Children.Count == 1)
                {
                    modelView3D = grid.Children[0] as GameModel3D;
                    break;
                }
            if (modelView3D != null)
            {
                // A delta of -1 gives a factor of 1.05 (zoom in), and a delta of +1 gives 0.95
                // (zoom out).
                double zoomlevel = 1 - delta * 5 / 100;
                modelView3D.ZoomBy(zoomlevel);


            }
        }

        /// <summary>
        /// Opens the buttons list of the visible model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickBtnList(object sender, RoutedEventArgs e)
        {

            GameModel3D model = null;
            foreach (Grid grid in GridController3DModel.Children)
                if (grid.Visibility == Visibility.Visible && grid.Children.Count == 1)
                {
                    model = grid.Children[0] as GameModel3D;
                    break;
                }
            if (model != null)
                model.ButtonsList.IsOpen = true;
        }

        /// <summary>
        /// OnChangeController switch controller
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickBtnChangeController(object sender, RoutedEventArgs e)
        {

            // This reads the current index and writes it back plus one. From the last grid it
            // wraps to 0. If no grid is visible, -1 + 1 is ignored by the setter.
            SelectedModelGridIndex += 1;

            if (SelectedModel != null)
            {
                TextController.Text = SelectedModel.DeviceName;
                if (SliderChangeController.Value != SelectedModelGridIndex)
                    SliderChangeController.Value = SelectedModelGridIndex;
                else
                    SendSelectedModelName(SelectedModel.DeviceName);
            }
        }






        /// <summary>
        /// This routed event will fire when the selected model name is updated
        /// </summary>
        public static RoutedEvent ModelNameUpdateEvent = EventManager.RegisterRoutedEvent(
    "SelModelUpdate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectController));

        /// <summary>
        /// Our C# friendly handler for the event
        /// </summary>
        public event RoutedEventHandler SelModelUpdate
        {
            // The event bubbles, so handlers on parent elements also receive it.
            add { AddHandler(ModelNameUpdateEvent, value); }
            remove { RemoveHandler(ModelNameUpdateEvent, value); }
        }

        /// <summary>
        /// This class isn't really good for much
        /// but it exists mainly so WPF can adorn it with an Event Type to make it work
        /// within the WPF framework. the importanat part is the Encapsulated strings.
        /// </summary>
        public class MyRoutedEventArgs : RoutedEventArgs
        {
            /// <summary>
            /// Handlers must cast RoutedEventArgs to this type to read the name.
            /// </summary>
            private string selModelName;

            internal MyRoutedEventArgs(string name)
            {
                selModelName = name;
            }

            public string SelectedModelName
            {
                get { return selModelName; }
            }

        }

        /// <summary>
        /// WPF friendly routine to raise the event.  the event is based on the handlers
        /// and the EventArgs type
        /// </summary>
        /// <param name="modelName"></param>
        protected void SendSelectedModelName(string modelName)
        {
            MyRoutedEventArgs eventArgs = new MyRoutedEventArgs(modelName);
            // RaiseEvent throws if RoutedEvent is unset, so it is assigned first.
            eventArgs.RoutedEvent = ModelNameUpdateEvent;
            RaiseEvent(eventArgs);
        }




        /// <summary>
        /// OnReceive - a joystick input was received, so if it's one selected, act
        /// </summary>
        /// <param name="ev"></param>
        protected override void OnHidElementReceived(HidEvent ev, HidCommand cmd)
        {
            // Call Base
            RaiseHidElementSelectedEvent(ev, cmd);
        }



        /// <summary>
        /// An HID element has been clicked. Send to the parent
        /// </summary>
        /// <param name="ev"></param>
        protected override void OnHidElementClicked(HidEvent ev, HidCommand cmd)
        {
            // Clicks are forwarded to the parent unchanged.
            base.RaiseHidElementClickedEvent(ev, cmd);
        }

        /// <summary>
        /// OnResetView reset camera to original location
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickBtnResetView(object sender, RoutedEventArgs e)
        {
            GameModel3D model = null;
            foreach (Grid grid in GridController3DModel.Children)
                if (grid.Visibility == Visibility.Visible && grid.Children.Count == 1)
                {
                    model = grid.Children[0] as GameModel3D;
                    break;
                }
            if (model != null)
                model.ResetView(true);
        }

        /// <summary>
        /// Controller Slider changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSliderChangeControllerValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Snapping with TickFrequency 1 keeps Value whole, so the cast does not truncate.
            // Since Value never exceeds Count - 1, the setter's wrap is never hit from here.
            SelectedModelGridIndex = (int)(SliderChangeController.Value);

            if (SelectedModel != null)
            {
                TextController.Text = SelectedModel.DeviceName;
                // Refresh form contents
                SendSelectedModelName(SelectedModel.DeviceName);
            }

        }
    }
}
