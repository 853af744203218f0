/*
 * Keeps a process-wide list of forms keyed by string ID, so code can fetch or drop a form by its
 * ID. Add does not check for an existing ID, and lookups and Remove act on the first match.
 */
using System.Runtime.InteropServices;

namespace Pelroria.Windows.Forms;

[ComVisible(false)]
public static class Mediator
{
    private static NsiFormList m_activeForms = new();

    public static void Add(string ID, Form nsiForm)
    {
        m_activeForms.Add(new NsiForm(ID, nsiForm));
    }

    public static Form GetForm(string ID)
    {
        return m_activeForms.GetFormFromID(ID);
    }

    public static void Remove(string ID)
    {
        var entry = m_activeForms.GetNsiFormFromID(ID);
        if (entry != null) m_activeForms.Remove(entry);
    }
}
