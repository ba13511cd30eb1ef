using UnityEngine;

public class MainBillManager : MonoBehaviour
{
}
