/*
 * Lets the user edit four project options: values are copied from Parameters.Project into the
 * controls on creation, written back only when OK is clicked, and dropped on Cancel. Each value
 * change re-runs CheckValues, which caps the pulse time by the character rate.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MessageBox = System.Windows.MessageBox;

using FastBasic;

namespace FastWizard
{
    public partial class WindowOptions : BasicWindow
    {
        public const int MinPulseSpacing = 0; // ms

        public WindowOptions()
        {
            this.InitializeComponent();

            this.UpdateProjectData();
        }

        public void    SetProjectData()
        {
            Parameters.Project.CharacterGenerateRate = this.ValueCharacterRate.Value;
            Parameters.Project.PulseEventTime = this.ValuePulseTime.Value;
            Parameters.Project.MouseSensitivity = this.ValueMouseSensitivity.Value;
            // The combo's item order must match the KeyboardLayout enum order, since the index is
            // cast directly.
            Parameters.Project.KeyboardLang = (Parameters.KeyboardLayout)this.ComboKeyboardLayout.SelectedIndex;
        }

        public bool CheckValues()
        {
            // Returns false without touching the limit until the window has loaded.
            if (!this.IsLoaded)
                return false;

            // Integer division needing a nonzero rate: a rate of 25 gives 40, so the pulse time
            // maximum becomes 40; a rate of 1 gives 1000.
            int cc = 1000 / this.ValueCharacterRate.Value;
            this.ValuePulseTime.ValueMax = Math.Min(cc, 1000);

            return true;
        }

        public void    UpdateProjectData()
        {
            this.ValueCharacterRate.Value = Parameters.Project.CharacterGenerateRate;
            this.ValuePulseTime.Value = Parameters.Project.PulseEventTime;
            this.ValueMouseSensitivity.Value = Parameters.Project.MouseSensitivity;
            this.ComboKeyboardLayout.SelectedIndex = (int)Parameters.Project.KeyboardLang;
        }
        
        private void OnBnClickCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnBnClickOk(object sender, RoutedEventArgs e)
        {
            this.SetProjectData();

            // Marks the routed click as handled so it stops bubbling.
            e.Handled = true;
            this.Close();
        }

        private void OnValueChangedCharacterRate(object sender, RoutedEventArgs e)
        {
            this.CheckValues();
        }

        private void OnValueChangedPulseTime(object sender, RoutedEventArgs e)
        {
            this.CheckValues();
        }

        private void OnValueChangedMouseSensitivity(object sender, RoutedEventArgs e)
        {
            this.CheckValues();
        }
    }
}
