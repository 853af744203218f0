/*
 * Pairs a Form with the string ID it is registered under in NsiFormList. Equals compares only IDs,
 * which lets the list's Remove drop an entry by its ID.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Pelroria.Windows.Forms;

[ComVisible(false)]
public class NsiForm
{
    private readonly string _id;
    private readonly Form _nsiForm;

    public NsiForm(string id, Form nsiForm)
    {
        _id = id;
        _nsiForm = nsiForm;
    }

    public override bool Equals(object? otherObj)
    {
        return ((NsiForm)otherObj)._id == _id;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override string ToString()
    {
        return _id;
    }

    public Form _Form => _nsiForm;

    public string ID => _id;
}
