// Stand-in for the com.hp.siam framework (not to be had here): parses a request document,
// <SiamRequest rollback="false"><Get name=".."/></SiamRequest>, with Put name/value and
// Exec method directives, an Exec holding <Parameter name=".." value=".."/> elements.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using com.hp.siam.models;

namespace com.hp.siam.core
{
    public class DocumentParser
    {
        public DocumentDispositionCode DecodeRequestDirectives(string xml, out List<SiamDirective> directives, out bool isRollbackRequested, SiamRequestDirectiveType type)
        {
            directives = new List<SiamDirective>();
            isRollbackRequested = false;
            XElement root;
            try
            {
                root = XElement.Parse(xml);
            }
            catch (Exception ex) when (ex is XmlException || ex is ArgumentNullException)
            {
                return DocumentDispositionCode.MalformedDocument;
            }
            if (root.Name != "SiamRequest")
                return DocumentDispositionCode.MalformedDocument;
            isRollbackRequested = string.Equals((string)root.Attribute("rollback"), "true", StringComparison.OrdinalIgnoreCase);

            foreach (XElement element in root.Elements())
            {
                string key = element.Name == "Exec" ? "method" : "name";
                string name = (string)element.Attribute(key);
                if (element.Name != type.ToString() || string.IsNullOrEmpty(name))
                    return DocumentDispositionCode.InvalidDirective;

                switch (type)
                {
                    case SiamRequestDirectiveType.Get: directives.Add(new SiamGet() { Name = name }); break;
                    case SiamRequestDirectiveType.Put: directives.Add(new SiamPut() { Name = name, Value = (string)element.Attribute("value") ?? "" }); break;
                    default:
                        SiamExec exec = new SiamExec() { Method = name };
                        foreach (XElement parameter in element.Elements("Parameter"))
                            exec.Parameters.Add(new SiamExecParameter() { Name = (string)parameter.Attribute("name") ?? "", Value = (string)parameter.Attribute("value") ?? "" });
                        directives.Add(exec);
                        break;
                }
            }
            return DocumentDispositionCode.Success;
        }
    }
}
