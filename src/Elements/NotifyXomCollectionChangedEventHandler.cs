/*
 * Callback for a collection change: the sending element, the property name and the change
 * arguments.
 */
using System.Collections.Specialized;

namespace Xom.Elements
{
    public delegate void NotifyXomCollectionChangedEventHandler(IXomElement sender, string propertyName, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs);
}
