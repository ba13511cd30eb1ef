// Stand-ins for the Unity plug-ins no registry serves: AnotherFileBrowser, NativeGallery and
// NativeCamera (the file a user would pick is handed in through their static nextPath), the
// UnityMainThreadDispatcher, ZXing's Unity BarcodeWriter (encoding by ZXing.Net, pixels as Color32[]),
// and the namespaces the scripts import without using (SFB, SimpleFileBrowser, SimpleJSON, ...).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AnotherFileBrowser.Windows
{
    public class BrowserProperties
    {
        public string title;
        public string initialDir;
        public string filter;
        public int filterIndex;
        public bool restoreDirectory = true;
    }

    // The user's choice in the dialog: the path a run or test gives; none means the dialog was cancelled,
    // except that a save dialog then keeps its suggested name in the Downloads folder.
    public class FileBrowser
    {
        public static string nextPath;
        static string Take() { var p = nextPath; nextPath = null; return p; }
        public void OpenFileBrowser(BrowserProperties properties, Action<string> filepath)
        {
            var p = Take();
            if (p != null) filepath(p); else Debug.Log("FileBrowser: no file chosen");
        }
        public void SaveFileBrowser(BrowserProperties properties, string filename, string extension, Action<string> filepath)
        {
            var p = Take();
            if (p == null)
            {
                var dir = Path.Combine(Application.persistentDataPath, "Downloads");
                Directory.CreateDirectory(dir);
                p = Path.Combine(dir, filename + extension);
            }
            filepath(p);
        }
    }
}
namespace AnotherFileBrowser { public static class FileBrowserPlugin { } }

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public delegate void MediaPickCallback(string path);
    public static string nextPath;
    public static bool IsMediaPickerBusy() => false;
    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*")
    { var p = nextPath; nextPath = null; callback(p); return Permission.Granted; }
    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1)
    {
        if (!File.Exists(imagePath)) return null;
        var t = new Texture2D(2, 2);
        return t.LoadImage(File.ReadAllBytes(imagePath)) ? t : null;
    }
}
namespace NativeGalleryNamespace { public static class NativeGalleryPlugin { } }

public static class NativeCamera
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public enum PreferredCamera { Default = -1, Rear = 0, Front = 1 }
    public delegate void CameraCallback(string path);
    public static string nextPath;
    public static bool IsCameraBusy() => false;
    public static Permission TakePicture(CameraCallback callback, int maxSize = -1, bool saveAsJPEG = true, PreferredCamera preferredCamera = PreferredCamera.Default)
    { var p = nextPath; nextPath = null; callback(p); return Permission.Granted; }
    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1) => NativeGallery.LoadImageAtPath(imagePath, maxSize);
}

namespace PimDeWitte.UnityMainThreadDispatcher
{
    public class UnityMainThreadDispatcher : MonoBehaviour
    {
        static UnityMainThreadDispatcher instance;
        readonly Queue<Action> queue = new Queue<Action>();
        public static UnityMainThreadDispatcher Instance() =>
            instance ? instance : (instance = new GameObject("UnityMainThreadDispatcher").AddComponent<UnityMainThreadDispatcher>());
        public void Enqueue(Action action) => UnityEngine.StandIn.Engine.Post(action); // the engine calls no Update of a plug-in
        public void Update()
        {
            while (true)
            {
                Action a;
                lock (queue) { if (queue.Count == 0) return; a = queue.Dequeue(); }
                a();
            }
        }
    }
}

namespace ZXing
{
    using ZXing.Rendering;
    using ZXing.Common;

    public class Color32Renderer : IBarcodeRenderer<Color32[]>
    {
        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);
        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            var result = new Color32[matrix.Width * matrix.Height];
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    result[(matrix.Height - 1 - y) * matrix.Width + x] = matrix[x, y] ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255);
            return result;
        }
    }

    public class BarcodeWriter : BarcodeWriter<Color32[]> { public BarcodeWriter() { Renderer = new Color32Renderer(); } }
}

// Imported by the scripts, never used: each namespace needs one type to exist.
namespace SFB { public static class StandaloneFileBrowser { } }
namespace SimpleFileBrowser { public static class FileBrowserHelpers { } }
namespace SimpleJSON { public static class JSON { } }
namespace Michsky.MUIP { public static class MUIPManager { } }
namespace Assets.SimpleSpinner { public static class SimpleSpinner { } }
namespace UI.BreadCrumbs { public static class BreadCrumbs { } }
