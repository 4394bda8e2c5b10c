/*
 * Holds one property's value together with how it maps to XML: name, attribute or element, whether
 * required, and the Index that orders writing.
 */
namespace Xom.Elements
{
    public class XomNode<T> : IXomNode<T>
    {
        public string Name { get; set; }
        public bool IsAttribute { get; set; }
        public bool IsRequired { get; set; }
        public int Index { get; set; }
        public T Value { get; set; }

        public XomNode(string name, bool isAttribute, bool isRequired, int index)
        {
            Name = name;
            IsAttribute = isAttribute;
            IsRequired = isRequired;
            Index = index;
        }
    }
}
