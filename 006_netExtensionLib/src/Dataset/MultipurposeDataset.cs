// A multipurpose dataset, its channels by index.
using System.Collections.Generic;

namespace netExtensionLib.Dataset
{
    /// <summary>
    /// Keeps each channel under its ushort index; each channel holds its parameters by name.
    /// </summary>
    public class MultipurposeDataset
    {
        public Dictionary<ushort, MultipurposeDatasetChannel> Channels { get; } = new Dictionary<ushort, MultipurposeDatasetChannel>();

        /// <summary>
        /// Gives null when the channel or the named parameter is missing, so GetDouble and GetLong
        /// return null rather than throwing.
        /// </summary>
        private MultipurposeDatasetParameter Find(ushort channel, string name) =>
            Channels.TryGetValue(channel, out var c) && c.Parameters.TryGetValue(name, out var p) ? p : null;

        public double? GetDouble(ushort channel, string name) => Find(channel, name)?.GetDouble();

        public long? GetLong(ushort channel, string name) => Find(channel, name)?.GetLong();

        public MultipurposeDatasetChannel GetOrCreate(ushort channel)
        {
            // The first call for an index stores a new empty channel. Later calls return that same
            // instance, so parameters added to it stay in Channels.
            if (!Channels.TryGetValue(channel, out var result))
                Channels[channel] = result = new MultipurposeDatasetChannel();
            return result;
        }
    }
}
