/*
 * Holds the manifest fields: both archive links and the version label.
 */
using UnityEngine;
public class DownloadInfo
{
    public string DownloadUrl32;
    public string DownloadUrl64;
    public string version;
}
