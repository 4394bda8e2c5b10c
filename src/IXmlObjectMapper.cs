/*
 * Maps XML from a file, XDocument, XmlNode or text to an object of a given type, saves to a file
 * or string, and builds XML from an element under a named root.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using Xom.Elements;

namespace Xom
{
    public interface IXmlObjectMapper
    {
        object Load(string filename, Type type);
        object Load(XDocument xmlfile, Type type);
        object Load(XmlNode xmlNode, Type type);
        void Save(string filename);
        string Save();
        object Parse(string text, Type type);
        void Create(IXomElement element, string filename, string rootNodeName);
        XDocument Create(IXomElement element, string rootNodeName);
    }
}
