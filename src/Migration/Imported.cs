/*
 * Pairs an item built from a source row with that row's integer id, so the id can be tracked once
 * the item is stored and has a document id.
 */
namespace Octopus.Tools.Migration
{
    public class Imported<TItem>
    {
        readonly int sourceId;
        readonly TItem item;

        public Imported(int sourceId, TItem item)
        {
            this.sourceId = sourceId;
            this.item = item;
        }

        public TItem Item
        {
            get { return item; }
        }

        public int SourceId
        {
            get { return sourceId; }
        }
    }
}
