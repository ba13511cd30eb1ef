/*
 * Copies the search text into DatabaseManager every frame, filters the customer rows by dues, and
 * returns to the home page on close.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomerSearchPage : MonoBehaviour
{
    public TMP_InputField SearchText;
    public GameObject childholder;
    public GameObject HomePage;
    public Toggle CustomerToggle;
    void Update()
    {
        DatabaseManager.instance.CustomerSearchText = SearchText.text;
    }

    public void ShowDueCustomers()
    {
        // When the toggle is on, only rows with no DueBills are hidden, and hidden rows are not
        // shown again until the toggle is off.
        if (CustomerToggle.isOn)
        {
            for (int i = 0; i < childholder.transform.childCount; i++)
            {
                GameObject gameObject = childholder.transform.GetChild(i).gameObject;
                if (gameObject.GetComponent<SearchCustomerId>().DueBills == null || gameObject.GetComponent<SearchCustomerId>().DueBills.Count <= 0)
                {
                    gameObject.SetActive(false);

                }
            }
        }
        else
        {
            for (int i = 0; i < childholder.transform.childCount; i++)
            {
                GameObject gameObject = childholder.transform.GetChild(i).gameObject;
                gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Destroys every customer row, so the list has to be rebuilt when the page is reopened.
    /// </summary>
    public void cclose()
    {
        HomePage.SetActive(true);
        for (int i = 0; i < childholder.transform.childCount; i++)
        {
            Destroy(childholder.transform.GetChild(i).gameObject);
        }

        this.gameObject.SetActive(false);
    }
}
