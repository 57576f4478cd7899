/*
 * Quick-start tab for the main window that has nothing to save or print, so its save members
 * return false or empty strings and its print and mouse members do nothing. ShowOnStartUp mirrors
 * a user setting and saves each change straight away. ShowQuickStart brings an existing
 * quick-start tab to the front, or creates a new one and reports any construction error in a
 * message box.
 */
using System;
using static SoldaNex.Properties.Resources;
using static SoldaNex.Properties.UserSettings;
using System.Windows.Documents;

namespace SoldaNex.ViewModels
{
    public class QuickStartViewModel : Tab
    {
        /// <summary>
        /// The initial true is replaced in the constructor by the stored setting.
        /// </summary>
        bool showOnStartUp = true;
        public QuickStartViewModel(MainWindowViewModel mainVM) : base(mainVM)
        {
            // Assigning through the property rather than the field writes the same value back and
            // saves the settings every time a tab is built.
            ShowOnStartUp = Default.QuickStartShowOnStartUp;

        }

        #region destructor

        ~QuickStartViewModel()
        {

        }

        #endregion destructor
        public static void ShowQuickStart(MainWindowViewModel mainVM)
        {
            // SelectTab reports whether a tab of this type with this title was found and selected;
            // only when none exists is a new one created.
            bool gotIt = mainVM.SelectTab(typeof(QuickStartViewModel), "Quick Start");
            if (gotIt == false)
            {
                QuickStartViewModel quickStartVM = CreateQuickStart(mainVM);
                mainVM.AddTab(quickStartVM);
            }
        }
        /// <summary>
        /// On an exception, this shows a message built from the exception text and returns null
        /// instead of rethrowing.
        /// </summary>
        public static QuickStartViewModel? CreateQuickStart(MainWindowViewModel mainVM)
        {
            try
            {
                return new QuickStartViewModel(mainVM);
            }
            catch (Exception e)
            {
                MessageBoxViewModel message = new MessageBoxViewModel("","")
                {
                    Caption = QuickStartOpen,
                    Buttons = System.Windows.MessageBoxButton.OK,
                    Message = $"{ErrorOpeningFile}: {e.Message}",
                    Image = System.Windows.MessageBoxImage.Question
                };
                message.Show(mainVM.Dialogs);
            }
            return null;
        }

        public override string Header
        {
            get => QuickStartHeader;
        }
        public override string ToolTip
        {
            get
            {
                // A validation message from the base tab replaces the usual tooltip while it is
                // visible.
                if (ValidationErrorMessageVisible)
                {
                    return ValidationErrorMessage;
                }
                else
                {
                    return QuickStartToolTip;
                }
            }
        }
        /// <summary>
        /// The setter ignores the value and only raises PropertyChanged, so the getter still
        /// returns false; IsValid below works the same way and stays true.
        /// </summary>
        public override bool CanSave
        {
            get => false;
            set
            {
                OnPropertyChanged("CanSave");
            }
        }

        public override bool IsValid
        {
            get => true;
            set
            {
                OnPropertyChanged("IsValid");
            }
        }

        public override bool CanClose 
        {
            get => true;
        }


        public override string SaveTitle { get => ""; }
        public override string SaveAsTitle { get =>""; }
        public override string SaveFileFilterPattern { get => ""; }
        public static string BuildSaveFileFilterPattern
        {
            get
            {
                return "";
            }
        }
        public override string SaveFileDefaultName { get => ""; }
        public override string DefaultFileFolder { get => ""; }
        public string BuildDefaultFileFolder
        { 
            get
            {
                return "";
            } 
        }
        public static string FolderName { get => ""; }
        public override bool New { get => false; }
        public override bool HasChanged { get => false; }
        
        /// <summary>
        /// Returns no document, which matches CanPrint being false.
        /// </summary>
        public override FlowDocument DocumentView => null;

        public override bool CanPrint { get => false; }
        /// <summary>
        /// Show it at start up
        /// </summary>
        public bool ShowOnStartUp { 
            // Each assignment saves the settings, even when the value has not changed.
            get => showOnStartUp; 
            set
            {
                showOnStartUp = value;
                Default.QuickStartShowOnStartUp = showOnStartUp;
                Default.Save();
                OnPropertyChanged("ShowOnStartUp");
            } 
        }
        public override void Print(FlowDocument pageVisual)
        {

        }
        public override bool Save()
        {
            return false;
        }
        public override bool SaveAs(string filename)
        {
            return false;
        }

        public override void MouseUp()
        {
            
        }

        public override void MouseDown()
        {

        }
    }
}
