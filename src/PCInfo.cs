/*
 * Holds one string property, latest, as a plain settable value with no logic.
 */
namespace ValdeTec
{
    public class PCInfo
    {
        public string latest { get; set; }
    }
}
