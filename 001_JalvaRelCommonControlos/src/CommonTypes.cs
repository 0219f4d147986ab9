namespace JalvaRel.CommonControlos
{
    /// <summary>
    /// Kind of a joint on the temperature scale: it selects the marker image.
    /// </summary>
    public enum TemperatureScaleJointType
    {
        Ordinary,
        Start,
        End
    }

    public delegate void PolarChartDataEventHandler(object sender, PolarChartData data);

    /// <summary>
    /// A node of a relation diagram, the item OneRelationControl shows.
    /// </summary>
    public class RelationDiagramElement
    {
    }
}
