using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System;
using System.Collections.Generic;

using System.Linq;


using FastControl;

using FastBasic;


namespace FastWizard
{
    /// <summary>
    /// Control that edits the mapping between a HID control and its command.
    /// </summary>
    public partial class SelectParameters : HidElementHandlerUserControl
    {
        /// <summary>
        /// These events bubble, so a parent element can handle them with AddHandler.
        /// </summary>
        public static RoutedEvent ClickBtnDoneEvent = EventManager.RegisterRoutedEvent("ClickBtnDone",
                                                                                       RoutingStrategy.Bubble,
                                                                                       typeof(RoutedEventHandler),
                                                                                       typeof(SelectParameters));

        public static RoutedEvent ClickBtnClearEvent = EventManager.RegisterRoutedEvent("ClickBtnClear",
                                                                                        RoutingStrategy.Bubble,
                                                                                        typeof(RoutedEventHandler),
                                                                                        typeof(SelectParameters));

        public static RoutedEvent ClickBtnSaveEvent = EventManager.RegisterRoutedEvent("ClickBtnSave",
                                                                                       RoutingStrategy.Bubble,
                                                                                       typeof(RoutedEventHandler),
                                                                                       typeof(SelectParameters));
        public static RoutedEvent MappingUpdatedEvent = EventManager.RegisterRoutedEvent("MappingUpdated",
                                                                                         RoutingStrategy.Bubble,
                                                                                         typeof(RoutedEventHandler),
                                                                                         typeof(SelectParameters));
        public static RoutedEvent ScriptUpdatedEvent = EventManager.RegisterRoutedEvent("ScriptUpdated",
                                                                                        RoutingStrategy.Bubble,
                                                                                        typeof(RoutedEventHandler),
                                                                                        typeof(SelectParameters));
		public static RoutedEvent ViewScriptEvent = EventManager.RegisterRoutedEvent("ViewScript",
																					 RoutingStrategy.Bubble,
																					 typeof(RoutedEventHandler),
																					 typeof(SelectParameters));
   

        #region Members
        /// <summary>
        /// The current mapped HID control
        /// </summary>
        private HidEvent crtControl;
        /// <summary>
        /// The current mapped HID command
        /// </summary>
        private HidCommand crtCommand;
        /// <summary>
        /// The layer buttons
        /// </summary>
        private ToggleButton[] LayerButtons;
        /// <summary>
        /// True if the loaded row was a axmap1 type
        /// </summary>
        private bool bLoadedCommandIsAxmap1;
        /// <summary>
        /// TRUE if Advance mode is enabled
        /// </summary>
        private bool _bAdvancedMode = true;
        /// <summary>
        /// The current control commands mode
        /// </summary>
        private ParamMode _EventsMode;
        /// <summary>
        /// The current type of command list
        /// </summary>
        protected enum ParamMode
        {
            /// <summary>
            /// Button type
            /// </summary>
            Button,
            /// <summary>
            /// All triggers are comandeed by a single event
            /// </summary>
            Axmap1,
            /// <summary>
            /// Each axis triger has its own event
            /// </summary>
            Axmap2,
        };


        /// <summary>
        /// Initializes a new instance of the <see cref="SelectParameters"/> class.
        /// </summary>
        public SelectParameters()
        {
            InitializeComponent();

            // LayerButtons and the DataContext values must be set before AdvancedMode below. Its
            // setter calls Clear, which walks LayerButtons, and the Layers property casts each
            // DataContext to HidLayer.enLayers.
            LayerButtons = new ToggleButton[] { LayerIToggle, LayerOToggle, LayerUToggle, LayerMToggle, LayerDToggle };
            LayerIToggle.DataContext = HidLayer.enLayers.I;
            LayerOToggle.DataContext = HidLayer.enLayers.O;
            LayerUToggle.DataContext = HidLayer.enLayers.U;
            LayerMToggle.DataContext = HidLayer.enLayers.M;
            LayerDToggle.DataContext = HidLayer.enLayers.D;

            // SetButtonCommand and BuildButtonsMap map combo items to event types through these
            // DataContext values.
            EventTypeItemPress.DataContext = HidEvent.enEventType.Down;
            EventTypeItemRelease.DataContext = HidEvent.enEventType.Up;
            EventTypeItemPulse.DataContext = HidEvent.enEventType.Pulse;
            EventTypeItemHold.DataContext = HidEvent.enEventType.Hold;

            EventDelay.Value = -1;

            AdvancedMode = true;
            MappingMode = true;
        }


        /// <summary>
        /// Gets or sets the events mode.
        /// </summary>
        /// <value>
        /// The events mode.
        /// </value>
        protected ParamMode EventsMode
        {
            get { return _EventsMode; }
            set
            {
                _EventsMode = value;

                UIElement[] hideAll = new UIElement[]
                {
                    LabelEventName,LabelKeyCommand,LabelType,LabelDelay,
                    LabelSequence, LabelComment

                };
                UIElement[] hideBtnUp = new UIElement[]
                {
                    LabelEventName,LabelKeyCommandUp,LabelKeyCommandCenter,LabelKeyCommandDown,
                    LabelMarkers, LabelComment

                };// Triggers
                UIElement[] hideBtnDown = new UIElement[]
                {
                    LabelEventName,LabelKeyCommand,LabelType,LabelDelay,
                    LabelComment, LabelAxis

                };// AxesTrigger

                UIElement[] toHide = null;


                // Each ParamMode value needs a case here; otherwise toHide stays null and the loop
                // below throws.
                switch (_EventsMode)
                {
                    case ParamMode.Button:
                        BorderControlButtonType.Visibility = Visibility.Visible;
                        BorderControlAxmapType.Visibility = Visibility.Collapsed;
                        toHide = hideAll;
                        break;
                    case ParamMode.Axmap1:
                        BorderControlButtonType.Visibility = Visibility.Collapsed;
                        BorderControlAxmapType.Visibility = Visibility.Visible;
                        toHide = hideBtnUp;
                        break;
                    case ParamMode.Axmap2:
                        BorderControlButtonType.Visibility = Visibility.Collapsed;
                        BorderControlAxmapType.Visibility = Visibility.Visible;
                        toHide = hideBtnDown;
                        break;
                }


                // The mode arrays hold the labels whose rows stay visible, despite their names.
                // Every child of GridEventData is collapsed first. Then every child sharing a
                // Grid.Row with a listed label is shown, which brings back the label's value
                // editor too. Button mode shows rows 0, 1, 5, 6, 8 and 9; Axmap1 shows 0, 2, 3, 4,
                // 7 and 9; Axmap2 shows 0, 1, 5, 6, 9 and 10. A new row in GridEventData must have
                // its label added to each array that should show it.
                foreach (UIElement c in GridEventData.Children)
                {
                    c.Visibility = Visibility.Collapsed;
                }

                foreach (UIElement c in toHide)
                {
                    int ch = Grid.GetRow(c);
                    foreach (UIElement d in GridEventData.Children)
                    {
                        int dh = Grid.GetRow(d);
                        if (dh == ch)
                        {
                            d.Visibility = Visibility.Visible;
                        }
                    }
                }

                // The ranges depend on the mode, so they are refreshed on every mode change.
                SetInvalidRanges();
            }
        }

        /// <summary>
        /// Sets the invalid ranges.
        /// </summary>
		protected void SetInvalidRanges()
        {
            // Trigger ranges exist only for Axmap2 commands on axis controls; in every other case
            // the slider shows none.
            if (EventsMode != ParamMode.Axmap2 || crtControl == null || crtControl.typeControl != HidEvent.enControlType.Axis)
            {
                AxesTriggerValues.ClearRanges();
                return;
            }

            List<int> start = new List<int>();
            List<int> stop = new List<int>();

            HidEvent key = crtControl.Clone();

            // Axis mappings are always saved under a Down key (see BuildAxmap1 and BuildAxmap2),
            // so a control with no event type yet is looked up as Down.
            if (key.typeEvent == HidEvent.enEventType.Unknown)
            {
                key.typeEvent = HidEvent.enEventType.Down;
            }
            // No mapping under this key means there is nothing to compare against.
            if (!(Parameters.Project.EventMapping.ContainsKey(key)))
            {
                return;
            }
            HidLayerKeyList crtLayers = Layers;
            // the range of the current edited command shoud be excluded
            AxesTriggerValues.SetCurrentRange(0, 0);
            {
                foreach (HidCommand candidatCommand in Parameters.Project.EventMapping[key])
                {
                    // Axmap1 commands use a marker count, not a trigger range, so they take no
                    // part in range checks.
                    if (candidatCommand.IsAxmap1Command)
                    {
                        continue;
                    }
                    // The edited command is shown as its own range rather than a blocked one. It
                    // was reset to 0..0 above, for the case where it is not in this list.
                    if (crtCommand == candidatCommand)
                    {
                        AxesTriggerValues.SetCurrentRange(candidatCommand.triggerRange.Start,
                                                          candidatCommand.triggerRange.Stop);
                        continue;
                    }
                    // compatible layers
                    if ((candidatCommand.Layers.Key & crtLayers.Key) == crtLayers.Key ||
                        (candidatCommand.Layers.Key & crtLayers.Key) == candidatCommand.Layers.Key)
                    {
                        start.Add(candidatCommand.triggerRange.Start);
                        stop.Add(candidatCommand.triggerRange.Stop);
                    }
                }
            }
            // These ranges cover other Axmap2 commands on the same key whose layers are compatible
            // with the selected ones.
            AxesTriggerValues.SyncRange(start, stop);
        }

        /// <summary>
        /// Updates the events mode.
        /// </summary>
        protected void UpdateEventsMode()
        {
            // select from axis events
            if ((crtControl != null && crtControl.typeControl == HidEvent.enControlType.Axis))
            {
                // An unbound axis follows the Axmap1 toggle; a bound one follows the type of its
                // loaded command.
                bool bAxmap1 = false;

                // update the mode to reflect the type of rule allready in place
                if (crtCommand == null || crtCommand.Events.Count == 0)
                {
                    // the currently unbound buton
                    bAxmap1 = ControlAxmap1Toggle.IsChecked.Value;
                }
                else
                {
                    bAxmap1 = crtCommand.IsAxmap1Command;
                }
                if (bAxmap1)
                {
                    EventsMode = ParamMode.Axmap1;
                }
                else
                {
                    EventsMode = ParamMode.Axmap2;
                }
                return;
            }

            EventsMode = ParamMode.Button;
            return;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether [advanced mode].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [advanced mode]; otherwise, <c>false</c>.
        /// </value>
        public Boolean AdvancedMode
        {
            get { return _bAdvancedMode; }
            set
            {
                _bAdvancedMode = value;

                // control the visible aspects
                Visibility vis = _bAdvancedMode ? Visibility.Visible : Visibility.Collapsed;

                LabelLayers.Visibility = vis;
                GridLayers.Visibility = vis;

                SeparatorRectangle.Visibility = vis;
                GridControlEventType.Visibility = vis;

                BtnEditLayers.Visibility = vis;

                // Every assignment clears the editor, even to the same value, so any unsaved edit
                // is lost.
                Clear();
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether [mapping mode].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [mapping mode]; otherwise, <c>false</c>.
        /// </value>
        public bool MappingMode
        {
            // There is no backing field. The mode is read from GridMapping's visibility, so only
            // this setter should change that visibility.
            get { return GridMapping.Visibility == Visibility.Visible; }
            set
            {
                if (value)
                {
                    GridMapping.Visibility = Visibility.Visible;
                    GridEditLayer.Visibility = Visibility.Collapsed;
                    BtnEditLayers.IsEnabled = true;
                    AllowDrop = true;
                }
                else
                {
                    GridMapping.Visibility = Visibility.Collapsed;
                    GridEditLayer.Visibility = Visibility.Visible;
                    BtnEditLayers.IsEnabled = false;
                    // AllowDrop is inherited, but the layer borders set their own AllowDrop and
                    // still accept drops.
                    AllowDrop = false;
                }
            }
        }


        /// <summary>
        /// Clers the display to initial state.
        /// </summary>
        public void Clear()
        {
            crtControl = null;
            crtCommand = null;

            foreach (ToggleButton t in LayerButtons)
            {
                t.IsChecked = true;
            }
            ControlPressToggle.IsChecked = true;
            ControlReleaseToggle.IsChecked = false;

            ControlAxmap1Toggle.IsChecked = false;
            ControlAxmap2Toggle.IsChecked = true;

            // crtControl is null at this point, so SetHidCommand(null) leaves the Axmap toggles'
            // enabled state unchanged.
            SetHidCommand(null);
            // SetHidControl(null) stores a blank control. CheckVisuals may return early for it,
            // before UpdateEventsMode runs, which is why EventsMode is set below by hand.
            SetHidControl(null, true);

            CheckSequence.IsChecked = false;
            EventDelay.IsEnabled = true;

            // always show the test button
            BtnTestController.Visibility = Visibility.Visible;

            // force the command, as this is not ocncluded by the Layer toggle events
            // no command is known
            EventsMode = ParamMode.Button;

            // enable Mapping mode
            MappingMode = true;

            CheckVisuals();
        }

        #endregion

        #region Setup Commands

        /// <summary>
        /// Sets the control that triggers the current HID commands
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="bCheckVisuals">if set to <c>true</c> checks visual status.</param>
        public void SetHidControl(HidEvent control, bool bCheckVisuals = true)
        {
            // A null control becomes a blank HidEvent, so crtControl is not null after this call.
            // A null event is ignored and the previous control stays current.
            if (control == null)
            {
                control = new HidEvent();
            }
            else if (control.IsNullEvent)
            {
                // do not set an null event
                return;
            }
            // copy
            crtControl = control;
            // update visual
            ControlText.Text = control.ToString();

            // Only Down and Up move the Press/Release toggles; any other event type leaves them as
            // they were.
            switch (control.typeEvent)
            {
                case HidEvent.enEventType.Down:
                    ControlPressToggle.IsChecked = true;
                    ControlReleaseToggle.IsChecked = false;
                    break;

                case HidEvent.enEventType.Up:
                    ControlPressToggle.IsChecked = false;
                    ControlReleaseToggle.IsChecked = true;
                    break;
            }
            if (bCheckVisuals)
            {
                CheckVisuals();
            }
        }


        /// <summary>
        /// Sets the HID command, that is triggered by the opening control.
        /// </summary>
        /// <param name="cmd">The command.</param>
        public void SetHidCommand(HidCommand cmd)
        {
            // A null command loads a blank HidCommand. A non-null command dereferences crtControl,
            // so SetHidControl must have run first.
            if (cmd == null)
            {
                cmd = new HidCommand();
                // on clear just update visual information
                ResetVisuals(cmd);
                // Request editing the commands for both mode
                if (crtControl != null && crtControl.typeControl == HidEvent.enControlType.Axis)
                {
                    // With no command loaded, both modes are offered so the user can pick Axmap1
                    // or Axmap2.
                    ControlAxmap1Toggle.IsEnabled = true;
                    ControlAxmap2Toggle.IsEnabled = true;
                }
            }
            else if (crtControl.typeControl == HidEvent.enControlType.Axis)
            {
                // A loaded axis command locks the mode: only its own Axmap toggle stays enabled.
                // OnClickControlType then keeps that toggle checked.
                bLoadedCommandIsAxmap1 = cmd.IsAxmap1Command;

                // allow user select only one mode axmap 1 or axmap2
                if (bLoadedCommandIsAxmap1)
                {
                    ControlAxmap1Toggle.IsEnabled = true;
                    ControlAxmap2Toggle.IsEnabled = false;
                }
                else
                {
                    ControlAxmap1Toggle.IsEnabled = false;
                    ControlAxmap2Toggle.IsEnabled = true;
                }
            }
            // crtCommand must be set before SetAxmap2Command, which reads crtCommand.Layers.
            crtCommand = cmd;
            // SetButtonCommand always runs first and the mode-specific setter then overwrites the
            // fields both fill. For a non-axis control, SetAxmap2Command runs too, because a
            // button command is not Axmap1.
            SetButtonCommand(cmd);
            if (cmd.IsAxmap1Command)
            {
                SetAxmap1Command(cmd);
            }
            else
            {
                SetAxmap2Command(cmd);
            }

            // select the visual mode toggle
            if (cmd.IsAxmap1Command)
            {
                ControlAxmap1Toggle.IsChecked = true;
                ControlAxmap2Toggle.IsChecked = false;
            }
            else
            {
                ControlAxmap1Toggle.IsChecked = false;
                ControlAxmap2Toggle.IsChecked = true;
            }

            CheckVisuals();
        }

        /// <summary>
        /// Sets the visual aspect as if the key is recieved.
        /// </summary>
        /// <param name="cmd">The command.</param>
        private void ResetVisuals(HidCommand cmd)
        {
            TextEventName.Text = cmd.EventName;
            TextEventKey.Text = cmd.Events.ToString();

            CheckSequence.IsChecked = cmd.IsSequence;
            TextEventComment.Text = cmd.Comment;
            EventDelay.Value = cmd.Delay;

            // Index 0 is the Pulse item.
            ComboEventType.SelectedIndex = 0;


            // reset the 3xkeycommand selectors
            // The first three spare the axmap1 hint separator

            TextEventKeyUp.Text = cmd.SplitEvents[0].ToString();
            // SplitEvents must yield three lists even for a blank command.
            TextEventKeyCenter.Text = cmd.SplitEvents[1].ToString();
            TextEventKeyDown.Text = cmd.SplitEvents[2].ToString();

            EventTriggersNumber.Value = cmd.triggerRange.RangeCount;
        }

        /// <summary>
        ///  Sets the command for a button type mode
        /// </summary>
        /// <param name="cmd">The command.</param>
        private void SetButtonCommand(HidCommand cmd)
        {
            // Setting TextEventName.Text raises TextChanged, which runs CheckVisuals on a partly
            // loaded form. SetHidCommand calls CheckVisuals again once loading is done.
            TextEventName.Text = cmd.EventName;

            TextEventKey.Text = cmd.Events.ToString();
            TextEventKey.KeyCommand = cmd.Events;

            CheckSequence.IsChecked = cmd.IsSequence;
            // Setting IsChecked in code does not raise Click, so the handler is called directly to
            // update EventDelay.
            OnCheckSequenceClicked(CheckSequence, null);
            TextEventComment.Text = cmd.Comment;

            EventDelay.Value = cmd.Delay;
            // Commands without layers, such as blank or imported ones, keep the current layer
            // toggles.
            if (cmd.Layers.Count > 0)
            {
                this.Layers = cmd.Layers;
            }
            // Index 0 is Pulse. It stays selected when no item matches cmd.EventType.
            ComboEventType.SelectedIndex = 0;
            foreach (ComboBoxItem i in ComboEventType.Items)
            {
                if (i.DataContext is HidEvent.enEventType && (HidEvent.enEventType)(i.DataContext) == cmd.EventType)
                {
                    ComboEventType.SelectedItem = i;
                    break;
                }
            }

        }
        /// <summary>
        /// Sets the command for a AXMAP1 command type mode
        /// </summary>
        /// <param name="cmd">The command.</param>
        private void SetAxmap1Command(HidCommand cmd)
        {
            // Index 0 holds the Up keys, 1 the Center keys and 2 the Down keys.
            HidEventList upEvents = cmd.SplitEvents[0];
            HidEventList centerEvents = cmd.SplitEvents[1];
            HidEventList downEvents = cmd.SplitEvents[2];

            TextEventName.Text = cmd.EventName;

            TextEventKeyUp.Text = upEvents.ToString();
            TextEventKeyUp.KeyCommand = upEvents;

            TextEventKeyCenter.Text = centerEvents.ToString();
            TextEventKeyCenter.KeyCommand = centerEvents;

            TextEventKeyDown.Text = downEvents.ToString();
            TextEventKeyDown.KeyCommand = downEvents;

            TextEventComment.Text = cmd.Comment;

            EventTriggersNumber.Value = cmd.triggerRange.RangeCount;
            if (cmd.Layers.Count > 0)
            {
                this.Layers = cmd.Layers;
            }

        }
        /// <summary>
        /// Sets the command for a AXMAP2 command type mode
        /// </summary>
        /// <param name="cmd">The command.</param>
        private void SetAxmap2Command(HidCommand cmd)
        {
            TextEventName.Text = cmd.EventName;

            TextEventKey.Text = cmd.Events.ToString();
            TextEventKey.KeyCommand = cmd.Events;

            TextEventComment.Text = cmd.Comment;
            EventDelay.Value = cmd.Delay;

            if (cmd.Layers.Count > 0)
            {
                this.Layers = cmd.Layers;
            }

            ComboEventType.SelectedIndex = 0;
            foreach (ComboBoxItem i in ComboEventType.Items)
            {
                if (i.DataContext is HidEvent.enEventType && (HidEvent.enEventType)(i.DataContext) == cmd.EventType)
                {
                    ComboEventType.SelectedItem = i;
                    break;
                }
            }

            {
                // A command with events but no layers that carries a 0..0 range does not move the
                // slider. Any other range, or any command with layers, is applied.
                bool bIsAxmap1Import = crtCommand.Layers.Count == 0 && crtCommand.Events.Count != 0;
                if (!bIsAxmap1Import || cmd.triggerRange.Start != 0 || cmd.triggerRange.Stop != 0)
                {
                    AxesTriggerValues.SetRange(cmd.triggerRange.Start, cmd.triggerRange.Stop);
                }
            }
        }


        /// <summary>
        /// Sets the Layer HID Control
        /// </summary>
        /// <param name="ev">The event</param>
        public void SetLayerControl(HidEvent ev)
        {
        }

        #endregion

        #region Visual Aspects

        /// <summary>
        /// Checks the type of the combo for the event events.
        /// </summary>
        protected void CheckEventTypeCombo()
        {
            // if event is a button
            bool iseBtnEvent = true;
            bool iseLedEvent = false;
            bool iseLedIntenseEvent = false;

            if (crtCommand != null)
            {
                HidCommand cmd = crtCommand.Clone();
                cmd.Events = TextEventKey.KeyCommand;
                // The clone takes the keys from the text box, so the check follows the keys being
                // edited, not the saved ones. No keys at all count as a button command.
                iseBtnEvent = (TextEventKey.KeyCommand == null || TextEventKey.KeyCommand.Count == 0 || cmd.IsButtonCommand || cmd.IsLEDCommand);
                iseLedEvent = iseBtnEvent && cmd.IsLEDCommand;
                iseLedIntenseEvent = iseLedEvent && cmd.IsLEDIntensityCommand;
            }

            // Axmap1 commands are saved as Pulse, so the combo is left as it is.
            if (EventsMode == ParamMode.Axmap1)
            {
                // do not change in this mode. Id Pulse by design.
                return;
            }

            if (!iseBtnEvent)
            {
                // a Pulse event
                if (ComboEventType.SelectedItem != EventTypeItemPulse)
                {
                    // Changing SelectedItem raises SelectionChanged, which re-enters CheckVisuals.
                    // The nested pass finds Pulse already selected and changes nothing, so the
                    // recursion stops there.
                    ComboEventType.SelectedItem = EventTypeItemPulse;
                }
                ComboEventType.IsEnabled = false;
                return;
            }

            // is a led event
            if (iseLedEvent)
            {
                // select pulse events 
                if (iseLedIntenseEvent)
                {
                    // LED intensity commands are locked to Pulse.
                    if (ComboEventType.SelectedItem != EventTypeItemPulse)
                    {
                        ComboEventType.SelectedItem = EventTypeItemPulse;
                    }

                    ComboEventType.IsEnabled = false;
                    return;
                }

                // conditional LEDs 
                EventTypeItemPulse.IsEnabled = false;
                // Other LED commands allow only Press or Release; a Pulse or Hold selection moves
                // to Press.
                EventTypeItemHold.IsEnabled = false;
                if (ComboEventType.SelectedItem == EventTypeItemPulse || ComboEventType.SelectedItem == EventTypeItemHold)
                {
                    ComboEventType.SelectedItem = EventTypeItemPress;
                }
                ComboEventType.IsEnabled = true;
                return;
            }
            // Plain button commands get all four event types back.
            EventTypeItemPulse.IsEnabled = true;
            EventTypeItemHold.IsEnabled = true;

            ComboEventType.IsEnabled = true;

        }


        /// <summary>
        /// Checks the type of the event delay selector.
        /// </summary>
        protected void CheckEventDelaySelector()
        {
            // if event is a button
            bool iseBtnEvent = true;
            bool iseLedEvent = false;
            bool iseLedIntenseEvent = false;

            if (crtCommand != null)
            {
                HidCommand cmd = crtCommand.Clone();
                cmd.Events = TextEventKey.KeyCommand;
                iseBtnEvent = (TextEventKey.KeyCommand == null || TextEventKey.KeyCommand.Count == 0 || cmd.IsButtonCommand || cmd.IsLEDCommand);
                iseLedEvent = iseBtnEvent && cmd.IsLEDCommand;
                iseLedIntenseEvent = iseLedEvent && cmd.IsLEDIntensityCommand;
            }

            // A delay does not apply to a sequence, but only while the sequence check box is
            // shown.
            bool hasDelay = (CheckSequence.IsChecked.Value && CheckSequence.Visibility == Visibility.Visible);

            EventDelay.IsEnabled = iseBtnEvent && !hasDelay;
            // -1 is written whenever the keys are not button or LED keys.
            if (!iseBtnEvent && EventDelay.Value != -1)
            {
                EventDelay.Value = -1;
            }

        }


        /// <summary>
        /// Checks the visual aspects of the command.
        /// </summary>
        protected void CheckVisuals()
        {
            // check if a command is actualy selected
            if (crtControl == null || (crtControl.typeHid == HidEvent.enHidType.Unknown))
            {
                // With no usable control, the event fields are disabled and UpdateEventsMode is
                // not run.
                ControlText.Visibility = Visibility.Hidden;
                ControlTextDragDrop.Visibility = Visibility.Visible;

                GridControlEventType.IsEnabled = false;
                GridLayers.IsEnabled = false;
                GridEventData.IsEnabled = false;
                return;
            }
            // we are working on an valid control

            // update the DisplayMode 
            UpdateEventsMode();
            // update Axes Values
            SetInvalidRanges();

            // check the type of the Event Combo box(;) contains
            CheckEventTypeCombo();

            // verify if the delay value field is visible
            CheckEventDelaySelector();

            // signal control is valid
            ControlText.Visibility = Visibility.Visible;
            // The prompt is hidden rather than collapsed, so the control row keeps its height.
            ControlTextDragDrop.Visibility = Visibility.Hidden;

            GridControlEventType.IsEnabled = true;
            GridLayers.IsEnabled = true;
            GridEventData.IsEnabled = true;

            // update the ok button sensitivity
            // check if all filds are filled correctly

            bool bEnableDone = true;
            // a mapping must be defined

            bEnableDone &= TextEventName.Text != "" || TextEventName.Visibility != Visibility.Visible;

            // Each field counts only while its row is visible, so the mode set by UpdateEventsMode
            // above decides which fields are required.
            if (EventsMode == ParamMode.Axmap1)
            {
                bEnableDone &= TextEventKeyUp.KeyCommand.Count != 0 || GridKeyCommandUp.Visibility != Visibility.Visible;
                bEnableDone &= TextEventKeyCenter.KeyCommand.Count != 0 || GridKeyCommandCenter.Visibility != Visibility.Visible;
                bEnableDone &= TextEventKeyDown.KeyCommand.Count != 0 || GridKeyCommandDown.Visibility != Visibility.Visible;
            }
            else
            {
                bEnableDone &= TextEventKey.KeyCommand.Count != 0 || TextEventKey.Visibility != Visibility.Visible;
                bEnableDone &= ComboEventType.SelectedIndex != -1 || ComboEventType.Visibility != Visibility.Visible;
            }

            if (EventsMode == ParamMode.Axmap2)
            {
                // An empty axis range is rejected. Example: min 0 and max 0 cannot be saved.
                bEnableDone &= AxesTriggerValues.AxisMinSelected != AxesTriggerValues.AxisMaxSelected || GridAxesTriggers.Visibility != Visibility.Visible;
            }


            // Save replaces an entry, so it needs a control whose event type is known, which means
            // an entry exists to remove. It also cannot be an imported command, meaning one with
            // events but no layers.
            BtnSaveEvent.IsEnabled = bEnableDone && !IsImportedCommand && IsExistingCommand;
            // Save as new is refused while the slider range overlaps another Axmap2 command with
            // compatible layers, the edited command included.
            BtnSaveEventCopy.IsEnabled = bEnableDone && !IsCurrentRangeOverlapping();

        }

        /// <summary>
        /// Gets a value indicating whether mapping status is an import event.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is imported mapping command; otherwise, <c>false</c>.
        ///  A commad is an imported event if TriggerMode(s) are empty and their are some imported events
        /// </value>
        protected bool IsImportedCommand
        {
            get
            {
                return (crtCommand != null && (crtCommand.Layers.Count == 0 && crtCommand.Events.Count != 0));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is existing command.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is existing command; otherwise, <c>false</c>.
        /// </value>
        protected bool IsExistingCommand
        {
            get
            {
                return (crtControl != null && crtControl.typeEvent != HidEvent.enEventType.Unknown) ;
            }
       }


        /// <summary>
        /// Determines whether current control range is overlapping others ranges.
        /// </summary>
        /// <returns></returns>
        protected bool IsCurrentRangeOverlapping(bool checkCrtCommand = true)
        {
            // no need to check ranges
            if (EventsMode != ParamMode.Axmap2 || crtControl == null || crtControl.typeControl != HidEvent.enControlType.Axis)
            {
                // The same conditions as in SetInvalidRanges decide when ranges matter.
                return false;
            }

            // The key is normalized to Down, as in SetInvalidRanges, to match how axis mappings
            // are stored.
            HidEvent key = crtControl.Clone();

            if (key.typeEvent == HidEvent.enEventType.Unknown)
            {
                key.typeEvent = HidEvent.enEventType.Down;
            }
            if (!(Parameters.Project.EventMapping.ContainsKey(key)))
            {
                return false;
            }

            HidLayerKeyList crtLayers = Layers;
            // create current range
            TriggerRange crtTrigger = new TriggerRange(AxesTriggerValues.AxisMinSelected, AxesTriggerValues.AxisMaxSelected);
                {
                    foreach (HidCommand candidatCommand in Parameters.Project.EventMapping[key])
                    {
                        if (candidatCommand.IsAxmap1Command)
                        {
                            continue;
                        }
                        // With checkCrtCommand true, the command being edited is also compared.
                        // Save as new leaves the original entry in place, so the copy must not
                        // overlap it.
                        if (checkCrtCommand || crtCommand != candidatCommand)
                        {
                            // compatible layers
                            if ((candidatCommand.Layers.Key & crtLayers.Key) == crtLayers.Key ||
                                (candidatCommand.Layers.Key & crtLayers.Key) == candidatCommand.Layers.Key)
                            {
                                if (candidatCommand.triggerRange.Overlaps(crtTrigger))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

            return false;
        }

        /// <summary>
        /// Gets or sets the Layers keys that will be validated by this control.
        /// </summary>
        /// <value>
        /// The Layer keys.
        /// </value>
        protected HidLayerKeyList Layers
        {
            get
            {
                // A new list is built on each read, in I, O, U, M, D order, from the toggles that
                // are checked.
                HidLayerKeyList ll = new HidLayerKeyList();
                foreach (ToggleButton b in LayerButtons)
                {
                    if (b.IsChecked.HasValue && b.IsChecked.Value == true)
                    {
                        ll.Add((HidLayer.enLayers)b.DataContext);
                    }
                }
                return ll;
            }
            set
            {
                // An empty list is ignored, so the toggles are never all switched off from here.
                if (value.Count == 0)
                {
                    return; ;
                }
                foreach (ToggleButton b in LayerButtons)
                {
                    b.IsChecked = value.Contains((HidLayer.enLayers)b.DataContext);
                }
            }
        }


        #endregion

        #region Notifications

        /// <summary>
        /// Notifies the mapping updated.
        /// </summary>
        protected void NotifyMappingUpdated()
        {
            // Raised after the project mapping has changed, so listeners read the new state.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(MappingUpdatedEvent);
            RaiseEvent(newEventArgs);
        }

        #endregion

        #region Load/Save

        public void Save()
        {
        }

        #endregion

        #region User Interface & External Interface

        /// <summary>
        /// Occurs when [click BTN done].
        /// </summary>
        public event RoutedEventHandler ClickBtnDone
        {
            add { AddHandler(ClickBtnDoneEvent, value); }
            remove { RemoveHandler(ClickBtnDoneEvent, value); }
        }
        /// <summary>
        /// Occurs when [click BTN clear].
        /// </summary>
        public event RoutedEventHandler ClickBtnClear
        {
            add { AddHandler(ClickBtnClearEvent, value); }
            remove { RemoveHandler(ClickBtnClearEvent, value); }
        }
        /// <summary>
        /// Occurs when [click BTN save].
        /// </summary>
        public event RoutedEventHandler ClickBtnSave
        {
            add { AddHandler(ClickBtnSaveEvent, value); }
            remove { RemoveHandler(ClickBtnSaveEvent, value); }
        }
        /// <summary>
        /// Occurs when [mapping updated].
        /// </summary>
        public event RoutedEventHandler MappingUpdated
        {
            add { AddHandler(MappingUpdatedEvent, value); }
            remove { RemoveHandler(MappingUpdatedEvent, value); }
        }
        /// <summary>
        /// Occurs when [script updated].
        /// </summary>
        public event RoutedEventHandler ScriptUpdated
        {
            add { AddHandler(ScriptUpdatedEvent, value); }
            remove { RemoveHandler(ScriptUpdatedEvent, value); }
        }
        /// <summary>
        /// Occurs when [view script].
        /// </summary>
        public event RoutedEventHandler ViewScript
        {
            add { AddHandler(ViewScriptEvent, value); }
            remove { RemoveHandler(ViewScriptEvent, value); }
        }


        /// <summary>
        /// Handles the ClickBtnDone event of the btnApply control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClickBtnDone(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SelectParameters.ClickBtnDoneEvent);
            RaiseEvent(newEventArgs);
        }

        private void OnClickBtnClear(object sender, RoutedEventArgs e)
        {
            // Only the command is reset. The current control and layer toggles stay, unlike
            // Clear().
            SetHidCommand(null);
        }

        /// <summary>
        /// Handles the ClickTestController event of the button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClickTestController(object sender, RoutedEventArgs e)
        {
            Parameters.Commands.RunProject(null,null);
        }

        /// <summary>
        /// Handles the Click event of the BtnViewScript control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClickBtnViewScript(object sender, RoutedEventArgs e)
        {
			// An empty or null result shows nothing.
			string script = Parameters.Commands.GenerateScript(null);
            if ( string.IsNullOrEmpty(script))
            {
                 return;
            }
            try
            {
                // The string is passed as one quoted argument, so a value with spaces stays a
                // single argument.
                System.Diagnostics.Process.Start("wordpad.exe", "\"" + script + "\"");
            }
            catch (Exception)
            {
                // Any failure to start the process is reported with the script text.
                FastMessageBox.Show(TargetLauncher.AppWindow,
                                    FastBasic.Properties.Resources.ids_fw_sp_Error1_1Message_Text + " " + script + " " + FastBasic.Properties.Resources.ids_fw_sp_Error1_2Message_Text,
                                    FastBasic.Properties.Resources.ids_fw_fnc_ErrorTitle_Text.ToUpper(),
                                    FastMessageBoxButton.Ok,
                                    FastMessageBoxImage.Warning);
            }
        }


        /// <summary>
        /// Called when [clickbnconfigurationoptions].
        /// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnBnClickConfigurationOptions(object sender, RoutedEventArgs e)
        {
            WindowOptions wo = new WindowOptions();
            // The owner keeps the modal dialog above the application window.
            wo.Owner = TargetLauncher.AppWindow;
            wo.ShowDialog();
        }

        /// <summary>
        /// Notifies the script updated.
        /// </summary>
        protected void NotifyScriptUpdated()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SelectParameters.ScriptUpdatedEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Notifies the view script.
        /// </summary>
        protected void NotifyViewScript()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SelectParameters.ViewScriptEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Runs the script native.
        /// </summary>
        /// <param name="param">The parameters.</param>
        private object RunScript(object[] param)
        {


            uint res = FastControl.TmServiceControl.TmSCScriptRunAsync(Parameters.WaitMs);
            return res;
        }
        /// <summary>
        /// Stops the script.
        /// </summary>
        /// <param name="param">The parameters.</param>
        private object StopScript(object[] param)
        {


            uint res = FastControl.TmServiceControl.TmSCScriptStop();
            return res;
        }

        /// <summary>
        /// Handles the Click event of the button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClickBtnHelp(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Recoginizer Events
        /// <summary>
        /// Called when hid element received.
        /// </summary>
        /// <param name="cmd">The command loaded.</param>
        protected override void OnHidElementReceived(HidEvent ev, HidCommand cmd)
        {
            // A null event keeps the current control. The control's own CheckVisuals is skipped
            // because SetHidCommand runs it at the end.
            if (ev != null)
            {
                // set current control if not loaded yet
                SetHidControl(ev,false);
            }
            // load the current command
            SetHidCommand(cmd);
        }


        /// <summary>
        /// Called when hid element delete event has been recognized.
        /// </summary>
        protected override void OnHidElementDeleted(HidEvent ev, HidCommand cmd)
        {
            // crtControl must not be null here. Marking it Unknown disables Save, and the next
            // save inserts a new entry without removing one.
            bool enControlReady = (crtControl.typeEvent != HidEvent.enEventType.Unknown);
            if (enControlReady)
            {
                // A clone is changed so that the HidEvent held elsewhere keeps its event type.
                HidEvent control = crtControl.Clone();
                control.typeEvent = HidEvent.enEventType.Unknown;
                SetHidControl(control, true);
            }


            CheckVisuals();
        }


        /// <summary>
        /// Called when HID element has been clicked.
        /// </summary>
        /// <param name="cmd">The command loaded.</param>
        protected override void OnHidElementClicked(HidEvent ev, HidCommand cmd)
        {
            RaiseHidElementClickedEvent(ev, cmd);
        }
        #endregion



        #region Layers



        private void InitLayerMode()
        {
            BorderIO.DataContext = HidLayer.enLayers.I;
            BorderU.DataContext = HidLayer.enLayers.U;
            BorderD.DataContext = HidLayer.enLayers.D;

            // Control texts start collapsed, so an empty layer shows only its drop prompt.
            IOLayerControlText.Visibility = Visibility.Collapsed;
            ULayerControlText.Visibility = Visibility.Collapsed;
            DLayerControlText.Visibility = Visibility.Collapsed;
            IOLayerControlText.ClearValue(FrameworkElement.DataContextProperty);
            ULayerControlText.ClearValue(FrameworkElement.DataContextProperty);
            DLayerControlText.ClearValue(FrameworkElement.DataContextProperty);

            if (!Parameters.Project.Layers[HidLayer.enLayers.I].IsEmpty)
            {
                HidEvent hid_i = Parameters.Project.Layers[HidLayer.enLayers.I].Event;

                HIDController controller = Parameters.Controllers.GetDeviceByDeviceNumber(hid_i.deviceNumber);
                if (controller == null)
                {
                    // A new HIDController is used when no device has this device number.
                    controller = new HIDController();

                }

                IOLayerDeviceText.Text = controller.Name.ToUpper();


                IOLayerControlText.Text = hid_i.ToString();
                IOLayerControlText.DataContext = hid_i;
                IOLayerControlText.Visibility = Visibility.Visible;

                IOLayerToggleCheck.IsChecked = Parameters.Project.Layers[HidLayer.enLayers.I].Toggle;
            }

            if (!Parameters.Project.Layers[HidLayer.enLayers.U].IsEmpty)
            {
                HidEvent hid_u = Parameters.Project.Layers[HidLayer.enLayers.U].Event;

                HIDController controller = Parameters.Controllers.GetDeviceByDeviceNumber(hid_u.deviceNumber);
                if (controller == null)
                {
                    controller = new HIDController();

                }

                ULayerDeviceText.Text = controller.Name.ToUpper();


                ULayerControlText.Text = hid_u.ToString();
                ULayerControlText.DataContext = hid_u;
                ULayerControlText.Visibility = Visibility.Visible;


                UMDLayerToggleCheck.IsChecked = Parameters.Project.Layers[HidLayer.enLayers.U].Toggle;
            }

            if (!Parameters.Project.Layers[HidLayer.enLayers.D].IsEmpty)
            {
                HidEvent hid_d = Parameters.Project.Layers[HidLayer.enLayers.D].Event;

                HIDController controller = Parameters.Controllers.GetDeviceByDeviceNumber(hid_d.deviceNumber);
                if (controller == null)
                {
                    controller = new HIDController();

                }

                DLayerDeviceText.Text = controller.Name.ToUpper();


                DLayerControlText.Text = hid_d.ToString();
                DLayerControlText.DataContext = hid_d;
                DLayerControlText.Visibility = Visibility.Visible;


                // U, M and D share one Toggle check box. It shows the U layer's flag, and OK
                // writes the same value to both U and D.
                UMDLayerToggleCheck.IsChecked = Parameters.Project.Layers[HidLayer.enLayers.U].Toggle;
            }



        }


        /// <summary>
        /// Handles the Ok ClickBtnClick of the BtnClick control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnBtnClickLayerOk(object sender, RoutedEventArgs e)
        {

			// The control texts inherit their border's enum DataContext until a control is set. In
			// that case the as cast yields null, which is written as the layer's Event. The M
			// layer has no drop target here and is not written.
			Parameters.Project.Layers[HidLayer.enLayers.I].Event = IOLayerControlText.DataContext as HidEvent;
			Parameters.Project.Layers[HidLayer.enLayers.I].Toggle = IOLayerToggleCheck.IsChecked.Value;

			Parameters.Project.Layers[HidLayer.enLayers.U].Event = ULayerControlText.DataContext as HidEvent;
			Parameters.Project.Layers[HidLayer.enLayers.U].Toggle = UMDLayerToggleCheck.IsChecked.Value;

			Parameters.Project.Layers[HidLayer.enLayers.D].Event = DLayerControlText.DataContext as HidEvent;
			Parameters.Project.Layers[HidLayer.enLayers.D].Toggle = UMDLayerToggleCheck.IsChecked.Value;

            MappingMode = true;
        }

        /// <summary>
        /// Called when [click BTN cancel].
        /// </summary>
        private void OnBtnClickLayerCancel(object sender, RoutedEventArgs e)
        {
            MappingMode = true;
        }
        /// <summary>
        /// Handles the Drop event of the Layer buttons.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void OnLayerButtonDrop(object sender, DragEventArgs e)
        {
            // Dropped controls are only shown; the project is updated by OK.
            if (e.Data.GetDataPresent("HidEvent"))
            {
                /// Drag From HID Table
                HidEvent draggedControl = e.Data.GetData("HidEvent") as HidEvent;
                // Only buttons can shift layers; any other control type is ignored.
                if (draggedControl.typeControl != HidEvent.enControlType.Button)
                {
                    // only buttons can shift layers
                    return;
                }

                HIDController controller = Parameters.Controllers.GetDeviceByDeviceNumber(draggedControl.deviceNumber);
                if (controller == null)
                {
                    controller = new HIDController();
                }

                if (sender == BorderIO)
                {
                    // update control views and values
                    IOLayerControlText.Text = draggedControl.ToString();
                    IOLayerDeviceText.Text = controller.Name.ToUpper();

                    // A clone is kept so the pending layer control is not shared with the dragged
                    // object.
                    IOLayerControlText.DataContext = draggedControl.Clone();
                    IOLayerControlText.Visibility = Visibility.Visible;
                    return;
                }
                if (sender == BorderU)
                {
                    // update control views and values
                    ULayerControlText.Text = draggedControl.ToString();
                    ULayerDeviceText.Text = controller.Name.ToUpper();

                    ULayerControlText.DataContext = draggedControl.Clone();
                    ULayerControlText.Visibility = Visibility.Visible;
                    return;
                }
                if (sender == BorderD)
                {
                    // update control views and values
                    DLayerControlText.Text = draggedControl.ToString();
                    DLayerDeviceText.Text = controller.Name.ToUpper();

                    DLayerControlText.DataContext = draggedControl.Clone();
                    DLayerControlText.Visibility = Visibility.Visible;
                    return;
                }
                return;

            }
        }


        /// <summary>
        /// Handles the DragEnter event of the Layer control border.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void OnLayerDragEnter(object sender, DragEventArgs e)
        {
        }


        /// <summary>
        /// Handles the DragOver event of the Layer control border.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void OnLayerDragOver(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Handles the manual configuration layers visual mode.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClickBtnEditLayers(object sender, RoutedEventArgs e)
        {
            // The layer views are filled from the project before the editor is shown.
            InitLayerMode();

            MappingMode = false;
        }

        #endregion

        #region Visual Interface Implementation

        /// <summary>
        /// Handles the Drop event of the control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void OnDrop(object sender, DragEventArgs e)
        {
            // only in mapping mode
            if (MappingMode)
            {
                // The formats are handled in this order and later ones win. A new control clears
                // the command, a dropped command loads onto the current control, and a pair sets
                // both.
                if (e.Data.GetDataPresent("HidEvent"))
                {
                    /// Drag From HID Table
                    /// or from command table
                    SetHidControl(e.Data.GetData("HidEvent") as HidEvent, true);
                    SetHidCommand(null);
                }
                if (e.Data.GetDataPresent("HidCommand"))
                {
                    /// Drag From Command Table
                    SetHidCommand(e.Data.GetData("HidCommand") as HidCommand);
                }

                if (e.Data.GetDataPresent("HidPair"))
                {
                    KeyValuePair<HidEvent, HidCommand> draggedPair = (KeyValuePair<HidEvent, HidCommand>)e.Data.GetData("HidPair");
                    SetHidControl(draggedPair.Key, true);
                    SetHidCommand(draggedPair.Value);
                }
            }

        }
        /// <summary>
        /// Handles the DragEnter event of the control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Drops are refused while the layer editor is shown.
            if (!MappingMode)
            {
                e.Effects = DragDropEffects.None;
            }
        }


        /// <summary>
        /// Handles the Save ClickBtnClick of the BtnSaveEvent control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClickBtnSaveEvent(object sender, RoutedEventArgs e)
        {
            SaveEvent(false);
        }

        /// <summary>
        /// Handles the Copy ClickBtnClick of the BtnSaveEvent control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClickBtnSaveEventCopy(object sender, RoutedEventArgs e)
        {
            SaveEvent(true);
        }



        /// <summary>
        /// Saves the event.
        /// </summary>
        private void SaveEvent(bool bClone = false)
        {
            // Edits go to clones because UpdateProjectMapping still finds and removes the old
            // entry through crtControl and crtCommand.
            HidEvent key = crtControl.Clone();
            HidCommand cmd = crtCommand.Clone();

            if (bClone)
            {
                // the new clone will replace the old clone, so its identity will be ovewriten
                // by a new version, instead save a copy

                cmd.NewIdentifier();
            }

            // The mode follows the Axmap1 toggle, not EventsMode.
            if (key.typeControl == HidEvent.enControlType.Axis)
            {
                if (ControlAxmap1Toggle.IsChecked.HasValue && ControlAxmap1Toggle.IsChecked.Value == true)
                {
                    BuildAxmap1(key, cmd, bClone);
                }
                else
                {
                    BuildAxmap2(key, cmd, bClone);
                }
            }
            else
            {
                BuildButtonsMap(key, cmd, bClone);
            }

        }

        /// <summary>
        /// Builds the buttons mapping commands
        /// </summary>
        /// <param name="key">The opening HidEvent.</param>
        /// <param name="cmd">The command.</param>
        /// <param name="bClone">if set to <c>true</c> [b clone].</param>
        private void BuildButtonsMap(HidEvent key, HidCommand cmd, bool bClone)
        {
            // A button mapping is keyed on Down when Press is checked, otherwise on Up.
            key.typeEvent = (ControlPressToggle.IsChecked.HasValue && ControlPressToggle.IsChecked.GetValueOrDefault())
                                     ? HidEvent.enEventType.Down : HidEvent.enEventType.Up;

            cmd.EventName = TextEventName.Text;

            cmd.Events = TextEventKey.KeyCommand;
            // A sequence is saved only while its check box is shown.
            cmd.IsSequence = CheckSequence.IsChecked.Value && CheckSequence.Visibility == Visibility.Visible;
            // Event type and delay are taken only for button or LED keys; other commands keep the
            // values from the clone.
            if (cmd.IsButtonCommand || cmd.IsLEDCommand)
            {
                cmd.EventType = (HidEvent.enEventType)((ComboBoxItem)(ComboEventType.SelectedItem)).DataContext;
                cmd.Delay = EventDelay.Value;
            }

            cmd.Comment = TextEventComment.Text;

            // Layers come from the toggles, and OnClickLayerType keeps at least one on in each
            // group.
            cmd.Layers = Layers;

            UpdateProjectMapping(bClone, key, cmd);
        }
        /// <summary>
        /// Builds the axmap1 mapping commands
        /// </summary>
        /// <param name="key">The opening HidEvent.</param>
        /// <param name="cmd">The command.</param>
        /// <param name="bClone">if set to <c>true</c> [b clone].</param>
        private void BuildAxmap1(HidEvent key, HidCommand cmd, bool bClone)
        {
            // axmap1 handles only down events
            key.typeEvent = HidEvent.enEventType.Down;

            HidEventList keys = new HidEventList();
            keys.AddRange(TextEventKeyUp.KeyCommand);
            // Two separators are always added, even when a group is empty, so Up, Center and Down
            // keep their order. SetAxmap1Command reads them back as SplitEvents[0], [1] and [2].
            // Example: Up {A}, Center {}, Down {B} gives A, separator, separator, B.
            keys.Add(HidEvent.NullEventSeparator);
            keys.AddRange(TextEventKeyCenter.KeyCommand);
            keys.Add(HidEvent.NullEventSeparator);
            keys.AddRange(TextEventKeyDown.KeyCommand);

            cmd.EventName = TextEventName.Text;
            cmd.Events = keys;
            cmd.EventType = HidEvent.enEventType.Pulse;

            // Axmap1 stores the marker count instead of a start and stop range.
            cmd.triggerRange.RangeCount = EventTriggersNumber.Value;

            cmd.Comment = TextEventComment.Text;

            cmd.Layers = Layers;

            UpdateProjectMapping(bClone, key, cmd);

        }
        /// <summary>
        /// Builds the axmap2 mapping commands
        /// </summary>
        /// <param name="key">The opening HidEvent.</param>
        /// <param name="cmd">The command.</param>
        /// <param name="bClone">if set to <c>true</c> [b clone].</param>
        private void BuildAxmap2(HidEvent key, HidCommand cmd, bool bClone)
        {
            // axmap2 handles only down events
            key.typeEvent = HidEvent.enEventType.Down;

            cmd.EventName = TextEventName.Text;

            cmd.Events = TextEventKey.KeyCommand;
            // Same rule as for buttons: event type and delay apply only to button or LED keys.
            if (cmd.IsButtonCommand || cmd.IsLEDCommand)
            {
                cmd.EventType = (HidEvent.enEventType)((ComboBoxItem)(ComboEventType.SelectedItem)).DataContext;
                cmd.Delay = EventDelay.Value;
            }
            cmd.Comment = TextEventComment.Text;
            cmd.Layers = Layers;
            // The axis range comes from the slider; CheckVisuals has refused saving an empty one.
            cmd.triggerRange.Start = AxesTriggerValues.AxisMinSelected;
            cmd.triggerRange.Stop = AxesTriggerValues.AxisMaxSelected;

            UpdateProjectMapping(bClone, key, cmd);
        }

        /// <summary>
        /// This method is the applys the states gathered from the current
        /// display substitution
        /// </summary>
        /// <param name="bClone">if set to <c>true</c> if we make a copy.</param>
        /// <param name="key">The opening command key</param>
        /// <param name="cmd">The mapped command.</param>
        private void UpdateProjectMapping(bool bClone, HidEvent key, HidCommand cmd)
        {
            // delete the opening control

            int oldIndex = -1;
            // The old position is read before removal so that the edited entry goes back in the
            // same place. oldIndex stays -1 when cloning or when the control is new (event type
            // Unknown); in those cases nothing is removed.
            if (!bClone && crtControl.typeEvent != HidEvent.enEventType.Unknown)
            {
                // if editing a new command or just want to make a duplicate, 
                // don't delete the oldone
                oldIndex = Parameters.Project.EvMapGetIndex(crtControl, crtCommand);
                Parameters.Project.EvMapRemoveEntry(crtControl, crtCommand);
            }
            // insert the new mapped commmand
            Parameters.Project.EvMapInsertEntry(key, cmd, oldIndex);

            // update current commands
            crtControl = key;
            // From here the saved key carries Down or Up, so IsExistingCommand becomes true and a
            // later Save replaces this entry.
            crtCommand = cmd;
            NotifyMappingUpdated();

            // update visual interface

            CheckVisuals();
        }

        /// <summary>
        /// Called when [click BTN key command].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClickBtnKeyCommand(object sender, RoutedEventArgs e)
        {
            TextBoxKeyCommand targetKey = null;
            if (sender == BtnKeyCommand)
            {
                targetKey = TextEventKey;
            }
            else if (sender == BtnKeyCommandUp)
            {
                targetKey = TextEventKeyUp;
            }
            else if (sender == BtnKeyCommandCenter)
            {
                targetKey = TextEventKeyCenter;
            }
            else if (sender == BtnKeyCommandDown)
            {
                targetKey = TextEventKeyDown;
            }
            else
            {
                return;
            }

            // Only in Axmap1 mode is WindowVirtualKeyboardMouse constructed with true.
            bool flatKeyboard = !(EventsMode == ParamMode.Axmap1);

            WindowVirtualKeyboardMouse virtKeyboard = new WindowVirtualKeyboardMouse(!flatKeyboard);

            string keyText;
            // The key command changes only when the dialog is accepted.
            if (virtKeyboard.ShowDialog() == true)
            {
                targetKey.KeyCommand = virtKeyboard.KeyCommand;
                keyText = virtKeyboard.KeyCommand.ToString();
                targetKey.Text = keyText;

                CheckVisuals();
            }
        }

        /// <summary>
        /// Handles the Click event of the ControlType control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClickControlType(object sender, RoutedEventArgs e)
        {

            ToggleButton mybtn = (sender as ToggleButton);
            ToggleButton mybrother = null;
            if (sender == ControlPressToggle)
            {
                mybrother = ControlReleaseToggle;
            }
            else if (sender == ControlReleaseToggle)
            {
                mybrother = ControlPressToggle;
            }
            // Press/Release and Axmap1/Axmap2 act as pairs: the partner takes the opposite state
            // of the clicked toggle.
            if (sender == ControlAxmap1Toggle)
            {
                mybrother = ControlAxmap2Toggle;
            }
            else if (sender == ControlAxmap2Toggle)
            {
                mybrother = ControlAxmap1Toggle;
            }
            if (mybrother == null)
            {
                return;
            }

            // A disabled partner means a loaded axis command locked the mode, so the clicked
            // toggle stays checked.
            if (mybrother.IsEnabled)
            {
                // update controls
                mybrother.IsChecked = !(mybtn.IsChecked);
            }
            else
            {
                // User wants to rewrite rule
                mybtn.IsChecked = true;
            }
            CheckVisuals();
        }



        /// <summary>
        /// Handles the Click event of the LayerControl.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClickLayerType(object sender, RoutedEventArgs e)
        {

            // restore the state before the click
            (sender as ToggleButton).IsChecked = !((sender as ToggleButton).IsChecked);
            bool bClickedChecked = ((sender as ToggleButton).IsChecked.HasValue && (sender as ToggleButton).IsChecked.Value);
            // calculate the state in the group
            bool bAllOrNothingIJsChecked = (LayerIToggle.IsChecked & LayerOToggle.IsChecked) == true;

            // A bool? AND is null if any toggle is null, and null == true is false, so a null
            // toggle counts as not all checked.
            bool bAllOrNothingUMDsChecked = (LayerUToggle.IsChecked & LayerMToggle.IsChecked & LayerDToggle.IsChecked) == true;

            bool IJclicked = sender == LayerIToggle || sender == LayerOToggle;

            bool bAllOrNothingChecked = IJclicked ? bAllOrNothingIJsChecked : bAllOrNothingUMDsChecked;

            bool bSelectAll = bClickedChecked && !bAllOrNothingChecked;

            if (bSelectAll)
            {
                if (IJclicked)
                {
                    LayerIToggle.IsChecked = LayerOToggle.IsChecked = true;
                }
                else
                {
                    LayerUToggle.IsChecked = LayerMToggle.IsChecked = LayerDToggle.IsChecked = true;
                }
            }
            else
            {
                // keep only the clicked layer of the group on
                if (IJclicked)
                {
                    LayerIToggle.IsChecked = LayerOToggle.IsChecked = false;
                }
                else
                {
                    LayerUToggle.IsChecked = LayerMToggle.IsChecked = LayerDToggle.IsChecked = false;
                }
                (sender as ToggleButton).IsChecked = true;
            }
            CheckVisuals();
        }


        /// <summary>
        /// Handles the TextChanged event of the TextEventName control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        private void OnEventNameTextChanged(object sender, TextChangedEventArgs e)
        {
            // Any name edit re-evaluates whether Save is allowed.
            CheckVisuals();
        }

        /// <summary>
        /// Handles the TextChanged event of the TextEventKey control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        private void OnEventKeyTextChanged(object sender, TextChangedEventArgs e)
        {
            CheckVisuals();
        }

        /// <summary>
        /// Handles the SelectionChanged event of the ComboEventType control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnEventTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckVisuals();
        }

        /// <summary>
        /// Handles the TextChanged event of the TextEventComment control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        private void OnEventCommentTextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handles the ValueChanged event of the EventDelay control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnEventDelayValueChanged(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handles the RangeChanged event of the AxesTriggerValues control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnAxesTriggerValuesSliderRangeChanged(object sender, RoutedEventArgs e)
        {
            CheckVisuals();
        }

        #endregion



        /// <summary>
        /// Handles the Click event of the CheckSequence control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCheckSequenceClicked(object sender, RoutedEventArgs e)
        {
            // sender and e are not read, so SetButtonCommand can call this with null arguments.
            if (CheckSequence.IsChecked.HasValue && CheckSequence.IsChecked.Value)
            {
                EventDelay.IsEnabled = false;
            }
            else
            {
                EventDelay.IsEnabled = true;
            }
        }
	}
}
