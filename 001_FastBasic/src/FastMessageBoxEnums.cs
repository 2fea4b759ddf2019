namespace FastBasic
{
    /// <summary>
    /// Buttons that FastMessageBox shows. Ok and OkCancel are other spellings of OK and OKCancel.
    /// </summary>
    public enum FastMessageBoxButton
    {
        OK = 0,
        Ok = OK,
        OKCancel = 1,
        OkCancel = OKCancel,
        YesNo = 3,
        YesNoCancel = 4
    }

    /// <summary>
    /// Icon that FastMessageBox shows beside its text.
    /// </summary>
    public enum FastMessageBoxImage
    {
        None = 0,
        Hand = 16,
        Stop = 17,
        Error = 18,
        Question = 32,
        Exclamation = 48,
        Warning = 49,
        Asterisk = 64,
        Information = 65
    }

    /// <summary>
    /// Button that closed a FastMessageBox; None when it was closed without one.
    /// </summary>
    public enum FastMessageBoxResult
    {
        None = 0,
        OK = 1,
        Ok = OK,
        Cancel = 2,
        Yes = 6,
        No = 7
    }
}
