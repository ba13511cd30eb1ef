/*
 * Displays one godown's name and, in Start, its address in the form "Address,City, State -
 * Pincode".
 */
using TMPro;
using UnityEngine;

public class GodownElement : MonoBehaviour
{
	public TMP_Text GodownNameShow;
	public TMP_Text GodownLocaitonShow;
	public GodownData godownData;

	public void Start()
	{
		GodownNameShow.text = godownData.GodownName;
		GodownLocaitonShow.text = godownData.GodownAddress + "," + godownData.GodownCity + ", " + godownData.GodownState + " - " + godownData.GodownPincode;
    }
}
