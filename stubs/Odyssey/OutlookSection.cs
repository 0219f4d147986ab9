// Stands in for Odyssey's OutlookSection: a plain Expander with a Header and content.
using System.Windows.Controls;

namespace Odyssey.Controls
{
    public class OutlookSection : Expander
    {
    }
}
