/*
 * Turns a flat unit list into directorship groups for display. Build makes type "M" units into
 * directorships, attaches units whose parent is a directorship, then attaches units whose parent
 * is one of those units to that unit's Children. Sort orders every level by Order, and Fill copies
 * the tree into an observable collection. Call Build, then Sort, then Fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections.ObjectModel;

namespace BeldeZo.Data
{
	public class OrganizationScheme
	{

		public List<UnitDirectorship> Directorships;

		public OrganizationScheme()
		{
			Directorships = new List<UnitDirectorship>();
		}

		/// <summary>
		/// Consumes its argument: placed units and units of unknown type are removed, so afterwards
		/// units holds only "G" or "B" units whose parent was not found, such as those nested
		/// deeper than two levels.
		/// </summary>
		public void Build(List<Unit> units)
		{
			// Walking from the end keeps RemoveAt from shifting unvisited items; a forward walk
			// would skip the element after each removal.
			for (int unitIterator = units.Count - 1; unitIterator >= 0; unitIterator--)
			{
                switch (units[unitIterator].Type)
                {
                    // "G" and "B" units stay in the list for the parent-matching passes below.
                    case "G": //Group
                        break;
                    case "B": // Body
                        break;
                    case "M": //Directorship
                        Directorships.Add(new UnitDirectorship(units[unitIterator].Id, units[unitIterator].Name, units[unitIterator].Order));
                        units.RemoveAt(unitIterator);
                        break;
                    default:
                        units.RemoveAt(unitIterator);
                        break;
                }
			}


			// After RemoveAt the index names another, already visited unit, so the break must end
			// the search at once.
			for (int unitIterator = units.Count-1; unitIterator >= 0; unitIterator--)
			{
				foreach (UnitDirectorship directorship in Directorships)
				{
					if (directorship.Id == units[unitIterator].ParentId)
					{
						directorship.Add(units[unitIterator]);
                        units.RemoveAt(unitIterator);
						break;
					}
				}
			}

            // Searches only units added directly to a directorship, not their Children, so this
            // pass attaches exactly one more level.
            for(int unitIterator = units.Count-1; unitIterator >= 0; unitIterator--)
            {
                foreach (UnitDirectorship directorship in Directorships)
                {
                    bool found = false;
                    foreach (Unit unit in directorship)
                    {
                        if (unit.Id == units[unitIterator].ParentId)
                        {
                            unit.Children.Add(units[unitIterator]);
                            units.RemoveAt(unitIterator);
                            found = true;
                            break;
                        }
                    }
                    if (found)
                        break;
                }
            }
		}

		/// <summary>
		/// Replaces Directorships with a new list ordered by Order (OrderBy keeps equal keys in
		/// their prior order), then sorts each directorship through its own Sort and rebuilds every
		/// unit's Children list in Order.
		/// </summary>
		public void Sort()
		{
            Directorships = new List<UnitDirectorship>(Directorships.OrderBy(x => x.Order));
			for (int directorship = Directorships.Count - 1; directorship >= 0; directorship--)
			{
				Directorships[directorship].Sort();
				for(int unitIterator = 0; unitIterator < Directorships[directorship].Count; unitIterator++)
				{
                    Directorships[directorship].ElementAt(unitIterator).Children = new List<Unit>(
                        Directorships[directorship].ElementAt(unitIterator).Children.OrderBy(x => x.Order)
                    );
				}
			}
		}

        /// <summary>
        /// Appends to collection without clearing it. Each top-level unit is followed directly by
        /// its already ordered children in the same group, so the two-level tree becomes one flat
        /// list per directorship; the copies do not carry Children lists.
        /// </summary>
        public void Fill(ref ObservableCollection<UnitDirectorship> collection)
        {
            foreach(UnitDirectorship direc in Directorships)
            {
                UnitDirectorship tmpDirec = new UnitDirectorship(direc.Id, direc.Name, direc.Order);

                foreach(Unit unit in direc)
                {
                    Unit tmpUnit = new Unit()
                    {
                        Id = unit.Id,
                        Description = unit.Description,
                        Image = unit.Image,
                        Name = unit.Name,
                        Code = unit.Code,
                        Order = unit.Order,
                        ParentId = unit.ParentId,
                        Type = unit.Type,
                    };
                    tmpDirec.Add(tmpUnit);

                    foreach(Unit child in unit.Children)
                    {
                        Unit tmpChild = new Unit()
                        {
                            Id = child.Id,
                            Description = child.Description,
                            Image = child.Image,
                            Name = child.Name,
                            Code = child.Code,
                            Order = child.Order,
                            ParentId = child.ParentId,
                            Type = child.Type,
                        };
                        tmpDirec.Add(tmpChild);
                    }
                }

                collection.Add(tmpDirec);
            }
        }

        /// <summary>
        /// One line per directorship from its own ToString; empty when there are none.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            foreach (UnitDirectorship directorship in Directorships)
            {
                str += directorship.ToString() + "\n";
            }
            return str;
        }
	}
}
