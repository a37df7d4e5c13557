using System;

namespace NorvoNia.ViewModel
{
    /// <summary>
    /// Marker for view model properties that must be re-raised when the language changes.
    /// </summary>
    public class Translation : Attribute
    {
        //currently we don't have any attributes for this attribute
    }
}
