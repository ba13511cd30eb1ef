using UnityEngine;

// A table row: keeps its width equal to its table's, refitting when the main canvas is resized.
public class TransactionTable : MonoBehaviour
{
    [HideInInspector] public RectTransform mainCanvas;
    [HideInInspector] public RectTransform TableHolder;
    private Vector2 lastCanvasSize;

    void Start()
    {
        FitToTable();
    }

    void LateUpdate()
    {
        if (mainCanvas.sizeDelta != lastCanvasSize)
            FitToTable();
    }

    void FitToTable()
    {
        lastCanvasSize = mainCanvas.sizeDelta;
        RectTransform row = GetComponent<RectTransform>();
        row.sizeDelta = new Vector2(TableHolder.rect.width, row.sizeDelta.y);
    }
}
