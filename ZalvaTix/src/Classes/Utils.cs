/*
 * Filters a control sequence down to the items that are not WinControl instances and returns them
 * as a new list in input order. An empty input gives an empty list.
 */
using System.Collections.Generic;
namespace ZalvaTix.Classes
{
    using System.Windows;
    using System.Xml.Serialization;
    class Utils
    {
        internal static List<TControl> GetTControls(IEnumerable<TControl> list)
        {
            List<TControl> res = new List<TControl>();
            foreach (TControl item in list)
            {
                if (!(item is WinControl))
                {
                    res.Add(item);
                }
            }
            return res;
        }
    }
}
