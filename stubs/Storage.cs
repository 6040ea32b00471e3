// Stand-in for XNA's Storage namespace, which MonoGame does not have: only the event that
// tells a game its storage device has changed. The EasyStorage stand-in raises it when the
// selected save folder disappears.
using System;

namespace Microsoft.Xna.Framework.Storage
{
    public static class StorageDevice
    {
        public static event EventHandler<EventArgs> DeviceChanged;

        internal static void RaiseDeviceChanged()
        {
            DeviceChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
