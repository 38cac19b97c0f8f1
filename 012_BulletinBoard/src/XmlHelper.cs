/*
 * Extension helpers over LINQ to XML and XmlDocument for reading and writing settings. The append
 * and write helpers format numbers with one shared culture-independent NumberFormatInfo, and the
 * ReadElement readers parse with the same instance, so values round-trip across machine cultures.
 * The readers catch every exception, so a missing child, a null parent or bad text gives the
 * caller's default. Child lookups match only direct children by local name, ignoring namespaces.
 * The rest load or serialize whole documents and elements to files and strings.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using XElement = System.Xml.Linq.XElement;
using XAttribute = System.Xml.Linq.XAttribute;
using XContainer = System.Xml.Linq.XContainer;
using XNode = System.Xml.Linq.XNode;
using XName = System.Xml.Linq.XName;
using XDocument = System.Xml.Linq.XDocument;
using SaveOptions = System.Xml.Linq.SaveOptions;

/// <summary>
/// ヘルパー
/// </summary>
static class XmlHelper
{
    /// <summary>
    /// Always adds a new child, even when one with the same name exists; WriteElement updates
    /// instead.
    /// </summary>
    public static XElement AppendElement(this XElement element, string name)
    {
        var tmp = new XElement(name);
        element.Add(tmp);
        return tmp;
    }

    public static XElement AppendElement(this XElement element, string name, string value)
    {
        var tmp = new XElement(name, value);
        element.Add(tmp);
        return tmp;
    }

    /// <summary>
    /// For example, 1.5 is written as "1.5" whatever the thread culture is, and ReadElementDouble
    /// reads it back with the same format.
    /// </summary>
    public static XElement AppendElement(this XElement element, string name, double value)
    {
        string str = value.ToString(_parseNumberFormat);
        return AppendElement(element, name, str);
    }

    public static XElement AppendElement(this XElement element, string name, int value)
    {
        string str = value.ToString(_parseNumberFormat);
        return AppendElement(element, name, str);
    }

    /// <summary>
    /// Writes True or False, which ReadElementBool accepts in any case.
    /// </summary>
    public static XElement AppendElement(this XElement element, string name, bool value)
    {
        string str = value.ToString();
        return AppendElement(element, name, str);
    }

    /// <summary>
    /// Updates the first direct child with this local name or appends a new one; later duplicates
    /// are left unchanged.
    /// </summary>
    public static void WriteElement(this XElement element, string name, string value)
    {
        XElement tmp = element.SelectSingleNode(name);
        if (tmp is XElement == false)
        {
            tmp = new XElement(name, value);
            element.Add(tmp);
            return;
        }
        tmp.Value = value;
    }

    public static void WriteElement(this XElement element, string name, double value)
    {
        string str = value.ToString(_parseNumberFormat);
        WriteElement(element, name, str);
    }

    public static void WriteElement(this XElement element, string name, int value)
    {
        string str = value.ToString(_parseNumberFormat);
        WriteElement(element, name, str);
    }

    public static void WriteElement(this XElement element, string name, bool value)
    {
        string str = value.ToString();
        WriteElement(element, name, str);
    }

    /// <summary>
    /// Gives the child's full text, including text inside nested elements, or defaultValue when the
    /// child is missing or parentElement is null.
    /// </summary>
    public static string ReadElementText(this XElement parentElement, string name, string defaultValue = null)
    {
        try
        {
            XElement element = parentElement.SelectSingleNode(name);
            if (element == null)
            {
                return defaultValue;
            }

            return element.Value;
        }
        catch (System.Exception)
        {
            return defaultValue;
        }
    }

    public static double ReadElementDouble(this XElement parentElement, string name, double defaultValue)
    {
        try
        {
            string value = parentElement.ReadElementText(name, null);
            if (value == null)
            {
                return defaultValue;
            }
            // An empty element gives empty text, which fails to parse and so also returns
            // defaultValue.
            return double.Parse(value, _parseNumberFormat);
        }
        catch (System.Exception)
        {
            return defaultValue;
        }
    }

    public static int ReadElementInt(this XElement parentElement, string name, int defaultValue)
    {
        try
        {
            string value = parentElement.ReadElementText(name, null);
            if (value == null)
            {
                return defaultValue;
            }
            return int.Parse(value, _parseNumberFormat);
        }
        catch (System.Exception)
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Accepts True or False in any case, then any integer (0 gives false and any other value true,
    /// so "2" gives true), then whatever bool.Parse accepts; anything else returns defaultValue.
    /// </summary>
    public static bool ReadElementBool(this XElement parentElement, string name, bool defaultValue)
    {
        try
        {
            string value = parentElement.ReadElementText(name, null);
            if (value == null)
            {
                return defaultValue;
            }
            string trimValue = value;
            if (0 == string.Compare(bool.TrueString, trimValue, true))
            {
                return true;
            }
            else if (0 == string.Compare(bool.FalseString, trimValue, true))
            {
                return false;
            }
            int intValue;
            if (int.TryParse(trimValue, out intValue))
            {
                return 0 == intValue ? false : true;
            }
            return bool.Parse(trimValue);
        }
        catch (System.Exception)
        {
            return defaultValue;
        }
    }

    public static long ReadElementLong(this XElement parentElement, string name, long defaultValue)
    {
        try
        {
            string value = parentElement.ReadElementText(name, null);
            if (value == null)
            {
                return defaultValue;
            }
            return long.Parse(value, _parseNumberFormat);
        }
        catch (System.Exception)
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Checks only direct children, not deeper descendants, and returns the first match. The catch
    /// also covers a null element, so lookups chained from a missing parent yield null instead of
    /// throwing.
    /// </summary>
    public static XElement SelectSingleNode(this XContainer element, string name)
    {
        try
        {
            foreach (var node in element.Nodes())
            {
                var e = node as XElement;
                if (e != null)
                {
                    if (e.Name.LocalName == name)
                        return e;
                }
            }
        }
        catch
        { }
        return null;
    }

    /// <summary>
    /// There is no catch here, so a null container throws; an empty list means no match.
    /// </summary>
    public static List<XElement> SelectNodes(this XContainer element, string name)
    {
        List<XElement> list = new List<XElement>();
        foreach (var node in element.Nodes())
        {
            var e = node as XElement;
            if (e != null)
            {
                if (e.Name.LocalName == name)
                    list.Add(e);
            }
        }
        return list;
    }

    public static void AppendChild(this XContainer element, XElement child)
    {
        element.Add(child);
    }

    /// <summary>
    /// Updates an existing attribute in place, otherwise adds a new one.
    /// </summary>
    public static void SetAttribute(this XElement element, string name, string value)
    {
        XAttribute attr = element.Attribute(name);
        if (attr != null)
        {
            attr.Value = value;
            return;
        }

        XAttribute a = new XAttribute(name, value);
        element.Add(a);
    }
    public static string GetAttribute(this XElement element, string name)
    {
        XAttribute attr = element.Attribute(name);
        if (attr != null)
            return attr.Value;
        return null;
    }

    public static bool HasAttribute(this XElement element, string name)
    {
        XAttribute attr = element.Attribute(name);
        if (attr != null)
            return true;
        return false;
    }

    /// <summary>
    /// False when the attribute is missing; the string comparison uses the current culture,
    /// ignoring case only when ignoreCase is true.
    /// </summary>
    public static bool CompareAttribute(this XElement element, string name, string value, bool ignoreCase)
    {
        XAttribute attr = element.Attribute(name);
        return attr != null &&
            0 == string.Compare(attr.Value, value, ignoreCase);
    }

    /// <summary>
    /// The doc argument is not used, and the new element is not attached to any document.
    /// </summary>
    public static XElement CreateElement(this XDocument doc, string name)
    {
        return new XElement(name);
    }

    /// <summary>
    /// Clearing XmlResolver stops the reader from resolving external resources referenced by the
    /// file; the reader is disposed before the document is returned.
    /// </summary>
    public static XDocument LoadDocument(string path)
    {
        XDocument doc = null;
        using (XmlTextReader reader = new XmlTextReader(path))
        {
            reader.XmlResolver = null;
            doc = XDocument.Load(reader);
        }
        return doc;
    }

    /// <summary>
    /// Deserialize stores a failed gadget's XML through this, including the element itself.
    /// </summary>
    public static string SaveElement(this XElement element)
    {
        var stringWriter = new StringWriter();
        element.Save(stringWriter);
        return stringWriter.ToString();
    }

    // 自分自身を含める
    public static string WriteToString(this XElement element)
    {
        var stringWriter = new StringWriter();
        var writer = new XmlTextWriter(stringWriter);
        element.WriteTo(writer);
        return stringWriter.ToString();
    }

    public static string WriteToString(this XDocument doc)
    {
        var stringWriter = new StringWriter();
        var writer = new XmlTextWriter(stringWriter);
        doc.WriteTo(writer);
        return stringWriter.ToString();
    }

    // 自分自身を除く
    public static string InnerXml(this XElement element)
    {
        var stringWriter = new StringWriter();
        var writer = new XmlTextWriter(stringWriter);
        foreach (XNode node in element.Nodes())
        {
            node.WriteTo(writer);
        }
        return stringWriter.ToString();
    }

    /// <summary>
    /// Tries the local name first, then the expanded name, so a namespaced element also matches a
    /// string in {namespace}local form.
    /// </summary>
    public static bool IsNameEqual(this XElement element, string name)
    {
        if (element.Name.LocalName == name)
            return true;
        if (element.Name == name)
            return true;
        return false;
    }

    public static void SaveRootElement(this XElement rootElement, string fileName)
    {
        XDocument doc = new XDocument(rootElement);
        doc.Save(fileName);
    }

    /// <summary>
    /// Unlike the overload that takes a root name, load exceptions propagate and any root name is
    /// accepted.
    /// </summary>
    public static XElement LoadRootElement(string path)
    {
        XDocument doc = XDocument.Load(path);
        return doc.Root;
    }

    public static XmlDocument LoadXmlDocument(string path)
    {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.Load(path);
        return doc;
    }

    public static XmlDocument ParseXmlDocument(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(xml);
        return doc;
    }

    /// <summary>
    /// Collects node itself and then each following sibling in order; children are not visited, and
    /// a null node gives an empty list.
    /// </summary>
    public static List<XmlNode> DescendantNodes(this XmlNode node)
    {
        var list = new List<XmlNode>();
        for (var x = node; x != null; x = x.NextSibling)
        {
            list.Add(x);
        }
        return list;
    }

    /// <summary>
    /// Compares the qualified name with any prefix first, then the local name, so an element p:Item
    /// matches both "p:Item" and "Item".
    /// </summary>
    public static bool IsNameEqual(this XmlElement element, string name)
    {
        if (element.Name == name)
            return true;
        if (element.LocalName == name)
            return true;
        return false;
    }

    public static string WriteToString(this XmlElement element)
    {
        return element.OuterXml;
    }

    public static string SaveToString(this XDocument doc)
    {
        MemoryStream stream = new MemoryStream();
        XmlWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
        doc.Save(writer);
        // Flush pushes buffered bytes into the stream, and the Seek back to 0 lets the reader
        // start at the beginning; otherwise ReadToEnd would start at the end and return an empty
        // string.
        writer.Flush();
        stream.Seek(0, SeekOrigin.Begin);
        StreamReader reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// SaveOptions.None gives indented output, unlike the unindented text of SaveToString.
    /// </summary>
    public static string SaveToStringFormat(this XDocument doc)
    {
        using (var stream = new StringWriter())
        {
            doc.Save(stream, SaveOptions.None);
            return stream.ToString();
        }
    }

    public static string SaveToStringFormat(this XElement doc)
    {
        using (var stream = new StringWriter())
        {
            doc.Save(stream, SaveOptions.None);
            return stream.ToString();
        }
    }

    /// <summary>
    /// Returns null when the file is missing, cannot be parsed, or has a root element with a
    /// different name; load errors are logged, not thrown.
    /// </summary>
    public static XElement LoadRootElement(string path, string rootElementName)
    {
        if (File.Exists(path))
        {
            try
            {
                XDocument doc = null;
                using (XmlTextReader reader = new XmlTextReader(path))
                {
                    reader.XmlResolver = null;
                    doc = XDocument.Load(reader);
                }
                return doc.SelectSingleNode(rootElementName);
            }
            catch (System.Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }
        return null;
    }

    /// <summary>
    /// Exposes the shared instance so other code parses numbers exactly as these helpers write
    /// them; a new NumberFormatInfo is culture-independent and uses "." as decimal separator.
    /// </summary>
    public static NumberFormatInfo XmlNumberFormatter
    {
        get { return _parseNumberFormat; }
    }

    // 数値解析用のフォーマット
    private static NumberFormatInfo _parseNumberFormat = new NumberFormatInfo();
}
