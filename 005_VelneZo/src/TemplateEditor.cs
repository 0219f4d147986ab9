/*
 * Builds and holds the application-wide catalogue of transformer groups and their measurement
 * tests, and persists the tests a user adds to an XML file. At type initialization TransTemplates
 * is filled with groups of cloned MeasureTemplates bases, each followed by its extra tests.
 * ChangeTransCollections, LoadFromFileDefTemplates and AddOldTransTemplateSupport can later
 * replace or extend the collection. LoadFromFile merges saved user tests into groups by their
 * TransGroup index and then hooks handlers that set the shared IsChanged flag. SaveToFile writes
 * only tests marked as user templates, and only after that flag is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using VelneZo.Properties;

namespace VelneZo
{
    /// <summary>
    /// All state is static and shared by the whole process: TransTemplates, the IsChanged flag and
    /// the two paths. Field initializers run in textual order, so m_ImagePath is already set when
    /// CreateTransTemplates builds image paths for TransTemplates. If TransTemplates were declared
    /// above m_ImagePath, the path would still be null during that build, and every image path
    /// would lose its folder prefix, because null concatenates as nothing.
    /// </summary>
    public static class TemplateEditor
    {
        /// <summary>
        /// This is a relative name, so LoadFromFile's read and SaveToFile's write both resolve it
        /// against the process's current directory at the moment of the call, not at start-up.
        /// </summary>
        private static readonly string m_FileName = "VelnezoAlternativeTemplates.xml";
        /// <summary>
        /// Dirty flag for user templates. The change handlers below set it, and only SaveToFile
        /// reads it, skipping the write while it is false. Nothing in this class sets it back to
        /// false, so once it is set, every later SaveToFile call writes the file again.
        /// </summary>
        private static bool IsChanged = false;
        /// <summary>
        /// This is captured once at type initialization, so a later change of working directory
        /// does not move the image folder used by the builders. It has no trailing separator:
        /// createNewTestTemplate inserts a backslash, while CreateTrans and
        /// AddOldTransTemplateSupport rely on the file argument starting with its own separator.
        /// </summary>
        private static string m_ImagePath = Directory.GetCurrentDirectory() + "\\Images";

        /// <summary>
        /// This is built with user tests enabled, so at start-up every main group gets a cloned
        /// user scheme test. The two- and three-winding groups also get the LF tests, and the three
        /// LF groups follow the twenty main groups. The field is public and writable;
        /// ChangeTransCollections and LoadFromFileDefTemplates replace the whole collection, so
        /// code holding the old reference keeps seeing the old groups.
        /// </summary>
        public static ObservableCollection<TransTemplate> TransTemplates = CreateTransTemplates(true);

        /// <summary>
        /// Returns a clone so that each group owns its own test object, and edits to it do not
        /// reach the shared MeasureTemplates base or other groups built from that base. No image
        /// path is set here, so the clone keeps whatever its base carries.
        /// </summary>
        private static MeasureTestTemplate createNewTestTemplate(MeasureTestTemplate baseTemplate)
        {
            return (MeasureTestTemplate)baseTemplate.Clone();
        }

        /// <summary>
        /// Same cloning as the other overload, then the clone is pointed at a file in the image
        /// folder.
        /// </summary>
        private static MeasureTestTemplate createNewTestTemplate(MeasureTestTemplate baseTemplate, string imgName)
        {
            MeasureTestTemplate test = (MeasureTestTemplate)baseTemplate.Clone();
            // The pieces are joined with a backslash, so imgName must be a bare file name. For
            // "09_01_aa1.svg" the path becomes the start-up directory followed by
            // \Images\09_01_aa1.svg.
            test.setImg(m_ImagePath + "\\" + imgName);
            return test;
        }

        /// <summary>
        /// Attached by TrackChanges to a test's PropertyChanged; a change to any property of a
        /// tracked test marks the store dirty, whatever the property is.
        /// </summary>
        private static void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsChanged = true;
        }

        /// <summary>
        /// Shared by the Shorted and Grounded collections of every tracked test, so adding,
        /// removing or clearing a phase in either list marks the store dirty.
        /// </summary>
        private static void ShortedGrounded_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsChanged = true;
        }

        /// <summary>
        /// Extension that subscribes one test to all three dirty sources; it is used by
        /// Tests_CollectionChanged for tests added at run time and by GetTest for tests read from
        /// the file. Each call adds new subscriptions, so a test tracked twice raises the handlers
        /// twice, which only sets IsChanged again. Nothing in this class unsubscribes, even when a
        /// test leaves its collection.
        /// </summary>
        private static void TrackChanges(this MeasureTestTemplate test)
        {
            test.PropertyChanged += Item_PropertyChanged;
            // The phase lists are watched through their own CollectionChanged events, so adding or
            // removing a phase marks the store dirty on its own path. Both lists must already
            // exist on the test when this runs.
            test.Shorted.CollectionChanged += ShortedGrounded_CollectionChanged;
            test.Grounded.CollectionChanged += ShortedGrounded_CollectionChanged;
        }

        /// <summary>
        /// LoadFromFile attaches this to every group's Tests collection after the saved tests are
        /// loaded. Any add, remove, move, replace or reset marks the store dirty, and the incoming
        /// tests are tracked so that later edits inside them count too.
        /// </summary>
        private static void Tests_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The flag is set before the NewItems check, so a removal or reset, which carries no
            // new items, still counts as a change worth saving.
            IsChanged = true;
            // NewItems is null for Remove and Reset, so those actions only set the flag. Add,
            // Replace and Move list their items here, so a moved test goes through TrackChanges
            // again and gains a second set of subscriptions.
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    // Tests that LoadTests adds during LoadFromFile never pass through here,
                    // because this handler is attached only after loading finishes; GetTest tracks
                    // those tests itself.
                    TrackChanges(item as MeasureTestTemplate);
                }
            }
        }

        // windings: 2 - two-winding extras, 3 - three-winding extras, otherwise only the user scheme
        private static MeasureTestTemplate[] GetExtraTests(bool withUserTests, int windings)
        {
            // Without user tests the caller gets an empty array, so CreateTrans appends nothing
            // and the group holds only its built-in tests.
            if (!withUserTests)
            {
                return new MeasureTestTemplate[0];
            }

            // The cloned user scheme always comes first among the extras. It uses the overload
            // without an image, so it keeps the base's own image path. Every call makes fresh
            // clones, so no two groups share an extra test object.
            List<MeasureTestTemplate> extra = new List<MeasureTestTemplate> { createNewTestTemplate(MeasureTemplates.userShema) };
            // Worked counts: windings 2 gives 1 + 4 = 5 extras, windings 3 gives 1 + 6 = 7, and 0
            // or any other value gives only the single user scheme test.
            if (windings == 2)
            {
                // Two-winding groups get lf_1_1 and lf_1_2 followed by lf_2_1 and lf_2_2. These
                // are the same bases and image names that CreateLfTemplates uses for its LF_PIN
                // and LF_W2 groups, but each is a separate clone.
                extra.Add(createNewTestTemplate(MeasureTemplates.lf_1_1, "lf_1_1.svg"));
                extra.Add(createNewTestTemplate(MeasureTemplates.lf_1_2, "lf_1_2.svg"));
                extra.Add(createNewTestTemplate(MeasureTemplates.lf_2_1, "lf_2_1.svg"));
                extra.Add(createNewTestTemplate(MeasureTemplates.lf_2_2, "lf_2_2.svg"));
            }
            else if (windings == 3)
            {
                // Three-winding groups reuse lf_1_1 and lf_1_2 and then add all four lf_3 tests,
                // matching the bases of the LF_PIN and LF_W3 groups in CreateLfTemplates.
                extra.Add(createNewTestTemplate(MeasureTemplates.lf_1_1, "lf_1_1.svg"));
                extra.Add(createNewTestTemplate(MeasureTemplates.lf_1_2, "lf_1_2.svg"));
                extra.Add(createNewTestTemplate(MeasureTemplates.lf_3_1, "lf_3_1.svg"));
                extra.Add(createNewTestTemplate(MeasureTemplates.lf_3_2, "lf_3_2.svg"));
                extra.Add(createNewTestTemplate(MeasureTemplates.lf_3_3, "lf_3_3.svg"));
                extra.Add(createNewTestTemplate(MeasureTemplates.lf_3_4, "lf_3_4.svg"));
            }
            // Returned as an array because CreateTrans takes the extras as a plain array parameter
            // placed ahead of its params list of built-in tests.
            return extra.ToArray();
        }

        /// <summary>
        /// Builds one group. The params tests keep their order, and the extras are appended after
        /// them, so extras always sit at the end of the group. Example: P1_W2 with user tests
        /// enabled gets its 5 own tests followed by 5 extras, 10 in all, with the user scheme test
        /// sixth.
        /// </summary>
        private static TransTemplate CreateTrans(TransTypeIndex index, string name, string imageFile, MeasureTestTemplate[] extraTests, params MeasureTestTemplate[] tests)
        {
            // The collection is created and filled here, before any handler is attached to it, so
            // building a group never sets IsChanged; LoadFromFile subscribes to it later.
            ObservableCollection<MeasureTestTemplate> list = new ObservableCollection<MeasureTestTemplate>(tests);
            // An empty extras array, as GetExtraTests returns without user tests, leaves the list
            // exactly as the params tests gave it.
            foreach (MeasureTestTemplate test in extraTests)
            {
                list.Add(test);
            }
            // imageFile is appended with no separator, so each caller passes a name that already
            // starts with one, such as "/05_.svg" or "\\20_.svg". The result is m_ImagePath with
            // that string added unchanged. Tests is set through the object initializer after the
            // constructor runs.
            return new TransTemplate(index, name, m_ImagePath + imageFile) { Tests = list };
        }

        /// <summary>
        /// Wraps the given tests as they are, with no cloning and no image assignment. It is used
        /// only by AddOldTransTemplateSupport, so those groups hold the MeasureTemplates objects
        /// themselves.
        /// </summary>
        private static ObservableCollection<MeasureTestTemplate> TestList(params MeasureTestTemplate[] tests)
        {
            return new ObservableCollection<MeasureTestTemplate>(tests);
        }

        /// <summary>
        /// Builds the three LF groups (single-pin, two-winding and three-winding), each with its
        /// own lf tests, cloned and given images. GetExtraTests is always called with 0 here, so
        /// user tests add only one user scheme test per LF group. Without user tests the groups
        /// hold 2, 2 and 4 tests.
        /// </summary>
        private static ObservableCollection<TransTemplate> CreateLfTemplates(bool withUserTests)
        {
            // The group order here is the order in which they appear after the main groups when
            // CreateTransTemplates appends them, and the only order ChangeTransCollections shows
            // for VelneZo7.
            return new ObservableCollection<TransTemplate>
            {
                CreateTrans(TransTypeIndex.LF_PIN, Resources.Trans_As_SinglePin, "/lf_1.svg", GetExtraTests(withUserTests, 0),
                    createNewTestTemplate(MeasureTemplates.lf_1_1, "lf_1_1.svg"),
                    createNewTestTemplate(MeasureTemplates.lf_1_2, "lf_1_2.svg")),
                CreateTrans(TransTypeIndex.LF_W2, Resources.Trans_W2_LF, "/lf_2.svg", GetExtraTests(withUserTests, 0),
                    createNewTestTemplate(MeasureTemplates.lf_2_1, "lf_2_1.svg"),
                    createNewTestTemplate(MeasureTemplates.lf_2_2, "lf_2_2.svg")),
                CreateTrans(TransTypeIndex.LF_W3, Resources.Trans_W3_LF, "/lf_3.svg", GetExtraTests(withUserTests, 0),
                    createNewTestTemplate(MeasureTemplates.lf_3_1, "lf_3_1.svg"),
                    createNewTestTemplate(MeasureTemplates.lf_3_2, "lf_3_2.svg"),
                    createNewTestTemplate(MeasureTemplates.lf_3_3, "lf_3_3.svg"),
                    createNewTestTemplate(MeasureTemplates.lf_3_4, "lf_3_4.svg"))
            };
        }

        /// <summary>
        /// Builds the main catalogue of twenty groups and, when requested, appends the LF groups.
        /// Each group's tests are cloned MeasureTemplates bases paired with numbered image files.
        /// Each group passes a winding count to GetExtraTests: 0 for the six autotransformer
        /// groups, 2 for P1_W2 and the four P3_W2 groups, and 3 for P1_W3 and the eight P3_W3
        /// groups.
        /// </summary>
        private static ObservableCollection<TransTemplate> CreateTransTemplates(bool withUserTests)
        {
            // Image names start with the group's prefix and continue with the test's position in
            // the list, such as "08_13_an.svg" for the thirteenth test of the group whose image is
            // 08_.svg, so inserting or reordering a test means renaming the images that follow it.
            // The group image names begin with either "/" or "\\"; both are appended to
            // m_ImagePath as given.
            ObservableCollection<TransTemplate> templates = new ObservableCollection<TransTemplate>
            {
                CreateTrans(TransTypeIndex.P1_AutoWithTertiary, Resources.Trans_P1_AutoWithTertiary, "/09_.svg", GetExtraTests(withUserTests, 0),
                    createNewTestTemplate(MeasureTemplates.A_a1_open, "09_01_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_Nn1_open, "09_02_a1n.svg"),
                    createNewTestTemplate(MeasureTemplates.a2_n2_open, "09_03_a2n2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_Nn1_short_a1_Nn1, "09_04_an.svg"),
                    createNewTestTemplate(MeasureTemplates.A_Nn1_short_a2_n2, "09_05_an.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_Nn1_short_a2_n2, "09_06_a1n.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_ciw, "09_07_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_ciw, "09_08_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_Nn1, "09_09_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_iiw_Nn1_n2, "09_10_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_iiw_Nn1_n2, "09_11_a1a2.svg")),
                CreateTrans(TransTypeIndex.P1_AutoWithTertiary_NotForLoading, Resources.Trans_P1_AutoWithTertiary_NotForLoading, "/11_.svg", GetExtraTests(withUserTests, 0),
                    createNewTestTemplate(MeasureTemplates.A_a1_open, "11_01_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_Nn1_open, "11_02_a1n.svg"),
                    createNewTestTemplate(MeasureTemplates.A_Nn1_short_a1_Nn1, "11_03_an.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_ciw, "11_04_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_ciw, "11_05_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_Nn1, "11_06_aa1.svg")),
                CreateTrans(TransTypeIndex.P1_AutoWithoutTertiary, Resources.Trans_P1_AutoWithoutTertiary, "/07_.svg", GetExtraTests(withUserTests, 0),
                    createNewTestTemplate(MeasureTemplates.A_a1_open, "07_01_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_Nn1_open, "07_02_a1n.svg"),
                    createNewTestTemplate(MeasureTemplates.A_Nn1_short_a1_Nn1, "07_03_an.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_Nn1, "07_04_aa1.svg")),
                CreateTrans(TransTypeIndex.P1_W2, Resources.Trans_P1_W2, "/05_.svg", GetExtraTests(withUserTests, 2),
                    createNewTestTemplate(MeasureTemplates.A_N_open, "05_01_an.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_n1_open, "05_02_a1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_N_short_a1_n1, "05_03_an.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_ciw, "05_04_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_N_n1, "05_05_aa1.svg")),
                CreateTrans(TransTypeIndex.P1_W3, Resources.Trans_P1_W3, "\\20_.svg", GetExtraTests(withUserTests, 3),
                    createNewTestTemplate(MeasureTemplates.A_N_open, "20_01_an.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_n1_open, "20_02_a1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.a2_n2_open, "20_03_a2n2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_N_short_a1_n1, "20_04_an.svg"),
                    createNewTestTemplate(MeasureTemplates.A_N_short_a2_n2, "20_05_an.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_n1_short_a2_n2, "20_06_a1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_ciw, "20_07_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_ciw, "20_08_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_ciw, "20_09_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_N_n1, "20_10_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_iiw_N_n2, "20_11_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_iiw_n1_n2, "20_12_a1a2.svg")),
                CreateTrans(TransTypeIndex.P3_AutoWithTertiary, Resources.Trans_P3_AutoWithTertiary, "\\08_.svg", GetExtraTests(withUserTests, 0),
                    createNewTestTemplate(MeasureTemplates.A_a1_open, "08_01_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_open, "08_02_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_open, "08_03_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_Nn1_open, "08_04_a1n.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_Nn1_open, "08_05_b1n.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_Nn1_open, "08_06_c1n.svg"),
                    createNewTestTemplate(MeasureTemplates.a2_b2_open, "08_07_a2b2.svg"),
                    createNewTestTemplate(MeasureTemplates.b2_c2_open, "08_08_b2c2.svg"),
                    createNewTestTemplate(MeasureTemplates.c2_a2_open, "08_09_c2a2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_Nn1_short_a1_b1_c1, "08_10_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_Nn1_short_a1_b1_c1, "08_11_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_Nn1_short_a1_b1_c1, "08_12_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.A_Nn1_short_a2_b2_c2, "08_13_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_Nn1_short_a2_b2_c2, "08_14_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_Nn1_short_a2_b2_c2, "08_15_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_Nn1_short_a2_b2_c2, "08_16_a1n.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_Nn1_short_a2_b2_c2, "08_17_b1n.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_Nn1_short_a2_b2_c2, "08_18_c1n.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_ciw, "08_19_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_ciw, "08_20_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_ciw, "08_21_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_ciw, "08_22_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_ciw, "08_23_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_ciw, "08_24_c1c2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_Nn1, "08_25_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_Nn1, "08_26_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_Nn1, "08_27_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_iiw_Nn1_b2, "08_28_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_iiw_Nn1_c2, "08_29_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_iiw_Nn1_a2, "08_30_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_iiw_Nn1_b2, "08_31_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_iiw_Nn1_c2, "08_32_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_iiw_Nn1_a2, "08_33_c1c2.svg")),
                CreateTrans(TransTypeIndex.P3_AutoWithTertiary_NotForLoading, Resources.Trans_P3_AutoWithTertiary_NotForLoading, "/10_.svg", GetExtraTests(withUserTests, 0),
                    createNewTestTemplate(MeasureTemplates.A_a1_open, "10_01_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_open, "10_02_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_open, "10_03_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_Nn1_open, "10_04_a1n.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_Nn1_open, "10_05_b1n.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_Nn1_open, "10_06_c1n.svg"),
                    createNewTestTemplate(MeasureTemplates.A_Nn1_short_a1_b1_c1, "10_07_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_Nn1_short_a1_b1_c1, "10_08_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_Nn1_short_a1_b1_c1, "10_09_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_ciw, "10_10_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_a2_ciw, "10_11_ba2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_a2_ciw, "10_12_ca2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_ciw, "10_13_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_a2_ciw, "10_14_b1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_a2_ciw, "10_15_c1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_Nn1, "10_16_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_Nn1, "10_17_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_Nn1, "10_18_cc1.svg")),
                CreateTrans(TransTypeIndex.P3_AutoWithoutTertiary, Resources.Trans_P3_AutoWithoutTertiary, "/06_.svg", GetExtraTests(withUserTests, 0),
                    createNewTestTemplate(MeasureTemplates.A_a1_open, "06_01_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_open, "06_02_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_open, "06_03_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_Nn1_open, "06_04_a1n.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_Nn1_open, "06_05_b1n.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_Nn1_open, "06_06_c1n.svg"),
                    createNewTestTemplate(MeasureTemplates.A_Nn1_short_a1_b1_c1, "06_07_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_Nn1_short_a1_b1_c1, "06_08_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_Nn1_short_a1_b1_c1, "06_09_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_Nn1, "06_10_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_Nn1, "06_11_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_Nn1, "06_12_cc1.svg")),
                CreateTrans(TransTypeIndex.P3_W2_Dy1, Resources.Trans_P3_W2 + " D-Y " + Resources.Trans_Lag30, "/01_dy.svg", GetExtraTests(withUserTests, 2),
                    createNewTestTemplate(MeasureTemplates.A_C_open, "01_dy_01_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_open, "01_dy_02_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_open, "01_dy_03_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_n1_open, "01_dy_04_a1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_n1_open, "01_dy_05_b1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_n1_open, "01_dy_06_c1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_C_short_a1_b1_c1, "01_dy_07_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_short_a1_b1_c1, "01_dy_08_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_short_a1_b1_c1, "01_dy_09_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_ciw, "01_dy_10_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_ciw, "01_dy_11_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_ciw, "01_dy_12_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_C_n1, "01_dy_13_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_A_n1, "01_dy_14_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_B_n1, "01_dy_15_cc1.svg")),
                CreateTrans(TransTypeIndex.P3_W2_Yd11, Resources.Trans_P3_W2 + " Y-D " + Resources.Trans_Lag30, "/02_yd.svg", GetExtraTests(withUserTests, 2),
                    createNewTestTemplate(MeasureTemplates.A_N_open, "02_yd_01_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_open, "02_yd_02_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_open, "02_yd_03_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_b1_open, "02_yd_04_a1b1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_c1_open, "02_yd_05_b1c1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_a1_open, "02_yd_06_c1a1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_N_short_a1_b1_c1, "02_yd_07_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_short_a1_b1_c1, "02_yd_08_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_short_a1_b1_c1, "02_yd_09_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_ciw, "02_yd_10_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_ciw, "02_yd_11_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_ciw, "02_yd_12_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_N_b1, "02_yd_13_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_N_c1, "02_yd_14_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_N_a1, "02_yd_15_cc1.svg")),
                CreateTrans(TransTypeIndex.P3_W2_Dd0, Resources.Trans_P3_W2 + " D-D " + Resources.Trans_Lag0, "/03_dd.svg", GetExtraTests(withUserTests, 2),
                    createNewTestTemplate(MeasureTemplates.A_C_open, "03_dd_01_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_open, "03_dd_02_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_open, "03_dd_03_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_c1_open, "03_dd_04_a1c1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_a1_open, "03_dd_05_b1a1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_b1_open, "03_dd_06_c1b1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_C_short_a1_b1_c1, "03_dd_07_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_short_a1_b1_c1, "03_dd_08_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_short_a1_b1_c1, "03_dd_09_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_ciw, "03_dd_10_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_ciw, "03_dd_11_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_ciw, "03_dd_12_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_C_c1, "03_dd_13_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_A_a1, "03_dd_14_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_B_b1, "03_dd_15_cc1.svg")),
                CreateTrans(TransTypeIndex.P3_W2_Yy0, Resources.Trans_P3_W2 + " Y-Y " + Resources.Trans_Lag0, "/04_yy.svg", GetExtraTests(withUserTests, 2),
                    createNewTestTemplate(MeasureTemplates.A_N_open, "04_yy_01_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_open, "04_yy_02_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_open, "04_yy_03_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_n1_open, "04_yy_04_a1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_n1_open, "04_yy_05_b1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_n1_open, "04_yy_06_c1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_N_short_a1_b1_c1, "04_yy_07_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_short_a1_b1_c1, "04_yy_08_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_short_a1_b1_c1, "04_yy_09_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_ciw, "04_yy_10_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_ciw, "04_yy_11_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_ciw, "04_yy_12_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_N_n1, "04_yy_13_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_N_n1, "04_yy_14_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_N_n1, "04_yy_15_cc1.svg")),
                CreateTrans(TransTypeIndex.P3_W3_Dd0d0, Resources.Trans_P3_W3 + " D-D-D " + Resources.Trans_Lag0, "/12_ddd.svg", GetExtraTests(withUserTests, 3),
                    createNewTestTemplate(MeasureTemplates.A_C_open, "12_ddd_01_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_open, "12_ddd_02_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_open, "12_ddd_03_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_c1_open, "12_ddd_04_a1c1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_a1_open, "12_ddd_05_b1a1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_b1_open, "12_ddd_06_c1b1.svg"),
                    createNewTestTemplate(MeasureTemplates.a2_c2_open, "12_ddd_07_a2c2.svg"),
                    createNewTestTemplate(MeasureTemplates.b2_a2_open, "12_ddd_08_b2a2.svg"),
                    createNewTestTemplate(MeasureTemplates.c2_b2_open, "12_ddd_09_c2b2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_C_short_a1_b1_c1, "12_ddd_10_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_short_a1_b1_c1, "12_ddd_11_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_short_a1_b1_c1, "12_ddd_12_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.A_C_short_a2_b2_c2, "12_ddd_13_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_short_a2_b2_c2, "12_ddd_14_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_short_a2_b2_c2, "12_ddd_15_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_c1_short_a2_b2_c2, "12_ddd_16_a1c1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_a1_short_a2_b2_c2, "12_ddd_17_b1a1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_b1_short_a2_b2_c2, "12_ddd_18_c1b1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_ciw, "12_ddd_19_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_ciw, "12_ddd_20_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_ciw, "12_ddd_21_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_ciw, "12_ddd_22_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_ciw, "12_ddd_23_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_ciw, "12_ddd_24_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_ciw, "12_ddd_25_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_ciw, "12_ddd_26_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_ciw, "12_ddd_27_c1c2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_C_c1, "12_ddd_28_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_A_a1, "12_ddd_29_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_B_b1, "12_ddd_30_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_iiw_C_c2, "12_ddd_31_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_iiw_A_a2, "12_ddd_32_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_iiw_B_b2, "12_ddd_33_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_iiw_c1_c2, "12_ddd_34_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_iiw_a1_a2, "12_ddd_35_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_iiw_b1_b2, "12_ddd_36_c1c2.svg")),
                CreateTrans(TransTypeIndex.P3_W3_Dd0y1, Resources.Trans_P3_W3 + " D-D-Y " + Resources.Trans_Lag30, "/13_ddy.svg", GetExtraTests(withUserTests, 3),
                    createNewTestTemplate(MeasureTemplates.A_C_open, "13_ddy_01_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_open, "13_ddy_02_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_open, "13_ddy_03_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_c1_open, "13_ddy_04_a1c1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_a1_open, "13_ddy_05_b1a1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_b1_open, "13_ddy_06_c1b1.svg"),
                    createNewTestTemplate(MeasureTemplates.a2_n2_open, "13_ddy_07_a2n2.svg"),
                    createNewTestTemplate(MeasureTemplates.b2_n2_open, "13_ddy_08_b2n2.svg"),
                    createNewTestTemplate(MeasureTemplates.c2_n2_open, "13_ddy_09_c2n2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_C_short_a1_b1_c1, "13_ddy_10_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_short_a1_b1_c1, "13_ddy_11_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_short_a1_b1_c1, "13_ddy_12_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.A_C_short_a2_b2_c2, "13_ddy_13_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_short_a2_b2_c2, "13_ddy_14_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_short_a2_b2_c2, "13_ddy_15_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_c1_short_a2_b2_c2, "13_ddy_16_a1c1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_a1_short_a2_b2_c2, "13_ddy_17_b1a1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_b1_short_a2_b2_c2, "13_ddy_18_c1b1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_ciw, "13_ddy_19_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_ciw, "13_ddy_20_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_ciw, "13_ddy_21_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_ciw, "13_ddy_22_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_ciw, "13_ddy_23_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_ciw, "13_ddy_24_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_ciw, "13_ddy_25_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_ciw, "13_ddy_26_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_ciw, "13_ddy_27_c1c2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_C_c1, "13_ddy_28_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_A_a1, "13_ddy_29_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_B_b1, "13_ddy_30_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_iiw_C_n2, "13_ddy_31_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_iiw_A_n2, "13_ddy_32_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_iiw_B_n2, "13_ddy_33_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_iiw_c1_n2, "13_ddy_34_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_iiw_a1_n2, "13_ddy_35_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_iiw_b1_n2, "13_ddy_36_c1c2.svg")),
                CreateTrans(TransTypeIndex.P3_W3_Dy1d0, Resources.Trans_P3_W3 + " D-Y-D " + Resources.Trans_Lag30, "/14_dyd.svg", GetExtraTests(withUserTests, 3),
                    createNewTestTemplate(MeasureTemplates.A_C_open, "14_dyd_01_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_open, "14_dyd_02_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_open, "14_dyd_03_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_n1_open, "14_dyd_04_a1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_n1_open, "14_dyd_05_b1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_n1_open, "14_dyd_06_c1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.a2_c2_open, "14_dyd_07_a2c2.svg"),
                    createNewTestTemplate(MeasureTemplates.b2_a2_open, "14_dyd_08_b2a2.svg"),
                    createNewTestTemplate(MeasureTemplates.c2_b2_open, "14_dyd_09_c2b2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_C_short_a1_b1_c1, "14_dyd_10_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_short_a1_b1_c1, "14_dyd_11_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_short_a1_b1_c1, "14_dyd_12_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.A_C_short_a2_b2_c2, "14_dyd_13_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_short_a2_b2_c2, "14_dyd_14_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_short_a2_b2_c2, "14_dyd_15_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_n1_short_a2_b2_c2, "14_dyd_16_a1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_n1_short_a2_b2_c2, "14_dyd_17_b1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_n1_short_a2_b2_c2, "14_dyd_18_c1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_ciw, "14_dyd_19_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_ciw, "14_dyd_20_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_ciw, "14_dyd_21_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_ciw, "14_dyd_22_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_ciw, "14_dyd_23_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_ciw, "14_dyd_24_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_ciw, "14_dyd_25_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_ciw, "14_dyd_26_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_ciw, "14_dyd_27_c1c2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_C_n1, "14_dyd_28_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_A_n1, "14_dyd_29_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_B_n1, "14_dyd_30_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_iiw_C_c2, "14_dyd_31_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_iiw_A_a2, "14_dyd_32_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_iiw_B_b2, "14_dyd_33_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_iiw_n1_c2, "14_dyd_34_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_iiw_n1_a2, "14_dyd_35_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_iiw_n1_b2, "14_dyd_36_c1c2.svg")),
                CreateTrans(TransTypeIndex.P3_W3_Dy1y1, Resources.Trans_P3_W3 + " D-Y-Y " + Resources.Trans_Lag30, "/15_dyy.svg", GetExtraTests(withUserTests, 3),
                    createNewTestTemplate(MeasureTemplates.A_C_open, "15_dyy_01_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_open, "15_dyy_02_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_open, "15_dyy_03_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_n1_open, "15_dyy_04_a1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_n1_open, "15_dyy_05_b1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_n1_open, "15_dyy_06_c1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.a2_n2_open, "15_dyy_07_a2n2.svg"),
                    createNewTestTemplate(MeasureTemplates.b2_n2_open, "15_dyy_08_b2n2.svg"),
                    createNewTestTemplate(MeasureTemplates.c2_n2_open, "15_dyy_09_c2n2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_C_short_a1_b1_c1, "15_dyy_10_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_short_a1_b1_c1, "15_dyy_11_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_short_a1_b1_c1, "15_dyy_12_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.A_C_short_a2_b2_c2, "15_dyy_13_ac.svg"),
                    createNewTestTemplate(MeasureTemplates.B_A_short_a2_b2_c2, "15_dyy_14_ba.svg"),
                    createNewTestTemplate(MeasureTemplates.C_B_short_a2_b2_c2, "15_dyy_15_cb.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_n1_short_a2_b2_c2, "15_dyy_16_a1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_n1_short_a2_b2_c2, "15_dyy_17_b1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_n1_short_a2_b2_c2, "15_dyy_18_c1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_ciw, "15_dyy_19_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_ciw, "15_dyy_20_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_ciw, "15_dyy_21_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_ciw, "15_dyy_22_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_ciw, "15_dyy_23_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_ciw, "15_dyy_24_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_ciw, "15_dyy_25_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_ciw, "15_dyy_26_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_ciw, "15_dyy_27_c1c2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_C_n1, "15_dyy_28_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_A_n1, "15_dyy_29_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_B_n1, "15_dyy_30_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_iiw_C_n2, "15_dyy_31_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_iiw_A_n2, "15_dyy_32_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_iiw_B_n2, "15_dyy_33_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_iiw_n1_n2, "15_dyy_34_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_iiw_n1_n2, "15_dyy_35_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_iiw_n1_n2, "15_dyy_36_c1c2.svg")),
                CreateTrans(TransTypeIndex.P3_W3_Yy0y0, Resources.Trans_P3_W3 + " Y-Y-Y " + Resources.Trans_Lag0, "/16_yyy.svg", GetExtraTests(withUserTests, 3),
                    createNewTestTemplate(MeasureTemplates.A_N_open, "16_yyy_01_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_open, "16_yyy_02_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_open, "16_yyy_03_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_n1_open, "16_yyy_04_a1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_n1_open, "16_yyy_05_b1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_n1_open, "16_yyy_06_c1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.a2_n2_open, "16_yyy_07_a2n2.svg"),
                    createNewTestTemplate(MeasureTemplates.b2_n2_open, "16_yyy_08_b2n2.svg"),
                    createNewTestTemplate(MeasureTemplates.c2_n2_open, "16_yyy_09_c2n2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_N_short_a1_b1_c1, "16_yyy_10_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_short_a1_b1_c1, "16_yyy_11_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_short_a1_b1_c1, "16_yyy_12_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.A_N_short_a2_b2_c2, "16_yyy_13_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_short_a2_b2_c2, "16_yyy_14_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_short_a2_b2_c2, "16_yyy_15_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_n1_short_a2_b2_c2, "16_yyy_16_a1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_n1_short_a2_b2_c2, "16_yyy_17_b1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_n1_short_a2_b2_c2, "16_yyy_18_c1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_ciw, "16_yyy_19_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_ciw, "16_yyy_20_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_ciw, "16_yyy_21_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_ciw, "16_yyy_22_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_ciw, "16_yyy_23_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_ciw, "16_yyy_24_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_ciw, "16_yyy_25_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_ciw, "16_yyy_26_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_ciw, "16_yyy_27_c1c2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_N_n1, "16_yyy_28_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_N_n1, "16_yyy_29_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_N_n1, "16_yyy_30_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_iiw_N_n2, "16_yyy_31_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_iiw_N_n2, "16_yyy_32_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_iiw_N_n2, "16_yyy_33_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_iiw_n1_n2, "16_yyy_34_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_iiw_n1_n2, "16_yyy_35_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_iiw_n1_n2, "16_yyy_36_c1c2.svg")),
                CreateTrans(TransTypeIndex.P3_W3_Yy0d11, Resources.Trans_P3_W3 + " Y-Y-D " + Resources.Trans_Lag30, "/17_yyd.svg", GetExtraTests(withUserTests, 3),
                    createNewTestTemplate(MeasureTemplates.A_N_open, "17_yyd_01_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_open, "17_yyd_02_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_open, "17_yyd_03_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_n1_open, "17_yyd_04_a1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_n1_open, "17_yyd_05_b1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_n1_open, "17_yyd_06_c1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.a2_b2_open, "17_yyd_07_a2b2.svg"),
                    createNewTestTemplate(MeasureTemplates.b2_c2_open, "17_yyd_08_b2c2.svg"),
                    createNewTestTemplate(MeasureTemplates.c2_a2_open, "17_yyd_09_c2a2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_N_short_a1_b1_c1, "17_yyd_10_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_short_a1_b1_c1, "17_yyd_11_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_short_a1_b1_c1, "17_yyd_12_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.A_N_short_a2_b2_c2, "17_yyd_13_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_short_a2_b2_c2, "17_yyd_14_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_short_a2_b2_c2, "17_yyd_15_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_n1_short_a2_b2_c2, "17_yyd_16_a1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_n1_short_a2_b2_c2, "17_yyd_17_b1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_n1_short_a2_b2_c2, "17_yyd_18_c1n1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_ciw, "17_yyd_19_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_ciw, "17_yyd_20_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_ciw, "17_yyd_21_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_ciw, "17_yyd_22_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_ciw, "17_yyd_23_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_ciw, "17_yyd_24_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_ciw, "17_yyd_25_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_ciw, "17_yyd_26_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_ciw, "17_yyd_27_c1c2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_N_n1, "17_yyd_28_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_N_n1, "17_yyd_29_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_N_n1, "17_yyd_30_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_iiw_N_b2, "17_yyd_31_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_iiw_N_c2, "17_yyd_32_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_iiw_N_a2, "17_yyd_33_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_iiw_n1_b2, "17_yyd_34_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_iiw_n1_c2, "17_yyd_35_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_iiw_n1_a2, "17_yyd_36_c1c2.svg")),
                CreateTrans(TransTypeIndex.P3_W3_Yd11y0, Resources.Trans_P3_W3 + " Y-D-Y " + Resources.Trans_Lag30, "/18_ydy.svg", GetExtraTests(withUserTests, 3),
                    createNewTestTemplate(MeasureTemplates.A_N_open, "18_ydy_01_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_open, "18_ydy_02_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_open, "18_ydy_03_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_b1_open, "18_ydy_04_a1b1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_c1_open, "18_ydy_05_b1c1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_a1_open, "18_ydy_06_c1a1.svg"),
                    createNewTestTemplate(MeasureTemplates.a2_n2_open, "18_ydy_07_a2n2.svg"),
                    createNewTestTemplate(MeasureTemplates.b2_n2_open, "18_ydy_08_b2n2.svg"),
                    createNewTestTemplate(MeasureTemplates.c2_n2_open, "18_ydy_09_c2n2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_N_short_a1_b1_c1, "18_ydy_10_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_short_a1_b1_c1, "18_ydy_11_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_short_a1_b1_c1, "18_ydy_12_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.A_N_short_a2_b2_c2, "18_ydy_13_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_short_a2_b2_c2, "18_ydy_14_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_short_a2_b2_c2, "18_ydy_15_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_b1_short_a2_b2_c2, "18_ydy_16_a1b1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_c1_short_a2_b2_c2, "18_ydy_17_b1c1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_a1_short_a2_b2_c2, "18_ydy_18_c1a1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_ciw, "18_ydy_19_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_ciw, "18_ydy_20_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_ciw, "18_ydy_21_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_ciw, "18_ydy_22_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_ciw, "18_ydy_23_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_ciw, "18_ydy_24_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_ciw, "18_ydy_25_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_ciw, "18_ydy_26_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_ciw, "18_ydy_27_c1c2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_N_b1, "18_ydy_28_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_N_c1, "18_ydy_29_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_N_a1, "18_ydy_30_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_iiw_N_n2, "18_ydy_31_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_iiw_N_n2, "18_ydy_32_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_iiw_N_n2, "18_ydy_33_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_iiw_b1_n2, "18_ydy_34_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_iiw_c1_n2, "18_ydy_35_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_iiw_a1_n2, "18_ydy_36_c1c2.svg")),
                CreateTrans(TransTypeIndex.P3_W3_Yd11d11, Resources.Trans_P3_W3 + " Y-D-D " + Resources.Trans_Lag30, "/19_ydd.svg", GetExtraTests(withUserTests, 3),
                    createNewTestTemplate(MeasureTemplates.A_N_open, "19_ydd_01_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_open, "19_ydd_02_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_open, "19_ydd_03_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_b1_open, "19_ydd_04_a1b1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_c1_open, "19_ydd_05_b1c1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_a1_open, "19_ydd_06_c1a1.svg"),
                    createNewTestTemplate(MeasureTemplates.a2_b2_open, "19_ydd_07_a2b2.svg"),
                    createNewTestTemplate(MeasureTemplates.b2_c2_open, "19_ydd_08_b2c2.svg"),
                    createNewTestTemplate(MeasureTemplates.c2_a2_open, "19_ydd_09_c2a2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_N_short_a1_b1_c1, "19_ydd_10_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_short_a1_b1_c1, "19_ydd_11_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_short_a1_b1_c1, "19_ydd_12_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.A_N_short_a2_b2_c2, "19_ydd_13_an.svg"),
                    createNewTestTemplate(MeasureTemplates.B_N_short_a2_b2_c2, "19_ydd_14_bn.svg"),
                    createNewTestTemplate(MeasureTemplates.C_N_short_a2_b2_c2, "19_ydd_15_cn.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_c1_short_a2_b2_c2, "19_ydd_16_a1b1.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_a1_short_a2_b2_c2, "19_ydd_17_b1c1.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_b1_short_a2_b2_c2, "19_ydd_18_c1a1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_ciw, "19_ydd_19_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_ciw, "19_ydd_20_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_ciw, "19_ydd_21_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_ciw, "19_ydd_22_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_ciw, "19_ydd_23_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_ciw, "19_ydd_24_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_ciw, "19_ydd_25_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_ciw, "19_ydd_26_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_ciw, "19_ydd_27_c1c2.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a1_iiw_N_b1, "19_ydd_28_aa1.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b1_iiw_N_c1, "19_ydd_29_bb1.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c1_iiw_N_a1, "19_ydd_30_cc1.svg"),
                    createNewTestTemplate(MeasureTemplates.A_a2_iiw_N_b2, "19_ydd_31_aa2.svg"),
                    createNewTestTemplate(MeasureTemplates.B_b2_iiw_N_c2, "19_ydd_32_bb2.svg"),
                    createNewTestTemplate(MeasureTemplates.C_c2_iiw_N_a2, "19_ydd_33_cc2.svg"),
                    createNewTestTemplate(MeasureTemplates.a1_a2_iiw_b1_b2, "19_ydd_34_a1a2.svg"),
                    createNewTestTemplate(MeasureTemplates.b1_b2_iiw_c1_c2, "19_ydd_35_b1b2.svg"),
                    createNewTestTemplate(MeasureTemplates.c1_c2_iiw_a1_a2, "19_ydd_36_c1c2.svg"))
            };

            // Within this class only the start-up initializer passes true, so the LF groups join
            // the main groups only in that collection. ChangeTransCollections builds the LF groups
            // on their own for the VelneZo7 model.
            if (withUserTests)
            {
                // CreateLfTemplates(true) gives each LF group one cloned user scheme test as its
                // last test.
                foreach (TransTemplate lf in CreateLfTemplates(true))
                {
                    // The LF groups are appended after all twenty main groups, so FindTrans
                    // reaches them last.
                    templates.Add(lf);
                }
            }

            return templates;
        }

        /// <summary>
        /// Replaces TransTemplates with a fresh set that has no user tests and no loaded user
        /// templates. The VelneZo7 model gets only the LF groups; every other model gets the full set
        /// without the LF groups. No CollectionChanged handlers are attached to the new groups
        /// here.
        /// </summary>
        public static void ChangeTransCollections(VelnezoDevices velnezoDevice)
        {
            // Whichever branch runs, the old collection is dropped from TransTemplates, together
            // with its groups and any tests loaded from the user file. IsChanged keeps its value.
            switch (velnezoDevice)
            {
                case VelnezoDevices.VelneZo7:
                    // VelneZo7 sees only the three LF groups, each holding only its own lf tests.
                    TransTemplates = CreateLfTemplates(false);
                    break;
                default:
                    // This gives the twenty main groups without extras; the LF groups are left out
                    // because withUserTests is false.
                    TransTemplates = CreateTransTemplates(false);
                    break;
            }
        }

        /// <summary>
        /// Serializes one test into a Test element whose child names match what GetTest reads back:
        /// Input, Output, Type, ImgPath and DeviceType, then the optional Shorted and Grounded
        /// lists. Enum values are written as their ToString text through XElement's content
        /// conversion. GetTest parses them back with Utilities.ToEnum, or with Enum.TryParse for
        /// DeviceType.
        /// </summary>
        public static XElement GetXmlTest(MeasureTestTemplate test)
        {
            // The element name "Test" is what LoadFromFile selects with the path Tests/Test, so
            // renaming it here would make saved tests unreadable.
            XElement xeTest = new XElement("Test");
            xeTest.Add(new XElement("Input", test.Input));
            xeTest.Add(new XElement("Output", test.Output));
            xeTest.Add(new XElement("Type", test.TestType));
            xeTest.Add(new XElement("ImgPath", test.ImgPath));
            // DeviceType is written for every test, but GetTest also accepts files without it and
            // then falls back to the parameterless constructor.
            xeTest.Add(new XElement("DeviceType", test.DeviceType));
            // An empty list writes no element at all. On reading, SelectNodes then finds no Phase
            // nodes and the list stays empty, so the round trip gives the same result either way.
            if (test.Shorted.Count > 0)
            {
                XElement xeShorted = new XElement("Shorted");
                // Phases are written in list order, one Phase element each, and GetTest adds them
                // back in the same order; duplicate phases are written and restored as they are.
                foreach (TransPhaseID phase in test.Shorted)
                {
                    xeShorted.Add(new XElement("Phase", phase));
                }
                xeTest.Add(xeShorted);
            }
            if (test.Grounded.Count > 0)
            {
                XElement xeGrounded = new XElement("Grounded");
                foreach (TransPhaseID phase in test.Grounded)
                {
                    xeGrounded.Add(new XElement("Phase", phase));
                }
                xeTest.Add(xeGrounded);
            }
            return xeTest;
        }

        /// <summary>
        /// Extension that writes one Template element for a group into xeTemps. It holds the
        /// group's Index as TransGroup and only the group's user tests. A group with no user tests
        /// writes nothing, so the file lists only groups that have tests to restore. On load,
        /// LoadFromFile hands the TransGroup value to FindTrans to decide where the tests go back.
        /// </summary>
        private static void SaveUserTemplates(this TransTemplate trans, XElement xeTemps)
        {
            // Filters on IsUserTemplate, which GetTest sets on every test it loads. Built-in tests
            // and cloned extras are written only if their own flag is set.
            List<MeasureTestTemplate> userTests = trans.Tests.Where(arg => arg.IsUserTemplate).ToList();
            if (userTests.Count == 0)
            {
                return;
            }
            XElement xeTemp = new XElement("Template");
            // The Index is written through its ToString text, the form GetTransIndex later parses
            // with Utilities.ToEnum.
            xeTemp.Add(new XElement("TransGroup", trans.Index));
            XElement xeTests = new XElement("Tests");
            foreach (MeasureTestTemplate test in userTests)
            {
                xeTests.Add(GetXmlTest(test));
            }
            xeTemp.Add(xeTests);
            // The Template element is added only after all its tests are built, so a failure in
            // GetXmlTest leaves no partial Template in xeTemps.
            xeTemps.Add(xeTemp);
        }

        /// <summary>
        /// Rewrites the whole user template file from TransTemplates, replacing any previous file
        /// rather than merging with its contents. Top-level groups are visited in collection order,
        /// and for a group with sub-groups, each sub-group is written right after its parent.
        /// </summary>
        public static void SaveToFile()
        {
            // The write is skipped when no tracked change has happened. Changes made before
            // LoadFromFile attached its handlers, or to groups that never got handlers, are not
            // seen by this check.
            if (!IsChanged)
            {
                return;
            }
            if (m_FileName == string.Empty)
            {
                return;
            }
            // Any exception from building the tree or from doc.Save is swallowed by the empty
            // catch below, so the caller gets no sign of a failed write, and IsChanged stays set
            // for the next call.
            try
            {
                XDocument doc = new XDocument();
                XElement xeRoot = new XElement("VelnezoAppData");
                XElement xeTemps = new XElement("Templates");
                // The version attribute must be "1"; LoadFromFile rejects a file that lacks it or
                // has any other value.
                xeTemps.Add(new XAttribute("version", "1"));
                foreach (TransTemplate trans in TransTemplates)
                {
                    SaveUserTemplates(trans, xeTemps);
                    // Sub-groups are saved under their own Index, so on load FindTrans must find a
                    // group with that index, either at the top level or among sub-groups.
                    if (trans.HasSubGroups)
                    {
                        foreach (TransTemplate sub in trans.SubGroups)
                        {
                            SaveUserTemplates(sub, xeTemps);
                        }
                    }
                }
                xeRoot.Add(xeTemps);
                doc.Add(xeRoot);
                // XDocument.Save creates or overwrites the file at the relative name, resolved
                // against the current directory at this moment.
                doc.Save(m_FileName);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Throws when the Template has no TransGroup child, because the indexer then returns null
        /// and InnerText is read from it. LoadFromFile catches this for that Template and moves on
        /// to the next.
        /// </summary>
        private static TransTypeIndex GetTransIndex(XmlNode xnTemp)
        {
            return Utilities.ToEnum<TransTypeIndex>(xnTemp["TransGroup"].InnerText);
        }

        /// <summary>
        /// Rebuilds one test from a Test node written by GetXmlTest and marks it as a user
        /// template. The result is returned already tracked, so later edits set IsChanged. A null
        /// node gives null rather than an exception; LoadTests passes only nodes taken from
        /// SelectNodes.
        /// </summary>
        public static MeasureTestTemplate GetTest(XmlNode xnTest)
        {
            if (xnTest == null)
            {
                return null;
            }

            MeasureTestTemplate test;
            VelnezoDevices device;
            // DeviceType is optional. If the element is missing or its text does not parse as
            // VelnezoDevices, the parameterless constructor is used. Enum.TryParse also accepts
            // numeric text, so a number parses even when no named member has that value.
            if (xnTest["DeviceType"] != null && Enum.TryParse(xnTest["DeviceType"].InnerText, out device))
            {
                test = new MeasureTestTemplate(device);
            }
            else
            {
                test = new MeasureTestTemplate();
            }
            // Input, Output and Type are required. If one is missing, its indexer returns null and
            // the InnerText access throws; LoadFromFile catches that and skips the rest of the
            // Template.
            test.Input = Utilities.ToEnum<TransPhaseID>(xnTest["Input"].InnerText);
            test.Output = Utilities.ToEnum<TransPhaseID>(xnTest["Output"].InnerText);
            test.TestType = Utilities.ToEnum<TestTypeIndex>(xnTest["Type"].InnerText);
            // Set before TrackChanges runs, so neither this assignment nor the phase additions
            // below raise IsChanged.
            test.IsUserTemplate = true;

            // ImgPath is optional; without it the test keeps the path its constructor gave it.
            if (xnTest["ImgPath"] != null)
            {
                test.ImgPath = xnTest["ImgPath"].InnerText;
            }
            // The relative XPath looks only under this Test node, so a Test without a Shorted
            // element yields no nodes and leaves the list empty.
            foreach (XmlNode node in xnTest.SelectNodes("Shorted/Phase"))
            {
                test.Shorted.Add(Utilities.ToEnum<TransPhaseID>(node.InnerText));
            }
            foreach (XmlNode node in xnTest.SelectNodes("Grounded/Phase"))
            {
                test.Grounded.Add(Utilities.ToEnum<TransPhaseID>(node.InnerText));
            }
            // Tracking comes last so that building the test does not count as a change; from here
            // on, any property or phase edit sets IsChanged.
            TrackChanges(test);
            return test;
        }

        /// <summary>
        /// Extension that appends each Test node's test to the end of the group's Tests, after its
        /// built-in and extra tests. If trans is null because FindTrans found no group, the first
        /// Add throws and LoadFromFile drops that Template. An exception partway through leaves the
        /// tests already added in place.
        /// </summary>
        private static void LoadTests(this TransTemplate trans, XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                // Each added test goes through the group's Tests CollectionChanged. During
                // LoadFromFile, Tests_CollectionChanged is not yet attached at this point, so
                // loading does not set IsChanged.
                trans.Tests.Add(GetTest(node));
            }
        }

        /// <summary>
        /// Linear search that returns the first group with the given index, checking each top-level
        /// group and then its sub-groups before moving on, and null when none matches. After
        /// AddOldTransTemplateSupport, an index such as P3_W2_Dy1 can exist both as a top-level
        /// group and as a sub-group of P3_W2. The top-level group comes earlier in the collection,
        /// so tests saved from the sub-group load back into the top-level group.
        /// </summary>
        private static TransTemplate FindTrans(TransTypeIndex index)
        {
            foreach (TransTemplate trans in TransTemplates)
            {
                if (trans.Index == index)
                {
                    return trans;
                }
                // Sub-groups are searched only one level deep; a sub-group's own SubGroups are not
                // visited.
                if (trans.HasSubGroups)
                {
                    foreach (TransTemplate sub in trans.SubGroups)
                    {
                        if (sub.Index == index)
                        {
                            return sub;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up a group by the text form of its TransTypeIndex, the same form SaveUserTemplates
        /// writes as TransGroup. It returns null when no group has that index.
        /// </summary>
        public static TransTemplate GetTransTemplate(string text)
        {
            return FindTrans(Utilities.ToEnum<TransTypeIndex>(text));
        }

        /// <summary>
        /// Keeps TransTemplates in step with DefaultTemplates.xml in the current directory. If the
        /// file exists, the collection returned by ConverterTransXML.Import from that file and the
        /// current collection becomes TransTemplates. If it does not exist, the current collection
        /// is exported to create it. A failure in either branch is shown in a message box and
        /// leaves TransTemplates as it was.
        /// </summary>
        public static void LoadFromFileDefTemplates()
        {
            // This path is built at each call, unlike m_ImagePath, so it follows the current
            // directory at that moment.
            string fileName = Directory.GetCurrentDirectory() + "\\DefaultTemplates.xml";
            if (File.Exists(fileName))
            {
                try
                {
                    // The assignment happens only if Import returns without throwing, so on error
                    // the previous collection stays in place.
                    TransTemplates = ConverterTransXML.Import(fileName, TransTemplates);
                }
                catch (Exception ex)
                {
                    // The error is reported to the user instead of being swallowed, unlike the
                    // user file paths in SaveToFile and LoadFromFile.
                    MessageBox.Show(ex.Message, Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                try
                {
                    // Exporting on the first run means the next call finds the file and takes the
                    // import branch.
                    ConverterTransXML.ExportXML(fileName, TransTemplates);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Appends two more top-level groups, P3_W2 and P3_W3, whose SubGroups hold four
        /// two-winding and eight three-winding connection groups. Their tests come from TestList,
        /// so they are the MeasureTemplates objects themselves, not clones, with no image set here
        /// and no extra tests. FindTrans, SaveToFile and LoadFromFile's handler loop all walk
        /// sub-groups, and calling this before LoadFromFile lets its handlers reach the sub-groups'
        /// Tests.
        /// </summary>
        public static void AddOldTransTemplateSupport()
        {
            // Each call adds both parents again. The group and sub-group images use backslash-led
            // names joined to m_ImagePath as given.
            TransTemplates.Add(new TransTemplate(TransTypeIndex.P3_W2, Resources.Trans_P3_W2, m_ImagePath + "\\01_dy.svg")
            {
                SubGroups = new ObservableCollection<TransTemplate>
                {
                    new TransTemplate(TransTypeIndex.P3_W2_Dy1, "D-Y " + Resources.Trans_Lag30, m_ImagePath + "\\d.jpg")
                    {
                        // The same base object appears in several sub-groups, such as A_C_open in
                        // D-Y and D-D, so a change made through one sub-group's test shows in
                        // every sub-group that lists it.
                        Tests = TestList(
                            MeasureTemplates.A_C_open, MeasureTemplates.B_A_open, MeasureTemplates.C_B_open,
                            MeasureTemplates.a1_n1_open, MeasureTemplates.b1_n1_open, MeasureTemplates.c1_n1_open,
                            MeasureTemplates.A_C_short_a1_b1_c1, MeasureTemplates.B_A_short_a1_b1_c1, MeasureTemplates.C_B_short_a1_b1_c1,
                            MeasureTemplates.A_a1_ciw, MeasureTemplates.B_b1_ciw, MeasureTemplates.C_c1_ciw,
                            MeasureTemplates.A_a1_iiw_C_n1, MeasureTemplates.B_b1_iiw_A_n1, MeasureTemplates.C_c1_iiw_B_n1)
                    },
                    new TransTemplate(TransTypeIndex.P3_W2_Yd11, "Y-D " + Resources.Trans_Lag30, m_ImagePath + "\\e.jpg")
                    {
                        Tests = TestList(
                            MeasureTemplates.A_N_open, MeasureTemplates.B_N_open, MeasureTemplates.C_N_open,
                            MeasureTemplates.a1_b1_open, MeasureTemplates.b1_c1_open, MeasureTemplates.c1_a1_open,
                            MeasureTemplates.A_N_short_a1_b1_c1, MeasureTemplates.B_N_short_a1_b1_c1, MeasureTemplates.C_N_short_a1_b1_c1,
                            MeasureTemplates.A_a1_ciw, MeasureTemplates.B_b1_ciw, MeasureTemplates.C_c1_ciw,
                            MeasureTemplates.A_a1_iiw_N_b1, MeasureTemplates.B_b1_iiw_N_c1, MeasureTemplates.C_c1_iiw_N_a1)
                    },
                    new TransTemplate(TransTypeIndex.P3_W2_Dd0, "D-D " + Resources.Trans_Lag0, m_ImagePath + "\\f.jpg")
                    {
                        Tests = TestList(
                            MeasureTemplates.A_C_open, MeasureTemplates.B_A_open, MeasureTemplates.C_B_open,
                            MeasureTemplates.a1_c1_open, MeasureTemplates.b1_a1_open, MeasureTemplates.c1_b1_open,
                            MeasureTemplates.A_C_short_a1_b1_c1, MeasureTemplates.B_A_short_a1_b1_c1, MeasureTemplates.C_B_short_a1_b1_c1,
                            MeasureTemplates.A_a1_ciw, MeasureTemplates.B_b1_ciw, MeasureTemplates.C_c1_ciw,
                            MeasureTemplates.A_a1_iiw_C_c1, MeasureTemplates.B_b1_iiw_A_a1, MeasureTemplates.C_c1_iiw_B_b1)
                    },
                    new TransTemplate(TransTypeIndex.P3_W2_Yy0, "Y-Y " + Resources.Trans_Lag0, m_ImagePath + "\\a.jpg")
                    {
                        Tests = TestList(
                            MeasureTemplates.A_N_open, MeasureTemplates.B_N_open, MeasureTemplates.C_N_open,
                            MeasureTemplates.a1_n1_open, MeasureTemplates.b1_n1_open, MeasureTemplates.c1_n1_open,
                            MeasureTemplates.A_N_short_a1_b1_c1, MeasureTemplates.B_N_short_a1_b1_c1, MeasureTemplates.C_N_short_a1_b1_c1,
                            MeasureTemplates.A_a1_ciw, MeasureTemplates.B_b1_ciw, MeasureTemplates.C_c1_ciw,
                            MeasureTemplates.A_a1_iiw_N_n1, MeasureTemplates.B_b1_iiw_N_n1, MeasureTemplates.C_c1_iiw_N_n1)
                    }
                }
            });

            // The three-winding parent; its sub-groups follow the same order as the P3_W3 groups
            // in CreateTransTemplates.
            TransTemplates.Add(new TransTemplate(TransTypeIndex.P3_W3, Resources.Trans_P3_W3, m_ImagePath + "\\12_ddd.svg")
            {
                SubGroups = new ObservableCollection<TransTemplate>
                {
                    new TransTemplate(TransTypeIndex.P3_W3_Dd0d0, "D-D-D " + Resources.Trans_Lag0, m_ImagePath + "\\c.jpg")
                    {
                        // The D-D-D list holds 36 tests with the same bases, in the same order, as
                        // the P3_W3_Dd0d0 group of CreateTransTemplates, but without images or
                        // extras.
                        Tests = TestList(
                            MeasureTemplates.A_C_open, MeasureTemplates.B_A_open, MeasureTemplates.C_B_open,
                            MeasureTemplates.a1_c1_open, MeasureTemplates.b1_a1_open, MeasureTemplates.c1_b1_open,
                            MeasureTemplates.a2_c2_open, MeasureTemplates.b2_a2_open, MeasureTemplates.c2_b2_open,
                            MeasureTemplates.A_C_short_a1_b1_c1, MeasureTemplates.B_A_short_a1_b1_c1, MeasureTemplates.C_B_short_a1_b1_c1,
                            MeasureTemplates.A_C_short_a2_b2_c2, MeasureTemplates.B_A_short_a2_b2_c2, MeasureTemplates.C_B_short_a2_b2_c2,
                            MeasureTemplates.a1_c1_short_a2_b2_c2, MeasureTemplates.b1_a1_short_a2_b2_c2, MeasureTemplates.c1_b1_short_a2_b2_c2,
                            MeasureTemplates.A_a1_ciw, MeasureTemplates.B_b1_ciw, MeasureTemplates.C_c1_ciw,
                            MeasureTemplates.A_a2_ciw, MeasureTemplates.B_b2_ciw, MeasureTemplates.C_c2_ciw,
                            MeasureTemplates.a1_a2_ciw, MeasureTemplates.b1_b2_ciw, MeasureTemplates.c1_c2_ciw,
                            MeasureTemplates.A_a1_iiw_C_c1, MeasureTemplates.B_b1_iiw_A_a1, MeasureTemplates.C_c1_iiw_B_b1,
                            MeasureTemplates.A_a2_iiw_C_c2, MeasureTemplates.B_b2_iiw_A_a2, MeasureTemplates.C_c2_iiw_B_b2,
                            MeasureTemplates.a1_a2_iiw_c1_c2, MeasureTemplates.b1_b2_iiw_a1_a2, MeasureTemplates.c1_c2_iiw_b1_b2)
                    },
                    new TransTemplate(TransTypeIndex.P3_W3_Dd0y1, "D-D-Y " + Resources.Trans_Lag30, m_ImagePath + "\\d.jpg")
                    {
                        Tests = TestList(
                            MeasureTemplates.A_C_open, MeasureTemplates.B_A_open, MeasureTemplates.C_B_open,
                            MeasureTemplates.a1_c1_open, MeasureTemplates.b1_a1_open, MeasureTemplates.c1_b1_open,
                            MeasureTemplates.a2_n2_open, MeasureTemplates.b2_n2_open, MeasureTemplates.c2_n2_open,
                            MeasureTemplates.A_C_short_a1_b1_c1, MeasureTemplates.B_A_short_a1_b1_c1, MeasureTemplates.C_B_short_a1_b1_c1,
                            MeasureTemplates.A_C_short_a2_b2_c2, MeasureTemplates.B_A_short_a2_b2_c2, MeasureTemplates.C_B_short_a2_b2_c2,
                            MeasureTemplates.a1_c1_short_a2_b2_c2, MeasureTemplates.b1_a1_short_a2_b2_c2, MeasureTemplates.c1_b1_short_a2_b2_c2,
                            MeasureTemplates.A_a1_ciw, MeasureTemplates.B_b1_ciw, MeasureTemplates.C_c1_ciw,
                            MeasureTemplates.A_a2_ciw, MeasureTemplates.B_b2_ciw, MeasureTemplates.C_c2_ciw,
                            MeasureTemplates.a1_a2_ciw, MeasureTemplates.b1_b2_ciw, MeasureTemplates.c1_c2_ciw,
                            MeasureTemplates.A_a1_iiw_C_c1, MeasureTemplates.B_b1_iiw_A_a1, MeasureTemplates.C_c1_iiw_B_b1,
                            MeasureTemplates.A_a2_iiw_C_n2, MeasureTemplates.B_b2_iiw_A_n2, MeasureTemplates.C_c2_iiw_B_n2,
                            MeasureTemplates.a1_a2_iiw_c1_n2, MeasureTemplates.b1_b2_iiw_a1_n2, MeasureTemplates.c1_c2_iiw_b1_n2)
                    },
                    new TransTemplate(TransTypeIndex.P3_W3_Dy1d0, "D-Y-D " + Resources.Trans_Lag30, m_ImagePath + "\\e.jpg")
                    {
                        Tests = TestList(
                            MeasureTemplates.A_C_open, MeasureTemplates.B_A_open, MeasureTemplates.C_B_open,
                            MeasureTemplates.a1_n1_open, MeasureTemplates.b1_n1_open, MeasureTemplates.c1_n1_open,
                            MeasureTemplates.a2_c2_open, MeasureTemplates.b2_a2_open, MeasureTemplates.c2_b2_open,
                            MeasureTemplates.A_C_short_a1_b1_c1, MeasureTemplates.B_A_short_a1_b1_c1, MeasureTemplates.C_B_short_a1_b1_c1,
                            MeasureTemplates.A_C_short_a2_b2_c2, MeasureTemplates.B_A_short_a2_b2_c2, MeasureTemplates.C_B_short_a2_b2_c2,
                            MeasureTemplates.a1_n1_short_a2_b2_c2, MeasureTemplates.b1_n1_short_a2_b2_c2, MeasureTemplates.c1_n1_short_a2_b2_c2,
                            MeasureTemplates.A_a1_ciw, MeasureTemplates.B_b1_ciw, MeasureTemplates.C_c1_ciw,
                            MeasureTemplates.A_a2_ciw, MeasureTemplates.B_b2_ciw, MeasureTemplates.C_c2_ciw,
                            MeasureTemplates.a1_a2_ciw, MeasureTemplates.b1_b2_ciw, MeasureTemplates.c1_c2_ciw,
                            MeasureTemplates.A_a1_iiw_C_n1, MeasureTemplates.B_b1_iiw_A_n1, MeasureTemplates.C_c1_iiw_B_n1,
                            MeasureTemplates.A_a2_iiw_C_c2, MeasureTemplates.B_b2_iiw_A_a2, MeasureTemplates.C_c2_iiw_B_b2,
                            MeasureTemplates.a1_a2_iiw_n1_c2, MeasureTemplates.b1_b2_iiw_n1_a2, MeasureTemplates.c1_c2_iiw_n1_b2)
                    },
                    new TransTemplate(TransTypeIndex.P3_W3_Dy1y1, "D-Y-Y " + Resources.Trans_Lag30, m_ImagePath + "\\f.jpg")
                    {
                        Tests = TestList(
                            MeasureTemplates.A_C_open, MeasureTemplates.B_A_open, MeasureTemplates.C_B_open,
                            MeasureTemplates.a1_n1_open, MeasureTemplates.b1_n1_open, MeasureTemplates.c1_n1_open,
                            MeasureTemplates.a2_n2_open, MeasureTemplates.b2_n2_open, MeasureTemplates.c2_n2_open,
                            MeasureTemplates.A_C_short_a1_b1_c1, MeasureTemplates.B_A_short_a1_b1_c1, MeasureTemplates.C_B_short_a1_b1_c1,
                            MeasureTemplates.A_C_short_a2_b2_c2, MeasureTemplates.B_A_short_a2_b2_c2, MeasureTemplates.C_B_short_a2_b2_c2,
                            MeasureTemplates.a1_n1_short_a2_b2_c2, MeasureTemplates.b1_n1_short_a2_b2_c2, MeasureTemplates.c1_n1_short_a2_b2_c2,
                            MeasureTemplates.A_a1_ciw, MeasureTemplates.B_b1_ciw, MeasureTemplates.C_c1_ciw,
                            MeasureTemplates.A_a2_ciw, MeasureTemplates.B_b2_ciw, MeasureTemplates.C_c2_ciw,
                            MeasureTemplates.a1_a2_ciw, MeasureTemplates.b1_b2_ciw, MeasureTemplates.c1_c2_ciw,
                            MeasureTemplates.A_a1_iiw_C_n1, MeasureTemplates.B_b1_iiw_A_n1, MeasureTemplates.C_c1_iiw_B_n1,
                            MeasureTemplates.A_a2_iiw_C_n2, MeasureTemplates.B_b2_iiw_A_n2, MeasureTemplates.C_c2_iiw_B_n2,
                            MeasureTemplates.a1_a2_iiw_n1_n2, MeasureTemplates.b1_b2_iiw_n1_n2, MeasureTemplates.c1_c2_iiw_n1_n2)
                    },
                    new TransTemplate(TransTypeIndex.P3_W3_Yy0y0, "Y-Y-Y " + Resources.Trans_Lag0, m_ImagePath + "\\a.jpg")
                    {
                        Tests = TestList(
                            MeasureTemplates.A_N_open, MeasureTemplates.B_N_open, MeasureTemplates.C_N_open,
                            MeasureTemplates.a1_n1_open, MeasureTemplates.b1_n1_open, MeasureTemplates.c1_n1_open,
                            MeasureTemplates.a2_n2_open, MeasureTemplates.b2_n2_open, MeasureTemplates.c2_n2_open,
                            MeasureTemplates.A_N_short_a1_b1_c1, MeasureTemplates.B_N_short_a1_b1_c1, MeasureTemplates.C_N_short_a1_b1_c1,
                            MeasureTemplates.A_N_short_a2_b2_c2, MeasureTemplates.B_N_short_a2_b2_c2, MeasureTemplates.C_N_short_a2_b2_c2,
                            MeasureTemplates.a1_n1_short_a2_b2_c2, MeasureTemplates.b1_n1_short_a2_b2_c2, MeasureTemplates.c1_n1_short_a2_b2_c2,
                            MeasureTemplates.A_a1_ciw, MeasureTemplates.B_b1_ciw, MeasureTemplates.C_c1_ciw,
                            MeasureTemplates.A_a2_ciw, MeasureTemplates.B_b2_ciw, MeasureTemplates.C_c2_ciw,
                            MeasureTemplates.a1_a2_ciw, MeasureTemplates.b1_b2_ciw, MeasureTemplates.c1_c2_ciw,
                            MeasureTemplates.A_a1_iiw_N_n1, MeasureTemplates.B_b1_iiw_N_n1, MeasureTemplates.C_c1_iiw_N_n1,
                            MeasureTemplates.A_a2_iiw_N_n2, MeasureTemplates.B_b2_iiw_N_n2, MeasureTemplates.C_c2_iiw_N_n2,
                            MeasureTemplates.a1_a2_iiw_n1_n2, MeasureTemplates.b1_b2_iiw_n1_n2, MeasureTemplates.c1_c2_iiw_n1_n2)
                    },
                    new TransTemplate(TransTypeIndex.P3_W3_Yy0d11, "Y-Y-D " + Resources.Trans_Lag30, m_ImagePath + "\\b.jpg")
                    {
                        Tests = TestList(
                            MeasureTemplates.A_N_open, MeasureTemplates.B_N_open, MeasureTemplates.C_N_open,
                            MeasureTemplates.a1_n1_open, MeasureTemplates.b1_n1_open, MeasureTemplates.c1_n1_open,
                            MeasureTemplates.a2_b2_open, MeasureTemplates.b2_c2_open, MeasureTemplates.c2_a2_open,
                            MeasureTemplates.A_N_short_a1_b1_c1, MeasureTemplates.B_N_short_a1_b1_c1, MeasureTemplates.C_N_short_a1_b1_c1,
                            MeasureTemplates.A_N_short_a2_b2_c2, MeasureTemplates.B_N_short_a2_b2_c2, MeasureTemplates.C_N_short_a2_b2_c2,
                            MeasureTemplates.a1_n1_short_a2_b2_c2, MeasureTemplates.b1_n1_short_a2_b2_c2, MeasureTemplates.c1_n1_short_a2_b2_c2,
                            MeasureTemplates.A_a1_ciw, MeasureTemplates.B_b1_ciw, MeasureTemplates.C_c1_ciw,
                            MeasureTemplates.A_a2_ciw, MeasureTemplates.B_b2_ciw, MeasureTemplates.C_c2_ciw,
                            MeasureTemplates.a1_a2_ciw, MeasureTemplates.b1_b2_ciw, MeasureTemplates.c1_c2_ciw,
                            MeasureTemplates.A_a1_iiw_N_n1, MeasureTemplates.B_b1_iiw_N_n1, MeasureTemplates.C_c1_iiw_N_n1,
                            MeasureTemplates.A_a2_iiw_N_b2, MeasureTemplates.B_b2_iiw_N_c2, MeasureTemplates.C_c2_iiw_N_a2,
                            MeasureTemplates.a1_a2_iiw_n1_b2, MeasureTemplates.b1_b2_iiw_n1_c2, MeasureTemplates.c1_c2_iiw_n1_a2)
                    },
                    new TransTemplate(TransTypeIndex.P3_W3_Yd11y0, "Y-D-Y " + Resources.Trans_Lag30, m_ImagePath + "\\c.jpg")
                    {
                        Tests = TestList(
                            MeasureTemplates.A_N_open, MeasureTemplates.B_N_open, MeasureTemplates.C_N_open,
                            MeasureTemplates.a1_b1_open, MeasureTemplates.b1_c1_open, MeasureTemplates.c1_a1_open,
                            MeasureTemplates.a2_n2_open, MeasureTemplates.b2_n2_open, MeasureTemplates.c2_n2_open,
                            MeasureTemplates.A_N_short_a1_b1_c1, MeasureTemplates.B_N_short_a1_b1_c1, MeasureTemplates.C_N_short_a1_b1_c1,
                            MeasureTemplates.A_N_short_a2_b2_c2, MeasureTemplates.B_N_short_a2_b2_c2, MeasureTemplates.C_N_short_a2_b2_c2,
                            MeasureTemplates.a1_b1_short_a2_b2_c2, MeasureTemplates.b1_c1_short_a2_b2_c2, MeasureTemplates.c1_a1_short_a2_b2_c2,
                            MeasureTemplates.A_a1_ciw, MeasureTemplates.B_b1_ciw, MeasureTemplates.C_c1_ciw,
                            MeasureTemplates.A_a2_ciw, MeasureTemplates.B_b2_ciw, MeasureTemplates.C_c2_ciw,
                            MeasureTemplates.a1_a2_ciw, MeasureTemplates.b1_b2_ciw, MeasureTemplates.c1_c2_ciw,
                            MeasureTemplates.A_a1_iiw_N_b1, MeasureTemplates.B_b1_iiw_N_c1, MeasureTemplates.C_c1_iiw_N_a1,
                            MeasureTemplates.A_a2_iiw_N_n2, MeasureTemplates.B_b2_iiw_N_n2, MeasureTemplates.C_c2_iiw_N_n2,
                            MeasureTemplates.a1_a2_iiw_b1_n2, MeasureTemplates.b1_b2_iiw_c1_n2, MeasureTemplates.c1_c2_iiw_a1_n2)
                    },
                    new TransTemplate(TransTypeIndex.P3_W3_Yd11d11, "Y-D-D " + Resources.Trans_Lag30, m_ImagePath + "\\d.jpg")
                    {
                        Tests = TestList(
                            MeasureTemplates.A_N_open, MeasureTemplates.B_N_open, MeasureTemplates.C_N_open,
                            MeasureTemplates.a1_b1_open, MeasureTemplates.b1_c1_open, MeasureTemplates.c1_a1_open,
                            MeasureTemplates.a2_b2_open, MeasureTemplates.b2_c2_open, MeasureTemplates.c2_a2_open,
                            MeasureTemplates.A_N_short_a1_b1_c1, MeasureTemplates.B_N_short_a1_b1_c1, MeasureTemplates.C_N_short_a1_b1_c1,
                            MeasureTemplates.A_N_short_a2_b2_c2, MeasureTemplates.B_N_short_a2_b2_c2, MeasureTemplates.C_N_short_a2_b2_c2,
                            MeasureTemplates.a1_c1_short_a2_b2_c2, MeasureTemplates.b1_a1_short_a2_b2_c2, MeasureTemplates.c1_b1_short_a2_b2_c2,
                            MeasureTemplates.A_a1_ciw, MeasureTemplates.B_b1_ciw, MeasureTemplates.C_c1_ciw,
                            MeasureTemplates.A_a2_ciw, MeasureTemplates.B_b2_ciw, MeasureTemplates.C_c2_ciw,
                            MeasureTemplates.a1_a2_ciw, MeasureTemplates.b1_b2_ciw, MeasureTemplates.c1_c2_ciw,
                            MeasureTemplates.A_a1_iiw_N_b1, MeasureTemplates.B_b1_iiw_N_c1, MeasureTemplates.C_c1_iiw_N_a1,
                            MeasureTemplates.A_a2_iiw_N_b2, MeasureTemplates.B_b2_iiw_N_c2, MeasureTemplates.C_c2_iiw_N_a2,
                            MeasureTemplates.a1_a2_iiw_b1_b2, MeasureTemplates.b1_b2_iiw_c1_c2, MeasureTemplates.c1_c2_iiw_a1_a2)
                    }
                }
            });
        }

        /// <summary>
        /// Merges the user template file into the current TransTemplates and then starts change
        /// tracking. Each Template element's tests are appended to the group FindTrans returns for
        /// its TransGroup. A file-level failure (missing file, unreadable XML, no Templates node or
        /// wrong version) ends loading silently, while a failing Template is skipped on its own.
        /// Call this only once TransTemplates holds its final groups, because only the groups
        /// present now get the Tests handler.
        /// </summary>
        public static void LoadFromFile()
        {
            if (m_FileName == string.Empty)
            {
                return;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                // Loads from the relative name in the current directory. A missing file throws
                // here and the exception is swallowed below, leaving the groups with only their
                // built-in and extra tests.
                doc.Load(m_FileName);
                XmlNode xnTemps = doc.SelectSingleNode("/VelnezoAppData/Templates");
                if (xnTemps == null)
                {
                    // The three format checks throw only to reach the outer catch; their messages
                    // are never shown.
                    throw new Exception("Wrong data format!");
                }
                XmlAttribute version = xnTemps.Attributes["version"];
                if (version == null)
                {
                    throw new Exception("Wrong data format!");
                }
                // Only version "1", the value SaveToFile writes, is accepted.
                if (version.Value != "1")
                {
                    throw new Exception("Wrong data format!");
                }
                foreach (XmlNode xnTemp in xnTemps.SelectNodes("Template"))
                {
                    // This inner try covers one Template. An unreadable TransGroup, a group that
                    // is not found or a malformed Test stops only this Template, and tests already
                    // added from it stay.
                    try
                    {
                        LoadTests(FindTrans(GetTransIndex(xnTemp)), xnTemp.SelectNodes("Tests/Test"));
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            // This loop runs after the try whatever happened above, so tracking starts even when
            // the file is missing or invalid. Attaching the handlers only after loading keeps the
            // loaded tests from marking the store dirty. Each call adds the handler again. Groups
            // added to TransTemplates later, or a collection swapped in by ChangeTransCollections
            // or LoadFromFileDefTemplates, get no handler from this call.
            foreach (TransTemplate trans in TransTemplates)
            {
                trans.Tests.CollectionChanged += Tests_CollectionChanged;
                // Sub-group Tests need their own subscription; without it, adding or removing
                // tests in those groups would not set IsChanged.
                if (trans.HasSubGroups)
                {
                    foreach (TransTemplate sub in trans.SubGroups)
                    {
                        sub.Tests.CollectionChanged += Tests_CollectionChanged;
                    }
                }
            }
        }
    }
}
