/*
 * A named simple type and the C# type name it maps to.
 */
namespace Xom.Generator
{
    public class XsdSimpleType : XsdType, IXsdType
    {
        public string TypeName { get; set; }

        public XsdSimpleType(string name) : base(name)
        {
        }
    }
}
