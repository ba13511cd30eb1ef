/*
 * An empty MonoBehaviour with no fields and no behaviour.
 */
using UnityEngine;

public class AIPurchaseBill : MonoBehaviour
{
}
