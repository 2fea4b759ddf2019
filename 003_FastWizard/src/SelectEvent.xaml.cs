/*
 * Shows the project's event-to-command mapping as a WPF tree: controller devices, one header per
 * input control, optional Press/Release items, and command leaves, plus a branch of imported
 * commands that are not yet assigned. InitializeMapping builds a hidden skeleton from the keys of
 * Parameters.Project.EventMapping. UpdateMapping then fills in the command leaves, shows only the
 * branches that hold commands, and attaches context menus. Four item lists, one per tree level,
 * serve lookups and bulk expand or collapse. Paste, move and delete change the project mapping
 * first and then call UpdateMapping to re-sync the tree, while selection, double-click and
 * deletion are reported through the base class's raise methods.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO;
using FastBasic;

namespace FastWizard
{
  /// <summary>
  /// Interaction logic for SelectEvent.xaml
  /// </summary>
  public partial class SelectEvent : HidElementHandlerUserControl
  {
    /// <summary>
    /// Element that last received a left-button press; the mouse-move handlers start a drag only
    /// when the moving sender is this same element, and it is reset to null on release or after a
    /// drag.
    /// </summary>
    object dragPointSource;
    /// <summary>
    /// Press position relative to the window (GetPosition(null)), compared with the system minimum
    /// drag distances to decide when a press becomes a drag.
    /// </summary>
    Point startPoint;
    /// <summary>
    /// Last item handled by the selection-changed handler, so selecting the same item again does
    /// not raise the selected event a second time.
    /// </summary>
    TreeViewItem previousSelectedItem;

    /// <summary>
    /// Clone taken by the Copy menu entry; item_MouseDown enables Paste only while this is
    /// non-null, and Clear resets it.
    /// </summary>
    protected HidCommand copiedCommand;
    /// <summary>
    /// Default leaf colour; UpdateMapping uses it for axes that pass the check, and
    /// UpdateImportedEvents uses it for imported commands that are not mapped anywhere.
    /// </summary>
    protected Brush ItemNormalBrush = (SolidColorBrush)Application.Current.Resources["GreenBrush"];
    protected Brush ItemErrorBrush = new SolidColorBrush(Colors.Red);
    protected Brush ItemSelectedBrush = new SolidColorBrush(Colors.Blue);
    /// <summary>
    /// Colour for imported commands that already match a command in the mapping.
    /// </summary>
    protected Brush ItemUsedBrush = (SolidColorBrush)Application.Current.Resources["OtherTextBrush"];

    //Keep lists of visible items for expand/collapse speed
    private List<TreeViewItem> itemDevices = new List<TreeViewItem>();
    /// <summary>
    /// Control headers, one per control and device; press and release of the same control share one
    /// header.
    /// </summary>
    private List<TreeViewItem> itemButtonsMain = new List<TreeViewItem>();
    /// <summary>
    /// Press/Release children, created only in advanced mode.
    /// </summary>
    private List<TreeViewItem> itemButtons = new List<TreeViewItem>();
    /// <summary>
    /// Imported-command groups, or the imported root item itself when no grouping is applied.
    /// </summary>
    private List<TreeViewItem> itemImportedEventGroups = new List<TreeViewItem>();

    /// <summary>
    /// Chooses the tree layout: in advanced mode each event type gets its own Press or Release
    /// child, otherwise commands hang directly under the control header.
    /// </summary>
    public bool _bAdvancedMode = false;

    public SelectEvent()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Empties the tree and all level lists and forgets the copied command; InitializeMapping calls
    /// this first so nothing from a previous mapping survives.
    /// </summary>
    public void Clear()
    {
      EventsTree.Items.Clear();
      itemDevices.Clear();
      itemButtonsMain.Clear();
      itemButtons.Clear();
      itemImportedEventGroups.Clear();
      this.copiedCommand = null;
    }
    /// <summary>
    /// Find device on tree by controller number
    /// </summary>
    /// <param name="ev"></param>
    /// <returns></returns>
    protected TreeViewItem GetDeviceItem(HidEvent ev)
    {
      // Matches on the event's deviceNumber against the controller's SerialNo cast to long; items
      // whose DataContext is not a controller are skipped, and the result is null when no device
      // header exists yet.
      foreach (TreeViewItem item in itemDevices)
      {
        if ((item.DataContext != null) && (item.DataContext is HIDController))
        {
          HIDController controller = item.DataContext as HIDController;
          if (ev.deviceNumber == (long)controller.SerialNo)
          {
            return item;
          }
        }

       }
      return null;
    }
    /// <summary>
    /// Locate the main event header in the tree
    /// </summary>
    /// <param name="ev"></param>
    /// <returns></returns>
    protected TreeViewItem GetButtonMainItem(HidEvent ev)
    {
      // Compares with CompareToNoEventType, so a Down key and an Up key of the same control
      // resolve to the same header.
      foreach (TreeViewItem item in itemButtonsMain)
      {
        
        if ((item.DataContext != null) && (item.DataContext is HidEvent))
        {
          HidEvent itemEv = item.DataContext as HidEvent;
          if (itemEv.CompareToNoEventType(ev) == 0)
          {

            // Side effect of the lookup: when asked for a null event, the found header also
            // receives the imported-events style.
            if ( ev.IsNullEvent)
              item.Style = (Style)Application.Current.Resources["TreeViewItemStyleImportedEvents"];

            return item;
          }
          
        }
      }
      return null;
    }
    /// <summary>
    /// Locate a specific event item by event structure
    /// </summary>
    /// <param name="ev"></param>
    /// <returns></returns>
    protected TreeViewItem GetButtonItem(HidEvent ev)
    {
      // Non-advanced mode, axes and plain (not extended) null events resolve to the header itself;
      // if no header exists, the search falls through to the Press/Release items using the full
      // CompareTo, event type included.
      if (!IsAdvancedMode
        || (ev.typeControl == HidEvent.enControlType.Axis)
        || ( ev.IsNullEvent && (!ev.IsNullEventExtended)))
      {
        //Axes only support BD
        TreeViewItem mainItem = GetButtonMainItem(ev);
        if (mainItem != null)
          return mainItem;
      }

      foreach (TreeViewItem item in itemButtons)
      {
        if ((item.DataContext != null) && (item.DataContext is HidEvent))
        {
          HidEvent itemEv = item.DataContext as HidEvent;
          if (itemEv.CompareTo(ev) == 0)
          {
            return item;
          }   
        }
      }
      return null;
    }
    /// <summary>
    /// The setter is protected; InitializeMapping is where the mode is fixed for the current tree.
    /// </summary>
    public bool IsAdvancedMode
    {
      get
      {
        return _bAdvancedMode;
      }
      protected set
      {
        _bAdvancedMode = value;
      }
    }
    /// <summary>
    /// Builds the skeleton in order device, header, event item for each mapping key; every new item
    /// starts collapsed and disabled and only becomes visible when UpdateTreeLeafs finds commands
    /// under it.
    /// </summary>
    public void InitializeMapping(bool bAdvancedMode)
    {
      Clear();

      IsAdvancedMode = bAdvancedMode;
      TreeViewItem deviceItem;
      TreeViewItem buttonMainItem;
      TreeViewItem itemButton;
      foreach (HidEvent ev in Parameters.Project.EventMapping.Keys)
      {
        deviceItem = GetDeviceItem(ev);
        if( deviceItem == null)
        {
          //Main Header not there, add it
          HIDController controller = Parameters.Controllers.GetDeviceByDeviceNumber(ev.deviceNumber);
          if (controller != null)
          {
            deviceItem = new TreeViewItem();
            deviceItem.Header = controller.Name;
            deviceItem.DataContext = controller;
            deviceItem.Visibility = Visibility.Collapsed;
            deviceItem.IsEnabled = false;
            itemDevices.Add(deviceItem);
            this.EventsTree.Items.Add(deviceItem);
          }

        }
        buttonMainItem = GetButtonMainItem(ev);
        if (buttonMainItem == null)
        {
          buttonMainItem = new TreeViewItem();
          // The header holds a clone forced to Down instead of the key itself, so it stands for
          // the control whichever event type was seen first.
          buttonMainItem.Header = ev.ToString();{
          HidEvent evb = ev.Clone();
          evb.typeEvent = HidEvent.enEventType.Down;
          buttonMainItem.DataContext = evb;
          }
          buttonMainItem.Visibility = Visibility.Collapsed;
          buttonMainItem.IsEnabled = false;
          itemButtonsMain.Add(buttonMainItem);
          if (deviceItem != null)
          {
            deviceItem.Items.Add(buttonMainItem);
          }
          else
            this.EventsTree.Items.Add(buttonMainItem);
        }

        // In non-advanced mode GetButtonItem returns the header just found, so no child is
        // created; in advanced mode a missing child is labelled Press for Down and Release for any
        // other type.
        itemButton = GetButtonItem(ev);
        if (itemButton == null)
        {
          itemButton = new TreeViewItem();
          itemButton.Header = (ev.typeEvent == HidEvent.enEventType.Down)? ("Press"):("Release");
          itemButton.DataContext = ev;
          itemButton.Visibility = Visibility.Collapsed;
          itemButton.IsEnabled = false;
          itemButtons.Add(itemButton);
          buttonMainItem.Items.Add(itemButton);
        }
      }
    }
    /// <summary>
    /// Collapses every visible item on the same tree level as the clicked item, the level being
    /// decided by which list contains it; hidden items keep their state. menu_ExpandTree mirrors
    /// this.
    /// </summary>
    private void menu_CollapseTree(object sender, RoutedEventArgs e)
    {
      TreeItemContextMenu menuSender = sender as TreeItemContextMenu;
      if (menuSender == null)
        return;
      if (itemDevices.Contains(menuSender.itemClicked))
      {
        foreach (TreeViewItem item in itemDevices)
        {
          if (item.Visibility == Visibility.Visible)
          {
            item.IsExpanded = false;
          }
        }
      }
      else if (itemButtonsMain.Contains(menuSender.itemClicked))
      {
        foreach (TreeViewItem item in itemButtonsMain)
        {
          if (item.Visibility == Visibility.Visible)
          {
            item.IsExpanded = false;
          }
        }
      }
      else if (itemButtons.Contains(menuSender.itemClicked))
      {
        foreach (TreeViewItem item in itemButtons)
        {
          if (item.Visibility == Visibility.Visible)
          {
            item.IsExpanded = false;
          }
        }
      }
      else if (itemImportedEventGroups.Contains(menuSender.itemClicked))
      {

        foreach (TreeViewItem item in itemImportedEventGroups)
        {
          if (item.Visibility == Visibility.Visible)
          {
            item.IsExpanded = false;
          }
        }
      }
    }
    private void menu_ExpandTree(object sender, RoutedEventArgs e)
    {
      TreeItemContextMenu menuSender = sender as TreeItemContextMenu;
      if (menuSender == null)
        return;
      if (itemDevices.Contains(menuSender.itemClicked))
      {
        foreach (TreeViewItem item in itemDevices)
        {
          if (item.Visibility == Visibility.Visible)
          {
            item.IsExpanded = true;
          }
        }
      }
      else if (itemButtonsMain.Contains(menuSender.itemClicked))
      {
        foreach (TreeViewItem item in itemButtonsMain)
        {
          if (item.Visibility == Visibility.Visible)
          {
            item.IsExpanded = true;
          }
        }
      }
      else if (itemButtons.Contains(menuSender.itemClicked))
      {
        foreach (TreeViewItem item in itemButtons)
        {
          if (item.Visibility == Visibility.Visible)
          {
            item.IsExpanded = true;
          }
        }
      }
      else if (itemImportedEventGroups.Contains(menuSender.itemClicked))
      {
        
        foreach (TreeViewItem item in itemImportedEventGroups)
        {
          if (item.Visibility == Visibility.Visible)
          {
            item.IsExpanded = true;
          }
        }
      }
    }
    /// <summary>
    /// Keeps a clone of the clicked leaf's command; clicks on items that do not carry a command do
    /// nothing.
    /// </summary>
    private void menu_CopyHidCommand(object sender, RoutedEventArgs e)
    {
      TreeItemContextMenu menuSender = sender as TreeItemContextMenu;
      if (menuSender == null)
        return;
      if (menuSender.itemClicked.DataContext == null)
        return;
      HidCommand cmd = menuSender.itemClicked.DataContext as HidCommand;
      if (cmd == null)
        return;
      //Copy the command
      this.copiedCommand = cmd.Clone();
    }
    /// <summary>
    /// Pasting on an item with children adds a new mapping entry for that item's event, while
    /// pasting on a leaf replaces that leaf's command. Both paths end with UpdateMapping so the
    /// tree follows the project.
    /// </summary>
    private void menu_PasteHidCommand(object sender, RoutedEventArgs e)
    {
      TreeItemContextMenu menuSender = sender as TreeItemContextMenu;
      if (menuSender == null)
        return;
      if (menuSender.itemClicked.HasItems)
      {
        //Clicked on a trigger event, adding a command creating a new mapping
        if (!itemButtons.Contains(menuSender.itemClicked))
        {
          // Press/Release items always accept a paste; a control header accepts it only in
          // non-advanced mode, where commands hang directly under the header.
          if ((IsAdvancedMode) || (!itemButtonsMain.Contains(menuSender.itemClicked)))
            return;
        }

        if (menuSender.itemClicked.DataContext == null)
          return;
        if (!(menuSender.itemClicked.DataContext is HidEvent))
          return;
        HidEvent ev = menuSender.itemClicked.DataContext as HidEvent;
        if (ev == null)
          return;

        // Inserted at index 0, so the pasted command becomes first in the event's list; the stored
        // copy is cloned again and passed through NewIdentifier on every paste, so it can be
        // pasted repeatedly.
        Parameters.Project.EvMapInsertEntry(ev,copiedCommand.Clone().NewIdentifier(),0);
      }
      else
      {
        //Clicked on an existing command, replace it
        if (menuSender.itemClicked.DataContext == null)
          return;
        if (!(menuSender.itemClicked.DataContext is HidCommand))
          return;
        HidCommand cmd = menuSender.itemClicked.DataContext as HidCommand;
        // The owning event is looked up from the project because a leaf carries only its command.
        HidEvent ev = Parameters.Project.EvMapGetCommandKey(cmd);
        Parameters.Project.EvMapUpdateEntry(ev,cmd,copiedCommand.Clone().NewIdentifier());
        menuSender.itemClicked.DataContext = copiedCommand;
        // The leaf is relabelled and reselected at once; UpdateMapping below then aligns the rest
        // of the branch.
        menuSender.itemClicked.Header = GetLeafCommandName(copiedCommand);
        SetSelectedLeaf(menuSender.itemClicked);


      }
      UpdateMapping();
    }
    /// <summary>
    /// Makes the item and every ancestor TreeViewItem visible and enabled; the walk stops at
    /// EventsTree, which is not a TreeViewItem.
    /// </summary>
    protected void ShowTreeBranch(TreeViewItem item)
    {
      item.Visibility = Visibility.Visible;
      item.IsEnabled = true;
      if ((item.Parent != null) && (item.Parent is TreeViewItem))
        ShowTreeBranch(item.Parent as TreeViewItem);
    }
    /// <summary>
    /// Hides the item, then hides its parent only when no sibling is still visible, recursing
    /// upward. For example, hiding the last visible Press item under a header hides the header, and
    /// the device too if that header was its only visible child.
    /// </summary>
    protected void HideTreeBranch(TreeViewItem item)
    {
      item.Visibility = Visibility.Collapsed;
      item.IsEnabled = false;
      if ((item.Parent != null) && (item.Parent is TreeViewItem))
      {
        TreeViewItem parentItem = item.Parent as TreeViewItem;
        int visibleCount = 0;
        foreach (TreeViewItem childItem in parentItem.Items)
        {
          if (childItem.Visibility == Visibility.Visible)
            visibleCount++;
        }
        if (visibleCount == 0)
          HideTreeBranch(parentItem);
      }
    }

    /// <summary>
    /// Expands the item and all its ancestors so the item itself can be seen.
    /// </summary>
    protected void ExpandTreeBranch(TreeViewItem item)
    {
      item.IsExpanded = true;
      if ((item.Parent != null) && (item.Parent is TreeViewItem))
        ExpandTreeBranch(item.Parent as TreeViewItem);
    }
    /// <summary>
    /// Clears selection on the item and its ancestors; each step ignores exceptions from
    /// IsSelected.
    /// </summary>
    protected void UnSelectTreeBranch(TreeViewItem item)
    {
      try
      {
        item.IsSelected = false;
      }
      catch (Exception)
      {
        //ignore because coming back from mouse over and off focus
      }
      if ((item.Parent != null) && (item.Parent is TreeViewItem))
        UnSelectTreeBranch(item.Parent as TreeViewItem);
    }

    /// <summary>
    /// Selects a leaf once the tree's item containers exist. If they are not generated yet, it
    /// defers with a one-shot StatusChanged handler and returns false; otherwise it expands the
    /// path, focuses and selects the item, refreshes the move buttons and returns true.
    /// </summary>
    private bool SetSelectedLeaf(TreeViewItem child)
    {
      if (child == null)
        return false;
      if (this.EventsTree.ItemContainerGenerator.Status
       != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
      {
         // Declared before it is assigned so the anonymous method can refer to itself and
         // unsubscribe after the first time it runs.
         EventHandler selectWhenReadyMethod = null;
        selectWhenReadyMethod = delegate(object ds, EventArgs de)
        {
          if (this.EventsTree.ItemContainerGenerator.Status
          == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
          {
            this.EventsTree.ItemContainerGenerator.StatusChanged -= selectWhenReadyMethod;
            if (this.EventsTree.SelectedItem != null)
              UnSelectTreeBranch(this.EventsTree.SelectedItem as TreeViewItem);
            SetSelectedLeaf(child);
          }
        };
        this.EventsTree.ItemContainerGenerator.StatusChanged += selectWhenReadyMethod;
        return false;
      }

      if (!child.IsExpanded)
        ExpandTreeBranch(child);

      // Focus and selection are tried separately so a failure in one still lets the other run.
      try
      {
        child.Focus();
      }
      catch { }
      try
      {
        child.IsSelected = true;
      }
      catch { }

      EnableDisableMoveButtons(child);
 
      return true;
    }

    /// <summary>
    /// Refreshes the command leaves for each mapping key, then recolours imported commands and
    /// gives menus to the items that still lack one.
    /// </summary>
    public void UpdateMapping()
    {
      TreeViewItem event_item;
      string checkResult;
      foreach (HidEvent ev in Parameters.Project.EventMapping.Keys)
      {
        // In non-advanced mode only Down keys are processed, so the header shows the Down list; in
        // either mode axes are processed only for Down keys.
        if ((IsAdvancedMode) || (ev.typeEvent == HidEvent.enEventType.Down))
        {
          if ((ev.typeControl != HidEvent.enControlType.Axis) || (ev.typeEvent == HidEvent.enEventType.Down))
          {
            // Null events are not shown here; their commands appear under the imported-events
            // branch.
            if (!ev.IsNullEvent)
            {
              event_item = GetButtonItem(ev);

              if (ev.typeControl == HidEvent.enControlType.Axis)
              {
                // A null result leaves the axis colour untouched, an empty string marks the axis
                // as valid, and any other text is shown as a red error tooltip.
                checkResult = Parameters.Script.CheckAxesCommandsList(ev);
                if (checkResult != null)
                {
                  if(checkResult != "")
                  {
                    event_item.Foreground = ItemErrorBrush;
                    event_item.ToolTip = checkResult;
                  }
                  else
                  {
                    event_item.Foreground = ItemNormalBrush;
                    event_item.ToolTip = null;
                  }
                }
              }
              //Build the sub tree items
              UpdateTreeLeafs(event_item, Parameters.Project.EventMapping[ev]);
            }
          }
        }
      }
      // Runs after the leaves exist so that recolouring and menu attachment see the current items.
      UpdateImportedEvents();
      AddContextMenu();
    }
    /// <summary>
    /// Selects the device header whose text equals modelName and collapses every other device
    /// header.
    /// </summary>
    public void UpdateSelectedModelNameInList(string modelName)
    {
      foreach (TreeViewItem item in itemDevices)
        if (item.Header.Equals(modelName))
        {
          try
          {
            item.Focus();
          }
          catch { }
          try
          {
            item.IsSelected = true;
          }
          catch { }
        }
        else
          item.IsExpanded = false;
    }
    
    /// <summary>
    /// Finds headers on the same device whose header text equals the event's Name, then expands the
    /// path to each one and focuses and selects it.
    /// </summary>
    protected override void OnHidElementClicked(HidEvent ev, HidCommand cmd)
    {
      foreach (TreeViewItem item in itemButtonsMain)
      {
        HidEvent itemEv = (HidEvent)item.DataContext;
        if (itemEv.deviceNumber == ev.deviceNumber)
          if (item.Header.Equals(ev.Name))
          {
            ExpandTreeBranch(item);

            try
            {
              item.Focus();
            }
            catch { }
            try
            {
              item.IsSelected = true;
            }
            catch { }
        }
      }
    }
    /// <summary>
    /// True only when the event names match, the event counts match and each pair of events at the
    /// same index matches. A pair that CompareTo rejects still matches when either side has type
    /// Unknown and the two agree apart from type. For example, [A Down] and [A Unknown] match; with
    /// differing counts, the common prefix is still compared but the result is already false.
    /// </summary>
    public bool CommandsMatch(HidCommand cmd1, HidCommand cmd2)
    {
      bool match = true;
      match &= (cmd1.EventName == cmd2.EventName);
      match &= (cmd1.Events.Count == cmd2.Events.Count);
      for (int i = 0; i < Math.Min(cmd1.Events.Count, cmd2.Events.Count); i++)
      {
        bool bEventMatch = (cmd1.Events[i].CompareTo(cmd2.Events[i]) == 0);
        if (!bEventMatch)
        {
          //Ignore event type if one is null event when comparing commands
          if ((cmd1.Events[i].typeEvent == HidEvent.enEventType.Unknown)
            || (cmd2.Events[i].typeEvent == HidEvent.enEventType.Unknown))
            bEventMatch = (cmd1.Events[i].CompareToNoEventType(cmd2.Events[i]) == 0);
        }
        match &= bEventMatch;
      }
      return match;
    }
    /// <summary>
    /// Colours each imported command leaf: the used colour when any command listed under a non-null
    /// mapping key matches it through CommandsMatch, otherwise the normal colour.
    /// </summary>
    protected void UpdateImportedEvents()
    {
      foreach (TreeViewItem itemEventGroup in itemImportedEventGroups)
      {
        //These should be the events in one group
        foreach (TreeViewItem item in itemEventGroup.Items)
        {
          HidCommand cmd = item.DataContext as HidCommand;
          if (cmd != null)
          {
            //Get the list of all the commands used in the event mapping
            bool found = false;
            foreach (HidEvent ev in Parameters.Project.EventMapping.Keys)
            {
              if (!ev.IsNullEvent)
              {
                foreach (HidCommand cmd2 in Parameters.Project.EventMapping[ev])
                {
                  if (CommandsMatch(cmd, cmd2))
                  {
                    found = true;
                    // Leaves only the inner loop; later keys are still scanned, which cannot
                    // change a found result.
                    break;
                  }
                }
              }
            }
            if (found)
            {
              item.Foreground = ItemUsedBrush;
            }
            else
            {
              item.Foreground = ItemNormalBrush;
            }
          }
        }
      }
    }
    /// <summary>
    /// Gives a context menu only to items without one, so repeated UpdateMapping calls do not stack
    /// handlers. Device headers get expand and collapse only, control headers get Paste only in
    /// non-advanced mode (matching the paste rule), and Press/Release items get Paste as well.
    /// </summary>
    protected void AddContextMenu()
    {
      foreach (TreeViewItem item in itemDevices)
      {
        if (item.ContextMenu == null)
        {
          TreeItemContextMenu menu = new TreeItemContextMenu(item);
          menu.ExpandTree += new RoutedEventHandler(menu_ExpandTree);
          menu.CollapseTree += new RoutedEventHandler(menu_CollapseTree);
          menu.HasCopy = false;
          menu.HasPaste = false;
          item.ContextMenu = menu;
          item.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(item_MouseDown);
        }
      }
      foreach (TreeViewItem item in itemButtonsMain)
      {
        if (item.ContextMenu == null)
        {
          TreeItemContextMenu menu = new TreeItemContextMenu(item);
          menu.ExpandTree += new RoutedEventHandler(menu_ExpandTree);
          menu.CollapseTree += new RoutedEventHandler(menu_CollapseTree);
          menu.PasteHidCommand += new RoutedEventHandler(menu_PasteHidCommand);
          menu.HasCopy = false;
          menu.HasPaste = !IsAdvancedMode;
          item.ContextMenu = menu;
          item.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(item_MouseDown);
        }
      }
      foreach (TreeViewItem item in itemButtons)
      {
        if (item.ContextMenu == null)
        {
          TreeItemContextMenu menu = new TreeItemContextMenu(item);
          menu.ExpandTree += new RoutedEventHandler(menu_ExpandTree);
          menu.CollapseTree += new RoutedEventHandler(menu_CollapseTree);
          menu.PasteHidCommand += new RoutedEventHandler(menu_PasteHidCommand);
          menu.HasCopy = false;
          item.ContextMenu = menu;
          item.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(item_MouseDown);
        }
      }

    }

    /// <summary>
    /// Leaf menus offer Copy and Paste with no expand or collapse; leaves of imported commands
    /// cannot be pasted over.
    /// </summary>
    protected void AddLeafContextMenu(TreeViewItem item, HidCommand associatedCmd)
    {
      TreeItemContextMenu menu = new TreeItemContextMenu(item);
      menu.CopyHidCommand +=new RoutedEventHandler(menu_CopyHidCommand);
      menu.PasteHidCommand += new RoutedEventHandler(menu_PasteHidCommand);
      menu.HasExpandCollapse = false;
      item.ContextMenu = menu;
      if (associatedCmd.IsImportedCommand)
      {
        menu.HasPaste = false;
      }
      item.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(item_MouseDown);
    }
    
    /// <summary>
    /// Runs on right press before the menu opens: Paste is enabled only if something was copied,
    /// and items with children get the expand/collapse entry set to the opposite of their current
    /// state.
    /// </summary>
    private void item_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {

      TreeViewItem itemSrc = e.Source as TreeViewItem;
      TreeItemContextMenu menu = itemSrc.ContextMenu as TreeItemContextMenu;
      if (menu == null)
        return;
      menu.IsPasteEnabled = (copiedCommand == null) ? false : true;
      if (itemSrc.HasItems)
        menu.IsExpand = !itemSrc.IsExpanded;
    }
    /// <summary>
    /// Linear search of the parent's children by HidCommand.CompareTo; returns -1 when no child
    /// carries an equal command.
    /// </summary>
    protected int GetCommandItemIndex(TreeViewItem parent, HidCommand cmd)
    {
      for (int i = 0; i < parent.Items.Count; i++)
      {
        if (parent.Items[i] is TreeViewItem)
        {
          TreeViewItem subItem = parent.Items[i] as TreeViewItem;
          if ((subItem.DataContext != null) && (subItem.DataContext is HidCommand) && (cmd.CompareTo(subItem.DataContext as HidCommand) == 0))
          {
            return i;
          }
        }
      }
      return -1;
    }
    /// <summary>
    /// In advanced mode the label starts with the layer names followed by one space; when
    /// LayerNames is empty no leading space is added.
    /// </summary>
    protected string GetLeafCommandName(HidCommand cmd)
    {
      string cmdName = "";
      if (IsAdvancedMode)
      {
        string layers = cmd.LayerNames();
        if (layers != "") layers += " ";
        cmdName = layers + cmd.NameAppendedData + cmd.ToString();
      }
      else
      {
        cmdName = cmd.NameAppendedData + cmd.ToString();
      }
      return cmdName;
    }

    /// <summary>
    /// A leaf gets its command's comment as tooltip when that comment is non-empty, drag and
    /// double-click handlers, and the leaf context menu.
    /// </summary>
    protected TreeViewItem BuildTreeLeaf( HidCommand cmd)
    {
      TreeViewItem item = new TreeViewItem();
      item.Header = GetLeafCommandName(cmd);
      item.DataContext = cmd;
      if ((cmd.Comment != null) && (cmd.Comment != ""))
        item.ToolTip = cmd.Comment;

      //Add drag options to each item
      item.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnTreeElementPreviewMouseLeftButtonDown);
      item.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(OnTreeElementPreviewMouseLeftButtonUp);
      item.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(OnTreeElementPreviewMouseMove);
      item.PreviewMouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(OnTreeElementPreviewMouseDoubleClick);

      AddLeafContextMenu(item,cmd);

      return item;
    }

    /// <summary>
    /// Makes the parent's children mirror the commands list in three passes: remove stale children,
    /// insert missing ones at their target index, then reorder. It then selects the last newly
    /// inserted leaf and shows or hides the branch depending on whether any children remain.
    /// </summary>
    protected void UpdateTreeLeafs(TreeViewItem parent, List<HidCommand> commands)
    {

      //Cleanup old items
      int i = 0;
      TreeViewItem childItem;
      HidCommand childCommand;
      // Removal uses List.Contains on the command objects; i-- after RemoveAt re-checks the child
      // that shifted into slot i. For example, children [A,B,C] with commands [C] remove A, then
      // B, and keep C.
      for (; i < parent.Items.Count; i++)
      {
        childItem = parent.Items[i] as TreeViewItem;
        childCommand = childItem.DataContext as HidCommand;
        if (!commands.Contains(childCommand))
        {
          parent.Items.RemoveAt(i);
          i--;
        }
      }

       //Add new items and update existing
       i = 0;
       TreeViewItem selectedItem = null; 
       // Insert at i stays in range because every earlier command already has a child by the time
       // index i is reached.
       for (; i < commands.Count; i++)
       {
         int j = GetCommandItemIndex(parent, commands[i]);
         if (j == -1)
         {
           TreeViewItem item = BuildTreeLeaf(commands[i]);
           parent.Items.Insert(i,item);
           // When several leaves are added, the last one inserted is the one selected below.
           selectedItem = item;
         }
       }
       //make sure the order is matching
      bool once;
        // Repeats passes until one moves nothing. For example, children [B,A] with commands [A,B]:
        // the first pass moves A from index 1 to 0, giving [A,B]; the second pass changes nothing
        // and the loop ends.
        do
        {
          once = false;
          for (i = 0; i < commands.Count; i++)
          {
            //i is target index, j is current index
            int j = GetCommandItemIndex(parent, commands[i]);
            if (j != i)
            {
              TreeViewItem item = parent.Items[j] as TreeViewItem;
              parent.Items.RemoveAt(j);
              parent.Items.Insert(i, item);
              once = true;
            }
          }
        } while (once);
 
        //Set selection 
      if (selectedItem != null)
      {
        // Selection is attempted only while the tree is on screen.
        if (EventsTree.IsVisible)
          SetSelectedLeaf(selectedItem);
      }


        if (parent.Items.Count > 0)
        {
          ShowTreeBranch(parent);
        }
        else
          HideTreeBranch(parent);
    }
   
    /// <summary>
    /// Needs a header for HidEvent.NullEvent and returns false without it. It groups the project's
    /// unassigned commands and either lists them flat under that header or adds one child per
    /// non-empty group.
    /// </summary>
    protected bool BuildImportedEventsTree(List<HidCommand> events)
    {
      TreeViewItem importedEventsRootItem = GetButtonMainItem(HidEvent.NullEvent);
      if (importedEventsRootItem == null)  //not found
        return false;
      //Split the events by group key of each event
      Dictionary<HidEvent, List<HidCommand>> CommandGroups = GroupCommandsList(Parameters.Project.UnassignedEvents);

      // Old children and group items are dropped first, so a rebuild never mixes in earlier
      // imports.
      importedEventsRootItem.Items.Clear();
      itemImportedEventGroups.Clear();
      
      // Without grouping, the leaves come from the mapping's NullEvent list, and the root item
      // itself is registered as the only group so UpdateImportedEvents recolours its leaves.
      if(!CheckGroupEventsNeeded(CommandGroups)) //If we don't need groups, just add everything to one
      {
        UpdateTreeLeafs(importedEventsRootItem, Parameters.Project.EventMapping[HidEvent.NullEvent]);
        itemImportedEventGroups.Add(importedEventsRootItem);
      }
      else
      {
        // The root is hidden while groups are built and shown again by ShowTreeBranch afterwards.
        HideTreeBranch(importedEventsRootItem);
        foreach (HidEvent key in CommandGroups.Keys)
        {
          // Empty groups, such as a Generic group with nothing in it, get no item.
          if (CommandGroups[key].Count != 0)
          {
            TreeViewItem itemGroup = new TreeViewItem();
            itemGroup.Header = key.Name;
            itemGroup.DataContext = key;
            TreeItemContextMenu menu = new TreeItemContextMenu(itemGroup);
            menu.ExpandTree += new RoutedEventHandler(menu_ExpandTree);
            menu.CollapseTree += new RoutedEventHandler(menu_CollapseTree);
            menu.HasCopy = false;
            menu.HasPaste = false;
            itemGroup.ContextMenu = menu;
            itemGroup.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(item_MouseDown);
            
            foreach (HidCommand cmd in CommandGroups[key])
            {
              TreeViewItem item = BuildTreeLeaf(cmd);
              itemGroup.Items.Add(item);
            }
            itemImportedEventGroups.Add(itemGroup);
            importedEventsRootItem.Items.Add(itemGroup);

          }
        }

        ExpandTreeBranch(importedEventsRootItem);
        ShowTreeBranch(importedEventsRootItem);
      }
      
      // Selects the root and scrolls it into view once the branch is built.
      if (importedEventsRootItem != null)
        SetSelectedLeaf(importedEventsRootItem);
      importedEventsRootItem.BringIntoView();
      return true;
    }

    //Cancel right button clicks, some ctrls can't work with OnMouseLeftButtonDown
    private void OnTreeElementPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;
      return;
    }

    private void OnTreeElementPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // A double-click raises the selected event with the command and its owning event from the
      // project mapping.
      HidCommand cmd = (sender as TreeViewItem).DataContext as HidCommand;
      HidEvent evAssign = Parameters.Project.EvMapGetCommandKey(cmd);
      RaiseHidElementSelectedEvent(evAssign, cmd);

    }

    /// <summary>
    /// Once the left button has moved farther than the system drag threshold, the leaf's command
    /// and its parent's event are packed as a KeyValuePair under the "HidPair" format. The parent
    /// is a header or a Press/Release item, so its DataContext is the event; DoDragDrop returns
    /// only after the drop ends.
    /// </summary>
    private void OnTreeElementPreviewMouseMove(object sender, MouseEventArgs e)
    {
      if (dragPointSource != sender)
        return;
      Point mousePos = e.GetPosition(null);
      Vector diff = startPoint - mousePos;

      if (e.LeftButton == MouseButtonState.Pressed)
      {
        if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance
        || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
        {
          TreeViewItem event_item = sender as TreeViewItem;
          TreeViewItem button_item = event_item.Parent as TreeViewItem;
          HidCommand cmd = event_item.DataContext as HidCommand;
          HidEvent ev = button_item.DataContext as HidEvent;
          KeyValuePair<HidEvent, HidCommand> pair = new KeyValuePair<HidEvent, HidCommand>(ev, cmd);
          DataObject dtObj = new DataObject("HidPair", pair);
          DragDrop.DoDragDrop(EventsTree, dtObj, DragDropEffects.All);
          dragPointSource = null;
        }
      }
    }

    private void OnTreeElementPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Records the press and captures the mouse so move and release events keep reaching this
      // leaf.
      dragPointSource = sender;
      startPoint = e.GetPosition(null);

      if (sender is TreeViewItem)
        Mouse.Capture(sender as TreeViewItem);
    }

    private void OnTreeElementPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      dragPointSource = null;
      // Capture is released only if this leaf still owns it.
      if (sender == Mouse.Captured)
        Mouse.Capture(null);

    }

    private void OnClickBtnSort(object sender, RoutedEventArgs e)
    {
    }

    private void OnClickBtnSearch(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// .ttm files are read by ImportedEventsParser and .fcf files by
    /// ProjectConfig.ImportEventsFromFile. The extension is compared exactly, so any other spelling
    /// leaves the list null and nothing changes.
    /// </summary>
    private void OnClickBtnLoadEvents(object sender, RoutedEventArgs e)
    {
      OpenFileDialog dlg = new OpenFileDialog();

      string strPath = "";
      dlg.CheckFileExists = true;
      dlg.DefaultExt = ".ttm";
      dlg.Filter = "Fast configuration file (*.ttm*) | *.ttm| Target Configuration Files(*.fcf*) | *.fcf";

      // The nullable result of ShowDialog is cast to bool.
      if ((bool)dlg.ShowDialog())
      {
        List<HidCommand> events = null;

        strPath = dlg.FileName;
        string ext = System.IO.Path.GetExtension(strPath);
        if (ext == ".ttm")
        {
          ImportedEventsParser fileEvents = new ImportedEventsParser(strPath);
          events = fileEvents.ImportedEvents;
        }
        else if (ext == ".fcf")
        {
          events = ProjectConfig.ImportEventsFromFile(strPath);
        }
          
        // An empty or failed import keeps the previous unassigned commands untouched.
        if ((events == null) || (events.Count == 0))
          return;

       
        // A successful import replaces the unassigned list, then rebuilds and recolours the
        // imported branch.
        Parameters.Project.UnassignedEvents.Clear();
        Parameters.Project.UnassignedEvents.AddRange(events);

        BuildImportedEventsTree( events);
        UpdateImportedEvents();
      }
    }

    private void OnClickBtnEdit(object sender, RoutedEventArgs e)
    {

    }

    private static T FindAnchestor<T>(DependencyObject current)
        where T : DependencyObject
    {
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

    /// <summary>
    /// Same press and capture bookkeeping as the tree leaves, used for dragging from the
    /// new-command button.
    /// </summary>
    private void OnPreviewLeftMouseButtonDownBtnNewEvent(object sender, MouseButtonEventArgs e)
    {
      dragPointSource = sender;
      startPoint = e.GetPosition(null);

      if (sender is UIElement)
        Mouse.Capture(sender as UIElement);
    }



    private void OnPreviewLeftMouseButtonUpBtnNewEvent(object sender, MouseButtonEventArgs e)
    {
      if (sender == Mouse.Captured)
         Mouse.Capture(null);

      dragPointSource = null;
    }

    /// <summary>
    /// A drag from the new-command button carries a freshly constructed HidCommand under the
    /// "HidCommand" format.
    /// </summary>
    private void OnPreviewMouseMoveBtnNewEvent(object sender, MouseEventArgs e)
    {
      if (dragPointSource != sender)
        return;
      Point mousePos = e.GetPosition(null);
      Vector diff = startPoint - mousePos;

      if (e.LeftButton == MouseButtonState.Pressed)
      {
        if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance
        || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
        {
          HidCommand cmd = new HidCommand();
          DataObject dtObj = new DataObject("HidCommand", cmd);
          DragDrop.DoDragDrop(BtnNewEvent, dtObj, DragDropEffects.All);
          dragPointSource = null;
        }
      }

    }

    /// <summary>
    /// Moves the selected command one place earlier by removing it and reinserting it at index - 1
    /// (index 2 goes to 1); index 0 is left alone. UpdateTreeLeafs moves existing items instead of
    /// rebuilding them, so item1 is still in the tree to reselect.
    /// </summary>
    private void OnClickBtnUp(object sender, RoutedEventArgs e)
    {
      if (EventsTree.SelectedItem == null)      
        return;

      TreeViewItem item1 = EventsTree.SelectedItem as TreeViewItem;
      HidCommand cmd = item1.DataContext as HidCommand;
      HidEvent ev = Parameters.Project.EvMapGetCommandKey(cmd);
      int evind = Parameters.Project.EvMapGetIndex(ev, cmd);
      if (evind == 0)
        return;
      
      Parameters.Project.EvMapRemoveEntry(ev, cmd);
      Parameters.Project.EvMapInsertEntry(ev, cmd, evind - 1);
      UpdateMapping();
      SetSelectedLeaf(item1);
    }

    private void OnClickBtnDown(object sender, RoutedEventArgs e)
    {
      if (EventsTree.SelectedItem == null)      
        return;

      TreeViewItem item1 = EventsTree.SelectedItem as TreeViewItem;
      HidCommand cmd = item1.DataContext as HidCommand;
      HidEvent ev = Parameters.Project.EvMapGetCommandKey(cmd);
      int evind = Parameters.Project.EvMapGetIndex(ev, cmd);
      // The last command in the event's list cannot move down; otherwise it is reinserted at index
      // + 1.
      if (evind == Parameters.Project.EventMapping[ev].Count - 1)
        return;
      
      Parameters.Project.EvMapRemoveEntry(ev, cmd);
      Parameters.Project.EvMapInsertEntry(ev, cmd, evind + 1);
      UpdateMapping();
      SetSelectedLeaf(item1);
    }

    private void OnClickBtnDelete(object sender, RoutedEventArgs e)
    {
      DeleteItem();
    }

    /// <summary>
    /// Requires a tree selection even when an item is passed in, and refuses items with children.
    /// It returns true once the question is shown, whatever the answer; only Yes removes the
    /// command, re-syncs the tree and raises the deleted event.
    /// </summary>
    private bool DeleteItem(TreeViewItem item = null)
    {
      if (EventsTree.SelectedItem == null)      
        return false;

      if (item == null)
        item = EventsTree.SelectedItem as TreeViewItem;

      if (item.HasItems)
        return false;

      FastMessageBoxResult result = FastMessageBox.Show(TargetLauncher.AppWindow, FastBasic.Properties.Resources.ids_fw_se_QuestionMessage_Text, FastBasic.Properties.Resources.ids_fw_fnc_QuestionTitle_Text.ToUpper(), FastMessageBoxButton.YesNo, FastMessageBoxImage.Question);
      if (result == FastMessageBoxResult.Yes)
      {

        HidCommand cmd = item.DataContext as HidCommand;
        HidEvent ev = Parameters.Project.EvMapGetCommandKey(cmd);
        Parameters.Project.EvMapRemoveEntry(ev, cmd);
        UpdateMapping();
        RaiseHidElementDeletedEvent(ev, cmd);
      }
      return true;
    }

    /// <summary>
    /// Delete, Up and Down are disabled for anything other than a visible command leaf; a leaf
    /// raises the selected event and gets its buttons set by position.
    /// </summary>
    private void OnEventsTreeSlectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      TreeViewItem item = EventsTree.SelectedItem as TreeViewItem;
      if (item == null)
        return;
      if (item == previousSelectedItem)
        return;

      if ((item.HasItems)
        || (item.Visibility != Visibility.Visible)
        || (item.DataContext == null)
         || (!(item.DataContext is HidCommand)))
      {
        BtnDelete.IsEnabled = false;
        BtnUp.IsEnabled = false;
        BtnDown.IsEnabled = false;

      }
      else
      {
        HidCommand cmd = item.DataContext as HidCommand;
        HidEvent ev = Parameters.Project.EvMapGetCommandKey(cmd);
        RaiseHidElementSelectedEvent(ev, cmd);
        EnableDisableMoveButtons(item);

        BtnDelete.IsEnabled = true;
      }
      previousSelectedItem = item;
    }
    /// <summary>
    /// Imported commands disable all three buttons, Delete included. Up is off for the first child
    /// and Down for the last; a single child disables both.
    /// </summary>
    private void EnableDisableMoveButtons(TreeViewItem item)
    {
      if ((item.HasItems)
        ||(item.Visibility != Visibility.Visible)
        || (item.DataContext == null)
        || (!(item.DataContext is HidCommand))
        || ((item.DataContext as HidCommand).IsImportedCommand))
      {
        BtnDelete.IsEnabled = false;
        BtnUp.IsEnabled = false;
        BtnDown.IsEnabled = false;
        return;
      }
      if (item.Parent == null || (!(item.Parent is TreeViewItem)))
      {
        BtnUp.IsEnabled = BtnDown.IsEnabled = false;
        return;
      }
      TreeViewItem parent = item.Parent as TreeViewItem;
      if (parent.Items.Count == 0)
      {
        BtnUp.IsEnabled = BtnDown.IsEnabled = false;
        return;
      }
      if (parent.Items[0] == item)
      {
        BtnUp.IsEnabled = false;
      }
      else
        BtnUp.IsEnabled = true;

      if (parent.Items[parent.Items.Count - 1] == item)
      {
        BtnDown.IsEnabled = false;
      }
      else
        BtnDown.IsEnabled = true;
    }

    private void OnKeyDownEventsTree(object sender, KeyEventArgs e)
    {
      Key key = e.Key;
      switch (key)
      {
        // The Delete key goes through the same confirmation as the Delete button.
        case Key.Delete:
          //Just delete it (after verification)
          DeleteItem();
          break;

      }
    }
    /// <summary>
    /// Groups are used only with at least 10 unassigned commands, more than one group and an
    /// average of at least two commands per group. For example, 12 commands in 5 groups gives 10
    /// &lt;= 12, so groups are used; 7 groups gives 14 &gt; 12, so the list stays flat.
    /// </summary>
    private bool CheckGroupEventsNeeded( Dictionary<HidEvent, List<HidCommand>> cmdGroups)
    {
      if (Parameters.Project.UnassignedEvents.Count < 10)
        return false;
      //Do we need groups? single group is not needed
      if (cmdGroups.Keys.Count <= 1)
        return false;

      if ((cmdGroups.Keys.Count * 2) > Parameters.Project.UnassignedEvents.Count)
        return false;
      return true;

    }
    /// <summary>
    /// Buckets commands by GroupName in first-seen order. Blank names and one-member groups go to a
    /// "Generic" group, added first with NullEventExtended's typeIndex; each larger group gets a
    /// NullEventExtended clone named after the group, with typeIndex counting up from that base +
    /// 1.
    /// </summary>
    public static Dictionary<HidEvent, List<HidCommand>> GroupCommandsList(List<HidCommand> commandsList)
    {
      List<List<HidCommand>> keys = new List<List<HidCommand>>();
      List<HidCommand> genericGroup = new List<HidCommand>();
      
      foreach (HidCommand cmd in commandsList)
      {
        if ((cmd.GroupName == null) || (cmd.GroupName == ""))
        {
          genericGroup.Add(cmd);
          continue;
        }
        bool found = false;
        // Membership is found by comparing with the bucket's existing members; the first equal
        // GroupName settles it.
        foreach (List<HidCommand> key in keys)
        {
          foreach (HidCommand checkCmd in key)
          {
            if (cmd.GroupName == checkCmd.GroupName)
            {
              key.Add(cmd);
              found = true;
              break;
            }
          }
          if (found)
            break;
        }
        if (!found)
        {
          //New Group!
          List<HidCommand> newKey = new List<HidCommand>();
          newKey.Add(cmd);
          keys.Add(newKey);
        }

      }
      Dictionary<HidEvent, List<HidCommand>> result = new Dictionary<HidEvent, List<HidCommand>>();
      uint  index = HidEvent.NullEventExtended.typeIndex;

      //Add Generic group first
      foreach (List<HidCommand> newKey in keys)
      {
        // One-member groups join Generic after the blank-named commands, in first-seen order. For
        // example, two blank, A×1 and B×3 give Generic [blank, blank, A] and one group for B.
        if (newKey.Count <= 1)
          genericGroup.AddRange(newKey);
      }
      HidEvent eventGeneric = HidEvent.NullEventExtended.Clone();
      eventGeneric.Name = "Generic";
      result.Add(eventGeneric, genericGroup);

      // Generic keeps the base index, so named groups start one above it.
      index++;

      foreach (List<HidCommand> newKey in keys)
      {
        if (newKey.Count > 1)
        {
          //build the event, name it according to the groupName tag
          HidEvent generatedEvent = HidEvent.NullEventExtended.Clone();
          generatedEvent.Name = newKey[0].GroupName;
          generatedEvent.typeIndex = index;
          result.Add(generatedEvent,newKey);
          index++;
        }
      }
      return result;
    }

    
  }
}
