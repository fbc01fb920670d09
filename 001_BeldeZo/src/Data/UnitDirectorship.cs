/*
 * A directorship's units as one observable group of a grouped list, keeping the directorship's id,
 * name and order, and able to reorder its units in place by their Order.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace BeldeZo.Data
{
    /// <summary>
    /// A directorship and its units, one group of the grouped unit list.
    /// </summary>
    public class UnitDirectorship : ObservableCollection<Unit>
    {
        public int Id { get; private set; }

        public string Name { get; private set; }

        public int Order { get; private set; }

        public UnitDirectorship(int id, string name, int order)
        {
            Id = id;
            Name = name;
            Order = order;
        }

        public void Sort()
        {
            var sorted = this.OrderBy(x => x.Order).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                // Items before i already hold sorted[0..i-1], so sorted[i] is at i or later. E.g.
                // Orders 3,1,2: moving 1 to the front gives 1,3,2, then moving 2 gives 1,2,3.
                Move(IndexOf(sorted[i]), i);
            }
        }

        public override string ToString()
        {
            return Name + ": " + string.Join(", ", this.Select(x => x.Name));
        }
    }
}
