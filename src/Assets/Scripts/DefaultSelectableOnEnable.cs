/*
 * When this object is enabled, selects the configured UI element and sizes the shared highlight
 * ring from UINavigation over it, copying its position, rotation, size and pivot.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefaultSelectableOnEnable : MonoBehaviour
{
    public GameObject Selectable;
    private void OnEnable()
    {
        // Does nothing unless the target has a Selectable component.
        if(Selectable.GetComponent<Selectable>() != null)
        {
            Selectable.GetComponent<Selectable>().Select();
            RectTransform selectedrect = Selectable.GetComponent<RectTransform>();
            // Input fields are selected again through their own TMP_InputField component.
            if (Selectable.GetComponent<TMPro.TMP_InputField>() != null)
            {
                Selectable.GetComponent<TMPro.TMP_InputField>().Select();
            }
            UINavigation.instance.highlightRing.gameObject.SetActive(true);
            UINavigation.instance.highlightRing.transform.position = selectedrect.transform.position;
            UINavigation.instance.highlightRing.transform.rotation = selectedrect.transform.rotation;
            Vector2 tempsize = selectedrect.rect.size;
            UINavigation.instance.highlightRing.sizeDelta = tempsize;
            UINavigation.instance.highlightRing.pivot = selectedrect.pivot;
        }
    }
}
