/*
 * Runs XPath queries and XSLT transforms over XML read from a stream or a file. An instance parses
 * its stream once into a read-only XPathDocument, so several queries share that parse; the static
 * overloads build a throwaway instance for each query.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Util
{
    public class XML
    {
        private readonly XPathNavigator navigator;

        public XML(Stream stream)
        {
            navigator = new XPathDocument(stream).CreateNavigator();
        }

        public object XPathEvalute(string xpath)
        {
            // Evaluate returns a string, number, boolean or node iterator depending on the
            // expression; string(...) expressions give a string.
            return navigator.Evaluate(xpath);
        }

        public static object XPathEvalute(string path, string xpath)
        {
            using (var stream = File.OpenRead(path))
            {
                return XPathEvalute(stream, xpath);
            }
        }

        public static object XPathEvalute(Stream stream, string xpath)
        {
            return new XML(stream).XPathEvalute(xpath);
        }

        public static string XslTransformToString(Stream stream, string xslt, IDictionary<string, object> parameters = null)
        {
            var transform = new XslCompiledTransform();
            transform.Load(xslt);
            var arguments = new XsltArgumentList();
            if (parameters != null)
            {
                foreach (var p in parameters)
                {
                    arguments.AddParam(p.Key, "", p.Value);
                }
            }
            // The stream passed in is disposed here, so callers must not use it afterwards.
            using (stream)
            using (var writer = new StringWriter())
            {
                transform.Transform(new XPathDocument(stream), arguments, writer);
                return writer.ToString();
            }
        }
    }
}
