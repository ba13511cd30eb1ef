using UnityEngine;

public class partymanager : MonoBehaviour
{
}
