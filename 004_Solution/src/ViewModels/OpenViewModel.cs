/*
 * Declares an empty internal view model class with no members.
 */
namespace Solution.ViewModels
{
    class OpenViewModel
    {
    }
}
