using System;
using System.Windows.Documents;
using System.Windows.Input;

namespace SoldaNex.ViewModels;

/// <summary>
/// Contract every tabbed document window meets so the host can close, save, print and export it
/// generically.
/// </summary>
public interface ITabWindowViewModel
{
    #region Public Properties

    string Header { get; }
    string ToolTip { get; }
    ICommand CloseCommand { get; }
    bool CanClose { get; }
    bool CanPrint { get; }
    bool CanExport { get; }
    bool IsValid { get; }

    /// <summary>
    /// The only settable member here, so the host can switch saving on or off.
    /// </summary>
    bool CanSave { get; set; }
    string SaveTitle { get; }
    string SaveAsTitle { get; }
    string SaveFileFilterPattern { get; }
    string SaveFileDefaultName { get; }
    string DefaultFileFolder { get; }
    /// <summary>
    /// HasChanged and New together let the host choose between Save and SaveAs.
    /// </summary>
    bool HasChanged { get; }
    bool New { get; }
    FlowDocument DocumentView { get; }

    #endregion Public Properties

    #region Events

    event EventHandler CloseRequested;
    //Changed if the current tab window can be saved
    event CanSaveChangedHandler CanSaveChanged;
    /// <summary>
    /// Reuses the save-changed delegate shape for print availability.
    /// </summary>
    event CanSaveChangedHandler CanPrintChanged;
    //Used to signal a new tab has clicked a link and wants to add a new tab to open this in.
    event AddNewTabHandler AddNewTab;

    #endregion Events

    #region Public Methods

    void Print(FlowDocument pageVisual);
    void Close();
    /// <summary>
    /// Save, SaveAs and Export return false when the operation did not complete.
    /// </summary>
    bool Save();
    bool SaveAs(string filename);
    bool Export(string filename);
    /// <summary>
    /// Mouse hooks passed on from the view, for drag handling.
    /// </summary>
    void MouseUp();
    void MouseDown();

    #endregion Public Methods
}
