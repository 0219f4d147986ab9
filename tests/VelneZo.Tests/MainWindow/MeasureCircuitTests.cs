/*
 * A MeasureTestView is built from a template and a phase list. It shows the template's shorted
 * terminals joined by '-'. Selecting another terminal in ShortedList and calling
 * UpdateShortedTermimals writes the new set back into template.Shorted.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Xunit;

namespace VelneZo.Tests.MainWindow
{
    public class MeasureCircuitTests
    {
        [Fact]
        public void TerminalChecksInTheSchemeGridReachTheTemplate()
        {
            var phases = new ObservableCollection<TransPhase>(new[] { TransPhaseID.A, TransPhaseID.C, TransPhaseID.a1, TransPhaseID.b1, TransPhaseID.c1 }
                .Select(id => new TransPhase(id, id.ToString())));
            var testTypes = new ObservableCollection<TestType> { new TestType { Id = TestTypeIndex.SHORT, Name = "SC" } };
            var template = new MeasureTestTemplate(VelnezoDevices.VelneZo6)
            { Input = TransPhaseID.A, Output = TransPhaseID.C, TestType = TestTypeIndex.SHORT, IsUserTemplate = true };
            template.Shorted.Add(TransPhaseID.b1);
            // b1 is added before a1, yet the view shows "a1-b1", so the order is not the order of
            // insertion.
            template.Shorted.Add(TransPhaseID.a1);

            var row = new MeasureTestView("P3_W2_Dy1", template, phases, testTypes);
            Assert.Equal("a1-b1", row.Shorted);

            row.ShortedList.First(p => p.ObjectData.Id == TransPhaseID.c1).IsSelected = true;
            row.UpdateShortedTermimals();

            Assert.Equal("a1-b1-c1", row.Shorted);
            // After the update, the template's list holds a1, b1 and c1 in that order.
            Assert.Equal(new[] { TransPhaseID.a1, TransPhaseID.b1, TransPhaseID.c1 }, template.Shorted);
        }
    }
}
