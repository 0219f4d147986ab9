/*
 * Display names for transformer terminals and measurement test types under three labeling schemes.
 * Each TestNameType holds one scheme's table: phase IDs mapped to terminal names and test type IDs
 * mapped to short names and descriptions. TransTestLabeling keeps one static instance per scheme,
 * and GetProtocol returns it by scheme index. Once a caller has a scheme, it can look up single
 * names or build the ordered terminal list for a given transformer.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace VelneZo
{
    /// <summary>
    /// One test type in a scheme: Name is the short label shown in lists and messages, Desc the
    /// longer text shown by MeasureTypeConverter.
    /// </summary>
    public class TestType
    {
        public TestTypeIndex Id { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
    }

    /// <summary>
    /// Pairs a terminal ID with its display name. Both values are fixed once the object is
    /// constructed.
    /// </summary>
    public class TransPhase
    {
        public TransPhaseID Id { get; private set; }
        public string Name { get; private set; }

        public TransPhase(TransPhaseID id, string name)
        {
            Id = id;
            Name = name;
        }
    }

    /// <summary>
    /// A labeling scheme. The same phase and test type IDs get different names in each scheme, e.g.
    /// phase A is "A", "U" or "H1".
    /// </summary>
    public class TestNameType
    {
        public TestNameTypeIndex Id { get; private set; }
        public ObservableCollection<TransPhase> Phases { get; set; }
        public ObservableCollection<TestType> TestTypes { get; set; }


        /// <summary>
        /// Starts with empty collections. The static tables in TransTestLabeling replace them
        /// through object initializers.
        /// </summary>
        public TestNameType(TestNameTypeIndex id)
        {
            Id = id;
            Phases = new ObservableCollection<TransPhase>();
            TestTypes = new ObservableCollection<TestType>();
        }


        /// <summary>
        /// First throws when no phase has the ID, and the catch turns that, or any other failure,
        /// into null.
        /// </summary>
        public TransPhase GetPhase(TransPhaseID phase)
        {
            try
            {
                return Phases.First(arg => arg.Id == phase);
            }
            catch
            {
                return (null);
            }
        }

        /// <summary>
        /// Null when the scheme has no such phase, so callers must allow a null name.
        /// </summary>
        public string PhaseToString(TransPhaseID phase)
        {
            return GetPhase(phase)?.Name;
        }

        /// <summary>
        /// TestTypes?. gives null for a null collection, and the catch gives null when no entry
        /// matches the index.
        /// </summary>
        public TestType GetType(TestTypeIndex index)
        {
            try
            {
                return TestTypes?.First(arg => arg.Id == index);
            }
            catch
            {
                return (null);
            }
        }

        public string TypeToString(TestTypeIndex type)
        {
            return GetType(type)?.Name;
        }

        /// <summary>
        /// Builds the terminal list in display order: high-voltage terminal, then second- and
        /// third-winding terminals per phase, then the neutrals. Unlike GetPhase, each lookup uses
        /// First without a catch, so a scheme missing any requested ID throws. Example: 3 phases, 2
        /// windings, not auto gives A, a1, B, b1, C, c1, N, n1, eight entries. With 3 phases, 3
        /// windings and auto it gives A, a1, a2, B, b1, b2, C, c1, c2, Nn1, n1, n2, twelve entries.
        /// </summary>
        public ObservableCollection<TransPhase> GetTransPhaseCollection(TransTemplate trans)
        {
            ObservableCollection<TransPhase> res = new ObservableCollection<TransPhase>();
            res.Add(Phases.First(arg => arg.Id == TransPhaseID.A));
            res.Add(Phases.First(arg => arg.Id == TransPhaseID.a1));
            // Only a WindingCount of exactly 3 adds third-winding terminals; any other count is
            // handled like two windings.
            if (trans.WindingCount == 3)
                res.Add(Phases.First(arg => arg.Id == TransPhaseID.a2));

            // Only a PhaseCount of exactly 3 adds the B and C phases; any other count leaves only
            // phase A, e.g. A, a1, N, n1 for two windings.
            if (trans.PhaseCount == 3)
            {
                res.Add(Phases.First(arg => arg.Id == TransPhaseID.B));
                res.Add(Phases.First(arg => arg.Id == TransPhaseID.b1));
                if (trans.WindingCount == 3)
                    res.Add(Phases.First(arg => arg.Id == TransPhaseID.b2));

                res.Add(Phases.First(arg => arg.Id == TransPhaseID.C));
                res.Add(Phases.First(arg => arg.Id == TransPhaseID.c1));
                if (trans.WindingCount == 3)
                    res.Add(Phases.First(arg => arg.Id == TransPhaseID.c2));
            }
            // An autotransformer gets the combined Nn1 neutral in place of N, but n1 is still
            // added after it.
            if (trans.IsAuto)
                res.Add(Phases.First(arg => arg.Id == TransPhaseID.Nn1));
            else
                res.Add(Phases.First(arg => arg.Id == TransPhaseID.N));
            res.Add(Phases.First(arg => arg.Id == TransPhaseID.n1));
            if (trans.WindingCount == 3)
                res.Add(Phases.First(arg => arg.Id == TransPhaseID.n2));
            return res;
        }
    }

    /// <summary>
    /// Lookup point for the built-in labeling schemes.
    /// </summary>
    internal class TransTestLabeling
    {
        /// <summary>
        /// Three schemes, each built once when the class is first used. Each defines all thirteen
        /// phase IDs and all seven test types, so GetTransPhaseCollection finds every ID it asks
        /// for in any of them. GetProtocol hands out these same instances, so a change made to a
        /// returned scheme is seen by every later caller.
        /// </summary>
        private static ObservableCollection<TestNameType> Protocols = new ObservableCollection<TestNameType>

            {
                new TestNameType(TestNameTypeIndex.IEC_CIGRE)
                {
                    // The schemes differ only in names. IEC uses letters, the VDE scheme uses
                    // U/V/W and labels IIW "ICIW", and IEEE uses H/X/Y terminals with 0 for
                    // neutrals and calls CIW "IW" and IIW "TA".
                    Phases = new ObservableCollection<TransPhase>()
                     {
                         new TransPhase(TransPhaseID.A,"A"),
                         new TransPhase(TransPhaseID.a1,"a1"),
                         new TransPhase(TransPhaseID.a2,"a2"),

                         new TransPhase(TransPhaseID.B,"B"),
                         new TransPhase(TransPhaseID.b1,"b1"),
                         new TransPhase(TransPhaseID.b2,"b2"),

                         new TransPhase(TransPhaseID.C,"C"),
                         new TransPhase(TransPhaseID.c1,"c1"),
                         new TransPhase(TransPhaseID.c2,"c2"),

                         new TransPhase(TransPhaseID.N,"N"),
                         new TransPhase(TransPhaseID.n1,"n1"),
                         new TransPhase(TransPhaseID.n2,"n2"),
                         new TransPhase(TransPhaseID.Nn1,"Nn1")
                     },
                    TestTypes = new ObservableCollection<TestType>()
                     {
                         new TestType(){Id=TestTypeIndex.OPEN,Name="open", Desc="End-to-End Open"},
                         new TestType(){Id=TestTypeIndex.SHORT,Name="short", Desc="End-to-End Short-Circuit"},
                         new TestType(){Id=TestTypeIndex.CIW,Name="CIW", Desc="Capacitive Inter-Winding"},
                         new TestType(){Id=TestTypeIndex.IIW,Name="IIW", Desc="Inductive Inter-Winding"},
                         new TestType(){Id=TestTypeIndex.LF,Name="LF", Desc="Low frequency measures"},
                         new TestType(){Id=TestTypeIndex.LF_PIN,Name="LF_PIN", Desc="Pin measures"},
                         new TestType(){Id=TestTypeIndex.LF_USER,Name="LF_USER", Desc="User measures"}
                     }
                },

                new TestNameType(TestNameTypeIndex.VDE_CIGRE)
                {
                    Phases = new ObservableCollection<TransPhase>()
                     {
                         new TransPhase(TransPhaseID.A,"U"),
                         new TransPhase(TransPhaseID.a1,"u1"),
                         new TransPhase(TransPhaseID.a2,"u2"),

                         new TransPhase(TransPhaseID.B,"V"),
                         new TransPhase(TransPhaseID.b1,"v1"),
                         new TransPhase(TransPhaseID.b2,"v2"),

                         new TransPhase(TransPhaseID.C,"W"),
                         new TransPhase(TransPhaseID.c1,"w1"),
                         new TransPhase(TransPhaseID.c2,"w2"),

                         new TransPhase(TransPhaseID.N,"N"),
                         new TransPhase(TransPhaseID.n1,"n1"),
                         new TransPhase(TransPhaseID.n2,"n2"),
                         new TransPhase(TransPhaseID.Nn1,"Nn1")
                     },
                    TestTypes = new ObservableCollection<TestType>()
                     {
                         new TestType(){Id=TestTypeIndex.OPEN,Name="open", Desc="End-to-End Open"},
                         new TestType(){Id=TestTypeIndex.SHORT,Name="short", Desc="End-to-End Short-Circuit"},
                         new TestType(){Id=TestTypeIndex.CIW,Name="CIW", Desc="Capacitive Inter-Winding"},
                         new TestType(){Id=TestTypeIndex.IIW,Name="ICIW", Desc="Inductive Inter-Winding"},
                         new TestType(){Id=TestTypeIndex.LF,Name="LF", Desc="Low frequency measures"},
                         new TestType(){Id=TestTypeIndex.LF_PIN,Name="LF_PIN", Desc="Pin measures"},
                         new TestType(){Id=TestTypeIndex.LF_USER,Name="LF_USER", Desc="User measures"}
                     }
                },

                new TestNameType(TestNameTypeIndex.IEEE)
                {
                    Phases = new ObservableCollection<TransPhase>()
                     {
                         new TransPhase(TransPhaseID.A,"H1"),
                         new TransPhase(TransPhaseID.a1,"X1"),
                         new TransPhase(TransPhaseID.a2,"Y1"),

                         new TransPhase(TransPhaseID.B,"H2"),
                         new TransPhase(TransPhaseID.b1,"X2"),
                         new TransPhase(TransPhaseID.b2,"Y2"),

                         new TransPhase(TransPhaseID.C,"H3"),
                         new TransPhase(TransPhaseID.c1,"X3"),
                         new TransPhase(TransPhaseID.c2,"Y3"),

                         new TransPhase(TransPhaseID.N,"H0"),
                         new TransPhase(TransPhaseID.n1,"X0"),
                         new TransPhase(TransPhaseID.n2,"Y0"),
                         new TransPhase(TransPhaseID.Nn1,"H0X0")
                     },
                    TestTypes = new ObservableCollection<TestType>()
                     {
                         new TestType(){Id=TestTypeIndex.OPEN,Name="open", Desc="Open Circuit Self Admittance"},
                         new TestType(){Id=TestTypeIndex.SHORT,Name="short", Desc="Short Circuit Self Admittance"},
                         new TestType(){Id=TestTypeIndex.CIW,Name="IW", Desc="Inter-Winding"},
                         new TestType(){Id=TestTypeIndex.IIW,Name="TA", Desc="Transfer Admittance"},
                         new TestType(){Id=TestTypeIndex.LF,Name="LF", Desc="Low frequency measures"},
                         new TestType(){Id=TestTypeIndex.LF_PIN,Name="LF_PIN", Desc="Pin measures"},
                         new TestType(){Id=TestTypeIndex.LF_USER,Name="LF_USER", Desc="User measures"}
                     }
                }
            };

        /// <summary>
        /// Returns the shared scheme instance, or null when no scheme has the given index because
        /// First's exception is caught.
        /// </summary>
        public static TestNameType GetProtocol(TestNameTypeIndex labeling)
        {
            try
            {
                return Protocols.First(arg => arg.Id == labeling);
            }
            catch
            {
                return (null);
            }
        }
    }
}
