using UnityEngine;

/// <summary>
/// Asks whether to leave the game: exit_yes quits, exit_no closes the dialog.
/// </summary>
public class ExitDialog : MonoBehaviour
{
    public UiController uiController;

    void Update()
    {
        string tapped = MyUtils.tappedName();
        if (tapped == "exit_yes")
            Application.Quit();
        else if (tapped == "exit_no")
        {
            gameObject.SetActive(false);
            uiController.setDialogShown(false);
        }
    }
}
