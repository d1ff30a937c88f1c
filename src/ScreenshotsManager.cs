using UnityEngine;
using System.Collections;
using System.IO;

/// <summary>
/// Captures the screen to a file and keeps its bytes in memory; the State property tells callers
/// when they are ready.
/// </summary>
public static class ScreenshotsManager
{
    public enum ScreenshotState
    {
        Null,
        Ready,
        Preparing
    }

    private static byte[] _screenshot;

    private static ScreenshotState _state = ScreenshotState.Null;
    public static ScreenshotState State
    {
        get { return _state; }
    }

    public static byte[] Screenshot
    {
        get
        {
            // Returns null while a capture is preparing, so stale bytes from an earlier capture
            // are never returned.
            return _state ==  ScreenshotState.Ready ? _screenshot : null;
        }
    }

    public static IEnumerator MakeScreenshot()
    {
        _state = ScreenshotState.Preparing;
        string filename = "Screenshot.png";
        string path = Path.Combine(Application.persistentDataPath, filename);
        // Deletes the old file first; otherwise the wait loop below would exit at once and read
        // the previous image.
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        // On a device a bare file name is written to the persistent data folder; elsewhere it
        // would land in the working folder, so the full path is given there.
        Application.CaptureScreenshot(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer ? filename : path);

        // The capture is written asynchronously, so the file is polled each frame. If it never
        // appears, this loop never ends.
        while(!File.Exists(path))
        {
            yield return new WaitForEndOfFrame();
        }

        _screenshot = File.ReadAllBytes(path);
        _state = ScreenshotState.Ready;
    }
}
