/*
 * Edits the response curve of one mapped HID axis. An axis arrives either as a dragged
 * event/command pair or through OnHidElementReceived. Both paths first save any axis already being
 * edited, then load the command's ResponseParams into the controls via SetHidCommand. Each slider
 * and its numeric field mirror each other, and changes redraw AxisGraph and, through
 * UpdateProjectData, write the values back into the project's axis map while the editor stays
 * open. A finishing save hides the editing panels and forgets the current axis and command.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FastBasic;

namespace FastWizard {
    /// <summary>
    /// Interaction logic for SelectAxesResponse.xaml
    /// </summary>
    public partial class SelectAxesResponse : HidElementHandlerUserControl {
        /// <summary>
        /// The axis and command being edited; SaveAxesMapping does nothing while either is null, so
        /// after Clear or a finishing save no further writes reach the project.
        /// </summary>
        HidCommand  crtCommand = null;
        HidEvent    crtAxis = null;
        /// <summary>
        /// Set while SetHidCommand fills the controls, so the change handlers it triggers redraw
        /// but do not save half-loaded values back to the project.
        /// </summary>
        bool        bInternalUpdate = false;

        /// <summary>
        /// IsLoaded is still false here, so the reset below changes control values without drawing
        /// or saving anything.
        /// </summary>
        public SelectAxesResponse() {
            InitializeComponent();
            Clear();
            OnBnClickedZeroAll(ButtonZeroAll, null);
        }

        /// <summary>
        /// Returns to the idle layout where only the directions panel shows, dropping the current
        /// axis and command without saving them.
        /// </summary>
        public void Clear() {
            GridSCurve.Visibility =            Visibility.Hidden;
            GridJCurve.Visibility =            Visibility.Hidden;
            ButtonsGrid.Visibility =           Visibility.Hidden;
            GridGraph.Visibility =             Visibility.Hidden;
            GridSelectCurveType.Visibility =   Visibility.Hidden;
            GridAxisName.Visibility =          Visibility.Hidden;
            GridDirections.Visibility =        Visibility.Visible;
            crtCommand = null;
            crtAxis = null;
        }

        /// <summary>
        /// Only index 1 counts as J-curve; UpdateGraph treats every other index, including -1, as
        /// the S-curve.
        /// </summary>
        public bool IsJCurveMode {
            get { return ComboSelectCurve.SelectedIndex == 1; }
        }

        /////////////////////////////////////////////////////////////////
        //  UI Events
        /////////////////////////////////////////////////////////////////
        
        private void OnValueChangedModifLower(object sender, RoutedEventArgs e) {
            // Setting the slider raises its own change handler, which syncs the field back and
            // redraws.
            SliderLower.Value = ModifLower.Value;
        }

        private void OnValueChangedModifCenter(object sender, RoutedEventArgs e) {
            SliderCenter.Value = ModifCenter.Value;
        }

        private void OnValueChangedModifUpper(object sender, RoutedEventArgs e) {
            SliderUpper.Value = ModifUpper.Value;
        }

        private void OnValueChangedModifTrim(object sender, RoutedEventArgs e) {
            SliderTrim.Value = ModifTrim.Value;
        }

        private void OnValueChangedModifCurve(object sender, RoutedEventArgs e) {
            SliderCurve.Value = ModifCurve.Value;
        }

        private void OnValueChangedModifRotate(object sender, RoutedEventArgs e) {
            SliderRotate.Value = ModifRotate.Value;
        }

        /// <summary>
        /// Resets the S-curve values to 0 and the J-curve point to the centre (50, 50). The final
        /// UpdateGraph covers the case where no slider value actually changed and so no handler
        /// redrew.
        /// </summary>
        private void OnBnClickedZeroAll(object sender, RoutedEventArgs e) {
            SliderLower.Value = 0.0f;
            SliderCenter.Value = 0.0f;
            SliderUpper.Value = 0.0f;
            SliderTrim.Value = 0.0f;
            SliderCurve.Value = 0.0f;
            SliderZoom.Value = 0.0f;
            SliderRotate.Value = 0;
            SliderXPosition.Value = 50;
            SliderYPosition.Value = 50;
            CheckReverseAxis.IsChecked = false;
            CheckRelative.IsChecked = false;
            UpdateGraph();
        }

        void OnValueChangedSliderLower(object sender, RoutedEventArgs e) {
            // The cast truncates, so a slider at 12.7 shows 12 in the field.
            ModifLower.Value = (int)SliderLower.Value;
            UpdateGraph();
        }

        void OnValueChangedSliderCenter(object sender, RoutedEventArgs e) {
            ModifCenter.Value = (int)SliderCenter.Value;
            UpdateGraph();
        }

        void OnValueChangedSliderUpper(object sender, RoutedEventArgs e) {
            ModifUpper.Value = (int)SliderUpper.Value;
            UpdateGraph();
        }

        void OnValueChangedSliderTrim(object sender, RoutedEventArgs e) {
            ModifTrim.Value = (int)SliderTrim.Value;
            UpdateGraph();
        }

        void OnValueChangedSliderCurve(object sender, RoutedEventArgs e) {
            ModifCurve.Value = (int)SliderCurve.Value;
            UpdateGraph();
        }

        void OnValueChangedSliderRotate(object sender, RoutedEventArgs e) {
            ModifRotate.Value = (int)SliderRotate.Value;
            UpdateGraph();
        }

        void OnValueChangedModifZoom(object sender, RoutedEventArgs e) {
            // Unlike the other field handlers, both zoom handlers redraw directly as well as
            // through the slider.
            SliderZoom.Value = ModifZoom.Value;
            UpdateGraph();
        }

        void OnValueChangedSliderZoom(object sender, RoutedPropertyChangedEventArgs<double> e) {
            ModifZoom.Value = (int)SliderZoom.Value;
            UpdateGraph();
        }

        void OnValueChangedSliderXPosition(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // These position handlers can fire while the XAML is still being built, before the
            // paired control exists or has its value; the guard skips them until the control is
            // loaded.
            if (!IsLoaded) return;
            ModifXPosition.Value = (int)SliderXPosition.Value;
            UpdateGraph();
        }

        void OnValueChangedModifXPosition(object sender, RoutedEventArgs e) {
            if (!IsLoaded) return;
            SliderXPosition.Value = ModifXPosition.Value;
            UpdateGraph();
        }

        void OnValueChangedSliderYPosition(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (!IsLoaded) return;
            ModifYPosition.Value = (int)SliderYPosition.Value;
            UpdateGraph();
        }

        void OnValueChangedModifYPosition(object sender, RoutedEventArgs e) {
            if (!IsLoaded) return;
            SliderYPosition.Value = ModifYPosition.Value;
            UpdateGraph();
        }

        void OnClickedReverseAxis(object sender, RoutedEventArgs e) {
            UpdateGraph();
        }

        /// <summary>
        /// Does nothing before load. Otherwise draws the curve for the selected mode and then saves
        /// it through UpdateProjectData.
        /// </summary>
        void UpdateGraph() {
            if (!IsLoaded) return;

            if (IsJCurveMode) {
                // A null (indeterminate) check state counts as not reversed.
                bool reverse = CheckReverseAxis.IsChecked.GetValueOrDefault() && CheckReverseAxis.IsChecked.HasValue;
                AxisGraph.DrawCenterLines = false;
                // Positions are percentages scaled to 0..1, so 50 becomes 0.5.
                AxisGraph.UpdateGraph((float)SliderXPosition.Value * 0.01f, (float)SliderYPosition.Value * 0.01f, reverse, false);
            } else {
                AxisGraph.DrawCenterLines = true;
                // Lower, centre, upper and trim are scaled by 0.01 like the positions, but curve
                // and zoom are passed unscaled.
                AxisGraph.UpdateGraph((float)SliderLower.Value * 0.01f,
                                        (float)SliderCenter.Value * 0.01f,
                                        (float)SliderUpper.Value * 0.01f,
                                        (float)SliderTrim.Value * 0.01f,
                                        (float)SliderCurve.Value,
                                        (float)SliderZoom.Value,
                                        CheckReverseAxis.IsChecked.GetValueOrDefault() && CheckReverseAxis.IsChecked.HasValue);
            }
            UpdateProjectData();
        }

        private void OnDrop(object sender, DragEventArgs e) {
            // Saves and closes any axis already being edited before the dropped one replaces it.
            SaveAxesMapping();

            if (e.Data.GetDataPresent("HidPair")) {
                KeyValuePair<HidEvent, HidCommand> kvp_axisteaching = (KeyValuePair<HidEvent, HidCommand>)e.Data.GetData("HidPair");
                // A pair without a command leaves the idle layout shown, since the save above
                // already hid the editor.
                if (kvp_axisteaching.Value == null) {
                    return;
                }

                GridDirections.Visibility = Visibility.Collapsed;
                GridAxisName.Visibility =           Visibility.Visible;
                ButtonsGrid.Visibility =            Visibility.Visible;
                GridGraph.Visibility =              Visibility.Visible;
                GridSelectCurveType.Visibility =    Visibility.Visible;

                crtAxis = kvp_axisteaching.Key;

                // The label joins the device name found by device number with the axis text and
                // "Axis", then upper-cases the whole string.
                string axisName = Parameters.Controllers.GetDeviceByDeviceNumber(crtAxis.deviceNumber).Name
                    + " - " + crtAxis.ToString() + " Axis";
                LabelAxisName.Content = axisName.ToUpper();
                SetHidCommand(kvp_axisteaching.Value);
            }
        }

        protected override void OnHidElementReceived(HidEvent ev, HidCommand cmd) {
            // Same load path as OnDrop, but the event and command come from the base class instead
            // of drag data.
            SaveAxesMapping();

            if (cmd == null) {
                return;
            }

            ButtonsGrid.Visibility =            Visibility.Visible;
            GridDirections.Visibility =         Visibility.Collapsed;
            GridAxisName.Visibility =           Visibility.Visible;
            GridGraph.Visibility =              Visibility.Visible;
            GridSelectCurveType.Visibility =    Visibility.Visible;

            crtAxis = ev;
            // The rotate control is shown only for the axis named "JOYX".
            if (ev.Name == "JOYX") {
                ModifRotate.Visibility = Visibility.Visible;
                LabelRotate.Visibility = Visibility.Visible;
            } else {
                ModifRotate.Visibility = Visibility.Collapsed;
                LabelRotate.Visibility = Visibility.Collapsed;
            }

            string axisName = Parameters.Controllers.GetDeviceByDeviceNumber(crtAxis.deviceNumber).Name
                + " - " + crtAxis.ToString() + " Axis";
            LabelAxisName.Content = axisName.ToUpper();
            SetHidCommand(cmd);
        }

        /// <summary>
        /// Loads a command's response values into the controls and redraws once, with saving
        /// suppressed throughout by bInternalUpdate.
        /// </summary>
        private void SetHidCommand(HidCommand cmd) {
            bInternalUpdate = true;
            // A missing parameter set is created on the passed command itself, so later reads and
            // saves always find one.
            if (cmd.ResponseParams == null) {
                cmd.ResponseParams = new HidCommand.AxisResponseParams();
            }
            crtCommand = cmd;
            // The curve type is set before the sliders, so the slider handlers fired below already
            // redraw in the right mode.
            ComboSelectCurve.SelectedIndex = cmd.ResponseParams.CurveType;
            SliderLower.Value = cmd.ResponseParams.Lower;
            SliderCenter.Value = cmd.ResponseParams.Center;
            SliderUpper.Value = cmd.ResponseParams.Upper;
            SliderTrim.Value = cmd.ResponseParams.Trim;
            SliderCurve.Value = cmd.ResponseParams.Curve;
            SliderZoom.Value = cmd.ResponseParams.Zoom;
            SliderRotate.Value = cmd.ResponseParams.Rotate;
            CheckReverseAxis.IsChecked = cmd.ResponseParams.AxisIsReverse;
            CheckRelative.IsChecked = cmd.ResponseParams.AxisIsRelative;
            SliderXPosition.Value = cmd.ResponseParams.XPos;
            SliderYPosition.Value = cmd.ResponseParams.YPos;

            // Any index other than 0 shows the J-curve panel here.
            if (ComboSelectCurve.SelectedIndex == 0) {
                GridSCurve.Visibility = Visibility.Visible;
                GridJCurve.Visibility = Visibility.Hidden;
                UpdateGraph();
            } else {
                GridJCurve.Visibility = Visibility.Visible;
                GridSCurve.Visibility = Visibility.Hidden;
                UpdateGraph();
            }

            bInternalUpdate = false;
        }

        private void OnClickBtnSave(object sender, RoutedEventArgs e) {
            SaveAxesMapping();
        }

        /// <summary>
        /// Writes the control values into the project's command for the current axis. With bFinish
        /// false, as from UpdateProjectData, the editor stays open; otherwise it closes.
        /// </summary>
        public void SaveAxesMapping(bool bFinish = true) {
            if (crtAxis == null || crtCommand == null) {
                return;
            }
            // The project is looked up and keyed by a clone of the event, not by crtAxis itself.
            HidEvent ev = crtAxis.Clone();
            HidCommand cmd = Parameters.Project.AxisMapGetCommand(ev);
            if (cmd == null) {
                // not yet inserted this key
                cmd = crtCommand.Clone();
                Parameters.Project.AxisMapInsertEntry(ev, cmd);
            }

            cmd.ResponseParams.CurveType = ComboSelectCurve.SelectedIndex;
            // Slider values are truncated to whole numbers when stored.
            cmd.ResponseParams.Lower = (int)SliderLower.Value;
            cmd.ResponseParams.Center = (int)SliderCenter.Value;
            cmd.ResponseParams.Upper = (int)SliderUpper.Value;
            cmd.ResponseParams.Trim = (int)SliderTrim.Value;
            cmd.ResponseParams.Curve = (int)SliderCurve.Value;
            cmd.ResponseParams.Zoom = (int)SliderZoom.Value;
            cmd.ResponseParams.Rotate = (int)SliderRotate.Value;
            cmd.ResponseParams.AxisIsReverse = CheckReverseAxis.IsChecked.Value;
            cmd.ResponseParams.AxisIsRelative = CheckRelative.IsChecked.Value;
            cmd.ResponseParams.XPos = (int)SliderXPosition.Value;
            cmd.ResponseParams.YPos = (int)SliderYPosition.Value;

            // Partial saves stop here so editing can continue.
            if (!bFinish) {
                return;
            }

            GridGraph.Visibility =              Visibility.Hidden;
            ButtonsGrid.Visibility =            Visibility.Hidden;
            GridSelectCurveType.Visibility =    Visibility.Hidden;
            GridSCurve.Visibility =             Visibility.Hidden;
            GridJCurve.Visibility =             Visibility.Hidden;
            GridAxisName.Visibility =           Visibility.Hidden;
            GridDirections.Visibility =         Visibility.Visible;
            crtAxis = null;
            crtCommand = null;
        }

        private void OnComboSelectCurveSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Swaps the S- and J-curve panels and redraws, which also saves the new curve type.
            if (ComboSelectCurve.SelectedIndex == 0) {
                GridSCurve.Visibility = Visibility.Visible;
                GridJCurve.Visibility = Visibility.Hidden;
                UpdateGraph();
            } else {
                GridJCurve.Visibility = Visibility.Visible;
                GridSCurve.Visibility = Visibility.Hidden;
                UpdateGraph();
            }
        }

        private void OnAxisGraphMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // A click on the graph moves the J-curve point to the cursor.
            Point pos = e.GetPosition(AxisGraph);
            UpdateJCurveGraph(pos.X, pos.Y);
        }

        /// <summary>
        /// Ignored unless J-curve mode is selected.
        /// </summary>
        void UpdateJCurveGraph(double x, double y) {
            if (ComboSelectCurve.SelectedIndex != 1) {
                return;
            }

            // Converts pixels to 0..1 with Y flipped, because screen Y grows downward. On a
            // 200×100 graph, a click at (50, 25) gives (0.25, 0.75).
            Point point = new Point(x / AxisGraph.ActualWidth, 1.0 - y / AxisGraph.ActualHeight);
            // Positions outside the graph, possible while dragging, are clamped to its edges.
            if (point.X < 0) point.X = 0;
            if (point.Y < 0) point.Y = 0;
            if (point.X > 1) point.X = 1;
            if (point.Y > 1) point.Y = 1;

            // The point becomes percentages; the example above sets X to 25 and Y to 75, and the
            // slider handlers sync the fields.
            SliderXPosition.Value = point.X * 100.0;
            SliderYPosition.Value = point.Y * 100.0;
            UpdateGraph();
        }

        private void OnAxisGraphMouseMove(object sender, MouseEventArgs e) {
            // Dragging with the left button held keeps moving the point.
            if (e.LeftButton == MouseButtonState.Pressed) {
                UpdateJCurveGraph(e.GetPosition(AxisGraph).X, e.GetPosition(AxisGraph).Y);
            }
        }

        private void UpdateProjectData() {
            // While SetHidCommand is filling the controls this skips the save; afterwards, every
            // redraw writes the current values to the project without closing the editor.
            if (!bInternalUpdate) SaveAxesMapping(false);
        }
    }
}
