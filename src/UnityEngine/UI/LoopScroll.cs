/*
 * Abstract data source that fills a cell's Transform for an index. The singleton sends only the
 * index, and the array source sends the array element at that index, both through Unity
 * SendMessage to the cell's components.
 */
namespace UnityEngine.UI
{
    public abstract class LoopScrollDataSource
    {
        public abstract void ProvideData(Transform transform, int idx);
    }

    public class LoopScrollSendIndexSource : LoopScrollDataSource
    {
        private LoopScrollSendIndexSource() { }
        public static readonly LoopScrollSendIndexSource Instance = new LoopScrollSendIndexSource();
        public override void ProvideData(Transform transform, int idx)
        {
            // DontRequireReceiver lets a cell with no ScrollCellIndex handler pass silently.
            // ScrollCellContent below uses the default options, and an index outside the array
            // throws there.
            transform.SendMessage("ScrollCellIndex", idx, SendMessageOptions.DontRequireReceiver);
        }
    }

    public class LoopScrollArraySource<T> : LoopScrollDataSource
    {
        public LoopScrollArraySource(T[] objectsToFill)
        {
            this.objectsToFill = objectsToFill;
        }

        private T[] objectsToFill;
        public override void ProvideData(Transform transform, int idx)
        {
            transform.SendMessage("ScrollCellContent", objectsToFill[idx]);
        }
    }
}
