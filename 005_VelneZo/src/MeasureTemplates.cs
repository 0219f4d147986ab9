/*
 * Defines a fixed catalogue of measurement test setups. Terminal groups are held as
 * ObservableCollection<TransPhaseID>, and each MeasureTestTemplate names an input and output
 * terminal, a TestTypeIndex and an image path, plus, for some kinds, a group of terminals to short
 * or to ground. All of it is static data built by field initializers when the class is first used;
 * beyond the constructor calls, the only work is one working-directory lookup and string
 * concatenation. The terminal groups come before the templates because the SHORT and IIW templates
 * read them as Shorted or Grounded, and the image folder comes first of all because every template
 * appends a file name to it. The LF templates at the end use a constructor taking a device and a
 * text, and set no Input or Output in their initializers.
 */
using System.IO;
using System.Collections.ObjectModel;

namespace VelneZo
{
    /// <summary>
    /// The class has no access modifier, so it is internal. It is not static, yet holds only static
    /// members, so any instance carries no state of its own and callers reach everything as
    /// MeasureTemplates.Name. Every field is public and not readonly, so any code in the assembly
    /// can replace a template or a group at run time, and later readers get the replacement.
    /// </summary>
    class MeasureTemplates
    {
        /// <summary>
        /// Evaluated once, during type initialization, from the process working directory at that
        /// moment rather than from the executable's folder; a later change of working directory
        /// does not move the images. It has to stay the first field: C# runs static field
        /// initializers in textual order, and a template placed above it would concatenate onto
        /// null and get a bare name such as \a.jpg. Example: with working directory C:\Work, every
        /// jpg template gets C:\Work/Images\a.jpg, a path mixing both separator kinds, which
        /// Windows path handling accepts.
        /// </summary>
        private static string m_ImagePath = Directory.GetCurrentDirectory() + "/Images";

        /// <summary>
        /// Single-member group, assigned as Grounded to A_a1_iiw_Nn1, B_b1_iiw_Nn1 and
        /// C_c1_iiw_Nn1, so one instance serves all three. Every group must sit above the templates
        /// that read it, because static initializers run top to bottom and a template declared
        /// first would store null. As an ObservableCollection it raises CollectionChanged when a
        /// member is added or removed, and because the field is public that can happen from
        /// anywhere in the assembly.
        /// </summary>
        public static ObservableCollection<TransPhaseID> Nn1 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.Nn1
        };

        /// <summary>
        /// Each group's name here lists its members in order, joined by underscores, and a
        /// template's name ends with the name of the group it uses. So Nn1_n2, holding Nn1 then n2,
        /// is read by A_a2_iiw_Nn1_n2 and a1_a2_iiw_Nn1_n2. Nothing in the code ties a name to its
        /// contents, so keep both in step when editing a group.
        /// </summary>
        public static ObservableCollection<TransPhaseID> Nn1_n2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.Nn1,
            TransPhaseID.n2
        };

        /// <summary>
        /// Grounded by C_c2_iiw_Nn1_a2 and c1_c2_iiw_Nn1_a2. It completes a three-way set with
        /// Nn1_b2 and Nn1_c2: the A-side tests ground b2 next to Nn1, the B-side tests ground c2
        /// and the C-side tests ground a2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> Nn1_a2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.Nn1,
            TransPhaseID.a2
        };

        /// <summary>
        /// Grounded by A_a2_iiw_Nn1_b2 and a1_a2_iiw_Nn1_b2, the A members of the set described at
        /// Nn1_a2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> Nn1_b2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.Nn1,
            TransPhaseID.b2
        };

        /// <summary>
        /// Grounded by B_b2_iiw_Nn1_c2 and b1_b2_iiw_Nn1_c2. Worked through the letter rotation
        /// used across the templates: take A_a2_iiw_Nn1_b2, replace A with B, a with b and b with
        /// c, and the result is B_b2_iiw_Nn1_c2 using this group; one more step gives
        /// C_c2_iiw_Nn1_a2 using Nn1_a2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> Nn1_c2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.Nn1,
            TransPhaseID.c2
        };

        /// <summary>
        /// Grounded by A_a1_iiw_N_n1, B_b1_iiw_N_n1 and C_c1_iiw_N_n1. Unlike C_n1, A_n1 and B_n1,
        /// this group does not change with the letter under test: all three tests ground the same
        /// pair through the same instance.
        /// </summary>
        public static ObservableCollection<TransPhaseID> N_n1 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.N,
            TransPhaseID.n1
        };

        /// <summary>
        /// Same role as N_n1 for the second-output terminals: grounded by A_a2_iiw_N_n2,
        /// B_b2_iiw_N_n2 and C_c2_iiw_N_n2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> N_n2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.N,
            TransPhaseID.n2
        };

        /// <summary>
        /// Grounded by a1_a2_iiw_n1_n2, b1_b2_iiw_n1_n2 and c1_c2_iiw_n1_n2. These are the only
        /// templates here that ground n1 and n2 together.
        /// </summary>
        public static ObservableCollection<TransPhaseID> n1_n2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.n1,
            TransPhaseID.n2
        };

        /// <summary>
        /// N_a1, N_b1 and N_c1 each serve one template. In each, the grounded lower-case terminal
        /// belongs to the letter after the one tested: N_b1 goes with A_a1_iiw_N_b1, N_c1 with
        /// B_b1_iiw_N_c1, and this group with C_c1_iiw_N_a1, wrapping from C back to a.
        /// </summary>
        public static ObservableCollection<TransPhaseID> N_a1 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.N,
            TransPhaseID.a1
        };

        /// <summary>
        /// Grounded only by A_a1_iiw_N_b1.
        /// </summary>
        public static ObservableCollection<TransPhaseID> N_b1 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.N,
            TransPhaseID.b1
        };

        /// <summary>
        /// Grounded only by B_b1_iiw_N_c1.
        /// </summary>
        public static ObservableCollection<TransPhaseID> N_c1 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.N,
            TransPhaseID.c1
        };

        /// <summary>
        /// Same next-letter scheme as N_a1, for the second outputs: N_b2 goes with A_a2_iiw_N_b2,
        /// N_c2 with B_b2_iiw_N_c2 and this group with C_c2_iiw_N_a2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> N_a2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.N,
            TransPhaseID.a2
        };

        /// <summary>
        /// Grounded only by A_a2_iiw_N_b2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> N_b2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.N,
            TransPhaseID.b2
        };

        /// <summary>
        /// Grounded only by B_b2_iiw_N_c2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> N_c2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.N,
            TransPhaseID.c2
        };

        /// <summary>
        /// A_a1, B_b1 and C_c1 each ground the pair of the preceding letter. B_b1_iiw_A_a1 uses
        /// this group, C_c1_iiw_B_b1 uses B_b1 and A_a1_iiw_C_c1 uses C_c1, so the sequence wraps
        /// from A back to C.
        /// </summary>
        public static ObservableCollection<TransPhaseID> A_a1 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.A,
            TransPhaseID.a1
        };

        /// <summary>
        /// Grounded only by C_c1_iiw_B_b1.
        /// </summary>
        public static ObservableCollection<TransPhaseID> B_b1 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.B,
            TransPhaseID.b1
        };

        /// <summary>
        /// Grounded only by A_a1_iiw_C_c1.
        /// </summary>
        public static ObservableCollection<TransPhaseID> C_c1 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.C,
            TransPhaseID.c1
        };

        /// <summary>
        /// Second-output version of the A_a1 scheme: grounded by B_b2_iiw_A_a2, while B_b2 serves
        /// C_c2_iiw_B_b2 and C_c2 serves A_a2_iiw_C_c2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> A_a2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.A,
            TransPhaseID.a2
        };

        /// <summary>
        /// Grounded only by C_c2_iiw_B_b2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> B_b2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.B,
            TransPhaseID.b2
        };

        /// <summary>
        /// Grounded only by A_a2_iiw_C_c2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> C_c2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.C,
            TransPhaseID.c2
        };

        /// <summary>
        /// A_n1, B_n1 and C_n1 follow the same preceding-letter rule. This group is grounded by
        /// B_b1_iiw_A_n1, B_n1 by C_c1_iiw_B_n1 and C_n1 by A_a1_iiw_C_n1.
        /// </summary>
        public static ObservableCollection<TransPhaseID> A_n1 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.A,
            TransPhaseID.n1
        };

        /// <summary>
        /// Grounded only by C_c1_iiw_B_n1.
        /// </summary>
        public static ObservableCollection<TransPhaseID> B_n1 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.B,
            TransPhaseID.n1
        };

        /// <summary>
        /// Grounded only by A_a1_iiw_C_n1.
        /// </summary>
        public static ObservableCollection<TransPhaseID> C_n1 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.C,
            TransPhaseID.n1
        };

        /// <summary>
        /// Same preceding-letter rule for the tests ending at a2, b2 and c2: grounded by
        /// B_b2_iiw_A_n2, with B_n2 used by C_c2_iiw_B_n2 and C_n2 by A_a2_iiw_C_n2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> A_n2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.A,
            TransPhaseID.n2
        };

        /// <summary>
        /// Grounded only by C_c2_iiw_B_n2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> B_n2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.B,
            TransPhaseID.n2
        };

        /// <summary>
        /// Grounded only by A_a2_iiw_C_n2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> C_n2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.C,
            TransPhaseID.n2
        };

        /// <summary>
        /// a1_a2, b1_b2 and c1_c2 are each grounded by the two a1_a2, b1_b2 and c1_c2 IIW tests of
        /// the other letters, never by the test on their own letter. This group is used by
        /// b1_b2_iiw_a1_a2 and c1_c2_iiw_a1_a2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> a1_a2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.a1,
            TransPhaseID.a2
        };

        /// <summary>
        /// Grounded by c1_c2_iiw_b1_b2 and a1_a2_iiw_b1_b2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> b1_b2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.b1,
            TransPhaseID.b2
        };

        /// <summary>
        /// Grounded by a1_a2_iiw_c1_c2 and b1_b2_iiw_c1_c2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> c1_c2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.c1,
            TransPhaseID.c2
        };

        /// <summary>
        /// Used as Shorted, not Grounded, and only by A_Nn1_short_a1_Nn1. Groups carry no mark of
        /// their role: the same collection type serves both, and only the template property a group
        /// is assigned to decides how it is used.
        /// </summary>
        public static ObservableCollection<TransPhaseID> a1_Nn1 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.a1,
            TransPhaseID.Nn1
        };

        /// <summary>
        /// Shorted only by A_N_short_a1_n1.
        /// </summary>
        public static ObservableCollection<TransPhaseID> a1_n1 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.a1,
            TransPhaseID.n1
        };

        /// <summary>
        /// Shorted by four templates: A_Nn1_short_a2_n2, A_N_short_a2_n2, a1_Nn1_short_a2_n2 and
        /// a1_n1_short_a2_n2. No other two-member group has more users, so a change to it reaches
        /// all four, as long as they keep this instance.
        /// </summary>
        public static ObservableCollection<TransPhaseID> a2_n2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.a2,
            TransPhaseID.n2
        };

        /// <summary>
        /// a1_n2, b1_n2 and c1_n2 are each grounded by two of the a1_a2, b1_b2 and c1_c2 IIW tests.
        /// This one is used by b1_b2_iiw_a1_n2 and c1_c2_iiw_a1_n2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> a1_n2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.a1,
            TransPhaseID.n2
        };

        /// <summary>
        /// Grounded by c1_c2_iiw_b1_n2 and a1_a2_iiw_b1_n2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> b1_n2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.b1,
            TransPhaseID.n2
        };

        /// <summary>
        /// Grounded by a1_a2_iiw_c1_n2 and b1_b2_iiw_c1_n2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> c1_n2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.c1,
            TransPhaseID.n2
        };

        /// <summary>
        /// n1_a2, n1_b2 and n1_c2 pair n1 with one second-output terminal, and each is grounded by
        /// two tests. This one is used by b1_b2_iiw_n1_a2 and c1_c2_iiw_n1_a2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> n1_a2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.n1,
            TransPhaseID.a2
        };

        /// <summary>
        /// Grounded by c1_c2_iiw_n1_b2 and a1_a2_iiw_n1_b2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> n1_b2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.n1,
            TransPhaseID.b2
        };

        /// <summary>
        /// Grounded by a1_a2_iiw_n1_c2 and b1_b2_iiw_n1_c2.
        /// </summary>
        public static ObservableCollection<TransPhaseID> n1_c2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.n1,
            TransPhaseID.c2
        };

        /// <summary>
        /// Three-member group, shorted by nine templates: the Nn1 and N tests fed from A, B or C,
        /// plus A_C, B_A and C_B. The order a1, b1, c1 is the order the initializer adds them in,
        /// and so the order anyone enumerating Shorted sees.
        /// </summary>
        public static ObservableCollection<TransPhaseID> a1_b1_c1 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.a1,
            TransPhaseID.b1,
            TransPhaseID.c1
        };

        /// <summary>
        /// Three-member group shorted by twenty-one templates, every SHORT template whose name ends
        /// in a2_b2_c2, which makes it the most widely used object here. Removing or reordering a
        /// member therefore changes what all of them hold at once, unless MeasureTestTemplate
        /// copies what it is given.
        /// </summary>
        public static ObservableCollection<TransPhaseID> a2_b2_c2 = new ObservableCollection<TransPhaseID>
        {
            TransPhaseID.a2,
            TransPhaseID.b2,
            TransPhaseID.c2
        };

        /// <summary>
        /// OPEN templates set Input, Output, TestType and IsNecessary = true, and leave Shorted and
        /// Grounded at whatever MeasureTestTemplate gives by default. This first trio pairs each
        /// capital letter with its a1, b1 or c1 terminal, and here the image follows the letter: A
        /// uses a.jpg, B uses b.jpg and C uses c.jpg.
        /// </summary>
        public static MeasureTestTemplate A_a1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.a1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        /// <summary>
        /// B counterpart of A_a1_open; only Input, Output and image change.
        /// </summary>
        public static MeasureTestTemplate B_b1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.b1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_c1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.c1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Tests from a1, b1 and c1 to Nn1, one per letter, each with its letter's image; Nn1 is
        /// the shared output of all three.
        /// </summary>
        public static MeasureTestTemplate a1_Nn1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_Nn1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_Nn1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// a2_b2, b2_c2 and c2_a2 go round the second-output terminals in the order a, b, c, a,
        /// while a2_c2, b2_a2 and c2_b2 further down go the other way. Together they cover every
        /// ordered pair of distinct terminals among a2, b2 and c2 exactly once.
        /// </summary>
        public static MeasureTestTemplate a2_b2_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a2,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b2_c2_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b2,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c2_a2_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c2,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };


        /// <summary>
        /// A_C, B_A and C_B step backwards through the capital letters. Unlike the a1/b1/c1 and
        /// a2/b2/c2 sets, no A_B, B_C or C_A open templates appear here, so only three of the six
        /// ordered pairs of capitals have an OPEN template.
        /// </summary>
        public static MeasureTestTemplate A_C_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.C,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_A_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.A,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_B_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.B,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// a1, b1 and c1 each to n1; Input differs across the three and Output is shared.
        /// </summary>
        public static MeasureTestTemplate a1_n1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.n1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_n1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.n1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_n1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.n1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Each capital letter to N, with that letter's image.
        /// </summary>
        public static MeasureTestTemplate A_N_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.N,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_N_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.N,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_N_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.N,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// a1_b1, b1_c1 and c1_a1 here, with a1_c1, b1_a1 and c1_b1 below, cover all six ordered
        /// pairs of a1, b1 and c1. So a1 to b1 and b1 to a1 exist as separate entries, each with
        /// its own Input and Output.
        /// </summary>
        public static MeasureTestTemplate a1_b1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.b1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_c1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.c1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_a1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.a1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Reverse direction of a1_b1_open, b1_c1_open and c1_a1_open, with images chosen by Input
        /// letter.
        /// </summary>
        public static MeasureTestTemplate a1_c1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.c1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_a1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.a1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_b1_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.b1,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Reverse direction of a2_b2_open and its two companions.
        /// </summary>
        public static MeasureTestTemplate a2_c2_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a2,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b2_a2_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b2,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c2_b2_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c2,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };


        /// <summary>
        /// Second-output terminals each to n2, closing the OPEN set.
        /// </summary>
        public static MeasureTestTemplate a2_n2_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a2,
            Output = TransPhaseID.n2,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b2_n2_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b2,
            Output = TransPhaseID.n2,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c2_n2_open = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c2,
            Output = TransPhaseID.n2,
            TestType = TestTypeIndex.OPEN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// SHORT templates add a Shorted group to the OPEN fields. This one and the next share
        /// Input A, Output Nn1 and TestType SHORT; only Shorted tells them apart, so picking one of
        /// them takes the group as well as the two terminals.
        /// </summary>
        public static MeasureTestTemplate A_Nn1_short_a1_Nn1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a1_Nn1,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        /// <summary>
        /// Shorts a2_n2 instead of a1_Nn1. Its image is b.jpg although Input is A: in the SHORT and
        /// CIW sets the picture is written out per template rather than derived from Input, so a
        /// new template needs its file chosen by hand.
        /// </summary>
        public static MeasureTestTemplate A_Nn1_short_a2_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_n2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        /// <summary>
        /// A to N with a1_n1 shorted; its image is c.jpg.
        /// </summary>
        public static MeasureTestTemplate A_N_short_a1_n1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.N,
            TestType = TestTypeIndex.SHORT,
            Shorted = a1_n1,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Same Input and Shorted group as A_Nn1_short_a2_n2; only Output, N instead of Nn1, and
        /// the image differ.
        /// </summary>
        public static MeasureTestTemplate A_N_short_a2_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.N,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_n2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        /// <summary>
        /// a1 to Nn1 with a2 and n2 shorted. Together with a1_n1_short_a2_n2 below, these are the
        /// last two users of a2_n2.
        /// </summary>
        public static MeasureTestTemplate a1_Nn1_short_a2_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_n2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate a1_n1_short_a2_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.n1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_n2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// First of three templates that differ only in Input (A, B, C) and image, all going to Nn1
        /// with a1, b1 and c1 shorted.
        /// </summary>
        public static MeasureTestTemplate A_Nn1_short_a1_b1_c1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a1_b1_c1,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_Nn1_short_a1_b1_c1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a1_b1_c1,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_Nn1_short_a1_b1_c1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a1_b1_c1,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// The same three inputs to Nn1, with the a2_b2_c2 group shorted instead.
        /// </summary>
        public static MeasureTestTemplate A_Nn1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_Nn1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_Nn1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Inputs a1, b1 and c1 to Nn1, with a2_b2_c2 shorted.
        /// </summary>
        public static MeasureTestTemplate a1_Nn1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_Nn1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_Nn1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.Nn1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Inputs A, B and C to N, with a1_b1_c1 shorted.
        /// </summary>
        public static MeasureTestTemplate A_N_short_a1_b1_c1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.N,
            TestType = TestTypeIndex.SHORT,
            Shorted = a1_b1_c1,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_N_short_a1_b1_c1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.N,
            TestType = TestTypeIndex.SHORT,
            Shorted = a1_b1_c1,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_N_short_a1_b1_c1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.N,
            TestType = TestTypeIndex.SHORT,
            Shorted = a1_b1_c1,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// A_C, B_A and C_B with a1_b1_c1 shorted repeat the backward order of the matching OPEN
        /// templates; the trio with a2_b2_c2 further down keeps the same order.
        /// </summary>
        public static MeasureTestTemplate A_C_short_a1_b1_c1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.C,
            TestType = TestTypeIndex.SHORT,
            Shorted = a1_b1_c1,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_A_short_a1_b1_c1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.A,
            TestType = TestTypeIndex.SHORT,
            Shorted = a1_b1_c1,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_B_short_a1_b1_c1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.B,
            TestType = TestTypeIndex.SHORT,
            Shorted = a1_b1_c1,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        public static MeasureTestTemplate A_C_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.C,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_A_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.A,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_B_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.B,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// A, B and C to N, with a2_b2_c2 shorted.
        /// </summary>
        public static MeasureTestTemplate A_N_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.N,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_N_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.N,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_N_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.N,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// a1_c1, b1_a1 and c1_b1 here, with a1_b1, b1_c1 and c1_a1 below, give both directions
        /// between the first-output terminals while the three second-output terminals are shorted.
        /// </summary>
        public static MeasureTestTemplate a1_c1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.c1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_a1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.a1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_b1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.b1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        public static MeasureTestTemplate a1_b1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.b1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_c1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.c1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_a1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.a1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Last SHORT trio: a1, b1 and c1 each to n1, with a2_b2_c2 shorted.
        /// </summary>
        public static MeasureTestTemplate a1_n1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.n1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_n1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.n1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_n1_short_a2_b2_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.n1,
            TestType = TestTypeIndex.SHORT,
            Shorted = a2_b2_c2,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// CIW templates set only Input, Output, TestType and image. IsNecessary, Shorted and
        /// Grounded stay at the defaults of MeasureTestTemplate, whereas every OPEN and SHORT
        /// template sets IsNecessary to true.
        /// </summary>
        public static MeasureTestTemplate A_a1_ciw = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.a1,
            TestType = TestTypeIndex.CIW,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_b1_ciw = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.b1,
            TestType = TestTypeIndex.CIW,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_c1_ciw = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.c1,
            TestType = TestTypeIndex.CIW,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Capital letters to the second-output terminal of the same letter.
        /// </summary>
        public static MeasureTestTemplate A_a2_ciw = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.CIW,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_b2_ciw = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.CIW,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_c2_ciw = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.CIW,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// B_a2 and C_a2 send B and C to a2; their images, a.jpg and b.jpg, are set per template
        /// like the rest.
        /// </summary>
        public static MeasureTestTemplate B_a2_ciw = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.CIW,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate C_a2_ciw = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.CIW,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        /// <summary>
        /// Each first-output terminal to the second-output terminal of the same letter.
        /// </summary>
        public static MeasureTestTemplate a1_a2_ciw = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.CIW,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_b2_ciw = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.CIW,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_c2_ciw = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.CIW,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// b1 and c1 to a2, with images a.jpg and b.jpg. With B_a2_ciw and C_a2_ciw, these are the
        /// only CIW templates whose Input and Output letters differ.
        /// </summary>
        public static MeasureTestTemplate b1_a2_ciw = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.CIW,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate c1_a2_ciw = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.CIW,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        /// <summary>
        /// IIW templates add a Grounded group and, like CIW, don't set IsNecessary. This one and
        /// a1_a2_iiw_Nn1_n2 ground Nn1 and n2, and they are the only users of Nn1_n2.
        /// </summary>
        public static MeasureTestTemplate A_a2_iiw_Nn1_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = Nn1_n2,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate a1_a2_iiw_Nn1_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = Nn1_n2,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        /// <summary>
        /// A to a1 appears five times as IIW, grounded by Nn1, C_n1, N_b1, C_c1 or N_n1, and B to
        /// b1 and C to c1 likewise. Input, Output and TestType alone can't tell the five apart.
        /// </summary>
        public static MeasureTestTemplate A_a1_iiw_Nn1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.a1,
            TestType = TestTypeIndex.IIW,
            Grounded = Nn1,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_b1_iiw_Nn1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.b1,
            TestType = TestTypeIndex.IIW,
            Grounded = Nn1,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_c1_iiw_Nn1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.c1,
            TestType = TestTypeIndex.IIW,
            Grounded = Nn1,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Worked rotation: A_a1_iiw_C_n1 grounds C and n1. Replacing A with B, B with C, C with A,
        /// and the lower-case letters the same way, gives B_b1_iiw_A_n1 and then C_c1_iiw_B_n1, the
        /// next two entries. Every IIW trio from here on follows this substitution, so an edit to
        /// one member has two counterparts.
        /// </summary>
        public static MeasureTestTemplate A_a1_iiw_C_n1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.a1,
            TestType = TestTypeIndex.IIW,
            Grounded = C_n1,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_b1_iiw_A_n1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.b1,
            TestType = TestTypeIndex.IIW,
            Grounded = A_n1,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_c1_iiw_B_n1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.c1,
            TestType = TestTypeIndex.IIW,
            Grounded = B_n1,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Ground N plus the first-output terminal of the next letter.
        /// </summary>
        public static MeasureTestTemplate A_a1_iiw_N_b1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.a1,
            TestType = TestTypeIndex.IIW,
            Grounded = N_b1,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_b1_iiw_N_c1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.b1,
            TestType = TestTypeIndex.IIW,
            Grounded = N_c1,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_c1_iiw_N_a1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.c1,
            TestType = TestTypeIndex.IIW,
            Grounded = N_a1,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Ground the capital and first-output terminal of the preceding letter.
        /// </summary>
        public static MeasureTestTemplate A_a1_iiw_C_c1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.a1,
            TestType = TestTypeIndex.IIW,
            Grounded = C_c1,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_b1_iiw_A_a1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.b1,
            TestType = TestTypeIndex.IIW,
            Grounded = A_a1,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_c1_iiw_B_b1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.c1,
            TestType = TestTypeIndex.IIW,
            Grounded = B_b1,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// All three ground the same N_n1 instance.
        /// </summary>
        public static MeasureTestTemplate A_a1_iiw_N_n1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.a1,
            TestType = TestTypeIndex.IIW,
            Grounded = N_n1,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_b1_iiw_N_n1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.b1,
            TestType = TestTypeIndex.IIW,
            Grounded = N_n1,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_c1_iiw_N_n1 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.c1,
            TestType = TestTypeIndex.IIW,
            Grounded = N_n1,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Tests ending at a second-output terminal, grounding Nn1 plus the next letter's
        /// second-output terminal.
        /// </summary>
        public static MeasureTestTemplate A_a2_iiw_Nn1_b2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = Nn1_b2,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_b2_iiw_Nn1_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.IIW,
            Grounded = Nn1_c2,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_c2_iiw_Nn1_a2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.IIW,
            Grounded = Nn1_a2,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Like A_a1_iiw_N_b1, but on the second outputs: ground N and the next letter's
        /// second-output terminal.
        /// </summary>
        public static MeasureTestTemplate A_a2_iiw_N_b2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = N_b2,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_b2_iiw_N_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.IIW,
            Grounded = N_c2,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_c2_iiw_N_a2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.IIW,
            Grounded = N_a2,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Ground the preceding letter's capital and second-output terminals.
        /// </summary>
        public static MeasureTestTemplate A_a2_iiw_C_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = C_c2,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_b2_iiw_A_a2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.IIW,
            Grounded = A_a2,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_c2_iiw_B_b2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.IIW,
            Grounded = B_b2,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Ground the preceding capital letter and n2.
        /// </summary>
        public static MeasureTestTemplate A_a2_iiw_C_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = C_n2,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_b2_iiw_A_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.IIW,
            Grounded = A_n2,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_c2_iiw_B_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.IIW,
            Grounded = B_n2,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// All three ground the shared N_n2 group.
        /// </summary>
        public static MeasureTestTemplate A_a2_iiw_N_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.A,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = N_n2,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate B_b2_iiw_N_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.B,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.IIW,
            Grounded = N_n2,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate C_c2_iiw_N_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.C,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.IIW,
            Grounded = N_n2,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// From here to the end of the IIW set, Input is a1, b1 or c1 and Output is the same
        /// letter's second-output terminal. This trio grounds Nn1 with the next letter's
        /// second-output terminal, reusing the groups of A_a2_iiw_Nn1_b2 and its companions.
        /// </summary>
        public static MeasureTestTemplate a1_a2_iiw_Nn1_b2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = Nn1_b2,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_b2_iiw_Nn1_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.IIW,
            Grounded = Nn1_c2,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_c2_iiw_Nn1_a2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.IIW,
            Grounded = Nn1_a2,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Ground the preceding letter's first- and second-output pair; the trio at a1_a2_iiw_b1_b2
        /// grounds the following letter's pair instead.
        /// </summary>
        public static MeasureTestTemplate a1_a2_iiw_c1_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = c1_c2,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_b2_iiw_a1_a2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.IIW,
            Grounded = a1_a2,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_c2_iiw_b1_b2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.IIW,
            Grounded = b1_b2,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Ground n1 with the preceding letter's second-output terminal; a1_a2_iiw_n1_b2 below uses
        /// the following letter instead.
        /// </summary>
        public static MeasureTestTemplate a1_a2_iiw_n1_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = n1_c2,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_b2_iiw_n1_a2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.IIW,
            Grounded = n1_a2,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_c2_iiw_n1_b2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.IIW,
            Grounded = n1_b2,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Ground n1 with the following letter's second-output terminal.
        /// </summary>
        public static MeasureTestTemplate a1_a2_iiw_n1_b2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = n1_b2,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_b2_iiw_n1_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.IIW,
            Grounded = n1_c2,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_c2_iiw_n1_a2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.IIW,
            Grounded = n1_a2,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Ground the preceding letter's first-output terminal with n2; a1_a2_iiw_b1_n2 takes the
        /// following letter.
        /// </summary>
        public static MeasureTestTemplate a1_a2_iiw_c1_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = c1_n2,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_b2_iiw_a1_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.IIW,
            Grounded = a1_n2,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_c2_iiw_b1_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.IIW,
            Grounded = b1_n2,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Ground the following letter's first-output terminal with n2.
        /// </summary>
        public static MeasureTestTemplate a1_a2_iiw_b1_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = b1_n2,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_b2_iiw_c1_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.IIW,
            Grounded = c1_n2,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_c2_iiw_a1_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.IIW,
            Grounded = a1_n2,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Ground the following letter's first- and second-output pair.
        /// </summary>
        public static MeasureTestTemplate a1_a2_iiw_b1_b2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = b1_b2,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_b2_iiw_c1_c2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.IIW,
            Grounded = c1_c2,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_c2_iiw_a1_a2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.IIW,
            Grounded = a1_a2,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// Last IIW trio; all three ground the shared n1_n2 group.
        /// </summary>
        public static MeasureTestTemplate a1_a2_iiw_n1_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.a1,
            Output = TransPhaseID.a2,
            TestType = TestTypeIndex.IIW,
            Grounded = n1_n2,
            ImgPath = m_ImagePath + @"\a.jpg"
        };

        public static MeasureTestTemplate b1_b2_iiw_n1_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.b1,
            Output = TransPhaseID.b2,
            TestType = TestTypeIndex.IIW,
            Grounded = n1_n2,
            ImgPath = m_ImagePath + @"\b.jpg"
        };

        public static MeasureTestTemplate c1_c2_iiw_n1_n2 = new MeasureTestTemplate()
        {
            Input = TransPhaseID.c1,
            Output = TransPhaseID.c2,
            TestType = TestTypeIndex.IIW,
            Grounded = n1_n2,
            ImgPath = m_ImagePath + @"\c.jpg"
        };

        /// <summary>
        /// The LF templates pass a device value and a text to the constructor, and how that text is
        /// read is up to MeasureTestTemplate. This one passes Properties.Resources.UserShema, a
        /// project resource, so its content comes from the resource file and not from this source.
        /// It is the only template here that sets IsNecessary to false and the only one with
        /// TestType LF_USER, and, like every LF entry, its image is an .svg in the same folder.
        /// </summary>
        public static MeasureTestTemplate userShema = new MeasureTestTemplate(VelnezoDevices.LF100, Properties.Resources.UserShema)
        {
            TestType = TestTypeIndex.LF_USER,
            IsNecessary = false,
            ImgPath = m_ImagePath + @"\lf_0_2.svg"
        };

        // Получение ПИН_1
        public static MeasureTestTemplate lf_1_1 = new MeasureTestTemplate(VelnezoDevices.LF100, "GSTg-1(C2)|UST-2(C1)")
        {
            TestType = TestTypeIndex.LF_PIN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\lf_1_1.svg"
        };

        /// <summary>
        /// Second LF_PIN entry; its text holds a single part, while lf_1_1's text holds two parts
        /// separated by '|'.
        /// </summary>
        public static MeasureTestTemplate lf_1_2 = new MeasureTestTemplate(VelnezoDevices.LF100, "UST-1(C1)")
        {
            TestType = TestTypeIndex.LF_PIN,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\lf_1_2.svg"
        };

        // КИЗ
        public static MeasureTestTemplate lf_2_1 = new MeasureTestTemplate(VelnezoDevices.LF100, "GSTg-1(CH)|UST-2(CHL)")
        {
            TestType = TestTypeIndex.LF,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\lf_2_1.svg"
        };

        /// <summary>
        /// Its text differs from lf_2_1's only in what sits inside the first pair of parentheses.
        /// </summary>
        public static MeasureTestTemplate lf_2_2 = new MeasureTestTemplate(VelnezoDevices.LF100, "GSTg-1(CL)|UST-2(CHL)")
        {
            TestType = TestTypeIndex.LF,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\lf_2_2.svg"
        };

        // Межкомп.
        public static MeasureTestTemplate lf_3_1 = new MeasureTestTemplate(VelnezoDevices.LF100, "UST-1(CHL)|UST-2(CLT)")
        {
            TestType = TestTypeIndex.LF,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\lf_3_1.svg"
        };

        /// <summary>
        /// Its text is character for character the same as lf_2_1's; the two templates differ only
        /// in image file and both use TestType LF.
        /// </summary>
        public static MeasureTestTemplate lf_3_2 = new MeasureTestTemplate(VelnezoDevices.LF100, "GSTg-1(CH)|UST-2(CHL)")
        {
            TestType = TestTypeIndex.LF,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\lf_3_2.svg"
        };

        /// <summary>
        /// Same two-part form with '|', but different contents in the parentheses. Like every LF
        /// entry except userShema, it sets IsNecessary to true.
        /// </summary>
        public static MeasureTestTemplate lf_3_3 = new MeasureTestTemplate(VelnezoDevices.LF100, "GSTg-1(CT)|UST-2(CHT)")
        {
            TestType = TestTypeIndex.LF,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\lf_3_3.svg"
        };

        /// <summary>
        /// Last template. Its first part matches lf_2_2's first part and its second part matches
        /// lf_3_1's second part.
        /// </summary>
        public static MeasureTestTemplate lf_3_4 = new MeasureTestTemplate(VelnezoDevices.LF100, "GSTg-1(CL)|UST-2(CLT)")
        {
            TestType = TestTypeIndex.LF,
            IsNecessary = true,
            ImgPath = m_ImagePath + @"\lf_3_4.svg"
        };
    }
}
