using System.Collections.ObjectModel;

namespace BeldeZo.Data
{
    /// <summary>
    /// The corporate items of one group, one group of the grouped corporate list.
    /// </summary>
    class CorporateGroup : ObservableCollection<Corporate>
    {
        public string Name { get; private set; }

        public CorporateGroup(string name)
        {
            Name = name;
        }
    }
}
