/*
 * Rebuilds the HSN result rows under childholder from HSNDataLoader's shared list each time Search
 * runs with more than two characters. Each match spawns an hsncodes prefab and fills its HSNData
 * component with the code, the description and the input field to fill on click.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class SearchHSNData : MonoBehaviour
{
    public TMP_InputField SearchField;
    public GameObject hsncodes;
    public GameObject childholder;

    /// <summary>
    /// Container size captured at start and restored before each rebuild.
    /// </summary>
    private Vector2 StartingHieght;

    public TMP_InputField HsnField;

    // Start is called before the first frame update
    void Start()
    {
        StartingHieght = childholder.GetComponent<RectTransform>().sizeDelta;

    }
    public void Search()
    {
       
        // A query of zero to two characters leaves the current results as they are.
        if (SearchField.text != string.Empty && SearchField.text.Length > 2)
        {

            childholder.GetComponent<RectTransform>().sizeDelta = StartingHieght;
            for (int i = 0; i < childholder.transform.childCount; i++)
            {
                // Destroy is deferred to the end of the frame, so childCount stays fixed during
                // this loop and every old row is removed.
                Destroy(childholder.transform.GetChild(i).gameObject);
            }
            foreach (HSNDataLoader.HSNData data in HSNDataLoader.instance.hsnDataList)
            {
                // Substring match that ignores case: "rice" matches "broken rice".
                if (data.Description.Contains(SearchField.text,System.StringComparison.OrdinalIgnoreCase))
                {
                    GameObject @object = Instantiate(hsncodes, Vector3.zero, Quaternion.identity);
                    @object.transform.SetParent(childholder.transform, false);

                    @object.GetComponent<HSNData>().HsnCode = data.HSNCode;
                    @object.GetComponent<HSNData>().HsnText.text = data.HSNCode;
                    @object.GetComponent<HSNData>().Description = data.Description;
                    @object.GetComponent<HSNData>().DescriptionText.text = data.Description;
                    @object.GetComponent<HSNData>().hsnfield = HsnField;
                }
            }
        }       
    }
}
