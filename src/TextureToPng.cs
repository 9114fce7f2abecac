/*
 * Renders a camera into its render texture, copies the pixels into a temporary texture and writes
 * them to disk as a PNG. It can also open a path in Windows Explorer.
 */
using UnityEngine;
using System.IO;

public class TextureToPNG : MonoBehaviour
{
    [SerializeField] private RenderTexture render;

    [SerializeField] private Camera cam;

    public void Capture(string outputPath, string filename)
    {
        if (!filename.EndsWith(".png", System.StringComparison.OrdinalIgnoreCase))
        {
            filename += ".png";
        }
        // The path is a plain concatenation, so outputPath must carry its own trailing separator.
        string name_file = outputPath + filename;

        Debug.Log("Start Capture" + name_file);

        cam.Render();

        RenderTexture.active = render;
        var imageOverview = new Texture2D(render.width, render.height, TextureFormat.ARGB32, false);
        imageOverview.ReadPixels(new Rect(0, 0, render.width, render.height), 0, 0);
        var bytes = imageOverview.EncodeToPNG();
        File.WriteAllBytes(name_file, bytes);

        DestroyImmediate(imageOverview);

        Debug.Log("End Caputre : " + name_file);
    }

    public void ShowExplorer(string itemPath)
    {
        // Explorer takes Windows-style backslash paths.
        itemPath = itemPath.Replace("/", "\\");

        System.Diagnostics.Process.Start("explorer.exe", itemPath);
    }
}
