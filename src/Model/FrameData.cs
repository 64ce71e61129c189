/*
 * Carries a raw pixel pointer with stride and size, plus save, path, host and quality options. As
 * a struct, copying it copies the pointer but not the pixels.
 */
namespace ValdeTec.Model;

public struct FrameData
{
    public IntPtr srcPtr { get; set; }
    public int stride { get; set; }
    public int width { get; set; }
    public int height { get; set; }
    public bool isSave { get; set; }

    public string screenshotPath { get; set; }

    public bool IsHost { get; set; }

    public int quality { get; set; }

}
