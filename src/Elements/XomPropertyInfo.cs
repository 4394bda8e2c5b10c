/*
 * Pairs a reflected property with the XomNode that stores its value, as one entry of a Properties
 * map.
 */
using System.Reflection;

namespace Xom.Elements
{
    public class XomPropertyInfo<T> : IXomPropertyInfo<T>
    {
        public PropertyInfo Info { get; set; }
        public IXomNode<T> Node { get; set; }

        public XomPropertyInfo(PropertyInfo info, IXomNode<T> node)
        {
            Info = info;
            Node = node;
        }
    }
}
