namespace Xom.Elements
{
    /// <summary>
    /// Adds a typed Value to the non-generic node.
    /// </summary>
    public interface IXomNode<T> : IXomNode
    {
       T Value { get; set; }
    }
}
