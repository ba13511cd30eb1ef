using UnityEngine;

public class ToolbarUI : MonoBehaviour
{
    // The pages the side bar switches between.
    public GameObject[] Pages;

    public void OpenPage(GameObject page)
    {
        foreach (GameObject item in Pages)
        {
            item.SetActive(item == page);
        }
    }
}
