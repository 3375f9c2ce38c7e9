using System.Collections.Generic;

namespace ComputerUsageTracker
{
    /// <summary>
    /// A list of lists, one inner list per application.
    /// </summary>
    public class ListOfLists<T> : List<List<T>>
    {
    }
}
