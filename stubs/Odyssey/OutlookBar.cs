// Stands in for Odyssey's OutlookBar: a plain DockPanel holding its sections.
using System.Windows.Controls;

namespace Odyssey.Controls
{
    public class OutlookBar : DockPanel
    {
        public bool IsMaximized { get; set; } = true;
    }
}
