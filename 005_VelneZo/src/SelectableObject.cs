// A check-list item wrapping one object, for the shorted/grounded terminal lists (missing from the first commit).
namespace VelneZo
{
    public class SelectableObject<T>
    {
        public T ObjectData { get; }
        public bool IsSelected { get; set; }

        public SelectableObject(T objectData)
        {
            ObjectData = objectData;
        }
    }
}
