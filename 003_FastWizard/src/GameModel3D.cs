/*
 * Loads a XAML 3D controller model, moves every child tagged with the attached Part property into
 * its own ButtonElement3D visual, and shows the whole in a Viewport3D under a chain of view
 * transforms. LoadModel builds the control; the constructor extracts the parts, centers the model
 * and places the camera. Callers then give parts their HidEvent keys and camera positions, and
 * only keyed, enabled parts answer the mouse. Hit testing routes hover, press and release to a
 * part: a click selects it and raises the selected and clicked events, and a long enough drag
 * starts a drag-drop of a copy of its key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace FastWizard
{
    /// <summary>
    /// 3D view of one controller model. The model file (named by the device file, Model/ModelN/File)
    /// is a XAML Model3D, usually a Model3DGroup. Its parts carry GameModel3D.Part: "B1".."Bn" for
    /// the model's buttons, "H1".."H8" for the hat directions and "A1".."An" for its axes, each
    /// numbered from 1 within the model. Each part becomes a ButtonElement3D that can be hovered,
    /// picked (HidElementSelected and HidElementClicked) and dragged as a "HidEvent".
    /// </summary>
    public class GameModel3D : HidElementHandlerUserControl
    {
        /// <summary>
        /// Read from the model's XAML; once AddPart has run, the same property on a ButtonElement3D
        /// holds only the part number as text, which PartNumber parses back.
        /// </summary>
        public static readonly DependencyProperty PartProperty = DependencyProperty.RegisterAttached("Part", typeof(string), typeof(GameModel3D));
        public static string GetPart(DependencyObject element)
        {
            return (string)element.GetValue(PartProperty);
        }
        public static void SetPart(DependencyObject element, string value)
        {
            element.SetValue(PartProperty, value);
        }

        public int DeviceNumber = -1;
        public string DeviceName = "";
        public uint ButtonsFirstIndex = 1;

        private Viewport3D _viewport = new Viewport3D();
        private PerspectiveCamera _camera = new PerspectiveCamera();
        /// <summary>
        /// _root holds the body and every part visual, and carries the view transform group so they
        /// all move together.
        /// </summary>
        private ModelVisual3D _root = new ModelVisual3D();

        // view transform: centering, then the CameraPosition (scale, rotation, offset), then the
        // auto rotation and the zoom
        private ScaleTransform3D _viewScale = new ScaleTransform3D();
        private AxisAngleRotation3D _viewRotation = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0);
        private TranslateTransform3D _viewOffset = new TranslateTransform3D();
        /// <summary>
        /// Kept apart from _viewRotation so the animated spin applies after the camera position and
        /// can be set back to 0 on its own.
        /// </summary>
        private AxisAngleRotation3D _autoRotation = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0);
        private ScaleTransform3D _zoom = new ScaleTransform3D();
        private bool _autoRotating = false;

        /// <summary>
        /// Each list stays sorted by ascending part number through the insertion in AddPart;
        /// cameras and keys are matched by part number, never by list index.
        /// </summary>
        private List<ButtonElement3D> _buttons = new List<ButtonElement3D>();
        private List<ButtonElement3D> _hats = new List<ButtonElement3D>();
        private List<ButtonElement3D> _axes = new List<ButtonElement3D>();
        /// <summary>
        /// For each part, the emissive layers added to each of its geometries; UpdateColor paints
        /// them with the part's current color.
        /// </summary>
        private Dictionary<ButtonElement3D, List<EmissiveMaterial>> _highlights = new Dictionary<ButtonElement3D, List<EmissiveMaterial>>();

        /// <summary>
        /// _overPart is the hovered part; _pressedPart is set on left button down and cleared on
        /// release or when a drag starts.
        /// </summary>
        private ButtonElement3D _overPart = null;
        private ButtonElement3D _pressedPart = null;
        private Point _pressPoint;

        private Popup _buttonsList = new Popup();
        private ListBox _buttonsListBox = new ListBox();

        public uint ButtonsCount
        {
            // Counts the B parts found, not the highest number: a model with B1 and B3 gives 2.
            get { return (uint)_buttons.Count; }
        }

        public uint AxesCount
        {
            get { return (uint)_axes.Count; }
        }

        /// <summary>
        /// The list of the model's programmable parts, opened from SelectController.
        /// </summary>
        public Popup ButtonsList
        {
            get { return _buttonsList; }
        }

        /// <summary>
        /// Loads a model file (a path relative to the program folder or rooted). Gives null when the
        /// file is missing or isn't a XAML Model3D.
        /// </summary>
        public static GameModel3D LoadModel(string file, bool autoRotate)
        {
            if (string.IsNullOrEmpty(file))
                return null;

            Model3D model = null;
            try
            {
                using (FileStream stream = File.OpenRead(Parameters.MakeFullPath(file)))
                {
                    // The cast gives null when the XAML root is something other than a Model3D.
                    model = XamlReader.Load(stream) as Model3D;
                }
            }
            catch (Exception)
            {
                return null;
            }
            if (model == null)
                return null;

            GameModel3D gameModel = new GameModel3D(model);
            // Rotation is started only after construction, because the ResetView call in the
            // constructor stops any running rotation.
            if (autoRotate)
                gameModel.AutoRotateToggle();
            return gameModel;
        }

        protected GameModel3D(Model3D model)
        {
            // parts leave the body and get their own visuals, under their parents' transforms
            ModelVisual3D body = new ModelVisual3D();
            // Only a Model3DGroup root can give up parts; a single-geometry model stays whole and
            // has none.
            Model3DGroup group = model as Model3DGroup;
            if (group != null)
                ExtractParts(group, group.Transform.Value);
            // The body gets the model after extraction, so the extracted parts are not drawn
            // twice.
            body.Content = model;
            _root.Children.Add(body);

            // Bounds are taken after extraction, so each part's bounds, moved by its ancestors'
            // matrix, are added back to get the full extent.
            Rect3D bounds = model.Bounds;
            foreach (ButtonElement3D part in AllParts())
                bounds.Union(part.Transform.TransformBounds(part.Content.Bounds));

            Point3D center = new Point3D(0, 0, 0);
            double size = 1;
            if (!bounds.IsEmpty)
            {
                center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
                // Size is the largest extent: a 4 by 2 by 1 model gives 4, and the camera then
                // sits at z = 8.
                size = Math.Max(bounds.SizeX, Math.Max(bounds.SizeY, bounds.SizeZ));
                // A flat or point-like model has size 0, which would put the camera at the origin.
                if (size <= 0)
                    size = 1;
            }

            // Transform3DGroup applies its children in order, so the model is centered first, then
            // scaled and rotated about its center, offset, spun and finally zoomed.
            Transform3DGroup view = new Transform3DGroup();
            view.Children.Add(new TranslateTransform3D(-center.X, -center.Y, -center.Z));
            view.Children.Add(_viewScale);
            view.Children.Add(new RotateTransform3D(_viewRotation));
            view.Children.Add(_viewOffset);
            view.Children.Add(new RotateTransform3D(_autoRotation));
            view.Children.Add(_zoom);
            _root.Transform = view;

            // The camera looks down -Z from twice the model size, so its distance grows with the
            // model.
            _camera.Position = new Point3D(0, 0, size * 2);
            _camera.LookDirection = new Vector3D(0, 0, -1);
            _camera.UpDirection = new Vector3D(0, 1, 0);
            _camera.FieldOfView = 45;
            _viewport.Camera = _camera;

            Model3DGroup lights = new Model3DGroup();
            lights.Children.Add(new AmbientLight(Color.FromRgb(0x60, 0x60, 0x60)));
            lights.Children.Add(new DirectionalLight(Colors.White, new Vector3D(-1, -1, -2)));
            ModelVisual3D lightsVisual = new ModelVisual3D();
            lightsVisual.Content = lights;
            _viewport.Children.Add(lightsVisual);
            _viewport.Children.Add(_root);

            Grid grid = new Grid();
            // a background makes the whole area take the mouse, not only the model
            grid.Background = Brushes.Transparent;
            grid.Children.Add(_viewport);
            Content = grid;

            // StaysOpen false closes the list when the user clicks outside it.
            _buttonsList.PlacementTarget = this;
            _buttonsList.Placement = PlacementMode.Center;
            _buttonsList.StaysOpen = false;
            _buttonsList.Child = _buttonsListBox;
            _buttonsListBox.MaxHeight = 300;
            _buttonsListBox.SelectionChanged += OnButtonsListSelectionChanged;

            // Handlers sit on the whole control; each one hit tests against the viewport.
            MouseMove += OnModelMouseMove;
            MouseLeave += OnModelMouseLeave;
            MouseLeftButtonDown += OnModelMouseLeftButtonDown;
            MouseLeftButtonUp += OnModelMouseLeftButtonUp;

            // Sets the starting view and clears any selection.
            ResetView(true);
        }

        private void ExtractParts(Model3DGroup group, Matrix3D parentsTransform)
        {
            // Walking backwards lets RemoveAt(i) drop a child without shifting the children still
            // to visit.
            for (int i = group.Children.Count - 1; i >= 0; i--)
            {
                Model3D child = group.Children[i];
                string part = GetPart(child);
                // A tagged child that AddPart refuses (unknown letter or bad number) falls through
                // and, if it is a group, is searched like an untagged one.
                if (!string.IsNullOrEmpty(part) && AddPart(part, child, parentsTransform))
                {
                    group.Children.RemoveAt(i);
                }
                else if (child is Model3DGroup)
                {
                    Model3DGroup childGroup = (Model3DGroup)child;
                    // WPF multiplies row vectors, so the child group's own transform applies
                    // before those of its ancestors.
                    ExtractParts(childGroup, childGroup.Transform.Value * parentsTransform);
                }
            }
        }

        private bool AddPart(string part, Model3D model, Matrix3D parentsTransform)
        {
            List<ButtonElement3D> list;
            // part is known to be non-empty here; the letter is case-insensitive, so "b2" counts
            // as "B2".
            switch (char.ToUpper(part[0]))
            {
                case 'B': list = _buttons; break;
                case 'H': list = _hats; break;
                case 'A': list = _axes; break;
                default: return false;
            }
            int number;
            // Rejects "B", "B0" and "Bx"; a duplicate such as two "B2" parts is accepted and both
            // are kept.
            if (!int.TryParse(part.Substring(1), out number) || number < 1)
                return false;

            ButtonElement3D element = new ButtonElement3D();
            element.Content = model;
            // The part left the tree where its ancestors' transforms applied, so their combined
            // matrix is put back on its visual; its own Transform stays on the Model3D content.
            element.Transform = new MatrixTransform3D(parentsTransform);
            // the number is kept until the keys are associated
            element.SetValue(PartProperty, number.ToString());

            List<EmissiveMaterial> highlights = new List<EmissiveMaterial>();
            AddHighlight(model, highlights);
            _highlights[element] = highlights;

            // kept in part number order
            int index = 0;
            // Stops at the first number not below the new one: with 1, 3, 4 in the list, part 2
            // goes to index 1, and a duplicate lands before its equal.
            while (index < list.Count && PartNumber(list[index]) < number)
                index++;
            list.Insert(index, element);
            // Added under _root, so the part follows the view transforms like the body.
            _root.Children.Add(element);
            return true;
        }

        private static int PartNumber(ButtonElement3D element)
        {
            // Parses the number that AddPart stored.
            return int.Parse((string)element.GetValue(PartProperty));
        }

        private static void AddHighlight(Model3D model, List<EmissiveMaterial> highlights)
        {
            if (model is Model3DGroup)
            {
                foreach (Model3D child in ((Model3DGroup)model).Children)
                    AddHighlight(child, highlights);
            }
            else if (model is GeometryModel3D)
            {
                GeometryModel3D geometry = (GeometryModel3D)model;
                // A separate brush per geometry, transparent so nothing changes until UpdateColor
                // sets a color.
                EmissiveMaterial highlight = new EmissiveMaterial(new SolidColorBrush(Colors.Transparent));
                MaterialGroup materials = new MaterialGroup();
                // A geometry with no material gets only the emissive layer.
                if (geometry.Material != null)
                    materials.Children.Add(geometry.Material);
                materials.Children.Add(highlight);
                // Replaces the geometry's material in place, changing the loaded model itself.
                geometry.Material = materials;
                highlights.Add(highlight);
            }
        }

        private void UpdateColor(ButtonElement3D element)
        {
            List<EmissiveMaterial> highlights;
            if (_highlights.TryGetValue(element, out highlights))
            {
                foreach (EmissiveMaterial highlight in highlights)
                    ((SolidColorBrush)highlight.Brush).Color = element.ColorCurrent;
            }
        }

        /// <summary>
        /// Yields buttons, then hats, then axes; FindPart takes the first match in this order.
        /// </summary>
        private IEnumerable<ButtonElement3D> AllParts()
        {
            foreach (ButtonElement3D element in _buttons)
                yield return element;
            foreach (ButtonElement3D element in _hats)
                yield return element;
            foreach (ButtonElement3D element in _axes)
                yield return element;
        }

        #region Keys and cameras

        /// <summary>
        /// Slot j of positions is the camera of part B(j+1); null slots leave no camera.
        /// </summary>
        public void SetButtonsCamera(CameraPosition[] positions)
        {
            SetCameras(_buttons, positions);
        }

        public void SetHatCamera(CameraPosition position)
        {
            // Every hat direction shares one camera position.
            foreach (ButtonElement3D element in _hats)
                element.Camera = position;
        }

        public void SetAxesCamera(CameraPosition[] positions)
        {
            SetCameras(_axes, positions);
        }

        private void SetCameras(List<ButtonElement3D> elements, CameraPosition[] positions)
        {
            foreach (ButtonElement3D element in elements)
            {
                // The slot comes from the part number: A3 reads positions[2]; a null or too short
                // array leaves that part's camera unchanged.
                int slot = PartNumber(element) - 1;
                if (positions != null && slot < positions.Length)
                    element.Camera = positions[slot];
            }
        }

        /// <summary>
        /// Part Bn takes the device button ButtonsFirstIndex + n - 1.
        /// </summary>
        public void AssociateButtonKeys(HidEventList buttons)
        {
            foreach (ButtonElement3D element in _buttons)
            {
                // With ButtonsFirstIndex 5, part B3 takes device button 5 + 3 - 1 = 7.
                uint index = ButtonsFirstIndex + (uint)PartNumber(element) - 1;
                // The first matching button event wins; a part with no match keeps whatever key it
                // had.
                foreach (HidEvent ev in buttons)
                {
                    if (ev.typeControl == HidEvent.enControlType.Button && ev.typeIndex == index)
                    {
                        SetKey(element, ev);
                        break;
                    }
                }
            }
            // Rebuilt after each association so the popup lists every keyed part.
            UpdateButtonsList();
        }

        /// <summary>
        /// Part Hn takes the hat direction n.
        /// </summary>
        public void AssociateHatKeys(HidEventList hats)
        {
            foreach (ButtonElement3D element in _hats)
            {
                uint index = (uint)PartNumber(element);
                foreach (HidEvent ev in hats)
                {
                    if (ev.typeControl == HidEvent.enControlType.Hat && ev.typeIndex == index)
                    {
                        SetKey(element, ev);
                        break;
                    }
                }
            }
            UpdateButtonsList();
        }

        /// <summary>
        /// Part An takes axes[offset + n - 1], the device's axes being shared out among its models.
        /// </summary>
        public void SetAxesKeys(HidEventList axes, int offset)
        {
            foreach (ButtonElement3D element in _axes)
            {
                // With offset 2, part A1 takes axes[2]; indices outside the list are skipped.
                int index = offset + PartNumber(element) - 1;
                if (index >= 0 && index < axes.Count)
                    SetKey(element, axes[index]);
            }
            UpdateButtonsList();
        }

        /// <summary>
        /// Makes the part selectable with a tooltip of its key shown at the mouse, then repaints
        /// it.
        /// </summary>
        private void SetKey(ButtonElement3D element, HidEvent ev)
        {
            element.Key = ev;
            element.IsSelectable = true;
            element.toolTip = new ToolTip();
            element.toolTip.Content = element.Key.ToString();
            element.toolTip.PlacementTarget = this;
            element.toolTip.Placement = PlacementMode.Mouse;
            UpdateColor(element);
        }

        private void UpdateButtonsList()
        {
            List<ButtonElement3D> keyed = new List<ButtonElement3D>();
            foreach (ButtonElement3D element in AllParts())
            {
                if (element.Key != null)
                    keyed.Add(element);
            }
            // Uses ButtonElement3D's own ordering for the popup list.
            keyed.Sort();

            _buttonsListBox.Items.Clear();
            foreach (ButtonElement3D element in keyed)
            {
                ListBoxItem item = new ListBoxItem();
                item.Content = element.ToString();
                // Tag carries the part to OnButtonsListSelectionChanged.
                item.Tag = element;
                _buttonsListBox.Items.Add(item);
            }
        }

        private ButtonElement3D FindPart(HidEvent ev)
        {
            if (ev == null)
                return null;
            foreach (ButtonElement3D element in AllParts())
            {
                // Matches on CompareToNoEventType giving 0; the first keyed part in AllParts order
                // wins.
                if (element.Key != null && element.Key.CompareToNoEventType(ev) == 0)
                    return element;
            }
            return null;
        }

        #endregion

        #region View

        private void SetView(CameraPosition position, double zoom)
        {
            // The camera's scale times the zoom argument: scale 0.5 with zoom 2 gives 1. ZoomBy's
            // _zoom still multiplies on top of this.
            _viewScale.ScaleX = _viewScale.ScaleY = _viewScale.ScaleZ = position.scale * zoom;
            Vector3D axis = new Vector3D(position.rotX, position.rotY, position.rotZ);
            // A zero axis can't define a rotation, so the Y axis is used instead.
            if (axis.LengthSquared == 0)
                axis = new Vector3D(0, 1, 0);
            _viewRotation.Axis = axis;
            _viewRotation.Angle = position.angle;
            _viewOffset.OffsetX = position.offX;
            _viewOffset.OffsetY = position.offY;
            _viewOffset.OffsetZ = position.offZ;
        }

        private void SelectPart(ButtonElement3D selected)
        {
            foreach (ButtonElement3D element in AllParts())
            {
                element.IsSelected = (element == selected);
                UpdateColor(element);
            }
        }

        /// <summary>
        /// Back to the model's own position, without zoom or auto rotation; clearSelection also
        /// unselects the parts.
        /// </summary>
        public void ResetView(bool clearSelection)
        {
            // The animation is stopped first; while it runs it would override the Angle set below.
            if (_autoRotating)
                AutoRotateToggle();
            _autoRotation.Angle = 0;
            _zoom.ScaleX = _zoom.ScaleY = _zoom.ScaleZ = 1;
            SetView(new CameraPosition(1, 0, 1, 0, 0, 0, 0, 0), 1);
            if (clearSelection)
                SelectPart(null);
        }

        /// <summary>
        /// Shows and selects the part of ev, through its camera position scaled by zoom. False when
        /// this model has no part for ev.
        /// </summary>
        public bool MoveToElement(HidEvent ev, double zoom)
        {
            ButtonElement3D element = FindPart(ev);
            if (element == null)
                return false;

            // A part without an initialized camera keeps the current view but is still selected.
            if (element.Camera != null && element.Camera.IsInitialized)
            {
                if (_autoRotating)
                    AutoRotateToggle();
                _autoRotation.Angle = 0;
                SetView(element.Camera, zoom);
            }
            SelectPart(element);
            return true;
        }

        public void AutoRotateToggle()
        {
            if (_autoRotating)
            {
                // keeps the angle reached
                double angle = _autoRotation.Angle;
                // Removing the animation brings back the base value, which is why the reached
                // angle was read first.
                _autoRotation.BeginAnimation(AxisAngleRotation3D.AngleProperty, null);
                _autoRotation.Angle = angle;
            }
            else
            {
                // One full turn every 20 seconds, starting from the current angle so a restart
                // doesn't jump.
                DoubleAnimation rotation = new DoubleAnimation(_autoRotation.Angle, _autoRotation.Angle + 360, new Duration(TimeSpan.FromSeconds(20)));
                rotation.RepeatBehavior = RepeatBehavior.Forever;
                _autoRotation.BeginAnimation(AxisAngleRotation3D.AngleProperty, rotation);
            }
            _autoRotating = !_autoRotating;
        }

        /// <summary>
        /// A factor above 1 brings the model closer.
        /// </summary>
        public void ZoomBy(double factor)
        {
            // Multiplies the current zoom: ZoomBy(2) twice gives 4, until ResetView sets it back
            // to 1.
            _zoom.ScaleX *= factor;
            _zoom.ScaleY *= factor;
            _zoom.ScaleZ *= factor;
        }

        #endregion

        #region Mouse

        private ButtonElement3D PartAt(Point point)
        {
            HitTestResult result = VisualTreeHelper.HitTest(_viewport, point);
            // A hit on the body is not a ButtonElement3D; unkeyed or disabled parts are ignored as
            // well.
            ButtonElement3D element = (result != null) ? result.VisualHit as ButtonElement3D : null;
            if (element != null && element.Key != null && element.IsEnabled)
                return element;
            return null;
        }

        private void OnModelMouseMove(object sender, MouseEventArgs e)
        {
            Point point = e.GetPosition(_viewport);

            // A drag needs a press that started on a part allowing it and a button still held.
            if (_pressedPart != null && e.LeftButton == MouseButtonState.Pressed && _pressedPart.CanDrag)
            {
                Vector diff = point - _pressPoint;
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // The key is copied before _pressedPart is cleared; the drop target receives
                    // the copy under the "HidEvent" format.
                    HidEvent key = _pressedPart.Key.Clone();
                    _pressedPart = null;
                    // Clears the hover so no highlight stays on while dragging.
                    SetOverPart(null);
                    DragDrop.DoDragDrop(this, new DataObject("HidEvent", key), DragDropEffects.All);
                    // DoDragDrop blocks until the drop ends, so the hover update below is skipped.
                    return;
                }
            }

            SetOverPart(PartAt(point));
            if (_overPart != null)
                _overPart.MouseMove();
        }

        private void OnModelMouseLeave(object sender, MouseEventArgs e)
        {
            SetOverPart(null);
        }

        private void SetOverPart(ButtonElement3D element)
        {
            // The same part again raises no repeated enter or leave.
            if (element == _overPart)
                return;
            if (_overPart != null)
            {
                _overPart.MouseLeave();
                UpdateColor(_overPart);
            }
            _overPart = element;
            if (_overPart != null)
            {
                _overPart.MouseEnter();
                UpdateColor(_overPart);
            }
        }

        private void OnModelMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Kept for the drag distance check in OnModelMouseMove.
            _pressPoint = e.GetPosition(_viewport);
            _pressedPart = PartAt(_pressPoint);
            if (_pressedPart != null)
                _pressedPart.MouseLeftButtonDown(e.ClickCount);
        }

        private void OnModelMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ButtonElement3D element = _pressedPart;
            _pressedPart = null;
            // A click counts only when release is over the pressed part; a started drag already
            // cleared _pressedPart, so no click follows it.
            if (element == null || element != PartAt(e.GetPosition(_viewport)))
                return;

            element.MouseLeftButtonUp();
            PickPart(element);
        }

        private void OnButtonsListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = _buttonsListBox.SelectedItem as ListBoxItem;
            if (item == null)
                return;
            // Clearing the selection lets the same item fire again later; this re-enters the
            // handler with a null item, which returns early.
            _buttonsListBox.SelectedItem = null;
            _buttonsList.IsOpen = false;

            ButtonElement3D element = (ButtonElement3D)item.Tag;
            // Zoom 1 uses the part's camera position as it is.
            MoveToElement(element.Key, 1);
            PickPart(element);
        }

        private void PickPart(ButtonElement3D element)
        {
            SelectPart(element);
            // Each event gets its own copy of the key, with no HidCommand.
            RaiseHidElementSelectedEvent(element.Key.Clone(), null);
            RaiseHidElementClickedEvent(element.Key.Clone(), null);
        }

        #endregion
    }
}
