/*
 * Builds a script text file from a ProjectConfig and drives a script service through
 * TmServiceControl to load, compile, run and stop it. GenerateScript writes a main() that excludes
 * unselected controllers, sets keyboard rate and layout, optionally sets up shift buttons, then
 * writes mapping lines for each mapped event and axis of each selected device, and finally adds an
 * event handler. The Compose helpers turn HidCommand lists into nested script expressions: they
 * join pieces with '#' and later split them again to wrap them in CHAIN or SEQ. The project lives
 * in _associatedProject, which the project constructor or GenerateScript must set before the
 * helpers run. Problems found while composing are shown in a message box on the UI dispatcher, and
 * the affected line or layer is dropped or replaced by 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using FastBasic;
using FastControl;

namespace FastWizard
{
    public class ScriptMgmt
    {
        /// <summary>
        /// Joins sub-commands while they are being composed. ChainCommandsIfNeeded and
        /// SeqCommandsIfNeeded split on it again, so any '#' inside a composed piece would also be
        /// split there.
        /// </summary>
        private const string SeparatorChar = "#";

        /// <summary>
        /// Six layer combinations used by the advanced mappings, filled by Initialize in the order
        /// I+U, O+U, I+M, O+M, I+D, O+D. SplitCommandOnLayers and the layer loops index this array,
        /// so its order sets the order of the layer arguments written to the script.
        /// </summary>
        protected HidLayerKeyList[] ScriptLayers;

        /// <summary>
        /// Project the script is built from. It stays null until the project constructor or
        /// GenerateScript sets it, and most helpers use it without checking.
        /// </summary>
        private ProjectConfig _associatedProject;

        /// <summary>
        /// Asks the service on every read. Any nonzero byte in the out parameter counts as running.
        /// </summary>
        public bool IsScriptRunning
        {
            get
            {
                byte IsRunning;
                TmServiceControl.TmSCScriptGetIsRunning(out IsRunning);
                return IsRunning != 0;
            }
        }

        /// <summary>
        /// Asks the service on every read. Any nonzero byte counts as pending.
        /// </summary>
        public bool IsScriptPending
        {
            get
            {
                byte IsPending;
                TmServiceControl.TmSCScriptGetIsPending(out IsPending);
                return IsPending != 0;
            }
        }
        /// <summary>
        /// Leaves the project null, so GenerateScript then needs a project argument or it returns
        /// false.
        /// </summary>
        public ScriptMgmt()
        {
            Initialize();
        }

        /// <summary>
        /// Keeps the project so that GenerateScript can be called without an argument.
        /// </summary>
        public ScriptMgmt(ProjectConfig project)
        {
            _associatedProject = project;
            Initialize();
        }

        /// <summary>
        /// Creates six HidLayerKeyList entries, each holding one of I/O and one of U/M/D.
        /// SplitCommandOnLayers later tests each entry's Key against a command's layer key, so a
        /// command lands in every combination whose bits it covers.
        /// </summary>
        private void Initialize()
        {
            ScriptLayers = new HidLayerKeyList[6];

            for (int i = 0; i < ScriptLayers.Length; ++i)
            {
                ScriptLayers[i] = new HidLayerKeyList();
            }

            // The assignment order here fixes the script argument order, because every layer loop
            // walks ScriptLayers from index 0 to 5.
            ScriptLayers[0].Add(HidLayer.enLayers.I);
            ScriptLayers[0].Add(HidLayer.enLayers.U);
            ScriptLayers[1].Add(HidLayer.enLayers.O);
            ScriptLayers[1].Add(HidLayer.enLayers.U);
            ScriptLayers[2].Add(HidLayer.enLayers.I);
            ScriptLayers[2].Add(HidLayer.enLayers.M);
            ScriptLayers[3].Add(HidLayer.enLayers.O);
            ScriptLayers[3].Add(HidLayer.enLayers.M);
            ScriptLayers[4].Add(HidLayer.enLayers.I);
            ScriptLayers[4].Add(HidLayer.enLayers.D);
            ScriptLayers[5].Add(HidLayer.enLayers.O);
            ScriptLayers[5].Add(HidLayer.enLayers.D);
        }

        /// <summary>
        /// Shows a warning box owned by the launcher window, with an upper-cased title. The Compose
        /// helpers call it through Application.Current.Dispatcher.Invoke so that it runs on the UI
        /// thread.
        /// </summary>
        private void ErrorMessage(string message)
        {
            FastMessageBox.Show(TargetLauncher.AppWindow, message, FastBasic.Properties.Resources.ids_fw_sm_ErrorTitle_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Warning);
        }

        /// <summary>
        /// Produces one tab-indented Configure line carrying the device's script id and the
        /// excluded mode. The line ends in a newline so it can be appended directly to the script
        /// text.
        /// </summary>
        private string ExcludeUnselectedDevice(string hwID)
        {
            // Return string of exclude command to script.
            string Sentence = "\tConfigure(" + GetDeviceScriptId(hwID) + ", MODE_EXCLUDED);" + "\n";
            return Sentence;
        }

        /// <summary>
        /// Returns false when no project is available or when writing the file throws, and true
        /// after the whole text is written. A non-null project argument replaces the stored one for
        /// this call and for later helper calls.
        /// </summary>
        public bool GenerateScript(string filePath, ProjectConfig project = null)
        {
            if (project != null)
            {
                _associatedProject = project;
            }

            if (_associatedProject == null)
            {
                return false;
            }

            string scriptContent = "";
            string propertyString;
            HidCommand axmap1Cmd = null;
            HidCommand axmap2Cmd = null;
            string axisScript;
            string axisCurveScript;

            // Opens the script with its include line and the start of main(). The matching closing
            // brace is appended only after all mapping lines have been written.
            scriptContent = "include \"target.tmh\"\nint main()\n{\n";

            // Check registered plug and play device to not report unselected device.
            // Generate exclude command for unselected device.
            foreach (HIDController controller in Parameters.Controllers.Devices)
            {
                // Every controller known to Parameters.Controllers but absent from SelectedDevices
                // gets an exclude line, so only the selected devices report.
                if (_associatedProject.SelectedDevices.Contains(controller) == false)
                {
                    scriptContent = scriptContent + ExcludeUnselectedDevice(controller.HardwareId);
                }
            }
            // Call Init Function
            scriptContent = scriptContent + "\tif(Init(&EventHandle)) return 1;" + "\n";
            // Set key board rate as specific rate set in project.
            string customKBRateCmd = "\tSetKBRate(" + (_associatedProject.PulseEventTime).ToString() + ", " + (1000 / _associatedProject.CharacterGenerateRate).ToString() + ");" + "\n";
            // The second SetKBRate argument is 1000 divided by CharacterGenerateRate using integer
            // division, e.g. a rate of 30 gives 33. A rate of 0 throws DivideByZeroException here,
            // outside the try block around the file write.
            scriptContent = scriptContent + customKBRateCmd;

            // Set keyboard layout as set in project.
            string kbLayoutName = "";
            // A layout other than the three listed leaves kbLayoutName empty, and the command is
            // then written as SetKBLayout();.
            switch (_associatedProject.KeyboardLang)
            {
                case Parameters.KeyboardLayout.AZERTY:
                    kbLayoutName = "KB_FR";
                    break;
                case Parameters.KeyboardLayout.QWERTY:
                    kbLayoutName = "KB_ENG";
                    break;
                case Parameters.KeyboardLayout.QWERTZ:
                    kbLayoutName = "KB_GER";
                    break;
            }
            string kbLayoutCmd = "\tSetKBLayout(" + kbLayoutName + ");" + "\n";
            scriptContent = scriptContent + kbLayoutCmd;

            // Compose shift button command for advanced configuration.
            if (_associatedProject.IsAdvancedConfig)
            {
                HidEvent ioEvent = _associatedProject.Layers[HidLayer.enLayers.I].Event;
                HidEvent upEvent = _associatedProject.Layers[HidLayer.enLayers.U].Event;
                HidEvent downEvent = _associatedProject.Layers[HidLayer.enLayers.D].Event;
                bool ioToggle = _associatedProject.Layers[HidLayer.enLayers.I].Toggle;
                bool udToggle = _associatedProject.Layers[HidLayer.enLayers.U].Toggle;
                string ioDevName = "0";
                string udDevName = "0";
                string ioButtonName = "0";
                string upButtonName = "0";
                string downButtonName = "0";
                string ioFlag = "0";
                string udFlag = "0";
                string toggleFlags = "";

                // When the event's device number matches no known controller, the device name
                // stays "0" while the button name is still taken from the event.
                if (ioEvent != null)
                {
                    HIDController ioController = Parameters.Controllers.GetDeviceByDeviceNumber(ioEvent.deviceNumber);
                    if (ioController != null)
                    {
                        ioDevName = GetDeviceScriptId(ioController.HardwareId);
                    }
                    ioButtonName = ioEvent.ToString().ToUpper();
                    ioFlag = ioToggle ? "IOTOGGLE" : "0";
                }
                if (upEvent != null)
                {
                    HIDController upController = Parameters.Controllers.GetDeviceByDeviceNumber(upEvent.deviceNumber);
                    if (upController != null)
                    {
                        udDevName = GetDeviceScriptId(upController.HardwareId);
                    }
                    upButtonName = upEvent.ToString().ToUpper();
                    udFlag = udToggle ? "UDTOGGLE" : "0";
                }
                // The up/down device comes from the down event only when there is no up event, so
                // when both are set the up button's device is used.
                if (downEvent != null)
                {
                    HIDController downController = Parameters.Controllers.GetDeviceByDeviceNumber(downEvent.deviceNumber);
                    if (upEvent == null && downController != null)
                    {
                        udDevName = GetDeviceScriptId(downController.HardwareId);
                    }
                    downButtonName = downEvent.ToString().ToUpper();
                    udFlag = udToggle ? "UDTOGGLE" : "0";
                }

                // Flags are joined with " + " in the script text, e.g. both toggles give "IOTOGGLE
                // + UDTOGGLE". The branch depends only on the toggle booleans, so a toggle set on
                // a layer without an event contributes that layer's flag, which is "0".
                if (ioToggle && udToggle)
                {
                    toggleFlags = ioFlag + " + " + udFlag;
                }
                else if (ioToggle)
                {
                    toggleFlags = ioFlag;
                }
                else if (udToggle)
                {
                    toggleFlags = udFlag;
                }
                else
                {
                    toggleFlags = "0";
                }
                // The arguments are, in order: I/O device, I/O button, up/down device, up button,
                // down button and toggle flags.
                scriptContent = scriptContent + string.Format("\tSetShiftButton({0}, {1}, {2}, {3}, {4}, {5});\n", ioDevName, ioButtonName, udDevName, upButtonName, downButtonName, toggleFlags);
            }

            // Compose Mapping for event.
            foreach (HIDController controller in _associatedProject.SelectedDevices)
            {
                // Events are matched to this device by comparing the event's deviceNumber with the
                // controller's SerialNo. An event with an empty command list produces no line.
                foreach (HidEvent ev in _associatedProject.EventMapping.Keys)
                {
                    if ((ev.deviceNumber == controller.SerialNo) && (_associatedProject.EventMapping[ev].Count != 0))
                    {

                        // Axis events become KeyAxis lines and all other events become MapKey
                        // lines. The advanced variants spread the commands over the six
                        // ScriptLayers.
                        if (ev.typeControl == HidEvent.enControlType.Axis)
                        {
                            if (_associatedProject.IsAdvancedConfig)
                            {
                                propertyString = ComposeAdvancedAxisMappingContent(ev, controller.HardwareId);
                            }
                            else
                            {
                                propertyString = ComposeBasicAxisMappingContent(ev, controller.HardwareId);
                            }
                        }
                        else
                        {
                            if (_associatedProject.IsAdvancedConfig)
                            {
                                propertyString = ComposeAdvancedButtonMappingContent(ev, controller.HardwareId);
                            }
                            else
                            {
                                propertyString = ComposeBasicButtonMappingContent(ev, controller.HardwareId);
                            }                            
                        }
                        // A composer that returns "" after reporting an error still causes a bare
                        // tab to be appended.
                        scriptContent = scriptContent + "\t" + propertyString;
                    }
                }

                // Reset for each device so that the JOYX axis of one controller is never paired
                // with the JOYY axis of another.
                axmap1Cmd = null;
                axmap2Cmd = null;
                foreach (HidEvent ev in _associatedProject.AxesMapping.Keys)
                {
                    if (ev.deviceNumber == controller.SerialNo)
                    {
                        axisScript = ComposeAxisMappingContent(ev, controller.HardwareId);
                        
                        // ComposeAxisMappingContent returns "" when the axis command has no target
                        // events, so nothing is written for that axis.
                        if (axisScript != "")
                        {
                            scriptContent = scriptContent + "\t" + axisScript;
                        }

                        axisCurveScript = ComposeAxisResponseContent(ev, controller.HardwareId);
                        
                        if (axisCurveScript != "")
                        {
                            scriptContent = scriptContent + "\t" + axisCurveScript;
                        }

                        // Compose rotate command once both X and Y axes are known.
                        HidCommand rotateCmd = _associatedProject.AxesMapping[ev];
                        // Only axes named JOYX and JOYY take part in rotation, and they may appear
                        // in either order. The rotate line is written once both have target
                        // events, using the X command's Rotate value. Both references are then
                        // cleared so the pair is not written twice; with a Rotate of 0 they stay
                        // set and nothing is written.
                        if (ev.Name == "JOYX")
                        {
                            axmap1Cmd = rotateCmd;
                        }
                        else if (ev.Name == "JOYY")
                        {
                            axmap2Cmd = rotateCmd;
                        }

                        if (axmap1Cmd != null && axmap2Cmd != null && axmap1Cmd.Events.Count != 0 && axmap2Cmd.Events.Count != 0)
                        {
                            if (axmap1Cmd.ResponseParams.Rotate != 0)                            
                            {
                                axisScript = "RotateDXAxis(" + axmap1Cmd.Events[0].GetAxisScriptId()
                                        + ", " + axmap2Cmd.Events[0].GetAxisScriptId()
                                        + ", " + axmap1Cmd.ResponseParams.Rotate.ToString() + ");" + "\n";
                                scriptContent = scriptContent + "\t" + axisScript; 
                                axmap1Cmd = null;
                                axmap2Cmd = null;
                            }
                        }
                    }
                }
            }

            // Closes main(). The event handler appended next passes every event to DefaultMapping.
            scriptContent = scriptContent + "\n}\n";

            // Compose main event handler;
            scriptContent = scriptContent + "int EventHandle(int type, alias o, int x)\n{\n\tDefaultMapping(&o, x);\n}";
            // Encoding.Default depends on the runtime and the system's code page settings, so
            // characters outside that encoding may not be written as they appear in the project.
            try
            {
                Encoding encoding = Encoding.Default;
                System.IO.File.WriteAllText(filePath, scriptContent, encoding);
            }
            catch (Exception)
            {
                // Any failure while writing, such as an invalid path or denied access, is reported
                // only as false.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Splits a '#'-joined string, dropping empty parts. A single part is returned as it is;
        /// several parts are joined with ", " inside "CHAIN( ... )", or without the wrapper when
        /// bPartialChain is set. E.g. "D()#X" becomes "CHAIN( D(), X)". An input with no parts
        /// comes out as "CHAIN()".
        /// </summary>
        private string ChainCommandsIfNeeded(string cmdStr, bool bPartialChain = false)
        {
            string[] subCommands = cmdStr.Split(SeparatorChar.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            if (subCommands.Length == 1)
            {
                return subCommands[0];
            }

            string chainCmd = "";
            if (!bPartialChain)
            {
                chainCmd += "CHAIN( ";
            }
            foreach (string str in subCommands)
            {
                chainCmd += str;
                chainCmd += ", ";
            }
            // TrimEnd treats ", " as a set of characters and strips every trailing comma and
            // space, not just the last separator.
            chainCmd = chainCmd.TrimEnd(", ".ToCharArray());
            if (!bPartialChain)
            {
                chainCmd += ")";
            }
            return chainCmd;
        }

        /// <summary>
        /// Same splitting as ChainCommandsIfNeeded but wraps the parts in "SEQ( ... )". With bSeq
        /// false the parts are only comma-joined, and a single part is returned unchanged.
        /// </summary>
        private string SeqCommandsIfNeeded(string cmdStr, bool bSeq = true)
        {
            string[] subCommands = cmdStr.Split(SeparatorChar.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            if (subCommands.Length == 1)
            {
                return subCommands[0];
            }

            string seqCmd = "";
            if (bSeq)
            {
                seqCmd += "SEQ( ";
            }
            foreach (string str in subCommands)
            {
                seqCmd += str;
                seqCmd += ", ";
            }
            seqCmd = seqCmd.TrimEnd(", ".ToCharArray());
            if (bSeq)
            {
                seqCmd += ")";
            }
            return seqCmd;
        }

        /// <summary>
        /// Turns an ordered command list into one expression. Each run of consecutive IsSequence
        /// commands becomes one SEQ group, every other command is composed on its own, and all
        /// pieces are then chained. An empty list yields "0", which is the value written for an
        /// empty slot in the multi-argument mappings.
        /// </summary>
        private string ComposeCommandKey(System.Collections.Generic.List<HidCommand> commands)
        {
            string commandString = "";
            if (commands.Count == 0)
            {
                return "0";
            }
            bool isFirst = true;
            for (int index = 0; index < commands.Count; ++index)
            {
                if (commands[index].IsSequence)
                {
                    string seqString = "";
                    // The inner loop consumes the whole run of sequence commands. The decrement
                    // after it undoes the loop's last step, so the outer ++index lands on the
                    // first command after the run.
                    for (; (index < commands.Count) && commands[index].IsSequence; ++index)
                    {
                        // Members of a sequence get neither chaining nor the default D(). An
                        // explicitly positive Delay still adds a D(n) piece inside the SEQ.
                        seqString += ComposeCommandKey(commands[index], false, false, false);
                        seqString += SeparatorChar;
                    }
                    --index;
                    seqString = seqString.TrimEnd(SeparatorChar.ToCharArray());
                    seqString = SeqCommandsIfNeeded(seqString);
                    // A SEQ group that is not the first piece is preceded by a default D(),
                    // matching the spacing other non-first commands get.
                    if (!isFirst)
                    {
                        commandString += "D()" + SeparatorChar;
                    }
                    commandString += seqString;
                }
                else
                {
                    // Non-first commands with a negative Delay get the default D() in front, while
                    // the first command never does. E.g. two such commands composing to X and Y
                    // give "X#D()#Y", which is chained as "CHAIN( X, D(), Y)".
                    commandString += ComposeCommandKey(commands[index], false, false, !isFirst);
                }
                commandString += SeparatorChar;
                isFirst = false;
            }
            commandString = commandString.TrimEnd(SeparatorChar.ToCharArray());
            commandString = ChainCommandsIfNeeded(commandString);
            return commandString;
        }

        /// <summary>
        /// Builds the expression for one command: an optional delay prefix, then the upper-cased
        /// EventType name plus '+' for non-Hold button commands, then one piece per event. Keyboard
        /// pieces end in '+', so several keys concatenate into a combination, and the last '+' is
        /// trimmed. An event of a HID type not handled below makes the whole result an empty
        /// string.
        /// </summary>
        private string ComposeCommandKey(HidCommand command, bool bChainIfNeeded = true, bool bSeqIfNeeded = false,
                                         bool bDefaultDelay = true)
        {
            string commandString = "";
            string preCmd = "";
            int j = 0;

            // A negative Delay adds the default D() only when bDefaultDelay is set, zero adds
            // nothing, and a positive n adds D(n). With bSeqIfNeeded set, no delay is considered
            // at all.
            if(!bSeqIfNeeded)
            {
                j = command.Delay;
                if (j < 0)
                {
                    if (bDefaultDelay)
                    {
                        preCmd += "D()" + SeparatorChar;
                    }
                }
                else if(j != 0)
                {
                    preCmd += "D(" + j + ")" + SeparatorChar;
                }
            }


            // The delay prefix is only put in front of button and LED commands. For other commands
            // it is computed but not used.
            if (command.IsButtonCommand)
            {
                commandString = preCmd + commandString;
                if (command.EventType != HidEvent.enEventType.Hold)
                {
                    commandString += command.EventType.ToString().ToUpper() + "+";
                }
            }

            if (command.IsLEDCommand)
            {
                commandString = preCmd + commandString;
            }

            for (int i = 0; i < command.Events.Count; ++i)
            {
                switch (command.Events[i].typeHid)
                {
                    case HidEvent.enHidType.Game:
                        switch (command.Events[i].typeControl)
                        {
                            case HidEvent.enControlType.Button:
                            case HidEvent.enControlType.Hat:
                                commandString += command.Events[i].ToString().ToUpper();
                                break;
                            case HidEvent.enControlType.LED:
                                commandString += GetLEDCommandString(command.Events[i]);
                                break;
                        }
                        break;
                    case HidEvent.enHidType.Keyboard:
                        commandString += GetKeyboardKeyString(command.Events[i]);
                        break;
                    case HidEvent.enHidType.Mouse:
                        switch (command.Events[i].typeControl)
                        {
                            case HidEvent.enControlType.Button:
                                commandString += command.Events[i].ToString().ToUpper();
                                break;
                            case HidEvent.enControlType.Axis:
                                // Mouse axes are written as AXIS(id, step, 30), where the step is
                                // the project's MouseSensitivity. A Down event makes the step
                                // negative, e.g. a sensitivity of 5 gives AXIS(id, -5, 30).
                                commandString += "AXIS(" + command.Events[i].GetAxisScriptId() + ", ";

                                if (command.Events[i].typeEvent == HidEvent.enEventType.Down)
                                {
                                    commandString += '-';
                                }

                                commandString += _associatedProject.MouseSensitivity.ToString();

                                //Little Hack: Set End Number as fixed value 30.                                
                                commandString += ", 30)";
                                break;
                        }
                        break;
                    // Unknown HID types write "0" in place of the event, while any other unhandled
                    // type aborts with "".
                    case HidEvent.enHidType.Unknown:
                        commandString += "0";
                        break;
                    default:
                        return "";
                }
            }

            commandString = commandString.TrimEnd("+".ToCharArray());
            // With the defaults (bChainIfNeeded true), a result holding a delay prefix plus the
            // action is wrapped in CHAIN. bSeqIfNeeded takes priority and wraps the pieces in SEQ
            // instead.
            if (bSeqIfNeeded)
            {
                commandString = SeqCommandsIfNeeded(commandString, bSeqIfNeeded);
            }
            else if (bChainIfNeeded)
            {
                commandString = ChainCommandsIfNeeded(commandString, !bChainIfNeeded);
            }

            return commandString;
        }

        /// <summary>
        /// Chooses the axis mapping form. When the first command is an axmap1 command, only that
        /// command is used and AXMAP1 is written. Otherwise every non-axmap1 command is collected
        /// for AXMAP2 and axmap1 commands are skipped, so only one of the two lists is ever filled.
        /// An empty list gives "", and a null from ComposeAxmap2CommandKey passes through to signal
        /// overlap.
        /// </summary>
        private string ComposeAxisCommandKey(System.Collections.Generic.List<HidCommand> commands)
        {
            System.Collections.Generic.List<HidCommand> axmap1Commands = new System.Collections.Generic.List<HidCommand>();
            System.Collections.Generic.List<HidCommand> axmap2Commands = new System.Collections.Generic.List<HidCommand>();

            foreach (HidCommand cmd in commands)
            {
                if (cmd.IsAxmap1Command)
                {
                    if ((axmap1Commands.Count == 0) && (axmap2Commands.Count == 0))
                    {
                        axmap1Commands.Add(cmd);
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    axmap2Commands.Add(cmd);
                }
            }
            string compString = "";
            if (axmap1Commands.Count > 0)
            {
                compString = ComposeAxmap1CommandKey(axmap1Commands);
            }

            if (axmap2Commands.Count > 0)
            {
                compString = ComposeAxmap2CommandKey(axmap2Commands);
            }
            return compString;
        }

        /// <summary>
        /// Checks the rule ComposeAxisCommandKey depends on: an axmap1 command must be the only
        /// command, and must not follow a different first command. Returns null when the event has
        /// no mapping or no commands, an empty string when the list is acceptable, and otherwise
        /// the error texts joined by "\n\r" followed by a closing text.
        /// </summary>
        public string CheckAxesCommandsList(HidEvent ev)
        {
            if (!_associatedProject.EventMapping.ContainsKey(ev))
            {
                return null;
            }

            System.Collections.Generic.List<HidCommand> commands = _associatedProject.EventMapping[ev];
            if (commands.Count == 0)
            {
                return null;
            }

            bool bhasErrorCmds = false;
            string Messageana = string.Empty;
            if (commands[0].IsAxmap1Command)
            {
                if (commands.Count > 1)
                {
                    Messageana += FastBasic.Properties.Resources.ids_fw_sm_Error4_1Message_Text + "\n\r";
                    bhasErrorCmds = true;
                }
            }
            else
            {
                for (int i = 1; i < commands.Count; ++i)
                {
                    if (commands[i].IsAxmap1Command)
                    {
                        Messageana += FastBasic.Properties.Resources.ids_fw_sm_Error4_2Message_Text + "\n\r";
                        bhasErrorCmds = true;
                        break;
                    }
                }
            }
            if (bhasErrorCmds)
            {
                Messageana += FastBasic.Properties.Resources.ids_fw_sm_Error4_3Message_Text;
            }

            return Messageana;
        }

        /// <summary>
        /// Composes the event list found at the given SplitEvents index. It follows
        /// ComposeCommandKey's event switch but has no LED case and no delay handling. The
        /// EventType prefix is still added for non-Hold button commands.
        /// </summary>
        private string ComposeAxmap1CommandKeyString(HidCommand cmd, int index)
        {
            string commandString = "";
            if (cmd.IsButtonCommand && (cmd.EventType != HidEvent.enEventType.Hold))
            {
                commandString += cmd.EventType.ToString().ToUpper() + "+";
            }
            HidEventList eventlist = cmd.SplitEvents[index];
            for (int i = 0; i < eventlist.Count; ++i)
            {
                switch (eventlist[i].typeHid)
                {
                    case HidEvent.enHidType.Game:
                        switch (eventlist[i].typeControl)
                        {
                            case HidEvent.enControlType.Button:
                            case HidEvent.enControlType.Hat:
                                commandString += eventlist[i].ToString().ToUpper();
                                break;
                        }
                        break;
                    case HidEvent.enHidType.Keyboard:
                        commandString += GetKeyboardKeyString(eventlist[i]);
                        break;
                    case HidEvent.enHidType.Mouse:
                        switch (eventlist[i].typeControl)
                        {
                            case HidEvent.enControlType.Button:
                                commandString += eventlist[i].ToString().ToUpper();
                                break;
                            case HidEvent.enControlType.Axis:
                                commandString += "AXIS(" + eventlist[i].GetAxisScriptId() + ", ";

                                if (eventlist[i].typeEvent == HidEvent.enEventType.Down)
                                {
                                    commandString += '-';
                                }
                                commandString += _associatedProject.MouseSensitivity.ToString();
                                //Little Hack: Set End Number as fixed value 30.
                                commandString += ", 30)";
                                break;
                        }
                        break;
                    case HidEvent.enHidType.Unknown:
                        commandString += "0";
                        break;
                    default:
                        return "";
                }
            }
            commandString = commandString.TrimEnd("+".ToCharArray());
            return commandString;
        }

        /// <summary>
        /// Writes AXMAP1(n, p0, p2, p1), where n is the first command's trigger range count and the
        /// pieces come from SplitEvents 0, 2 and 1 in that order. Only commands[0] is read, and
        /// ComposeAxisCommandKey passes a one-element list. E.g. a RangeCount of 3 gives "AXMAP1(3,
        /// p0, p2, p1)".
        /// </summary>
        private string ComposeAxmap1CommandKey(System.Collections.Generic.List<HidCommand> commands)
        {
            string commandString = "";
            string beginStr = "";
            string endStr = "";

            long range = commands[0].triggerRange.RangeCount;
            beginStr = range.ToString();
            commandString = commandString + ComposeAxmap1CommandKeyString(commands[0], 0) + ", ";
            commandString = commandString + ComposeAxmap1CommandKeyString(commands[0], 2) + ", ";
            commandString += ComposeAxmap1CommandKeyString(commands[0], 1);
            endStr =
            string.Format("{0}({1}, {2})", "AXMAP1", beginStr, commandString); 

            return endStr;
        }

        /// <summary>
        /// Turns commands with trigger ranges between 0 and 100 into AXMAP2( LIST( breakpoints ),
        /// actions ). Any pair of partly overlapping ranges makes it return null, which the callers
        /// report as an error. Commands are then sorted by Start and grouped by identical range,
        /// and each group becomes one chained action. Gaps get a breakpoint with action 0.
        /// </summary>
        private string ComposeAxmap2CommandKey(System.Collections.Generic.List<HidCommand> commands)
        {
            for (int i = 0; i < commands.Count; ++i)
            {
                for (int j = 0; j < commands.Count; j++)
                {
                    if (i != j)
                    {
                        // Ranges overlap when j starts strictly inside i or stops strictly inside
                        // i; every ordered pair is tested. Identical ranges and touching ranges
                        // (one Stop equal to the next Start) pass. Ranges sharing a Start but with
                        // different Stops are rejected.
                        if (((commands[j].triggerRange.Start > commands[i].triggerRange.Start) &&
                             (commands[j].triggerRange.Start < commands[i].triggerRange.Stop))
                            ||
                            ((commands[j].triggerRange.Stop < commands[i].triggerRange.Stop) &&
                             (commands[j].triggerRange.Stop > commands[i].triggerRange.Start)))
                        {
                            return null;
                        }
                    }
                }
            }

            // LINQ OrderBy is a stable sort, so commands with the same Start keep their list
            // order, which is also the order they are chained in.
            var lquBitList = commands.OrderBy(hidCommand => hidCommand.triggerRange.Start);
            var commandsn = new System.Collections.Generic.List<HidCommand>();
            foreach (HidCommand obj in lquBitList)
            {
                commandsn.Add(obj);
            }
            commands = commandsn;

            var axisCommands = new System.Collections.Generic.List<System.Collections.Generic.List<HidCommand>>();
            System.Collections.Generic.List<HidCommand> list = null;
            foreach (var cmd in commands)
            {
                // A new group starts whenever the range differs from the first command of the
                // current group. After sorting and the overlap check, commands with equal ranges
                // are always adjacent.
                if ((list == null) || ((list.Count != 0) && ((list[0].triggerRange.Start != cmd.triggerRange.Start) || (list[0].triggerRange.Stop != cmd.triggerRange.Stop))))
                {
                    list = new System.Collections.Generic.List<HidCommand>();
                    axisCommands.Add(list);
                }
                list.Add(cmd);
            }
            string listString = "";
            string cmdString = "";

            int minPos = 0;
            foreach (System.Collections.Generic.List<HidCommand> splitcommands in axisCommands)
            {
                if (splitcommands.Count != 0)
                {
                    // Example trace: groups [0,30] with action X and [50,100] with action Y. The
                    // first adds breakpoint 0 and action X, then minPos becomes 30. The second
                    // finds the gap, adds 30 with action 0, then adds 50 and Y. The result is
                    // "AXMAP2( LIST( 0, 30, 50 ), X, 0, Y )".
                    if (splitcommands[0].triggerRange.Start != minPos)
                    {
                        listString = listString + minPos + ", ";
                        cmdString += "0, ";
                    }
                    listString = listString + splitcommands[0].triggerRange.Start + ", ";
                    cmdString = cmdString + ComposeCommandKey(splitcommands) + ", ";
                    minPos = splitcommands[0].triggerRange.Stop;
                }
            }
            // When the last group stops short of 100, a final breakpoint at its Stop with action 0
            // closes the list.
            if (minPos != 100)
            {
                listString = listString + minPos + ", ";
                cmdString += "0, ";
            }
            listString = listString.TrimEnd(", ".ToCharArray());
            cmdString = cmdString.TrimEnd(", ".ToCharArray());
            string compString = "AXMAP2" + "( " + "LIST" + "( "+listString+" )" + ", " +cmdString+" )";
            return compString;
        }

        /// <summary>
        /// Comparison for sorting commands by trigger range Start, with a null command ordered
        /// before any non-null one.
        /// </summary>
        private static int CompareHidCommandByRange(HidCommand x, HidCommand y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    // If x is null and y is null, they're
                    // equal. 
                    return 0;
                }
                // If x is null and y is not null, y
                // is greater. 
                return -1;
            }
            // If x is not null...
            //
            if (y == null)
            // ...and y is null, x is greater.
            {
                return 1;
            }
            // ...and y is not null, compare the 
            // start of the two trigger ranges.
            //
            int retval = x.triggerRange.Start.CompareTo(y.triggerRange.Start);
            return retval;
        }

        /// <summary>
        /// Distributes the event's commands into one list per ScriptLayers entry. A command joins
        /// every layer whose key bits are all present in its own layer key, so it can appear in
        /// several lists or in none. Order within each list follows the EventMapping list.
        /// </summary>
        private List<HidCommand>[] SplitCommandOnLayers(HidEvent ev)
        {
            var output = new List<HidCommand>[ScriptLayers.Length];
            for (int i = 0; i < output.Length; ++i)
            {
                output[i] = new List<HidCommand>();
            }
            foreach (HidCommand cmd in _associatedProject.EventMapping[ev])
            {
                for (int i = 0; i < ScriptLayers.Length; ++i)
                {
                    if ((cmd.Layers.Key & ScriptLayers[i].Key) == ScriptLayers[i].Key)
                    {
                        output[i].Add(cmd);
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Writes MapKey(device, event, expression), where the whole command list is composed as
        /// one chained expression.
        /// </summary>
        private string ComposeBasicButtonMappingContent(HidEvent ev, string devHwid)
        {
            string propertyString = "MapKey" + "(";
            string commandLine = "";
            string devName   = GetDeviceScriptId(devHwid);
            string eventName = ev.ToString();
            // Add Device and Event Name to property.
            propertyString = propertyString + devName + ", " + eventName + ", ";
            commandLine += ComposeCommandKey(_associatedProject.EventMapping[ev]);
            propertyString = propertyString + commandLine + ");" + "\n";
            return propertyString;
        }

        /// <summary>
        /// Writes MapKeyIOUMD, or MapKeyRIOUMD for events of type Up, followed by six layer
        /// expressions in ScriptLayers order. A layer with no commands gets "0" from
        /// ComposeCommandKey.
        /// </summary>
        private string ComposeAdvancedButtonMappingContent(HidEvent ev, string devHwid)
        {
            //Split Commands to six layers
            List<HidCommand>[] layerCommands = SplitCommandOnLayers(ev);
            //Compose IOUMD Key Command
            string commandLine;
            if (ev.typeEvent == HidEvent.enEventType.Up)
            {
                commandLine = "MapKeyRIOUMD";
            }
            else
            {
                commandLine = "MapKeyIOUMD";
            }
            string devName   = GetDeviceScriptId(devHwid);
            string eventName = ev.ToString();
            // Add Device and Event and to script string.
            commandLine = commandLine + string.Format("({0}, {1}, ", devName, eventName);
            for (int i = 0; i < ScriptLayers.Length; ++i)
            {
                commandLine = commandLine + ComposeCommandKey(layerCommands[i]) + ", ";
            }
            commandLine = commandLine.TrimEnd(", ".ToCharArray());
            commandLine += ");" + "\n";
            return commandLine;
        }

        /// <summary>
        /// Writes KeyAxis(device, event, 0, expression), where the 0 sits in the slot that holds
        /// the layer name in the advanced form. When the AXMAP2 ranges overlap, it shows an error
        /// and returns "", so no mapping is written for the event.
        /// </summary>
        private string ComposeBasicAxisMappingContent(HidEvent ev, string devHwid)
        {
            string propertyString = string.Format("{0}(", "KeyAxis");
            string commandLine = "";
            string devName = GetDeviceScriptId(devHwid);
            string eventName = ev.ToString();
            // Add Device and Event and Level Name to content.
            propertyString = propertyString + devName + ", " + eventName + ", ";
            propertyString = propertyString + "0, ";

            commandLine = ComposeAxisCommandKey(_associatedProject.EventMapping[ev]);

            if (commandLine == null)
            {
                string message = FastBasic.Properties.Resources.ids_fw_sm_Error1_1Message_Text + " \"" + ev.ToString() + "\"\n\n" + FastBasic.Properties.Resources.ids_fw_sm_Error1_2Message_Text;
                // Invoke runs the message box on the UI thread and blocks until it is dismissed.
                Application.Current.Dispatcher.Invoke(new ErrorMessageDelegate(ErrorMessage), message);
                return "";
            }
            else
            {
                propertyString = propertyString + commandLine + ");" + "\n";
            }

            return propertyString;
        }

        /// <summary>
        /// Writes one KeyAxis line for each layer that has commands, with the layer name
        /// lower-cased and quoted. Lines after the first get their own leading tab because the
        /// caller adds only one. A layer with overlapping ranges is reported and skipped, while the
        /// other layers are still written.
        /// </summary>
        private string ComposeAdvancedAxisMappingContent(HidEvent ev, string devHwid)
        {
            //Split Commands to six layers
            List<HidCommand>[] layerCommands = SplitCommandOnLayers(ev);
            string propertyString = "";
            string devName = GetDeviceScriptId(devHwid);
            string eventName = ev.ToString();
            for (int i = 0; i < ScriptLayers.Length; ++i)
            {
                if (layerCommands[i].Count != 0)
                {
                    string propertyContent = string.Format("{0}(", "KeyAxis");
                    // Add Device and Event and Level Name to content.
                    propertyContent = propertyContent + devName + ", " + eventName + ", ";
                    // Add layer to mapping command.
                    propertyContent = propertyContent + "'" + ScriptLayers[i].ToString().ToLower() + "', ";
                    string commandLine = ComposeAxisCommandKey(layerCommands[i]);
                    if (commandLine == null)
                    {
                        string message = FastBasic.Properties.Resources.ids_fw_sm_Error1_1Message_Text + " \"" + ev.ToString() + "\" " + FastBasic.Properties.Resources.ids_fw_sm_Error2_1Message_Text + " " + ScriptLayers[i].ToString() + " " + FastBasic.Properties.Resources.ids_fw_sm_Error2_2Message_Text + "\n\n" + FastBasic.Properties.Resources.ids_fw_sm_Error1_2Message_Text;
                        Application.Current.Dispatcher.Invoke(new ErrorMessageDelegate(ErrorMessage), message);
                    }
                    else
                    {
                        propertyContent = propertyContent + commandLine + ");" + "\n";
                        propertyString = propertyString + ((propertyString.Length != 0) ? "\t" : "") + propertyContent;
                    }
                }
            }

            return propertyString;
        }
        
        /// <summary>
        /// Writes MapAxis(device, axis, target, scale, mode). The target is the first event's axis
        /// id, or 0 when that id is "NONE". The reverse and relative flags switch the scale and the
        /// mapping mode. With no target events the whole line is dropped.
        /// </summary>
        private string ComposeAxisMappingContent(HidEvent ev, string devHwid)
        {
            string propertyString = string.Format("{0}(", "MapAxis");
            string axisScaleString = "AXIS_NORMAL";
            propertyString += AddDeviceandAxisNamesToContent(devHwid, ev);
            string axisRelString = "MAP_ABSOLUTE";
            HidCommand cmd = _associatedProject.AxesMapping[ev];
            if (cmd.ResponseParams.AxisIsReverse)
            {
                axisScaleString = "AXIS_REVERSED";
            }
            if (cmd.ResponseParams.AxisIsRelative)
            {
                axisRelString = "MAP_RELATIVE";
            }

            if (cmd.Events.Count != 0)
            {
                if (cmd.Events[0].GetAxisScriptId() == "NONE")
                {
                    propertyString += "0";
                }
                else
                {
                    propertyString = propertyString + cmd.Events[0].GetAxisScriptId();
                }
                propertyString = propertyString + ", " + axisScaleString + ", " + axisRelString + ");" + "\n";
            }
            else
            {
                propertyString = "";
            }
            return propertyString;
        }

        /// <summary>
        /// A CurveType of 0 selects the S-curve parameters, and every other value selects the
        /// J-curve.
        /// </summary>
        private string ComposeAxisResponseContent(HidEvent ev, string devHwid)
        {
            string propertyString = "";
            HidCommand cmd = _associatedProject.AxesMapping[ev];
            if (cmd.ResponseParams.CurveType == 0)
            {
                propertyString = ComposeSCurve(ev, devHwid);
            }
            else
            {
                propertyString = ComposeJCurve(ev, devHwid);
            }
            return propertyString;
        }

        /// <summary>
        /// Writes the S-curve parameters in the order lower, center, upper, curve, zoom, each using
        /// its default ToString. Returns "" when the axis has no target events.
        /// </summary>
        private string ComposeSCurve(HidEvent ev, string devHwid)
        {
            string propertyString = "SetSCurve" + "(";
            propertyString += AddDeviceandAxisNamesToContent(devHwid, ev);
            HidCommand cmd = _associatedProject.AxesMapping[ev];
            if (cmd.Events.Count != 0)
            {
                propertyString = propertyString + cmd.ResponseParams.Lower + ", ";
                propertyString = propertyString + cmd.ResponseParams.Center + ", ";
                propertyString = propertyString + cmd.ResponseParams.Upper + ", ";
                propertyString = propertyString + cmd.ResponseParams.Curve + ", ";
                propertyString = propertyString + cmd.ResponseParams.Zoom + ");\n";
            }
            else
            {
                propertyString = "";
            }
            return propertyString;
        }

        /// <summary>
        /// Writes the J-curve's X and Y positions. Returns "" when the axis has no target events.
        /// </summary>
        private string ComposeJCurve(HidEvent ev, string devHwid)
        {
            string propertyString = "SetJCurve(";
            propertyString += AddDeviceandAxisNamesToContent(devHwid, ev);
            HidCommand cmd = _associatedProject.AxesMapping[ev];
            if (cmd.Events.Count != 0)
            {
                propertyString = propertyString + cmd.ResponseParams.XPos + ", ";
                propertyString = propertyString + cmd.ResponseParams.YPos + ");\n";
            }
            else
            {
                propertyString = "";
            }
            return propertyString;
        }

        

        /// <summary>
        /// The result ends with ", " so that callers can append the remaining arguments directly.
        /// </summary>
        private string AddDeviceandAxisNamesToContent(string devHwid, HidEvent ev)
        {
            string propertyString = "";
            string devName = GetDeviceScriptId(devHwid);
            string eventName = ev.ToString();
            propertyString = devName + ", " + eventName + ", ";
            return propertyString;
        }

        /// <summary>
        /// The trailing '+' lets keys within one command concatenate into a combination, and the
        /// callers trim the final one.
        /// </summary>
        private string GetKeyboardKeyString(HidEvent ev)
        {
            return (HIDKeyMapping.GetKeyboardEventScriptId(ev, _associatedProject.KeyboardLang) + "+");
        }
        
        /// <summary>
        /// Adds a ", " separator after the event name unless the command is the last one in the
        /// list. IndexOf finds the first equal entry, so for a command listed twice the first
        /// position decides.
        /// </summary>
        private string ComposeDirectXEventContent(HidCommand cmd, int index, List<HidCommand> commands)
        {
            string propertyString = "";

            if (commands.IndexOf(cmd) < commands.Count - 1)
            {
                propertyString += cmd.Events[index].ToString().ToUpper() + ", ";
            }
            else
            {
                propertyString += cmd.Events[index].ToString().ToUpper();
            }

            return propertyString;
        }

        /// <summary>
        /// Events with the intensity flag bit set write LED(dev, LED_INTENSITY, n), where n is the
        /// low byte of typeIndex, e.g. 0x80 gives 128. Other events switch a single LED: Down adds
        /// it to LED_CURRENT and anything else removes it, e.g. index 3 with Down gives
        /// LED_CURRENT+LED3. An unknown device is reported and written as "0".
        /// </summary>
        private string GetLEDCommandString(HidEvent ev)
        {
            string ledString = "";
            var controller = Parameters.Controllers.GetDeviceByDeviceNumber(ev.deviceNumber);
            if (controller == null)
            {
                string message = FastBasic.Properties.Resources.ids_fw_sm_Error3_1Message_Text + " \"" + ev.ToString() + "\"\n\n" + FastBasic.Properties.Resources.ids_fw_sm_Error3_2Message_Text;
                Application.Current.Dispatcher.Invoke(new ErrorMessageDelegate(ErrorMessage), message);
                return "0";
            }
            string devName = GetDeviceScriptId(controller.HardwareId);
            //Adding Device To Command
            ledString += "LED" + "(" + devName + ", ";
            if ((ev.typeIndex & HidEvent.LEDIntensityFlag) != 0)
            {
                uint intensityValue = ev.typeIndex & 0xFF;
                ledString += "LED_INTENSITY" + ", " + intensityValue + ")";
            }
            else
            {
                string ledName = "LED" + ev.typeIndex;
                string coefficient = (ev.typeEvent == HidEvent.enEventType.Down) ? "+" : "-";
                ledString += "LED_ONOFF" + ", " + "LED_CURRENT" + coefficient + ledName + ")";
            }
            return ledString;
        }

        /// <summary>
        /// Tests substrings of the hardware id in the order listed and returns the first matching
        /// script device name. An id that matches none gives an empty string, and a null id throws
        /// from Contains.
        /// </summary>
        private string GetDeviceScriptId(string devHwid)
        {
            var deviceName = "";
            if (devHwid.Contains("VID_044F&PID_0402"))
            {
                deviceName = "&Joystick";
            }
            else if (devHwid.Contains("VID_044F&PID_0403"))
            {
                deviceName = "&JoystickF18";
            }
            else if (devHwid.Contains("VID_044F&PID_0404"))
            {
                deviceName = "&Throttle";
            }
            else if (devHwid.Contains("VID_044F&PID_0400"))
            {
                deviceName = "&HCougar";
            }
            else if (devHwid.Contains("VID_044F&PID_B10A"))
            {
                deviceName = "&T16000";
            }
            else if (devHwid.Contains("VID_044F&PID_B351"))
            {
                deviceName = "&LMFD";
            }
            else if (devHwid.Contains("VID_044F&PID_B352"))
            {
                deviceName = "&RMFD";
            }
            else if (devHwid.Contains("VID_044F&PID_B687"))
            {
                deviceName = "&TWCSThrottle";
            }
            else if (devHwid.Contains("VID_044F&PID_B679"))
            {
                deviceName = "&TFRPRudder";
            }
            else if (devHwid.Contains("VID_044F&PID_B10B"))
            {
                deviceName = "&T16000L";
            }
            else if (devHwid.Contains("VID_044F&PID_B68F"))
            {
                deviceName = "&TFRPHARudder";
            }
            else if (devHwid.Contains("VID_044F&PID_0405"))
            {
                deviceName = "&A320Pilot";
            }
            else if (devHwid.Contains("VID_044F&PID_0406"))
            {
                deviceName = "&A320Copilot";
            }
            else if (devHwid.Contains("VID_044F&PID_0407"))
            {
                deviceName = "&TCAQuadrant12";
            }
            else if (devHwid.Contains("VID_044F&PID_0408"))
            {
                deviceName = "&TCAQuadrant34";
            }
            else if (devHwid.Contains("VID_044F&PID_040A"))
            {
                deviceName = "&TCAQBoeing12";
            }
            else if (devHwid.Contains("VID_044F&PID_040B"))
            {
                deviceName = "&TCAQBoeing34";
            }
            else if (devHwid.Contains("VID_044F&PID_0409"))
            {
                deviceName = "&TCAYokeBoeing";
            }
            return deviceName;
        }

        /// <summary>
        /// Looks up the event's command list; an event missing from EventMapping throws
        /// KeyNotFoundException.
        /// </summary>
        private bool IsDelay(HidEvent ev)
        {
            return IsDelay(_associatedProject.EventMapping[ev]);
        }

        /// <summary>
        /// True as soon as any command in the list has a positive Delay.
        /// </summary>
        private bool IsDelay(List<HidCommand> commands)
        {
            foreach (HidCommand cmd in commands)
            {
                if (IsDelay(cmd))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only a positive Delay counts. A negative value, which asks for the default D(), and zero
        /// do not.
        /// </summary>
        private bool IsDelay(HidCommand command)
        {
            if (command.Delay > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends three folder paths to the service (the scripts folder with a trailing backslash,
        /// the scripts folder as it is, and the script's own folder), loads the file and sets
        /// "main" as the entry point. Only a compile result of 0 leads to the asynchronous run. Any
        /// other compile value, or the run call's result, is returned unchanged.
        /// </summary>
        private uint Run(string scriptPath)
        {
            uint result = 0;

            TmServiceControl.TmSCScriptSendFolderPath(0, Parameters.ScriptsPath + "\\");
            TmServiceControl.TmSCScriptSendFolderPath(1, Parameters.ScriptsPath ?? "");
            TmServiceControl.TmSCScriptSendFolderPath(2, System.IO.Path.GetDirectoryName(scriptPath));
            TmServiceControl.TmSCScriptLoad(scriptPath);
            TmServiceControl.TmSCScriptSendParams("main");
            result = TmServiceControl.TmSCScriptCompile();
            if (result == 0)
            {
                result = TmServiceControl.TmSCScriptRunAsync(Parameters.WaitMs);
            }

            return result;
        }

        /// <summary>
        /// A null or empty name returns 0 without calling the service; 0 is also the compile result
        /// that lets a run start.
        /// </summary>
        public uint RunScript(string scriptFile)
        {
            if ((scriptFile == null) || (scriptFile == ""))
            {
                return 0;
            }

            return (Run(scriptFile));
        }

        /// <summary>
        /// True only when the service's stop call returns 0.
        /// </summary>
        public bool StopScript()
        {
            uint result = TmServiceControl.TmSCScriptStop();
            return (result == 0) ? true : false;
        }

        /// <summary>
        /// Signature used to marshal ErrorMessage onto the UI thread through Dispatcher.Invoke.
        /// </summary>
        private delegate void ErrorMessageDelegate(string message);
    }
}
