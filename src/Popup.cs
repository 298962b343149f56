/*
 * Sets up the shared popup's buttons from a Mode and passes localized labels to BasePopup.Show.
 * Each mode decides which of the two buttons are visible and which localization keys fill them; Ok
 * and Retry show one button, and NoButtons shows none.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class Popup : BasePopup
{
    public enum Mode
    {
        YesNo,
        ConfirmCancel,
        Ok,
        Retry,
        NoButtons
    }

    /// <summary>
    /// Defaults to ConfirmCancel, so callers that pass only a title and content get both buttons.
    /// </summary>
    public void Show(string title, string content, Mode mode = Mode.ConfirmCancel)
    {
        // A label stays empty for any button the chosen mode hides, so base.Show receives an empty
        // string for it; with NoButtons both are empty.
        string okText = string.Empty;
        string cancelText = string.Empty;

        switch (mode)
        {
            case Mode.ConfirmCancel:
                {
                    OkButton.gameObject.SetActive(true);
                    CancelButton.gameObject.SetActive(true);
                    okText = LanguageManager.Instance.GetTextValue("ID_CONFIRM");
                    cancelText = LanguageManager.Instance.GetTextValue("ID_CANCEL");
                    break;
                }
            case Mode.YesNo:
                {
                    OkButton.gameObject.SetActive(true);
                    CancelButton.gameObject.SetActive(true);
                    okText = LanguageManager.Instance.GetTextValue("ID_YES");
                    cancelText = LanguageManager.Instance.GetTextValue("ID_NO");
                    break;
                }
            case Mode.Ok:
                {
                    OkButton.gameObject.SetActive(true);
                    CancelButton.gameObject.SetActive(false);
                    okText = LanguageManager.Instance.GetTextValue("ID_OK");
                    break;
                }
            case Mode.Retry:
                {
                    OkButton.gameObject.SetActive(true);
                    CancelButton.gameObject.SetActive(false);
                    okText = LanguageManager.Instance.GetTextValue("ID_RETRY");
                    break;
                }
            case Mode.NoButtons:
                {
                    OkButton.gameObject.SetActive(false);
                    CancelButton.gameObject.SetActive(false);
                    break;
                }
        }

        // Button visibility is already set by the switch before the base popup is shown with these
        // labels.
        base.Show(title, content, okText, cancelText, false);
    }
}
