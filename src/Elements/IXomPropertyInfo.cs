/*
 * Pairs a reflected property with its typed XML node in the generic form.
 */
using System.Reflection;

namespace Xom.Elements
{
    public interface IXomPropertyInfo
    {
        PropertyInfo Info { get; set; }
        
    }

    public interface IXomPropertyInfo<T> : IXomPropertyInfo
    {
        IXomNode<T> Node { get; set; }
    }
}
