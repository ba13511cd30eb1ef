using UnityEngine;

public class UINavigation : MonoBehaviour
{
    public static UINavigation instance;

    // The ring drawn around the selected UI element.
    public RectTransform highlightRing;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }
    }
}
