/*
 * Declares MyDataService, an empty public class with no members or state.
 */
using Electroid.Models;

namespace Electroid.Repo
{
    public class MyDataService
    {
    }
}
