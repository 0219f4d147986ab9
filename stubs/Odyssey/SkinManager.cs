// Stands in for Odyssey's SkinManager and SkinId: keeps the chosen skin; the plain controls draw with the system theme.
using Odyssey.Controls.Classes;

namespace Odyssey.Controls
{
    public static class SkinManager
    {
        public static SkinId SkinId { get; set; }
    }
}

namespace Odyssey.Controls.Classes
{
    public enum SkinId
    {
        OfficeBlack
    }
}
