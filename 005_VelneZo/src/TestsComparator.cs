// Orders the tests of a transformer in the tree by the sort type chosen in MainWindow.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelneZo
{
    public class TestsComparator : IComparer<TransTest>
    {
        public TestSortType sortType = TestSortType.A_Z;

        public int Compare(TransTest x, TransTest y)
        {
            switch (sortType)
            {
                case TestSortType.Z_A: return string.Compare(y.Name, x.Name, StringComparison.CurrentCulture);
                case TestSortType.DateGrow: return x.CompareTo(y);
                case TestSortType.DateDown: return y.CompareTo(x);
                case TestSortType.Shema:
                    int res = ShemaIndex(x).CompareTo(ShemaIndex(y));
                    return res != 0 ? res : x.CompareTo(y);
                default: return string.Compare(x.Name, y.Name, StringComparison.CurrentCulture);
            }
        }

        private static int ShemaIndex(TransTest test)
        {
            var tests = test.Owner?.TransType?.Tests;
            if (tests == null || test.TestTemplate == null)
                return int.MaxValue;
            string scheme = test.TestTemplate.MeasureToString(TestNameTypeIndex.IEC_CIGRE);
            int index = tests.ToList().FindIndex(t => t.MeasureToString(TestNameTypeIndex.IEC_CIGRE) == scheme);
            return index < 0 ? int.MaxValue : index;
        }
    }

    public class DeviceTestsComparator
    {
    }
}
