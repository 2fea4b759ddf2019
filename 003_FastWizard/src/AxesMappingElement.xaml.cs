/*
 * A WPF control that takes a device and builds one row per physical axis across three grids: a
 * label, a combo box of virtual axes, and an arrow button. It also stacks the device's 3D models
 * and shows only the first. Choosing a virtual axis in a combo writes the physical-to-virtual
 * pairing into the project's axes mapping and enables or disables that row's arrow button. The
 * three grids share a row index as the link between label, combo and button, so their children
 * must stay in the same order. Hovering a row turns the view to the model that holds the axis.
 * Clicking the arrow publishes the pair through a routed event, and dragging it carries the pair
 * as a "HidPair" payload. VirtualAxes must be set before AssociatedDevice, and InitCustomElement
 * must run after it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using FastBasic.Properties;

namespace FastWizard
{
  /// <summary>
  /// Widget descriting properties of steering wheels including rotation, pedals, etc.
  /// </summary>
  public partial class AxesMappingElement : HidElementHandlerUserControl
  {
    /// <summary>
    /// Bubbling event raised when a combo's selected index is 0 or -1, meaning no real virtual axis
    /// is chosen for that row.
    /// </summary>
    public static RoutedEvent ResetMappingEvent = EventManager.RegisterRoutedEvent(
             "ResetMapping", RoutingStrategy.Bubble,
             typeof(RoutedEventHandler), typeof(AxesMappingElement));

    /// <summary>
    /// Bubbling event that carries the row's physical axis and its selected HidCommand, which may
    /// be null, when the arrow button is clicked.
    /// </summary>
    public static RoutedEvent RaiseElementEvent = EventManager.RegisterRoutedEvent(
               "RaiseElement", RoutingStrategy.Bubble,
               typeof(HidElementSelectedEventHandler), typeof(AxesMappingElement));

    public AxesMappingElement()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Appends every model the device creates to GridControllerModel. If the grid already holds any
    /// child, each new model starts hidden, so only the very first model added is visible. Earlier
    /// models are not removed.
    /// </summary>
    public void AddModel()
    {
      List<GameModel3D> results = _associatedDevice.Create3DModels();

      foreach (GameModel3D model in results)
      {
        if (GridControllerModel.Children.Count > 0)
        {
          model.Visibility = Visibility.Hidden;
        }
        else
        {
          model.Visibility = Visibility.Visible;
        }

        GridControllerModel.Children.Add(model);
      }

      LabelDeviceName.Content = _associatedDevice.Name.ToUpper();
    }

    public HIDController AssociatedDevice
    {
      get { return _associatedDevice; }
      // The field must be assigned first because AddModel and CreateAxesMappingElements both read
      // it. Each assignment appends models and rows to whatever is already present.
      set
      {
        _associatedDevice = value;
        AddModel();
        CreateAxesMappingElements();
      }
    }

    /// <summary>
    /// Dynamically creates elements for axes assignement.
    /// </summary>
    private void CreateAxesMappingElements()
    {
      int count = 0;
      // Each axis adds exactly one child to GridLabels, GridCombos and GridArrows, in the same
      // order. Later lookups rely on a row index naming the same axis in all three grids.
      foreach (var axis in _associatedDevice.HidCapabilitiesAxes)
      {
        count++;
        string axisId = axis.ToString();

        Label labelPhysical = new Label();
        labelPhysical.Content = axisId.ToUpper();
        labelPhysical.Style = Application.Current.Resources["LabelStyleMedium"] as Style;
        labelPhysical.DataContext = axis;
        labelPhysical.HorizontalAlignment = HorizontalAlignment.Right;
        labelPhysical.VerticalAlignment = VerticalAlignment.Center;
        labelPhysical.VerticalContentAlignment = VerticalAlignment.Center;
        labelPhysical.Margin = new Thickness(0, 0, 0, 5);

        labelPhysical.MouseEnter += OnHidEventMouseEnter;
        labelPhysical.MouseLeave += OnHidEventMouseLeave;

        GridLabels.Children.Add(labelPhysical);

        ComboBox ddlVirtual = new ComboBox();
        ddlVirtual.VerticalAlignment = VerticalAlignment.Center;
        ddlVirtual.Margin = new Thickness(0, 0, 0, 5);
        ddlVirtual.DataContext = axis;
        ddlVirtual.FontFamily = new FontFamily("Arial");
        ddlVirtual.FontWeight = FontWeights.Bold;
        ddlVirtual.FontSize = 10;

        foreach (var virt in _virtualAxes)
        {
          ComboBoxItem item = new ComboBoxItem();
          item.Content = virt.GetAxisScriptId();
          item.FontSize = 10;
          item.FontWeight = FontWeights.Bold;
          // Each item's Tag is its own clone of the virtual axis, so InitializeCombo can build
          // per-row commands around it without touching _virtualAxes.
          item.Tag = virt.Clone();

          ddlVirtual.Items.Add(item);
        }

        GridCombos.Children.Add(ddlVirtual);

        Button imgDrag = new Button();
        imgDrag.Style = Application.Current.Resources["ButtonStyleArrow"] as Style;
        imgDrag.Height = 17;
        imgDrag.Width = 20;
        imgDrag.DataContext = axis;
        imgDrag.VerticalAlignment = VerticalAlignment.Top;
        imgDrag.ToolTip = FastBasic.Properties.Resources.ids_fw_axes_DragAxisImage_ToolTip;

        imgDrag.PreviewMouseLeftButtonDown += DragAxisImage_MouseLeftButtonDown;
        imgDrag.MouseLeftButtonUp += DragAxisImage_MouseLeftButtonUp;
        imgDrag.MouseMove += DragAxisImage_MouseMove;

        imgDrag.MouseEnter += OnHidEventMouseEnter;
        imgDrag.MouseLeave += OnHidEventMouseLeave;

        // A plain click raises RaiseElement, while the preview-down, up and move handlers above
        // implement dragging from the same button.
        imgDrag.Click += DragAxisImage_Click;

        imgDrag.Margin = new Thickness(0, 0, 0, 5);
        imgDrag.VerticalAlignment = VerticalAlignment.Center;
        GridArrows.Children.Add(imgDrag);
      }

      // The uniform grids get at least 9 rows. A device with 4 axes gets 9 rows, keeping row
      // height consistent; a device with 12 axes gets 12.
      count = Math.Max(count, 9);

      GridLabels.Rows = count;
      GridCombos.Rows = count;
      GridArrows.Rows = count;
    }

    private HIDController _associatedDevice = null;
    private HidEventList _virtualAxes = new HidEventList();

    public HidEventList VirtualAxes
    {
      get { return _virtualAxes; }
      // Stores a copy made by CloneListAndEvents rather than the caller's list.
      set { _virtualAxes = value.CloneListAndEvents(); }
    }

    /// <summary>
    /// Replaces the label's DataContext at the given row and appends one item per virtual axis to
    /// that row's combo. These items have no Tag, so InitializeCombo skips them.
    /// </summary>
    public void SetAxisPairContent(HidEvent evPhisicalAxis, int index)
    {
      (GridLabels.Children[index] as Label).DataContext = evPhisicalAxis;
      foreach (var virt in _virtualAxes)
      {
        ComboBoxItem item = new ComboBoxItem();

        item.DataContext = virt;

        (GridCombos.Children[index] as ComboBox).Items.Add(item);
      }
    }

    public void Clear()
    {
    }

    /// <summary>
    /// Initialize displayed hid axes based on the selected device.
    /// </summary>
    public void InitCustomElement(HIDController device)
    {
      // first update reset all mappings.
      string hardwareId = device.HardwareId;
      // Resets every model's view before the stored mappings are reapplied.
      foreach (GameModel3D model in GridControllerModel.Children)
      {
        model.ResetView(true);
      }

      foreach (var key in Parameters.Project.AxesMapping.Keys)
      {
        var keyDevice = Parameters.Controllers.GetDeviceByDeviceNumber(key.deviceNumber);
        // When any mapping key belongs to a device with this hardware id, every combo is
        // reinitialised. Several matching keys simply repeat the same initialisation.
        if (keyDevice.HardwareId == hardwareId)
        {
          foreach (ComboBox combo in GridCombos.Children)
          {
            InitializeCombo(combo);
          }
        }
      }

      // Update virtual models based on updated comboboxes.
      foreach (ComboBox combo in GridCombos.Children)
      {
        // Passing null event args is fine here because the handler never reads them. This writes
        // each row's current selection back to the project and sets the row's button state.
        VirtualAxesCombo_SelectionChanged(combo, null);
      }
    }

    private void InitializeCombo(ComboBox cmb)
    {
      // Load the mappings.
      HidEvent preselectPhysical = (cmb.DataContext as HidEvent);
      HidCommand preselectVirtual = null;
      HidEvent preselectChild = null;

      // When the stored command for this physical axis has events, it becomes the template for
      // every item, and its first event is the one to preselect.
      if (Parameters.Project.AxesMapping[preselectPhysical].Events.Count != 0)
      {
        preselectVirtual = Parameters.Project.AxesMapping[preselectPhysical];
        preselectChild = Parameters.Project.AxesMapping[preselectPhysical].Events[0];
      }

      ComboBoxItem preselect = null;
      foreach (ComboBoxItem item in cmb.Items)
      {
        var ev = item.Tag as HidEvent;
        if (ev == null)
        {
          continue;
        }

        // Each item gets its own command: a clone of the stored one with its events replaced by
        // this item's virtual axis alone, or a fresh command around the axis. The selection
        // handler saves this DataContext.
        HidCommand data;
        if (preselectVirtual != null)
        {
          data = preselectVirtual.Clone();
          data.Events.Clear();
          data.Events.Add(ev);
        }
        else
        {
          data = new HidCommand(ev);
        }

        item.DataContext = data;

        if (preselectChild != null && preselectChild.Equals(ev))
        {
          preselect = item;
        }

      }

      // The handler is detached while the selection is set in code, so this assignment neither
      // saves a mapping nor raises ResetMapping. It is reattached right after.
      cmb.SelectionChanged -= VirtualAxesCombo_SelectionChanged;

      if (preselect != null)
      {
        cmb.SelectedItem = preselect;
      }
      else
      {
        // With no stored match, the selected index is the physical axis's typeIndex plus one; for
        // example, typeIndex 2 selects item 3.
        cmb.SelectedIndex = (int)preselectPhysical.typeIndex + 1;
      }

      cmb.SelectionChanged += VirtualAxesCombo_SelectionChanged;

      foreach (Button img in GridArrows.Children)
      {
        // Finds this row's arrow button by reference equality on the shared physical-axis
        // DataContext.
        if (img.DataContext as HidEvent == preselectPhysical)
        {
          // This should never happen.
          if (cmb.SelectedIndex == -1)
          {
            img.IsEnabled = false;
            img.PreviewMouseLeftButtonDown -= DragAxisImage_MouseLeftButtonDown;
            img.MouseLeftButtonUp -= DragAxisImage_MouseLeftButtonUp;
            img.MouseMove -= DragAxisImage_MouseMove;
            img.ToolTip = FastBasic.Properties.Resources.ids_fw_axes_imgGridArrows_ToolTip;
          }
          else
          {
            img.IsEnabled = true;
          }

          break;
        }
      }
    }

    void OnHidEventMouseLeave(object sender, MouseEventArgs e)
    {
    }

    // Find GameModel related to HidEvent.
    void OnHidEventMouseEnter(object sender, MouseEventArgs e)
    {
      // Every branch ends up reading the sender's DataContext as the HidEvent to locate.
      HidEvent ev = null;
      if (sender is Label)
      {
        ev = (sender as Label).DataContext as HidEvent;
      }
      else if (sender is Button)
      {
        ev = (sender as Button).DataContext as HidEvent;
      }
      else
      {
        ev = (sender as FrameworkElement).DataContext as HidEvent;
      }

      // The first model whose MoveToElement accepts the axis becomes the only visible model. If
      // none accept it, visibility is left unchanged.
      for (int i = 0; i < GridControllerModel.Children.Count; i++)
      {
        GameModel3D model = GridControllerModel.Children[i] as GameModel3D;
        if (model.MoveToElement(ev, Parameters.AxisMappingCameraZoomExtension))
        {
          for (int j = 0; j < GridControllerModel.Children.Count; j++)
          {
            if (i != j)
            {
              (GridControllerModel.Children[j] as GameModel3D).Visibility = Visibility.Hidden;
            }
          }
          model.Visibility = Visibility.Visible;
          break;
        }
      }
    }

    /// <summary>
    /// dragPointSource is the button that received the left-button press. MouseMove drags only for
    /// that button, and the field is cleared on release or after a drag ends.
    /// </summary>
    private object dragPointSource = null;
    private Point startPoint;

    private void DragAxisImage_MouseMove(object sender, MouseEventArgs e)
    {
      if (dragPointSource != sender)
        return;

      Point mousePos = e.GetPosition(null);
      HidEvent datacontext = (sender as Button).DataContext as HidEvent;
      Vector diff = startPoint - mousePos;

      // The row is found in the label grid and then used to index the combo grid, relying on the
      // grids being aligned.
      int i = GetVirtualAxisIndex(datacontext);
      HidCommand axis = null;
      ComboBox axisCombo = GridCombos.Children[i] as ComboBox;
      if (axisCombo.SelectedItem != null)
      {
        axis = (axisCombo.SelectedItem as ComboBoxItem).DataContext as HidCommand;
      }

      var data = new KeyValuePair<HidEvent, HidCommand>(datacontext, axis);

      if (e.LeftButton == MouseButtonState.Pressed)
      {
        // A drag starts only once the pointer moves past the system minimum drag distance on
        // either axis, so slight movement during a click stays a click.
        if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
            Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
        {
          // The drag source is the nearest SelectAxesMapping ancestor of the event source. The
          // payload pairs the physical axis with its selected command.
          var box = FindAnchestor<SelectAxesMapping>((DependencyObject)e.Source);
          var dragData = new DataObject("HidPair", data);
          DragDrop.DoDragDrop(box, dragData, DragDropEffects.All);
          // DoDragDrop returns once the drop completes or is cancelled. Clearing the source then
          // stops further moves from starting another drag.
          dragPointSource = null;
        }
      }
    }

    private void DragAxisImage_Click(object sender, RoutedEventArgs e)
    {
      HidEvent datacontext = (sender as Button).DataContext as HidEvent;
      // Uses the same row lookup as dragging, so a click reports exactly the pair a drag would
      // carry.
      int i = GetVirtualAxisIndex(datacontext);
      HidCommand axis = null;
      ComboBox axisCombo = GridCombos.Children[i] as ComboBox;
      if (axisCombo.SelectedItem != null)
      {
        axis = (axisCombo.SelectedItem as ComboBoxItem).DataContext as HidCommand;
      }

      RaiseEvent(new HidElementSelectedEventArgs(datacontext, axis, RaiseElementEvent));
    }

    private void DragAxisImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Capturing the mouse keeps MouseMove and MouseLeftButtonUp arriving at this button even
      // after the pointer leaves it.
      dragPointSource = sender;
      startPoint = e.GetPosition(null);
      (e.Source as UIElement).CaptureMouse();
    }

    private void DragAxisImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      (e.Source as UIElement).ReleaseMouseCapture();
      dragPointSource = null;
    }

    private void VirtualAxesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ComboBox combo = sender as ComboBox;
      HidCommand command = null;
      HidEvent ev = null;
      int index = combo.SelectedIndex;
      // The combo's position in GridCombos gives the row, which picks the matching arrow button
      // and the physical axis from the label.
      int pos = GridCombos.Children.IndexOf(combo);
      Button img = GridArrows.Children[pos] as Button;
      ev = (GridLabels.Children[pos] as Label).DataContext as HidEvent;
      ComboBoxItem selectedItem = combo.SelectedItem as ComboBoxItem;
      command = selectedItem != null ? selectedItem.DataContext as HidCommand : null;
      // An index above 0 is treated as a real virtual-axis choice and enables dragging. Index 0,
      // or -1 for no selection, disables the button and raises ResetMapping.
      if (index > 0)
      {
        img.IsEnabled = true;
        img.ToolTip = FastBasic.Properties.Resources.ids_fw_axes_DragAxisImage_ToolTip;
        img.PreviewMouseLeftButtonDown += DragAxisImage_MouseLeftButtonDown;
        img.MouseLeftButtonUp += DragAxisImage_MouseLeftButtonUp;
        img.MouseMove += DragAxisImage_MouseMove;
      }
      else
      {
        img.IsEnabled = false;
        img.ToolTip = FastBasic.Properties.Resources.ids_fw_axes_imgGridArrows_ToolTip;
        img.PreviewMouseLeftButtonDown -= DragAxisImage_MouseLeftButtonDown;
        img.MouseLeftButtonUp -= DragAxisImage_MouseLeftButtonUp;
        img.MouseMove -= DragAxisImage_MouseMove;
        RaiseEvent(new RoutedEventArgs(ResetMappingEvent));
      }

      if (ev != null)
      {
        // With nothing selected, an empty command is saved, so the physical axis still gets an
        // entry that overwrites any earlier pairing.
        if (command == null)
        {
          command = new HidCommand();
        }

        SaveSelectedVirtualAxis(ev, command);
      }

    }

    private void SaveSelectedVirtualAxis(HidEvent key, HidCommand cmd)
    {
      // Stores the pair through the project's mapping insert, the same AxesMapping that
      // InitializeCombo reads from.
      Parameters.Project.AxisMapInsertEntry(key, cmd);
    }

    private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
    {
      // Walks up the visual tree starting with current itself. It returns the first element of
      // type T, or null after passing the root.
      do
      {
        if (current is T)
        {
          return (T)current;
        }
        current = VisualTreeHelper.GetParent(current);
      }
      while (current != null);
      return null;
    }

    // Gets virtual axis index in display and other element arrays.
    int GetVirtualAxisIndex(HidEvent ev)
    {
      // Matches by CompareTo rather than by reference, so an equal HidEvent instance finds the
      // row. Returns -1 when no label matches.
      for (int i = 0; i < GridLabels.Children.Count; i++)
      {
        HidEvent ev1 = (GridLabels.Children[i] as Label).DataContext as HidEvent;
        if (ev1.CompareTo(ev) == 0)
        {
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// Occurs when drag operation release mouse left button and operation is cancelled.
    /// </summary>
    public event RoutedEventHandler ResetMapping
    {
      add { AddHandler(ResetMappingEvent, value); }
      remove { RemoveHandler(ResetMappingEvent, value); }
    }

    /// <summary>
    /// Raised when mouse has clicked on one of the elements.
    /// </summary>
    /// <remarks>
    /// Used for indication of which GUI element belongs to which physical element of device.
    /// </remarks>
    public event HidElementSelectedEventHandler RaiseElement
    {
      add { AddHandler(RaiseElementEvent, value); }
      remove { RemoveHandler(RaiseElementEvent, value); }
    }
  }
}
