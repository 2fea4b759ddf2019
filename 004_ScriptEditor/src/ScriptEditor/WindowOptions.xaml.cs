/*
 * Options dialog whose constructor copies Parameters.Settings into its controls and whose
 * OnBnClickApply writes them back, refreshes highlighting and saves. OK applies and then closes,
 * while Cancel only closes. Hot-key recording subscribes to the shared keyboard hook with normal
 * keyboard input turned off. Each new key that goes down becomes a read-only TextBox in
 * stackKeyCombination, and the combination is saved as those texts joined with '+'. In the folder
 * list, the current-source-directory entry carries its identifier in DataContext, shows localized
 * text and cannot be removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Specialized;
using FastBasic;
using System.Drawing.Imaging;

namespace ScriptEditor
{
	/// <summary>
	/// Interaktionslogik für WindowOptions.xaml
	/// </summary>
	public partial class WindowOptions : BasicWindow
	{
		/// <summary>
		/// Raw names of the keys held down during recording; when it empties, recording ends.
		/// </summary>
		private StringCollection keyDwnList = new StringCollection();
		private StringCollection keyList = new StringCollection();

		/// <summary>
		/// Constructor
		/// </summary>
		public WindowOptions()
		{
			InitializeComponent();
			
			CheckHotKeyEnabled.IsChecked = Parameters.Settings.HotKeyEnabled;
			HotKeyGridKeyCombination.IsEnabled = Parameters.Settings.HotKeyEnabled;
			CheckFilesAddIncludes.IsChecked = Parameters.Settings.FilesAddIncludes;

			ValueRecentFiles.Value = Parameters.Settings.RecentFilesLimit;
			// The timeout is stored in TimeoutSecond units and shown in seconds, so a stored value
			// of 30 × TimeoutSecond shows as 30. The limits are converted the same way.
			ValueRunTimeout.Value = (int)(Parameters.Settings.ScriptRunTimeout / Parameters.Settings.TimeoutSecond);
			ValueRunTimeout.ValueMin = (int)(Parameters.Settings.TimeoutMin / Parameters.Settings.TimeoutSecond);
			ValueRunTimeout.ValueMax = (int)(Parameters.Settings.TimeoutMax / Parameters.Settings.TimeoutSecond);
			
			
			CheckFilesAddIncludes.IsChecked = Parameters.Settings.FilesAddIncludes;
			CheckScriptRunningOnExit.IsChecked = Parameters.Settings.ScriptRunningOnExit;

			// Splitting on '+' reverses KeyCombination and rebuilds one key button per name.
			string[] keys = Parameters.Settings.HotKeyCombination.Split('+');
			for (int i = 0; i < keys.Length; i++)
				AddKeyButton(keys[i]);
			
			CheckEditorLoadLastFile.IsChecked = Parameters.Settings.EditorLoadLastFile;
			CheckEditorShowLineNumbers.IsChecked = Parameters.Settings.EditorShowLineNumbers;
			CheckAutocomplete.IsChecked = Parameters.Settings.ShowAutoComplete;
			CheckEditorShowEndOfLine.IsChecked = Parameters.Settings.EditorShowEndOfLine;
			CheckEditorShowSpaces.IsChecked = Parameters.Settings.EditorShowSpaces;
			CheckEditorShowTabs.IsChecked = Parameters.Settings.EditorShowTabs;
			CheckEditorConvertTabs.IsChecked = Parameters.Settings.EditorConvertTabs;
			CheckEditorWrapText.IsChecked = Parameters.Settings.EditorWrapText;
			ValueEditorTabSize.Value = (int)Parameters.Settings.EditorTabSize;
			ValueEditorFontSize.Value = (int)Parameters.Settings.EditorFontSize;

			
			foreach (string path in Parameters.Settings.FilesPathList)
			{
				ListBoxItem item = new ListBoxItem();

				// Content holds localized text for this entry, so the identifier is kept in
				// DataContext for OnBnClickApply to recover.
				if (path == Parameters.CurrentSourceDirIdentifier)
				{
					item.Content = FastBasic.Properties.Resources.ids_se_wo_ListBoxItemContent_Text;
					item.DataContext = path;
				}
				else
				{
					item.Content = path;
				}

				FolderPathsList.Items.Add(item);
			}

			// Called with null arguments to set the Up, Down and Remove buttons for the starting
			// selection.
			OnListFoldersSelectionChanged(FolderPathsList, null);

			TextBgdImagePath.Text = Parameters.Settings.EditorBackgroundImagePath;
			
			// Color slot 3 has no picker of its own; OnBnClickApply fills it with the comments
			// color.
			PickKeywordsColor.SelectedColor = Parameters.Settings.colors[1];
			PickCommentsColor.SelectedColor = Parameters.Settings.colors[2];
			
			PickStringColor.SelectedColor = Parameters.Settings.colors[4];
			PickCharColor.SelectedColor = Parameters.Settings.colors[5];
			PickDigitsColor.SelectedColor = Parameters.Settings.colors[6];
			PickTextColor.SelectedColor = Parameters.Settings.colors[(int)EditorBox.ColorSettings.defaultText];
		}

		/// <summary>
		/// Adds a non-focusable, read-only box showing the wrapped key name and hides the "hit
		/// keys" label. KeyCombination later reads these texts, so the wrapped names are what gets
		/// saved.
		/// </summary>
		private void AddKeyButton(string key)
		{
			TextBox btn;

			Thickness margin = new Thickness();

			margin.Left = 3;
			margin.Right = 3;
			margin.Bottom = 0;
			margin.Top = 0;

			// New Key Combination button
			btn = new TextBox();
			btn.Style = (Style)Application.Current.Resources["CombKeysButton"];
			
			btn.Focusable = false;
			btn.IsReadOnly = true;

			btn.Margin = margin;

			btn.Text = KeyboardHook.WrapKeyName(key);

			// Add button to the StackPanel
			stackKeyCombination.Children.Add(btn);

			LabelKeyCombination.Visibility = System.Windows.Visibility.Hidden;
		}
		void kbHook_keyDownIntercepted(KeyboardHook.KeyboardHookEventArgs e)
		{
			// Keys are recorded only while the change toggle is checked.
			if (ChangeKeyCmb.IsChecked != true)
				return;

			String currentKey = KeyboardHook.WrapKeyName(e.key.ToString());

			// A key already shown is ignored, which also filters auto-repeat while a key is held.
			foreach (TextBox item in stackKeyCombination.Children)
			{
				if (item.Text == currentKey)
					return;
			}

			keyDwnList.Add(e.key.ToString());
			AddKeyButton(e.key.ToString());
		}

		/// <summary>
		/// Any key-up while the list is empty, even one for a key that was never recorded, unchecks
		/// the toggle and ends recording.
		/// </summary>
		void kbHook_KeyUpIntercepted(KeyboardHook.KeyboardHookEventArgs e)
		{
			// Remove the key from the down list
			if (keyDwnList.Contains(e.key.ToString()))
				keyDwnList.Remove(e.key.ToString());

			// If no keys are Down, stop listening for key combinations
			if (keyDwnList.Count == 0)
				ChangeKeyCmb.IsChecked = false;
		}	

		/// <summary>
		/// Key input is turned off so the presses go only to the handlers. Each call must be paired
		/// with ReleaseKeyHook.
		/// </summary>
		private void SetKeyHook()
		{
			Parameters.KeyHook.DisableKeyboardInput = true;
			Parameters.KeyHook.KeyDownIntercepted += new KeyboardHook.KeyboardHookEventHandler(kbHook_keyDownIntercepted);
			Parameters.KeyHook.KeyUpIntercepted += new KeyboardHook.KeyboardHookEventHandler(kbHook_KeyUpIntercepted);
		}

		private void ReleaseKeyHook()
		{
			// A new delegate for the same method and instance compares equal, so this removes one
			// earlier subscription. Removing one that was never added does nothing.
			Parameters.KeyHook.KeyDownIntercepted -= new KeyboardHook.KeyboardHookEventHandler(kbHook_keyDownIntercepted);
			Parameters.KeyHook.KeyUpIntercepted -= new KeyboardHook.KeyboardHookEventHandler(kbHook_KeyUpIntercepted);	
			Parameters.KeyHook.DisableKeyboardInput = false;
		}

		/// <summary>
		/// Joins the box texts with '+' and trims the trailing separator, so boxes A, B and C give
		/// "A+B+C" and no boxes give an empty string.
		/// </summary>
		private string KeyCombination()
		{
			string s = "";

			foreach (TextBox item in stackKeyCombination.Children)
			{
				s += item.Text + "+";
			}

			s = s.TrimEnd('+');

			return s;
		}

		private void OnBnCheckedChangeHotKey(object sender, System.Windows.RoutedEventArgs e)
		{
			// Recording starts only while the hot key is enabled; otherwise the handler returns
			// before touching the boxes or the hook.
			if (!CheckHotKeyEnabled.IsChecked.Value)
			{
				CheckHotKeyEnabled.IsChecked = false;
				return;
			}

			// first Remove all Children (shouldn't appear anyway)
			int childCount = stackKeyCombination.Children.Count;
			for (int n = 0; n < childCount; n++ )
			{
				stackKeyCombination.Children.Clear();
			}

			// The hook is attached after the old boxes are removed, so the new combination starts
			// empty.
			SetKeyHook();

			// Display label "Hit keys"
			LabelKeyCombination.Visibility = System.Windows.Visibility.Visible;
		}

		private void OnBnUnCheckedChangeHotKey(object sender, RoutedEventArgs e)
		{
			// Hide the label "Hit keys"
			LabelKeyCombination.Visibility = System.Windows.Visibility.Hidden;

			ReleaseKeyHook();
		}
		
		private void OnClickHotKeyEnabled(object sender, RoutedEventArgs e)
		{
			// The hook is installed or removed at once, without waiting for Apply, while
			// HotKeyEnabled itself is stored only by OnBnClickApply.
			HotKeyGridKeyCombination.IsEnabled = (bool)CheckHotKeyEnabled.IsChecked;
			if ( (bool)CheckHotKeyEnabled.IsChecked)
			{
				Parameters.KeyHook.InstallHook();
			}
			else
			{
				Parameters.KeyHook.UnInstallHook();
			}
		}
		void OnClickFilesAddIncludes(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Clear the "Recent Files" list
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnBnClickedClearRecentFiles(object sender, RoutedEventArgs e)
		{
			FastMessageBoxResult result = FastMessageBox.Show(
				this, 
				FastBasic.Properties.Resources.ids_se_wo_Warning1_1Message_Text + "\n" + FastBasic.Properties.Resources.ids_se_wo_Warning1_2Message_Text, 
				FastBasic.Properties.Resources.ids_se_wo_WarningTitle_Text.ToUpper(),
				FastMessageBoxButton.OKCancel,
				FastMessageBoxImage.Warning);

			// The list is cleared at once, not on Apply, and Cancel does not restore it.
			if (result == FastMessageBoxResult.OK) 
			{
				Parameters.Settings.RecentFiles.Clear();
			}
		}

		/// <summary>
		/// Applies the new settings
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnBnClickApply(object sender, RoutedEventArgs e)
		{
			// These casts throw InvalidOperationException if a checkbox reports null, so the boxes
			// must stay two-state.
			Parameters.Settings.FilesAddIncludes = (bool)CheckFilesAddIncludes.IsChecked;
			Parameters.Settings.RecentFilesLimit = ValueRecentFiles.Value;
			Parameters.Settings.ScriptRunningOnExit = (bool)CheckScriptRunningOnExit.IsChecked;

			Parameters.Settings.HotKeyCombination = KeyCombination();
			Parameters.Settings.HotKeyEnabled = (bool)CheckHotKeyEnabled.IsChecked;
			
			// Converts seconds back to stored units, the inverse of the constructor: 30 becomes 30
			// × TimeoutSecond.
			Parameters.Settings.ScriptRunTimeout = (uint)ValueRunTimeout.Value * Parameters.Settings.TimeoutSecond;
			Parameters.Settings.EditorLoadLastFile = (bool)CheckEditorLoadLastFile.IsChecked;
			Parameters.Settings.EditorShowLineNumbers = (bool)CheckEditorShowLineNumbers.IsChecked;
			Parameters.Settings.ShowAutoComplete = (bool)CheckAutocomplete.IsChecked;
			Parameters.Settings.EditorShowEndOfLine = (bool)CheckEditorShowEndOfLine.IsChecked;
			Parameters.Settings.EditorShowSpaces = (bool)CheckEditorShowSpaces.IsChecked;
			Parameters.Settings.EditorShowTabs = (bool)CheckEditorShowTabs.IsChecked;
			Parameters.Settings.EditorConvertTabs = (bool)CheckEditorConvertTabs.IsChecked;
			Parameters.Settings.EditorWrapText = (bool)CheckEditorWrapText.IsChecked;
			Parameters.Settings.EditorTabSize = (uint)ValueEditorTabSize.Value;
			Parameters.Settings.EditorFontSize = (uint)ValueEditorFontSize.Value;

			// The path list is rebuilt in the displayed order, and the marked entry is stored as
			// its identifier rather than its localized text.
			Parameters.Settings.FilesPathList.Clear();
			foreach (ListBoxItem item in FolderPathsList.Items)
			{
				string path = "";

				if (item.DataContext != null && ((string)item.DataContext) == Parameters.CurrentSourceDirIdentifier)
				{
					path = Parameters.CurrentSourceDirIdentifier;
				}
				else
				{
					path = item.Content as string;
				}

				Parameters.Settings.FilesPathList.Add(path);
			}

			Parameters.Settings.colors[1] = PickKeywordsColor.SelectedColor;
			Parameters.Settings.colors[2] = PickCommentsColor.SelectedColor;
			Parameters.Settings.colors[3] = PickCommentsColor.SelectedColor;
			Parameters.Settings.colors[4] = PickStringColor.SelectedColor;
			Parameters.Settings.colors[5] = PickCharColor.SelectedColor;
			Parameters.Settings.colors[6] = PickDigitsColor.SelectedColor;
			Parameters.Settings.colors[(int)EditorBox.ColorSettings.defaultText] = PickTextColor.SelectedColor;
			// Highlighting is rebuilt from the updated color table before SaveData runs.
			Parameters.Settings.SetEditorHighlighting();

			Parameters.SaveData();
		}

		/// <summary>
		/// Cancel and close the dialog
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnBnClickCancel(object sender, System.Windows.RoutedEventArgs e)
		{
			// Closing skips Apply, but changes other handlers made directly to settings stay: a
			// cleared recent-files list, a new background image path and hook installation.
			Parameters.Settings.HotKeyEnabled = Parameters.Settings.HotKeyEnabled;

			this.Close();
		}

		/// <summary>
		/// Apply and close the dialog
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnBnClickOk(object sender, RoutedEventArgs e)
		{
			// Apply ignores its arguments, so passing nulls is enough.
			this.OnBnClickApply(null, null);

			this.Close();
		}

		/// <summary>
		/// Operation when the option window is closed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.ReleaseKeyHook();
		}

		private void OnBnClickedFilesAdd(object sender, RoutedEventArgs e)
		{
			string path = "";

			//Added Folder Browser dialog for selecting folder path. 
			System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				path = dlg.SelectedPath;
			}

			// A cancelled dialog leaves the path empty, so nothing is added.
			if (path == String.Empty) return;

			// String.CompareTo compares case-sensitively, so the same folder in a different letter
			// case is added again.
			foreach (ListBoxItem item in FolderPathsList.Items)
			{
				string s = item.Content as string;
				if (s.CompareTo(path) == 0)
					return;
			}

			ListBoxItem newItem = new ListBoxItem();
			newItem.Content = path;
			// Items.Add returns the new index, so the added folder becomes the selection.
			FolderPathsList.SelectedIndex = FolderPathsList.Items.Add(newItem);
		}

		private void OnBnClickedFilesRemove(object sender, RoutedEventArgs e)
		{
			// With no selection the index is -1 and RemoveAt would throw;
			// OnListFoldersSelectionChanged keeps Remove disabled in that case.
			int index = FolderPathsList.SelectedIndex;
			FolderPathsList.Items.RemoveAt(index);
		}

		private void OnBnClickedFilesUp(object sender, RoutedEventArgs e)
		{
			int index = FolderPathsList.SelectedIndex;
			if (index == -1 || index == 0)
				return;

			ListBoxItem item = FolderPathsList.Items[index] as ListBoxItem;

			// Moving is a remove plus an insert one slot earlier, and the selection follows the
			// item, so item 2 goes to 1 and stays selected.
			FolderPathsList.Items.RemoveAt(index);
			FolderPathsList.Items.Insert(index - 1, item);
			FolderPathsList.SelectedIndex = index - 1;
		}

		private void OnBnClickedFilesDown(object sender, RoutedEventArgs e)
		{
			int index = FolderPathsList.SelectedIndex;
			if (index == -1 || index >= FolderPathsList.Items.Count - 1)
				return;

			ListBoxItem item = FolderPathsList.Items[index] as ListBoxItem;

			// Same as moving up, one slot later; the guard above stops the last item from moving
			// past the end.
			FolderPathsList.Items.RemoveAt(index);
			FolderPathsList.Items.Insert(index + 1, item);
			FolderPathsList.SelectedIndex = index + 1;
		}

		private void OnBnClickSelectImage(object sender, System.Windows.RoutedEventArgs e)
		{
			// Builds a combined "All Image files" entry whose pattern is every encoder's extension
			// list joined by ';', then one entry per encoder. With two encoders *.A and *.B the
			// result is "All Image files (*.A , *.B)|*.A;*.B;|X files (*.A)|*.A|Y files
			// (*.B)|*.B", where X and Y are their descriptions.
			string filter = "All Image files (";
			ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
			String strEncoderExt = "";
			for (int i = 0; i < info.Length; i++)
			{
				strEncoderExt += info[i].FilenameExtension + ";";
				filter += info[i].FilenameExtension + " , ";
			}
			// TrimEnd removes the trailing characters of " , " as a set, not as a whole string.
			filter = filter.TrimEnd(" , ".ToCharArray());
			filter += ")|";
			filter += strEncoderExt;
			filter += "|";
			strEncoderExt = "";
			for (int i = 0; i < info.Length; i++)
			{
				strEncoderExt += info[i].FormatDescription + " files (" + info[i].FilenameExtension + ")|" + info[i].FilenameExtension;
				filter += strEncoderExt + "|";
				strEncoderExt = "";
			}
			filter = filter.TrimEnd("|".ToCharArray());
			Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
			ofd.Filter = filter;
			ofd.FilterIndex = 0;
			ofd.CheckFileExists = true;
			if (ofd.ShowDialog().Value)
			{
				// The image path goes into settings at once, not on Apply.
				Parameters.Settings.EditorBackgroundImagePath = ofd.FileName;
				TextBgdImagePath.Text = ofd.FileName;
			}

		}

		private void OnSelectedColorChanged(System.Windows.Media.Color color)
		{

		}

		private void OnClickCheckDefault(object sender, System.Windows.RoutedEventArgs e)
		{
			// The default background path is written straight to settings, while the default
			// colors only fill the pickers and take effect on Apply.
			Parameters.Settings.EditorBackgroundImagePath = Parameters.MakeFullPath("bg_main.png");
			TextBgdImagePath.Text = Parameters.Settings.EditorBackgroundImagePath;

			PickKeywordsColor.SelectedColor = Parameters.Settings.defaultColors[1];
			PickCommentsColor.SelectedColor = Parameters.Settings.defaultColors[2];
			PickStringColor.SelectedColor = Parameters.Settings.defaultColors[4];
			PickCharColor.SelectedColor = Parameters.Settings.defaultColors[5];
			PickDigitsColor.SelectedColor = Parameters.Settings.defaultColors[6];
			PickTextColor.SelectedColor = Parameters.Settings.defaultColors[(int)EditorBox.ColorSettings.defaultText];
		}

		private void OnListFoldersSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// With a single item, index 0 is matched first, so Down stays enabled even though the
			// item is also last; OnBnClickedFilesDown's guard then does nothing.
			if (FolderPathsList.SelectedIndex == -1)
			{
				BtnUp.IsEnabled = BtnDown.IsEnabled = BtnRemove.IsEnabled = false;
			}
			else if (FolderPathsList.SelectedIndex == 0)
			{
				BtnUp.IsEnabled = false;
				BtnDown.IsEnabled = BtnRemove.IsEnabled = true;
			}
			else if (FolderPathsList.SelectedIndex == FolderPathsList.Items.Count - 1)
			{
				BtnDown.IsEnabled = false;
				BtnUp.IsEnabled = BtnRemove.IsEnabled = true;
			}
			else
			{
				BtnUp.IsEnabled = BtnDown.IsEnabled = BtnRemove.IsEnabled = true;
			}

			// The current-source-directory entry can be moved but never removed.
			if (FolderPathsList.SelectedItem != null && (FolderPathsList.SelectedItem as ListBoxItem).DataContext as string == Parameters.CurrentSourceDirIdentifier)
			{
				BtnRemove.IsEnabled = false;
			}
		}
	}
}
