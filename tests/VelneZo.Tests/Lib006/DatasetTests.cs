/*
 * Tests the netExtensionLib dataset types. Typed channel parameters must convert between number
 * types. A PRPD map must be built from four channel parameters plus a byte array. Thresholds must
 * be stored in the system channel's "t1" parameter and read back. Parameter titles must be looked
 * up by culture from an XML file, with a fallback entry.
 */
using System;
using System.IO;
using System.Linq;
using netExtensionLib.Dataset;
using Xunit;

namespace VelneZo.Tests.Lib006
{
    public class DatasetTests
    {
        [Fact]
        public void ParametersReadTheirTypedValues()
        {
            var ch = new MultipurposeDataset().GetOrCreate(1);
            Assert.Equal(-5, MultipurposeDatasetParameter.CreateInt(ch, -5).GetConvertable());
            // GetLong truncates toward zero, so -2.7f becomes -2, not -3.
            Assert.Equal(-2L, MultipurposeDatasetParameter.CreateFloat(ch, -2.7f).GetLong());
            // uint.MaxValue read as a double keeps its full value, 4294967295, with no wrap to a
            // negative number.
            Assert.Equal(4294967295d, MultipurposeDatasetParameter.CreateUInt(ch, uint.MaxValue).GetDouble());
            var p = MultipurposeDatasetParameter.CreateSByte(ch, 0);
            // SetDouble(-1) on a signed-byte parameter stores the two's-complement byte 0xFF.
            p.SetDouble(-1);
            Assert.Equal(new byte[] { 0xFF }, p.Data);
            // A string parameter has no numeric value, so GetDouble gives null.
            Assert.Null(MultipurposeDatasetParameter.CreateAsciiString(ch, "x").GetDouble());
        }

        [Fact]
        public void PrpdMapIsBuiltFromChannelParameters()
        {
            var ds = new MultipurposeDataset();
            var ch = ds.GetOrCreate(2);
            // "ppr" 2 and "par" 3 become Mx and My. The six "pd" bytes fill a 2×3 grid, so Data[1,
            // 2] is the last byte, 6. With no amplitude parameter, Amplitude is NaN.
            ch.Parameters["pmi"] = MultipurposeDatasetParameter.CreateFloat(ch, -1);
            ch.Parameters["pma"] = MultipurposeDatasetParameter.CreateFloat(ch, 1);
            ch.Parameters["ppr"] = MultipurposeDatasetParameter.CreateByte(ch, 2);
            ch.Parameters["par"] = MultipurposeDatasetParameter.CreateByte(ch, 3);
            ch.AddByteArray("pd", new byte[] { 1, 2, 3, 4, 5, 6 });
            var prpd = ds.GetPrpd(2);
            Assert.Equal((2, 3, 6, double.NaN), (prpd.Mx, prpd.My, (int)prpd.Data[1, 2], prpd.Amplitude));
            // Five bytes do not fill 2×3, so no map is built. Channel 3 was never created, so it
            // also gives null.
            ch.AddByteArray("pd", new byte[5]);
            Assert.Null(ds.GetPrpd(2));
            Assert.Null(ds.GetPrpd(3));
        }

        [Fact]
        public void ThresholdsRoundTripThroughDataset()
        {
            var ds = new MultipurposeDataset();
            var t = new MultipurposeDatasetThrehold { Warning = true, IsSigned = true, Address = 7, A = 0.1f, B = -5 };
            // The disabled threshold is dropped when stored, which is why only one threshold comes
            // back.
            var off = new MultipurposeDatasetThrehold { IsEnabled = false };
            var set = new MultipurposeDatasetThreholdCollection();
            set.Thresholds.AddRange(new[] { t, off });
            // The first update changes the dataset and returns true. Repeating the same set
            // changes nothing and returns false.
            Assert.True(ds.UpdateThresholds(set));
            Assert.False(ds.UpdateThresholds(set));
            var raw = ds.Channels[MultipurposeDatasetConst.SystemChannel].Parameters["t1"].Data;
            Assert.Equal(36, raw.Length);
            Assert.Equal(new byte[] { 0b0001_1100, 0b0110_0001 }, raw[..2]);
            var back = ds.GetThresholds().Thresholds.Single();
            Assert.Equal((true, true, true, false, true, false, (ushort)7, 0.1f), (back.Warning, back.Alarm, back.More, back.Less, back.IsSigned, back.IsFloat, back.Address, back.A));
            // With A = 0.1 and B = -5, a raw value of 100 converts to 0.1 × 100 − 5 = 5.
            Assert.Equal(5, back.ConvertValue(new ushort[] { 100 }), 4);
            Assert.Null(new MultipurposeDataset().GetThresholds());
        }

        [Fact]
        public void ParameterInfoLoadsTitlesByCulture()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // The "ru" culture has its own entry, and a second culture with no name acts as the
            // fallback.
            File.WriteAllText(path, "<MultipurposeDatasetInfo><Cultures><MultipurposeDatasetCultire culture=\"ru\"><Parameters>" +
                "<MultipurposeDatasetParameterInfo name=\"t1\" title=\"Пороги\" type=\"255\" /></Parameters></MultipurposeDatasetCultire>" +
                "<MultipurposeDatasetCultire><Parameters><MultipurposeDatasetParameterInfo name=\"t1\" title=\"Thresholds\" />" +
                "</Parameters></MultipurposeDatasetCultire></Cultures></MultipurposeDatasetInfo>");
            var info = MultipurposeDatasetInfo.FromFileOrDefaultAndIndex(path);
            Assert.Equal(DeviceDataType.ByteArray, info.GetInfo("ru", "ru-RU", "t1").ActualType);
            // No "de" entry exists, so the title comes from the fallback culture.
            Assert.Equal("Thresholds", info.GetTitle("de", null, "t1"));
            File.WriteAllText(path, "<broken");
            // Unparsable XML does not throw. FromFileOrDefault returns an info object with no
            // cultures.
            Assert.Empty(MultipurposeDatasetInfo.FromFileOrDefault(path).Cultures);
            File.Delete(path);
        }
    }
}
