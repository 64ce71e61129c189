/*
 * Groups refresh rate, resolution, bitrate and a ScrcpySetting with host and must flags and a
 * guid.
 */
using ScrcpyNet.Scrcpy;

namespace ValdeTec.Model;

public class ChangePrameter
{
    public int Rfresh_rate { get; set; }
    public int Resolving_power { get; set; }

    public bool IsHost { get; set; }

    public int Bitrate { get; set; }

    public bool isMust { get; set; }

    public string guid { get; set; }

    public ScrcpySetting setting { get; set; }
}
