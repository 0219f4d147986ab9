// Orders the tests of a transformer in the tree by the sort type chosen in MainWindow (missing from the first commit).
using System;
using System.Collections.Generic;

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
            int index = tests == null || test.TestTemplate == null ? -1 : tests.IndexOf(test.TestTemplate);
            return index < 0 ? int.MaxValue : index;
        }
    }

    public class DeviceTestsComparator : IComparer<TransTest>
    {
        public int Compare(TransTest x, TransTest y)
        {
            return (x.TestTemplate?.DeviceType ?? 0).CompareTo(y.TestTemplate?.DeviceType ?? 0);
        }
    }
}
