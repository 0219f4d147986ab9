// One channel of a multipurpose dataset, its parameters by name.
using System.Collections.Generic;

namespace netExtensionLib.Dataset
{
    public class MultipurposeDatasetChannel
    {
        public Dictionary<string, MultipurposeDatasetParameter> Parameters { get; } = new Dictionary<string, MultipurposeDatasetParameter>();

        public void AddByteArray(string name, byte[] data) => Parameters[name] = MultipurposeDatasetParameter.CreateByteArray(this, data);
    }
}
