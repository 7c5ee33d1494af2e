// Example of a config reader built on ConfigXmlHelper: reads the unsigned "width" and the signed
// "offset" attribute of the root element of the XML file named on the command line.
using System;
using System.IO;
using System.Text;
using System.Xml;

internal unsafe class ExampleConfig : ConfigXmlHelper
{
    public ExampleConfig(ConfigExecHelper* pluginFuncs, string path) : base(pluginFuncs)
    {
        fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
        xmlReader = XmlReader.Create(fileStream);
        XmlDocument doc = new XmlDocument();
        doc.Load(xmlReader);
        m_xelem = doc.DocumentElement;
    }

    public void Print()
    {
        fixed (byte* width = Encoding.ASCII.GetBytes("width\0"))
        fixed (byte* offset = Encoding.ASCII.GetBytes("offset\0"))
        {
            Console.WriteLine("width: " + getUintAttr(m_xelem, (sbyte*)width, 10));
            Console.WriteLine("offset: " + getSignedIntAtr(m_xelem, (sbyte*)offset, 0));
        }
        Console.WriteLine("lastError: " + lastError);
    }

    static void Main(string[] args)
    {
        ConfigExecHelper pluginFuncs = new ConfigExecHelper();
        using (ExampleConfig config = new ExampleConfig(&pluginFuncs, args[0]))
            config.Print();
    }
}
