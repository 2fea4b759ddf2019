namespace FastWizard
{
    /// <summary>
    /// Requests that the dashboard (CommandCenter) and the mapping wizard (CommandGUI) send to
    /// MainWindow through CommandBase.ActionRequestEvent.
    /// </summary>
    public enum ActionRequestEnum
    {
        CommandGuiSwitch,
        CommandGuiSwitchMapping,
        CommandCenterSwitch,
        CommandGuiExit
    }
}
