// Stand-in for OpenFAST's templates and XML template loader, as MCXRate and NCDEXRate use them:
// a template is its id and its fields (uInt32, string, decimal, sequence).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace OpenFAST.Template
{
    public class Field
    {
        public string Name;
        public string Type;
        public Field[] Fields;
    }

    public class MessageTemplate
    {
        public string Id;
        public Field[] Fields;
    }

    public class TemplateRegistry
    {
        private readonly Dictionary<string, MessageTemplate> templates = new Dictionary<string, MessageTemplate>();

        public IEnumerable<MessageTemplate> Templates { get { return templates.Values; } }

        public void Register(MessageTemplate template)
        {
            templates[template.Id] = template;
        }

        public void RegisterAll(TemplateRegistry registry)
        {
            foreach (MessageTemplate template in registry.Templates) { Register(template); }
        }

        public MessageTemplate Get(string id)
        {
            MessageTemplate template;
            templates.TryGetValue(id, out template);
            return template;
        }
    }
}

namespace OpenFAST.Template.Loader
{
    public class XmlMessageTemplateLoader
    {
        /// <summary>
        /// True: a template's id attribute is its FAST template id; false: templates are numbered
        /// from 1 in the order they are loaded.
        /// </summary>
        public bool LoadTemplateIdFromAuxId;
        public TemplateRegistry TemplateRegistry { get; } = new TemplateRegistry();

        public void Load(Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            foreach (XmlElement element in doc.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "template"))
            {
                string id = LoadTemplateIdFromAuxId ? element.GetAttribute("id") : (TemplateRegistry.Templates.Count() + 1).ToString();
                TemplateRegistry.Register(new MessageTemplate { Id = id, Fields = ReadFields(element) });
            }
        }

        private static Field[] ReadFields(XmlElement group)
        {
            // A sequence's <length> names its length field, which is read before its entries.
            return group.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName != "length")
                .Select(e => new Field { Name = e.GetAttribute("name"), Type = e.LocalName, Fields = e.LocalName == "sequence" ? ReadFields(e) : null })
                .ToArray();
        }
    }
}
