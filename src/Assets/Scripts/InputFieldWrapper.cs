using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class InputFieldWrapper :MonoBehaviour,IBeginDragHandler,IPointerDownHandler,IPointerUpHandler 
{
    public TMP_InputField inputField;
    public CanvasGroup canvasGroup;
    private bool isDragging = false;

    void Awake()
    {
        // This overrides any inspector value; a CanvasGroup is added when absent so blocksRaycasts
        // always has a target.
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Reset the dragging flag on pointer down
        isDragging = false;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Set the dragging flag when drag begins
        isDragging = true;
        // Disable the input field and raycast blocking
        DisableInteraction();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Check if the dragging flag is not set, and then enable interaction
        if (!isDragging)
        {
            // Only a press that never became a drag restores raycasts and then focuses the field.
            EnableInteraction();
            // Simulate a tap-up event on the input field to focus it
            inputField.OnPointerClick(eventData);
        }
        else
        {
            // If the input field was dragged, ensure it's not left in an interactive state
            DisableInteraction();
            // Raycasts end up restored after a drag too, so the next press reaches this object
            // again while the field stays unfocused.
            EnableInteraction();
        }
    }

    private void DisableInteraction()
    {
        // Clear the input field focus
        inputField.DeactivateInputField();

        // Disable raycasting to prevent further interaction
        canvasGroup.blocksRaycasts = false;
    }

    private void EnableInteraction()
    {
        // Re-enable raycasting
        canvasGroup.blocksRaycasts = true;
    }
}
