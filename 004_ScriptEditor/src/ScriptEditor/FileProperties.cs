/*
 * Keeps the display state of one open file: name, icon, path, text styling, saved and read-only
 * markers, and the editor box and context menu tied to it. Setters raise PropertyChanged through
 * NotifyPropertyChanged, so views bound to these properties restyle. IsSaved, IsReadOnly and
 * Selected take a flag and turn it into marker text and font settings through the other setters.
 * Selected also shows and focuses, or hides, the associated editor.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;

namespace ScriptEditor
{
    public class FileProperties : INotifyPropertyChanged
    {
        /// <summary>
        /// Fields stay private; the properties below decide which changes notify listeners.
        /// </summary>
        private String fileName = null;
        private ImageSource fileIcon = null;
        private Brush textColor = null;
        private FontStyle textStyle;
        private FontWeight textBold;
        /// <summary>
        /// Starts at 12, the unselected size that Selected restores; the constructor does not
        /// change it.
        /// </summary>
        private double textSize = 12;
        private EditorBox associatedEditor = null;
        private String filePath = null;
        private bool bFileSaved;
        private bool bReadOnly;
        private string textNotSaved;
        private string textReadOnly;
        private bool bAddedAutomaticaly;
        private ContextMenu rClickMenu;

        public event PropertyChangedEventHandler PropertyChanged;

        public string TextNotSaved
        {
            get
            {
                return textNotSaved;
            }
            set
            {
                // Raises the event only when the text actually differs, so repeated IsSaved calls
                // with the same flag stay quiet.
                if (textNotSaved != value)
                {
                    textNotSaved = value;
                    NotifyPropertyChanged("TextNotSaved");
                }
            }
        }

        public string TextReadOnly
        {
            get
            {
                return textReadOnly;
            }
            set
            {
                // Unlike TextNotSaved, this notifies on every set, even when the value is
                // unchanged.
                textReadOnly = value;
                NotifyPropertyChanged("TextReadOnly");
            }
        }

        public Brush TextColor
        {
            get
            {
                return textColor;
            }

            // No notification is raised here, so a bound view shows a new brush only when it reads
            // the property again.
            set
            {
                textColor = value;
            }
        }

        public FontStyle TextStyle
        {
            get
            {
                return textStyle;
            }

            set
            {
                textStyle = value;
                NotifyPropertyChanged("TextStyle");

            }
        }

        public FontWeight TextBold
        {
            get
            {
                return textBold;
            }
            set
            {
                textBold = value;
                NotifyPropertyChanged("TextBold");

            }
        }

        public double TextSize
        {
            get
            {
                return textSize;
            }
            set
            {
                textSize = value;
                NotifyPropertyChanged("TextSize");
            }
        }

        public String FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
                NotifyPropertyChanged("FileName");
            }
        }

        public ImageSource FileIcon
        {

            get
            {
                return fileIcon;
            }
            set
            {
                fileIcon = value;
            }
        }

        public String FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }

        public EditorBox AssociatedEditor
        {
            get
            {
                return associatedEditor;
            }
        }

        public bool IsSaved
        {
            // Mirrors TextNotSaved: true gives an empty marker and false gives "*", for example
            // "script.txt*" once an edit is unsaved.
            get
            {
                return bFileSaved;
            }

            set
            {
                bFileSaved = value;
                if (value == true)
                {
                    TextNotSaved = "";
                }
                else
                {
                    TextNotSaved = "*";
                }
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return bReadOnly;
            }
            set
            {
                // Turning read-only off clears the marker but leaves TextStyle as it is; Selected
                // sets the style again on the next selection change.
                bReadOnly = value;
                if (value == true)
                {
                    TextReadOnly = "(read only)";
                    TextStyle = FontStyles.Italic;
                }
                else
                {
                    TextReadOnly = "";
                }
            }
        }

        public bool Selected
        {
            // Write-only. It needs a non-null associated editor, since both branches set that
            // editor's visibility.
            set
            {
                if (value == true)
                {
                    TextSize = 16;
                    TextBold = FontWeights.Bold;
                    TextStyle = FontStyles.Italic;
                    associatedEditor.Visibility = Visibility.Visible;
                    associatedEditor.Focus();
                }
                else
                {
                    TextSize = 12;
                    TextBold = FontWeights.Normal;
                    TextStyle = FontStyles.Normal; ;
                    // Hidden rather than Collapsed, so the editor keeps its layout space while
                    // another file is shown.
                    associatedEditor.Visibility = Visibility.Hidden;
                }

                // Runs after both branches because deselection resets the style to Normal; this
                // restores italics and the marker for read-only files.
                if (bReadOnly == true)
                {
                    TextReadOnly = "(read only)";
                    TextStyle = FontStyles.Italic;
                }
            }
        }

        public FileProperties(String fName, ImageSource fIcon, Color color, FontStyle style, FontWeight bold, String filePath, EditorBox assocEditor, bool bSaved, ContextMenu rightClickMenu)
        {
            fileName = fName;
            fileIcon = fIcon;
            // The colour is wrapped in a new SolidColorBrush here, so callers pass a Color rather
            // than a Brush.
            textColor = new SolidColorBrush(color);
            textStyle = style;
            textBold = bold;
            associatedEditor = assocEditor;
            this.filePath = filePath;
            // Set on the field, not through IsSaved, so TextNotSaved stays null and no "*" marker
            // appears until IsSaved is assigned.
            this.bFileSaved = bSaved;
            this.rClickMenu = rightClickMenu;
        }

        public ContextMenu RightClickMenu
        {
            get
            {
                return rClickMenu;
            }

            set
            {
                rClickMenu = value;
            }
        }

        public bool IsAddedAutomaticaly
        {
            get
            {
                return bAddedAutomaticaly;
            }

            set
            {
                bAddedAutomaticaly = value;
            }
        }

        public void NotifyPropertyChanged(String propertyName)
        {
            // With no subscribers the event is null, so the check makes the call a no-op instead
            // of throwing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
