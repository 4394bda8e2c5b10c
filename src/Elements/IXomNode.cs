namespace Xom.Elements
{
    /// <summary>
    /// The XML side of one property: its XML name, whether it is an attribute or required, and
    /// its Index, which orders the properties when they are written.
    /// </summary>
    public interface IXomNode
    {
        string Name { get; set; }
        bool IsAttribute { get; set; }
        bool IsRequired { get; set; }
        int Index { get; set; }
    }

    /// <summary>
    /// Adds a typed Value to the non-generic node.
    /// </summary>
    public interface IXomNode<T> : IXomNode
    {
       T Value { get; set; }
    }
}
