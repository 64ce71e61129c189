/*
 * Holds either a Bitmap or YUV bytes, with an IsYuv flag and source and destination dimensions.
 */
using System.Drawing;

namespace ValdeTec.Model;

public struct ImageData
{
    public bool IsYuv { get; set; }
    public Bitmap Bitmap { get; set; }
    public byte[] YuvData { get; set; }
    public int SrcWidth { get; set; }
    public int SrcHeight { get; set; }
    public int DesWidth { get; set; }
    public int DesHeight { get; set; }
}
