using System;
using System.Windows.Controls;

namespace SMSmachine
{
    /// <summary>
    /// The small round button of the template tiles and of the variables list; the page sets its
    /// Tag, which the item template binds to the item.
    /// </summary>
    public class roundButton : Button
    {
    }
}
