/*
 * An internal view model with no state and an empty constructor.
 */
namespace ValdeTec.ViewModels
{
    internal class PersonalViewModel
    {
        public PersonalViewModel()
        {

        }
    }
}
