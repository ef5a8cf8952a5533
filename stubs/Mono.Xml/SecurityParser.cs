// Stand-in for Mono.Xml.SecurityParser: parses XML text into a System.Security.SecurityElement tree (a parse error throws).
using System.Security;
using System.Text;
using System.Xml;

namespace Mono.Xml
{
    public class SecurityParser
    {
        SecurityElement root;

        public void LoadXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            if (doc.DocumentElement == null) throw new XmlException("no root element");
            root = Convert(doc.DocumentElement);
        }

        public SecurityElement ToXml() { return root; }

        // Values are stored escaped, as SecurityElement expects; Attribute() and Text give them back plain.
        static SecurityElement Convert(XmlElement el)
        {
            SecurityElement se = new SecurityElement(el.Name);
            foreach (XmlAttribute a in el.Attributes) se.AddAttribute(a.Name, SecurityElement.Escape(a.Value));
            StringBuilder text = new StringBuilder();
            foreach (XmlNode n in el.ChildNodes)
            {
                if (n is XmlElement) se.AddChild(Convert((XmlElement)n));
                else if (n is XmlText || n is XmlCDataSection || n is XmlSignificantWhitespace) text.Append(n.Value);
            }
            if (text.Length > 0) se.Text = SecurityElement.Escape(text.ToString());
            return se;
        }
    }
}
