/*
 * Holds a single Cookie string as a plain settable property, with no logic.
 */
namespace ValdeTec
{
    public class Config
    {
        public string  Cookie { get; set; }
    }
}
