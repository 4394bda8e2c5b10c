/*
 * Holds the bindings for the order schema: an enumeration, plus an interface and a class for each
 * complex type. Each class keeps its values in XomNode fields that also carry the XML name,
 * attribute flag, required flag and write order. The constructor registers every field in
 * Properties, keyed by XML name, so XmlObjectMapper can read and write the object through
 * reflection alone. Property setters raise PropertyChanged. Edits to a list collection are passed
 * on as XomCollectionChanged instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Xom.Elements;

#pragma warning disable 67

namespace Xom.Example
{
    /// <summary>
    /// The XmlEnum names are the exact text read and written in XML. "on-hold" maps to OnHold, and
    /// the mapper throws an XmlException for text that matches none of them.
    /// </summary>
    public enum StatusEnum
    {
        [XmlEnum("open")]
        Open,
        [XmlEnum("on-hold")]
        OnHold,
        [XmlEnum("shipped")]
        Shipped,
    }

    public interface ILine : IXomElement
    {
        string Product { get; set; }
        int Quantity { get; set; }
    }

    public class Line : ILine
    {
        /// <summary>
        /// The arguments are XML name, is-attribute, is-required and Index. The mapper writes
        /// properties in Index order, so product (0) is written before quantity (10).
        /// </summary>
        private readonly XomNode<string> _product = new XomNode<string>("product", false, true, 0);
        private readonly XomNode<int> _quantity = new XomNode<int>("quantity", false, true, 10);

        public IXomNode RootNode { get; set; }
        public IDictionary<string, IXomPropertyInfo> Properties { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyXomCollectionChangedEventHandler XomCollectionChanged;

        public Line()
        {
            Properties = new Dictionary<string, IXomPropertyInfo>();
            // The key is the XML name the mapper looks for. The property is found by its C# name
            // through reflection, so this string must follow any rename of Product.
            Properties.Add("product", new XomPropertyInfo<string>(typeof(Line).GetProperty("Product"), _product));
            Properties.Add("quantity", new XomPropertyInfo<int>(typeof(Line).GetProperty("Quantity"), _quantity));
        }

        public string Product
        {
            get { return _product.Value; }
            set
            {
                _product.Value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Product"));
            }
        }

        public int Quantity
        {
            get { return _quantity.Value; }
            set
            {
                _quantity.Value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Quantity"));
            }
        }
    }

    /// <summary>
    /// An order with its lines.
    /// </summary>
    public interface IOrder : IXomElement
    {
        string Customer { get; set; }
        ObservableCollection<ILine> Lines { get; }
        StatusEnum Status { get; set; }
    }

    /// <summary>
    /// An order with its lines.
    /// </summary>
    public class Order : IOrder
    {
        private readonly XomNode<string> _customer = new XomNode<string>("customer", false, true, 0);
        /// <summary>
        /// Being required, a document with no line child at all makes loading throw.
        /// </summary>
        private readonly XomNode<ObservableCollection<ILine>> _lines = new XomNode<ObservableCollection<ILine>>("line", false, true, 10);
        /// <summary>
        /// status is read and written as an attribute, not a child element. Its Index of 1000 only
        /// orders it among the attributes.
        /// </summary>
        private readonly XomNode<StatusEnum> _status = new XomNode<StatusEnum>("status", true, true, 1000);

        public IXomNode RootNode { get; set; }
        public IDictionary<string, IXomPropertyInfo> Properties { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyXomCollectionChangedEventHandler XomCollectionChanged;

        public Order()
        {
            Properties = new Dictionary<string, IXomPropertyInfo>();
            Properties.Add("customer", new XomPropertyInfo<string>(typeof(Order).GetProperty("Customer"), _customer));
            // The collection exists from construction because Lines has no setter. The mapper
            // fills it with Add on the instance it gets back from the getter.
            _lines.Value = new ObservableCollection<ILine>();
            // List edits are reported under the C# name "Lines", not the XML key "line".
            // PropertyChanged is never raised for them.
            _lines.Value.CollectionChanged += (sender, args) => XomCollectionChanged?.Invoke(this, "Lines", args);
            Properties.Add("line", new XomPropertyInfo<ObservableCollection<ILine>>(typeof(Order).GetProperty("Lines"), _lines));
            Properties.Add("status", new XomPropertyInfo<StatusEnum>(typeof(Order).GetProperty("Status"), _status));
        }

        public string Customer
        {
            get { return _customer.Value; }
            set
            {
                _customer.Value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Customer"));
            }
        }

        public ObservableCollection<ILine> Lines
        {
            get { return _lines.Value; }
        }

        public StatusEnum Status
        {
            get { return _status.Value; }
            set
            {
                _status.Value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Status"));
            }
        }
    }

}
