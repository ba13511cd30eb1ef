using UnityEngine;

public class FullSaleUIManager : MonoBehaviour
{
}
