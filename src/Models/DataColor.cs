/*
 * Wraps one WPF brush in a value type.
 */
using System.Windows.Media;

namespace ValdeTec.Models;

public struct DataColor
{
    public Brush Color { get; set; }
}
