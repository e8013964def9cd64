using System.Collections.Generic;

namespace RenraFen.Common
{
    /// <summary>
    /// A page's view-model map.
    /// </summary>
    public class ObservableDictionary : Dictionary<string, object>
    {
    }
}
