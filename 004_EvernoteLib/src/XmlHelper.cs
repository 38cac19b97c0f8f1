/*
 * Extension helpers over LINQ to XML and XmlDocument for building, reading, writing and loading
 * small XML files. Element lookups compare the local name only, ignore namespaces, and look at
 * direct children, not deeper descendants. The typed readers fall back to a caller-supplied
 * default when an element is missing or does not parse. Numbers are formatted and parsed with one
 * culture-independent NumberFormatInfo so the text does not depend on the thread culture. Several
 * loaders set XmlResolver to null so that external resources named in a document are not fetched.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Globalization;

/// <summary>
/// http://msdn.microsoft.com/en-us/library/bb669152(v=vs.100).aspx
/// </summary>
internal static class XmlHelper
{
    #region public static XElement AppendElement

    /// <summary>
    /// Returns the new child rather than the parent, so calls can build nested elements.
    /// </summary>
    public static XElement AppendElement(this XElement element, string name)
    {
        XElement child = new XElement(name);
        element.Add(child);
        return child;
    }

    public static XElement AppendElement(this XElement element, string name, string value)
    {
        XElement child = new XElement(name, value);
        element.Add(child);
        return child;
    }

    /// <summary>
    /// Formats with the shared format info, so 1.5 is written as "1.5" whatever the current
    /// culture.
    /// </summary>
    public static XElement AppendElement(this XElement element, string name, double value)
    {
        string val = value.ToString(_parseNumberFormat);
        return AppendElement(element, name, val);
    }

    public static XElement AppendElement(this XElement element, string name, int value)
    {
        string val = value.ToString(_parseNumberFormat);
        return AppendElement(element, name, val);
    }

    /// <summary>
    /// Writes "True" or "False", which ReadElementBool accepts case-insensitively.
    /// </summary>
    public static XElement AppendElement(this XElement element, string name, bool value)
    {
        string val = value.ToString();
        return AppendElement(element, name, val);
    }

    #endregion

    #region public static void WriteElement

    /// <summary>
    /// Updates only the first direct child whose local name matches; further children with the same
    /// name are left alone. With no match, a new child is appended.
    /// </summary>
    public static void WriteElement(this XElement element, string name, string value)
    {
        XElement child = element.SelectSingleNode(name);
        if (null == child)
        {
            child = new XElement(name, value);
            element.Add(child);
        }
        else
        {
            child.Value = value;
        }
    }

    public static void WriteElement(this XElement element, string name, double value)
    {
        string val = value.ToString(_parseNumberFormat);
        WriteElement(element, name, val);
    }

    public static void WriteElement(this XElement element, string name, int value)
    {
        string val = value.ToString(_parseNumberFormat);
        WriteElement(element, name, val);
    }

    public static void WriteElement(this XElement element, string name, bool value)
    {
        string val = value.ToString();
        WriteElement(element, name, val);
    }

    #endregion

    #region public static string ReadElementString

    /// <summary>
    /// A missing child gives the default, but a present empty element gives an empty string, not
    /// the default.
    /// </summary>
    public static string ReadElementText(this XElement parentElement, string name, string defaultValue)
    {
        try
        {
            XElement child = parentElement.SelectSingleNode(name);
            if (null == child)
            {
                return defaultValue;
            }

            return child.Value;
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Parse failures, including empty text, are caught and give the default.
    /// </summary>
    public static double ReadElementDouble(this XElement parentElement, string name, double defaultValue)
    {
        try
        {
            string text = ReadElementText(parentElement, name, null);

            if (null == text)
            {
                return defaultValue;
            }

            return double.Parse(text, _parseNumberFormat);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public static int ReadElementInt(this XElement parentElement, string name, int defaultValue)
    {
        try
        {
            string text = ReadElementText(parentElement, name, null);

            if (null == text)
            {
                return defaultValue;
            }

            return int.Parse(text, _parseNumberFormat);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Tries case-insensitive "True" or "False" first, then an integer where any nonzero value is
    /// true ("2" gives true, "0" false), then bool.Parse; if that throws, the default is returned.
    /// </summary>
    public static bool ReadElementBool(this XElement parentElement, string name, bool defaultValue)
    {
        try
        {
            string text = ReadElementText(parentElement, name, null);

            if (null == text)
            {
                return defaultValue;
            }

            string text2 = text;
            if (0 == String.Compare(bool.TrueString, text2, true))
            {
                return true;
            }

            if (0 == String.Compare(bool.FalseString, text2, true))
            {
                return false;
            }

            int value;
            if (int.TryParse(text2, out value))
            {
                return 0 != value;
            }

            return bool.Parse(text2);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public static long ReadElementLong(this XElement parentElement, string name, long defaultValue)
    {
        try
        {
            string text = ReadElementText(parentElement, name, null);

            if (null == text)
            {
                return defaultValue;
            }

            return long.Parse(text, _parseNumberFormat);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    #endregion

    #region XElement SelectXXXX

    /// <summary>
    /// Searches only the direct children of element and matches the local name, so "a" finds both a
    /// and ns:a. On an XDocument the only child element is the root, which is how LoadRootElement
    /// checks the root's name. Any exception is swallowed and gives null.
    /// </summary>
    public static XElement SelectSingleNode(this XContainer element, string name)
    {
        try
        {
            foreach (var node in element.Nodes())
            {
                var xelement = node as XElement;
                if (null != xelement && xelement.Name.LocalName == name)
                {
                    return xelement;
                }
            }
        }
        catch
        {
        }

        return null;
    }

    /// <summary>
    /// Collects every matching direct child in document order and returns an empty list when none
    /// match.
    /// </summary>
    public static List<XElement> SelectNodes(this XContainer element, string name)
    {
        List<XElement> elements = new List<XElement>();
        foreach (var node in element.Nodes())
        {
            var xelement = node as XElement;
            if (null != xelement && xelement.Name.LocalName == name)
            {
                elements.Add(xelement);
            }
        }

        return elements;
    }

    #endregion

    public static void AppendChild(this XContainer element, XElement child)
	{
        element.Add(child);
	}

    /// <summary>
    /// Updates the existing attribute in place, or adds a new one when it is absent.
    /// </summary>
    public static void SetAttribute(this XElement element, string name, string value)
    {
        XAttribute attr = element.Attribute(name);
        if (null != attr)
        {
            attr.Value = value;
            return;
        }

        XAttribute att = new XAttribute(name, value);
        element.Add(att);
    }

    public static string GetAttribute(this XElement element, string name)
    {
        XAttribute attr = element.Attribute(name);
        if (null != attr)
        {
            return attr.Value;
        }
        return null;
    }

    public static bool HasAttribute(this XElement element, string name)
    {
        XAttribute attr = element.Attribute(name);
        if (null != attr)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A missing attribute gives false; otherwise the values are compared with String.Compare,
    /// case-insensitive when ignoreCase is set.
    /// </summary>
    public static bool CompareAttribute(this XElement element, string name, string value, bool ignoreCase)
    {
        XAttribute attr = element.Attribute(name);
        return ((null != attr) && (0 == String.Compare(attr.Value, value, ignoreCase)));
    }

    #region public static XElement/XDocument

    /// <summary>
    /// The document argument is not used; the new element is not attached to anything.
    /// </summary>
    public static XElement CreateElement(this XDocument doc, string name)
    {
        return new XElement(name);
    }

    /// <summary>
    /// Clearing XmlResolver keeps the reader from resolving external entities or DTDs the file
    /// refers to.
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
    /// XElement.Save writes an XML declaration first, while WriteToString below writes only the
    /// element markup.
    /// </summary>
    public static string SaveElement(this XElement element)
    {
        using (StringWriter sw = new StringWriter())
        {
            element.Save(sw);

            return sw.ToString();
        }
    }

    public static string WriteToString(this XElement element)
    {
        using (StringWriter sw = new StringWriter())
        using (XmlTextWriter writer = new XmlTextWriter(sw))
        {
            element.WriteTo(writer);
            return sw.ToString();
        }
    }

    public static string WriteToString(this XDocument doc)
    {
        using (StringWriter sw = new StringWriter())
        using (XmlTextWriter writer = new XmlTextWriter(sw))
        {
            doc.WriteTo(writer);
            return sw.ToString();
        }
    }

    /// <summary>
    /// Writes only the child nodes, without the element's own start and end tags.
    /// </summary>
    public static string InnerXml(this XElement element)
    {
        using (StringWriter sw = new StringWriter())
        using (XmlTextWriter tw = new XmlTextWriter(sw))
        {
            foreach (var node in element.Nodes())
            {
                node.WriteTo(tw);
            }
            return sw.ToString();
        }
    }
    #endregion public static XElement/XDocument

    /// <summary>
    /// Tries the local name first, then the full XName, so a "{namespace}name" string also matches.
    /// </summary>
    public static bool IsNameEqual(this XElement element, string name)
    {
        if (element.Name.LocalName == name)
        {
            return true;
        }

        if (element.Name == name)
        {
            return true;
        }
        
        return false;
    }

    public static void SaveRootElement(this XElement rootElement, string fileName)
    {
        XDocument doc = new XDocument(new object[]
            {
                rootElement
            }
        );

        doc.Save(fileName);
    }

    public static XElement LoadRootElement(string path)
    {
        XDocument doc = XDocument.Load(path);
        return doc.Root;
    }

    public static System.Xml.XmlDocument LoadXmlDocument(string path)
    {
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        doc.XmlResolver = null;
        doc.Load(path);
        return doc;
    }

    public static System.Xml.XmlDocument ParseXmlDocument(string xml)
    {
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(xml);
        return doc;
    }

    /// <summary>
    /// Collects the given node and each following sibling in order, not its children; a null node
    /// gives an empty list.
    /// </summary>
    public static List<XmlNode> DescendantNodes(this XmlNode node)
    {
        List<XmlNode> list = new List<XmlNode>();
        XmlNode nd = node;
        while (null != nd)
        {
            list.Add(nd);
            nd = nd.NextSibling;
        }
        return list;
    }

    /// <summary>
    /// Matches either the qualified name, prefix included, or the local name alone.
    /// </summary>
    public static bool IsNameEqual(this XmlElement element, string name)
    {
        if (element.Name == name)
        {
            return true;
        }

        if (element.LocalName == name) // "Evernote.WcfClient:pics"
        {
            return true;
        }

        return false;
    }

    public static string WriteToString(this XmlElement element)
    {
        return element.OuterXml;
    }

    /// <summary>
    /// Writes UTF-8 into a memory stream and rewinds it before reading, since the reader would
    /// otherwise start at the end and return nothing.
    /// </summary>
    public static string SaveToString(this XDocument doc)
    {
        MemoryStream ms = new System.IO.MemoryStream();
        XmlWriter tw = new XmlTextWriter(ms, Encoding.UTF8);
        doc.Save(tw);
        tw.Flush();
        ms.Seek(0, SeekOrigin.Begin);
        StreamReader sr = new StreamReader(ms);
        
        return sr.ReadToEnd();
    }

    /// <summary>
    /// SaveOptions.None writes indented output.
    /// </summary>
    public static string SaveToStringFormat(this XDocument doc)
    {
        using (StringWriter sw = new System.IO.StringWriter())
        {
            doc.Save(sw, System.Xml.Linq.SaveOptions.None);
            return sw.ToString();
        }
    }

    public static string SaveToStringFormat(this XElement doc)
    {
        using (StringWriter sw = new System.IO.StringWriter())
        {
            doc.Save(sw, System.Xml.Linq.SaveOptions.None);
            return sw.ToString();
        }
    }

    /// <summary>
    /// Returns null when the file does not exist, cannot be read or parsed (logged), or when its
    /// root element's local name differs from rootElementName.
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
                XElement root = doc.SelectSingleNode(rootElementName);
                return root;
            }
            catch (System.Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        return null;
    }

    /// <summary>
    /// Created with new, which gives culture-independent settings; every number formatting and
    /// parsing call here shares this one instance.
    /// </summary>
    private static NumberFormatInfo _parseNumberFormat = new NumberFormatInfo();

    public static NumberFormatInfo XmlNumberFormatter
    {
        get
        {
            return _parseNumberFormat;
        }
    }
}
