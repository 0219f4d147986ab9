// Stands in for Odyssey's OutlookSection: a plain Expander with a Header and content, open at the start.
using System.Windows.Controls;

namespace Odyssey.Controls
{
    public class OutlookSection : Expander
    {
        public OutlookSection()
        {
            IsExpanded = true;
        }
    }
}
