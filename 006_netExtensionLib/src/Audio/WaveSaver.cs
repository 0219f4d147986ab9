/*
 * Builds 16-bit PCM WAVE data in memory: a 44-byte header followed by little-endian samples,
 * either mono from one array or interleaved stereo from two. Header fields go to fixed offsets
 * through GetLEBytes, so the byte order is the same on any host.
 */
using System;
using System.IO;
namespace netExtensionLib.Audio
{
    //Интересный факт. Все методы записи PCM в формате WAVE
    //почему то все заведомо странные.
    //Съэкономить байт? Ну-ну Microsoft
    public static class WaveSaver
    {
        public static void SaveToWave(short[] samples,string filename, int SamplingRate = 44100)
        {
            byte[] data = SaveToArray(samples, SamplingRate);
            File.WriteAllBytes(filename,data);
        }
        /// <summary>
        /// Returns only the 44-byte header, but its size fields describe samplesLength mono
        /// samples, so the caller can append 2 * samplesLength sample bytes after it.
        /// </summary>
        public static byte[] SaveToArray(int samplesLength, int SamplingRate = 44100)
        {
            int dataSize = samplesLength * 2;
            int length = checked(44 + dataSize);
            var data = new byte[length - dataSize];
            Buffer.BlockCopy(GetLEBytes(1179011410), 0, data, 0, 4);
            Buffer.BlockCopy(GetLEBytes(length - 8), 0, data, 4, 4);
            Buffer.BlockCopy(GetLEBytes(1163280727), 0, data, 8, 4);
            Buffer.BlockCopy(GetLEBytes(544501094), 0, data, 12, 4);
            // These fields follow the PCM layout: format chunk size 16, format 1, one channel,
            // sample rate, byte rate, block align 2 and 16 bits per sample.
            Buffer.BlockCopy(GetLEBytes(16), 0, data, 16, 4);
            Buffer.BlockCopy(GetLEBytes((short)1), 0, data, 20, 2);
            Buffer.BlockCopy(GetLEBytes((short)1), 0, data, 22, 2);
            Buffer.BlockCopy(GetLEBytes(SamplingRate), 0, data, 24, 4);
            // One 16-bit channel takes 2 bytes per frame, so 44100 Hz gives a byte rate of 88200.
            Buffer.BlockCopy(GetLEBytes(SamplingRate * 2), 0, data, 28, 4);
            Buffer.BlockCopy(GetLEBytes((short)2), 0, data, 32, 2);
            Buffer.BlockCopy(GetLEBytes((short)16), 0, data, 34, 2);
            Buffer.BlockCopy(GetLEBytes(1635017060), 0, data, 36, 4);
            Buffer.BlockCopy(GetLEBytes(length - 44), 0, data, 40, 4);
            return data;
        }
        //Это формат моно
        public static byte[] SaveToArray(short[] samples, int SamplingRate = 44100)
        {
            // Each sample takes two bytes after the header. For example, 1000 samples make 2044
            // bytes, with 2036 in the RIFF size field and 2000 in the data size field. The checked
            // addition throws OverflowException if the total passes int.MaxValue.
            int length = checked(44 + unchecked(samples.Length * 2));
            var data = new byte[length];
            Buffer.BlockCopy(GetLEBytes(1179011410), 0, data, 0, 4);
            Buffer.BlockCopy(GetLEBytes(length - 8), 0, data, 4, 4);
            Buffer.BlockCopy(GetLEBytes(1163280727), 0, data, 8, 4);
            Buffer.BlockCopy(GetLEBytes(544501094), 0, data, 12, 4);
            Buffer.BlockCopy(GetLEBytes(16), 0, data, 16, 4);
            Buffer.BlockCopy(GetLEBytes((short)1), 0, data, 20, 2);
            Buffer.BlockCopy(GetLEBytes((short)1), 0, data, 22, 2);
            Buffer.BlockCopy(GetLEBytes(SamplingRate), 0, data, 24, 4);
            Buffer.BlockCopy(GetLEBytes(SamplingRate * 2), 0, data, 28, 4);
            Buffer.BlockCopy(GetLEBytes((short)2), 0, data, 32, 2);
            Buffer.BlockCopy(GetLEBytes((short)16), 0, data, 34, 2);
            Buffer.BlockCopy(GetLEBytes(1635017060), 0, data, 36, 4);
            Buffer.BlockCopy(GetLEBytes(length - 44), 0, data, 40, 4);
            // Sample n lands at byte 44 + 2n.
            for (int n = 0; n < samples.Length; ++n)
                Buffer.BlockCopy(GetLEBytes(samples[n]), 0, data, 2 * n + 44, 2);
            return data;
        }
        public static void SaveToWave(short[] leftSamples, short[] rightSamples, string filename)
        {
            // Samples beyond the shorter channel are dropped. For example, 10 left and 8 right
            // samples give 8 frames, 32 data bytes and a 76-byte file.
            short[] shorter = leftSamples.Length < rightSamples.Length ? leftSamples : rightSamples;
            int length = checked(44 + unchecked(shorter.Length * 2 * 2));
            var data = new byte[length];
            Buffer.BlockCopy(GetLEBytes(1179011410), 0, data, 0, 4);
            Buffer.BlockCopy(GetLEBytes(length - 8), 0, data, 4, 4);
            Buffer.BlockCopy(GetLEBytes(1163280727), 0, data, 8, 4);
            Buffer.BlockCopy(GetLEBytes(544501094), 0, data, 12, 4);
            Buffer.BlockCopy(GetLEBytes(16), 0, data, 16, 4);
            Buffer.BlockCopy(GetLEBytes((short)1), 0, data, 20, 2);
            Buffer.BlockCopy(GetLEBytes((short)2), 0, data, 22, 2);
            // The rate is fixed at 44100 Hz here. Two 16-bit channels make 4 bytes per frame,
            // hence 176400 bytes per second and block align 4.
            Buffer.BlockCopy(GetLEBytes(44100), 0, data, 24, 4);
            Buffer.BlockCopy(GetLEBytes(176400), 0, data, 28, 4);
            Buffer.BlockCopy(GetLEBytes((short)4), 0, data, 32, 2);
            Buffer.BlockCopy(GetLEBytes((short)16), 0, data, 34, 2);
            Buffer.BlockCopy(GetLEBytes(1635017060), 0, data, 36, 4);
            Buffer.BlockCopy(GetLEBytes(length - 44), 0, data, 40, 4);
            for (int n = 0; n < shorter.Length; ++n)
            {
                // Frames interleave left then right, so frame n starts at byte 44 + 4n.
                Buffer.BlockCopy(GetLEBytes(leftSamples[n]), 0, data, 2 * n * 2 + 44, 2);
                Buffer.BlockCopy(GetLEBytes(rightSamples[n]), 0, data, 2 * n * 2 + 44 + 2, 2);
            }
            File.WriteAllBytes(filename, data);
        }


        /// <summary>
        /// On a big-endian host the two bytes are swapped first, so the result is little-endian
        /// either way.
        /// </summary>
        static byte[] GetLEBytes(short value)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.GetBytes(value);
            return BitConverter.GetBytes((short)((value & byte.MaxValue) << 8 | (value & 65280) >> 8));
        }

        static byte[] GetLEBytes(int value)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.GetBytes(value);
            // The top-byte mask is a long because it does not fit in int. Masking and shifting in
            // long keeps the sign bit from spreading into the result.
            return BitConverter.GetBytes((value & byte.MaxValue) << 24 | (value & 65280) << 8 | (value & 16711680) >> 8 | (int)((value & 4278190080L) >> 24));
        }
    }
}
