using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Key presses are mapped onto the buttons of the FiveButtonsUIController on this same object, so
/// that component must be present.
/// </summary>
[RequireComponent(typeof(FiveButtonsUIController))]
public class EasyDiveController : MonoBehaviour
{
    private int keyPressedIndex = 5;

    private FiveButtonsUIController fiveButtonsUIController;
    /// <summary>
    /// Key code 10 is accepted as a second Return key alongside KeyCode.Return.
    /// </summary>
    KeyCode BugReturn = (KeyCode)10;
    // Start is called before the first frame update
    void Start()
    {
        //get the FiveButtonsUIController
        fiveButtonsUIController = GetComponent<FiveButtonsUIController>();

    }

    // Update is called once per frame
    void Update()
    {

        // Key input is ignored entirely while the advanced settings panel is shown.
        if (Input.anyKeyDown && !AdvancedSettingsController.isSettingsPanelVisible)
        {
            //check which key has been pressed
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(BugReturn))
                keyPressedIndex = 0;
            else if (Input.GetKeyDown(KeyCode.UpArrow))
                keyPressedIndex = 1;
            else if (Input.GetKeyDown(KeyCode.DownArrow))
                keyPressedIndex = 2;
            else if (Input.GetKeyDown(KeyCode.LeftArrow))
                keyPressedIndex = 3;
            else if (Input.GetKeyDown(KeyCode.RightArrow))
                keyPressedIndex = 4;

            Debug.Log(string.Format("Button pressed: keyIndex={0}", keyPressedIndex));

            //trigger onClick event of the corresponding button
            if (fiveButtonsUIController.buttons != null && keyPressedIndex < fiveButtonsUIController.buttons.Length)
                fiveButtonsUIController.buttons[keyPressedIndex].onClick.Invoke();

            // Index 5 is set at start and after every press, so an unmapped key falls through as 5 and
            // invokes nothing when the array holds five buttons.
            keyPressedIndex = 5;
        }
    }
}
