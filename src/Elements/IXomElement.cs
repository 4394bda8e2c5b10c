/*
 * Contract for a mapped element: its root node, properties keyed by string, and property and
 * collection change notifications.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Xom.Elements
{
    public interface IXomElement : INotifyPropertyChanged
    {
        IXomNode RootNode { get; set; }
        IDictionary<string, IXomPropertyInfo> Properties { get; set; }
        event NotifyXomCollectionChangedEventHandler XomCollectionChanged;
    }
}
