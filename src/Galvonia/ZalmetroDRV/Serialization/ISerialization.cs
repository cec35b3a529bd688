/*
 * Loads an object from an XML element and writes it back, optionally encoding binary data as
 * Base64.
 */
using System.Xml;

namespace GALVONIA.ZalmetroDRV.Serialization {
    public interface ISerialization {
        bool InitFromXmlNode(XmlElement node);
        XmlElement ToXmlNode(bool bEncodeBinToBase64);
    }
}
