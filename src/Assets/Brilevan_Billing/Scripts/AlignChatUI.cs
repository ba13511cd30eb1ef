using UnityEngine;
using UnityEngine.UI;

public class AlignChatUI : MonoBehaviour
{
    RectTransform thisPanel;
    public RectTransform textArea;
    // Start is called before the first frame update
    void Start()
    {
        thisPanel = GetComponent<RectTransform>();
        
    }

    // Update is called once per frame
    public void Update()
    {
        thisPanel.sizeDelta = textArea.sizeDelta;
    }
}
