/*
 * Extension methods that read structured values out of a MultipurposeDataset channel's named
 * parameters. GetPrpd builds a two-dimensional ushort grid with its range and stats from several
 * parameters, and returns null on any missing or inconsistent piece. GetThresholds and
 * UpdateThresholds parse and rewrite the threshold list stored under "t1", by default on channel
 * ushort.MaxValue.
 */
using System;
using System.Linq;

namespace netExtensionLib.Dataset
{
    public static class MultipurposeDatasetExtensions
    {
        public static MultipurposeDatasetPrpd GetPrpd(this MultipurposeDataset dataset, ushort channel)
        {
            if (!dataset.Channels.TryGetValue(channel, out var channelData))
                return null;

            var min = dataset.GetDouble(channel, "pmi");
            var max = dataset.GetDouble(channel, "pma");

            var mx = dataset.GetLong(channel, "ppr");
            var my = dataset.GetLong(channel, "par");



            if (!mx.HasValue || !my.HasValue || !min.HasValue || !max.HasValue)
                return null;

            if (!channelData.Parameters.TryGetValue("pd", out var data))
                return null;

            // Both sizes become array dimensions and the Mx and My ints, so they must fit in int;
            // with both at most int.MaxValue, the long product below cannot overflow.
            if (mx.Value < 0 || my.Value < 0 || mx.Value > int.MaxValue || my.Value > int.MaxValue)
                return null;

            var cells = mx.Value * my.Value;
            // The grid is stored with either two bytes or one byte per cell; mx = 4 and my = 3
            // give 12 cells, so only a 24-byte or a 12-byte array is accepted.
            if (data.Data == null || (data.Data.Length != cells * 2 && data.Data.Length != cells))
                return null;

            var result = new MultipurposeDatasetPrpd()
            {
                Data = new ushort[mx.Value, my.Value],
                Min = min.Value,
                Max = max.Value,
                Mx = (int)mx.Value,
                My = (int)my.Value,
                Amplitude = dataset.GetDouble(channel, "pa") ?? double.NaN,
                Frequency = dataset.GetDouble(channel, "pfr") ?? double.NaN,
                Duration = dataset.GetDouble(channel, "pdr") ?? double.NaN,
                Channel = channel,
            };


            if (data.Data.Length == mx.Value * my.Value * 2)
            {
                // Bytes fill the ushort array in row-major order with y varying fastest, and each
                // byte pair is read in the host's byte order.
                Buffer.BlockCopy(data.Data, 0, result.Data, 0, data.Data.Length);
            }
            else if (data.Data.Length == mx.Value * my.Value)
            {
                // Single-byte cells go into a byte grid of the same shape and are then widened one
                // by one, so each ushort holds 0 to 255.
                var byteData = new byte[mx.Value, my.Value];
                Buffer.BlockCopy(data.Data, 0, byteData, 0, byteData.Length);

                for (int x = 0; x < mx.Value; x++)
                {
                    for (int y = 0; y < my.Value; y++)
                    {
                        result.Data[x, y] = byteData[x, y];
                    }
                }

            }

            return result;
        }



        public static MultipurposeDatasetThreholdCollection GetThresholds(this MultipurposeDataset dataset, ushort channelIndex = ushort.MaxValue)
        {
            if (!dataset.Channels.TryGetValue(channelIndex, out var channelData))
                return null;

            if (!channelData.Parameters.TryGetValue("t1", out var data))
                return null;

            // Collection.Read leaves out every record whose IsEnabled flag is clear.
            return MultipurposeDatasetThreholdCollection.Read(data.Data);
        }


        public static bool UpdateThresholds(this MultipurposeDataset dataset, MultipurposeDatasetThreholdCollection thresholds, ushort channelIndex = ushort.MaxValue)
        {
            var channelData = dataset.GetOrCreate(channelIndex);
            var newData = thresholds.ToByteArray();
            // Returns true only when the new bytes differ from the stored ones or "t1" did not
            // exist yet; the stored array is replaced either way.
            if (channelData.Parameters.TryGetValue("t1", out var data))
            {
                var isChanged = !data.Data.SequenceEqual(newData);
                data.Data = newData;
                return isChanged;
            }
            else
            {
                channelData.AddByteArray("t1", newData);
                return true;
            }
        }

    }

}
