/*
 * UI rule that raises ValidationDone when its validation finishes.
 */
namespace SoldaNex.ViewModels;

public interface IViewModelUIRule
{
    #region Events

    event ViewModelValidationHandler ValidationDone;

    #endregion Events
}
