/*
 * Runs ChatClient.ObservableCollection.Sort on live collections. The first test checks A-to-Z
 * order, null keys first, ties kept in input order, and the change events raised. The second
 * checks descending order when the flag is false.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ChatClient.ObservableCollection.Sort as the contact list (FlagSorting, A to Z) and the chat
    /// list (CreateDate, newest first) use it.
    /// </summary>
    public class ObservableCollectionSortTests
    {
        [Fact]
        public void SortsInPlaceAToZWithNullKeysFirstAndTiesInOrder()
        {
            var list = new ObservableCollection<string[]> { new[] { "F_Budi", "1" }, new[] { "A_Toko", "2" }, new[] { null, "3" }, new[] { "A_A", "4" }, new[] { "F_Budi", "5" } };
            var changes = new System.Collections.Generic.List<NotifyCollectionChangedAction>();
            list.CollectionChanged += (s, e) => changes.Add(e.Action);

            ChatClient.ObservableCollection.Sort(list, item => item[0], true);

            // The keys are null, "A_A", "A_Toko", "F_Budi", "F_Budi", which gives 3, 4, 2, 1, 5.
            // The two "F_Budi" items keep their input order, 1 before 5.
            Assert.Equal(new[] { "3", "4", "2", "1", "5" }, list.Select(item => item[1]));
            // The sort must clear the collection once (Reset) and then add back all five items one
            // at a time, so bound views see a rebuild rather than moves.
            Assert.Equal(NotifyCollectionChangedAction.Reset, changes[0]);
            Assert.Equal(5, changes.Count(c => c == NotifyCollectionChangedAction.Add));
        }

        [Fact]
        public void SortsNewestFirstWhenNotAToZ()
        {
            var list = new ObservableCollection<int> { 3, 9, 1, 7 };

            ChatClient.ObservableCollection.Sort(list, item => item, false);

            Assert.Equal(new[] { 9, 7, 3, 1 }, list);
        }
    }
}
