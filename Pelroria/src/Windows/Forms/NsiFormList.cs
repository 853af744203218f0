/*
 * Stores NsiForm entries in the ArrayList behind CollectionBase. Lookups scan the IDs in order
 * with case-sensitive ordinal comparison and return the first match or null. Remove deletes the
 * first entry equal to the given one, and NsiForm defines equality by ID.
 */
using System.Runtime.InteropServices;
using System.Collections;

namespace Pelroria.Windows.Forms;

[ComVisible(false)]
public class NsiFormList : CollectionBase
{
    public int Add(NsiForm entry)
    {
        return InnerList.Add(entry);
    }

    public Form GetFormFromID(string ID)
    {
        for (var i = 0; i < Count; i++)
            if (this[i].ID.Equals(ID))
                return this[i]._Form;

        return null;
    }

    public NsiForm GetNsiFormFromID(string ID)
    {
        for (var i = 0; i < Count; i++)
            if (this[i].ID.Equals(ID))
                return this[i];

        return null;
    }

    public void Remove(NsiForm entry)
    {
        InnerList.Remove(entry);
    }

    public NsiForm this[int index] => (NsiForm)InnerList[index];
}
