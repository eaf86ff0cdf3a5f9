/*
 * Opens the add-target panel when the Button on this GameObject is clicked, and holds handlers
 * that show the sketch, textual or photo panels or hide the add-target panel. Start looks up the
 * sibling Button and AddTargetController; RequireComponent keeps the latter present.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(AddTargetController))]
public class AddTargetUIController : MonoBehaviour
{
    public GameObject sketchNoteButton;
    public GameObject textualNoteButton;
    public GameObject photoButton;
    public GameObject closeAddTargetButton;

    public GameObject addTargetPanel;
    public GameObject sketchNotePanel;
    public GameObject textualNotePanel;
    public GameObject photoPanel;
    AddTargetController addTargetController;
    // Start is called before the first frame update
    void Start()
    {
        // A Button must sit on this same GameObject, or GetComponent returns null and AddListener
        // throws.
        Button addTargetBtn = GetComponent<Button>();

        addTargetBtn.onClick.AddListener(onClick_addTargetButton);

        addTargetController = GetComponent<AddTargetController>();
    }

    void onClick_addTargetButton()
    {
        addTargetPanel.SetActive(true);
    }
    void onClick_sketchNoteButton()
    {
        sketchNotePanel.SetActive(true);
    }

    void onClick_textualNoteButton()
    {
        textualNotePanel.SetActive(true);
    }

    void onClick_photoButton()
    {
        photoPanel.SetActive(true);
    }

    void onClick_closeAddTargetButton()
    {
        // Only the add-target panel is hidden here; panels opened by the other handlers keep their
        // state.
        addTargetPanel.SetActive(false);
    }
}
