/*
 * Holds one measurement: its header and up to 4000 point records.
 */
namespace VelneZo
{
    public class Velnezo6Measure
    {
        public Velnezo6Header header;
        public Velnezo6Value[] data = new Velnezo6Value[Velnezo6GlConst.MAX_COUNT_SFRA];
    }
}
