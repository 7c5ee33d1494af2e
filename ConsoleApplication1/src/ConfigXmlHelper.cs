/*
 * Reads integer attributes from XML elements for configuration. The attribute name arrives as a
 * native null-terminated sbyte pointer. Each getter returns the parsed value, or the caller's
 * default when the attribute is absent or its text fails to parse; a parse failure also appends a
 * message to lastError. Dispose closes the XML reader and file stream if they are set.
 */
using System;
using System.IO;
using System.Xml;

internal class ConfigXmlHelper : IDisposable
{
    protected string lastError;
    protected XmlElement m_xelem;
    protected unsafe ConfigExecHelper* m_pluginFuncs;
    protected FileStream fileStream;
    protected XmlReader xmlReader;

    public unsafe ConfigXmlHelper(ConfigExecHelper* pluginFuncs)
    {
        m_pluginFuncs = pluginFuncs;
        fileStream = null;
        xmlReader = null;
    }

    protected virtual void Dispose(bool disposing)
    {
        // Streams are closed only when disposing is true.
        if (disposing)
            CloseStreams();
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void CloseStreams()
    {
        if (xmlReader != null)
            xmlReader.Close();
        if (fileStream != null)
            fileStream.Close();
    }

    protected unsafe uint getUintAttr(XmlElement element, sbyte* name, uint default_val)
    {
        // new string(sbyte*) reads up to the first zero byte, so name must point to a
        // null-terminated buffer.
        string attrName = new string(name);
        XmlAttributeCollection attributes = element.Attributes;
        if (attributes.GetNamedItem(attrName) != null)
        {
            string value = attributes.GetNamedItem(attrName).Value;
            uint result;
            if (uint.TryParse(value, out result))
                return result;
            // Messages are appended with no separator, so several failures run together in
            // lastError.
            this.lastError = this.lastError + "Invalid value of attribute " + attrName + ": \"" + value + "\"";
        }
        return default_val;
    }

    protected unsafe int getSignedIntAtr(XmlElement element, sbyte* name, int default_val)
    {
        string attrName = new string(name);
        XmlAttributeCollection attributes = element.Attributes;
        if (attributes.GetNamedItem(attrName) != null)
        {
            string value = attributes.GetNamedItem(attrName).Value;
            int result;
            // Unlike getUintAttr, a leading minus is accepted here, so "-1" yields -1 rather than
            // the default.
            if (int.TryParse(value, out result))
                return result;
            this.lastError = this.lastError + "Invalid value of attribute " + attrName + ": \"" + value + "\"";
        }
        return default_val;
    }
}
