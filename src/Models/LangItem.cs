/*
 * Plain name and icon pair with no change notification, so later edits do not refresh bindings.
 */
namespace ValdeTec.Models
{
    public class LangItem
    {
        public string Name { get; set; }
        public string Icon { get; set; }
    }
}
