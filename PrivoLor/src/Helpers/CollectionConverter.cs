/*
 * Copies an ObservableCollection of queue items, in enumeration order, into a new BlockingList; an
 * empty source gives an empty list and a null one throws at the foreach.
 */
using GlobalTypes.Queue.Item;
using LaNet.ExtendedTypes;

namespace PrivoLor.Helpers
{
    class CollectionConverter
    {
        public static BlockingList<QueueItem> ConvertToBlockingList(System.Collections.ObjectModel.ObservableCollection<QueueItem> oCollection)
        {
            BlockingList<QueueItem> _queueItemsBlocking = new BlockingList<QueueItem>();
            foreach (QueueItem queueItem in oCollection)
            {
                _queueItemsBlocking.Add(queueItem);
            }
            return _queueItemsBlocking;
        }
    }
}
