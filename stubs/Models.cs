// Stand-in for the com.hp.siam framework (not to be had here): request directives, disposition
// codes and the response documents, written as <SiamResponse code=".."><Item .../></SiamResponse>.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace com.hp.siam.models
{
    public enum SiamRequestDirectiveType { Get, Put, Exec }

    public enum DocumentDispositionCode { Success = 0, MalformedDocument = 1, InvalidDirective = 2, RollbackNotSupported = 3 }

    public enum ItemDispositionCode { Success = 0, InvalidParameter = 1 }

    public abstract class SiamDirective
    {
        public static readonly Dictionary<ItemDispositionCode, string> ItemDispositionCodeDictionary = new Dictionary<ItemDispositionCode, string>
        {
            { ItemDispositionCode.Success, "Success" },
            { ItemDispositionCode.InvalidParameter, "Invalid parameter" }
        };
    }

    public class SiamGet : SiamDirective { public string Name; }

    public class SiamPut : SiamDirective { public string Name, Value; }

    public class SiamExecParameter { public string Name, Value; }

    public class SiamExec : SiamDirective
    {
        public string Method;
        public List<SiamExecParameter> Parameters = new List<SiamExecParameter>();
    }

    public class SiamGetItemResponse { public int Code; public string Name, Value, InterpretAs, Info; }

    public class SiamPutItemResponse { public int Code; public string Name, Info; }

    public class SiamExecResponseMethodItem { public int Code; public string Method, Info; }

    public class SiamGetResponse
    {
        public List<SiamGetItemResponse> responses;

        public DocumentDispositionCode toXml(DocumentDispositionCode code, out string xml)
        {
            return SiamResponse.Write(code, responses.Select(r => SiamResponse.Item(r.Code, "name", r.Name, "value", r.Value, "interpretAs", r.InterpretAs, "info", r.Info)), out xml);
        }
    }

    public class SiamPutResponse
    {
        public List<SiamPutItemResponse> responses;

        public DocumentDispositionCode toXml(DocumentDispositionCode code, out string xml)
        {
            return SiamResponse.Write(code, responses.Select(r => SiamResponse.Item(r.Code, "name", r.Name, "info", r.Info)), out xml);
        }
    }

    public class SiamExecResponse
    {
        public List<SiamExecResponseMethodItem> responses;

        public DocumentDispositionCode toXml(DocumentDispositionCode code, out string xml)
        {
            return SiamResponse.Write(code, responses.Select(r => SiamResponse.Item(r.Code, "method", r.Method, "info", r.Info)), out xml);
        }
    }

    static class SiamResponse
    {
        // An item with its code and each named field; a field left null is written empty.
        internal static XElement Item(int code, params string[] fields)
        {
            XElement item = new XElement("Item", new XAttribute("code", code));
            for (int i = 0; i < fields.Length; i += 2)
                item.Add(new XAttribute(fields[i], fields[i + 1] ?? ""));
            return item;
        }

        internal static DocumentDispositionCode Write(DocumentDispositionCode code, IEnumerable<XElement> items, out string xml)
        {
            xml = new XElement("SiamResponse", new XAttribute("code", (int)code), items).ToString(SaveOptions.DisableFormatting);
            return code;
        }
    }
}
