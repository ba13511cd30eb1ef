/*
 * Row for one attached image; deleting drops its entry, keyed by the index as a string, from the
 * job's image details and destroys the row.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class AddedImageDetails : MonoBehaviour
{
    public TMP_Text ImageLocationShow;
    public RawImage Image;
    public int imageindex;

    public void Deletegameobject()
    {
        CreateJobs.instance.ImageDetails.Remove(imageindex.ToString());
        Destroy(this.gameObject);
    }

}
