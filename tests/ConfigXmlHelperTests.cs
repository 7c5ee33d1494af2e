/*
 * Exercises ConfigXmlHelper through a nested subclass that exposes its protected error text and
 * streams, and wraps its attribute readers so they take .NET strings. The attribute tests check
 * that a missing attribute or an unparsable value yields the caller's default, and that only the
 * unparsable case records a message. The dispose test checks that both streams the subclass opened
 * end up closed.
 */
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

public class ConfigXmlHelperTests
{
    unsafe class Reader : ConfigXmlHelper
    {
        /// <summary>
        /// Passes null as the plug-in function table, since these tests use only the attribute
        /// readers and Dispose.
        /// </summary>
        public Reader() : base(null) { }
        public string Error { get { return lastError; } }
        public FileStream File { get { return fileStream; } }
        public XmlReader Xml { get { return xmlReader; } }

        public void Open(string path)
        {
            fileStream = new FileStream(path, FileMode.Open);
            xmlReader = XmlReader.Create(fileStream);
        }

        public uint Uint(XmlElement e, string name, uint def)
        {
            // Appends a terminating zero byte because the helper takes a C-style name, and the
            // array stays pinned only while the call runs.
            fixed (byte* p = Encoding.ASCII.GetBytes(name + "\0")) return getUintAttr(e, (sbyte*)p, def);
        }

        public int Int(XmlElement e, string name, int def)
        {
            fixed (byte* p = Encoding.ASCII.GetBytes(name + "\0")) return getSignedIntAtr(e, (sbyte*)p, def);
        }
    }

    static XmlElement Element(string xml)
    {
        var doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc.DocumentElement;
    }

    [Fact]
    public void GetUintAttr()
    {
        var r = new Reader();
        var e = Element("<cfg width=\"12\" bad=\"-1\"/>");
        Assert.Equal(12u, r.Uint(e, "width", 5));
        Assert.Equal(5u, r.Uint(e, "height", 5));
        Assert.Null(r.Error);
        // For an unsigned attribute "-1" is rejected, so the default 5 comes back and the message
        // quotes the raw text.
        Assert.Equal(5u, r.Uint(e, "bad", 5));
        Assert.Equal("Invalid value of attribute bad: \"-1\"", r.Error);
    }

    [Fact]
    public void GetSignedIntAtr()
    {
        var r = new Reader();
        var e = Element("<cfg offset=\"-1\" bad=\"x\"/>");
        Assert.Equal(-1, r.Int(e, "offset", 7));
        Assert.Null(r.Error);
        Assert.Equal(7, r.Int(e, "bad", 7));
        Assert.Equal("Invalid value of attribute bad: \"x\"", r.Error);
    }

    [Fact]
    public void DisposeClosesStreams()
    {
        string path = Path.GetTempFileName();
        System.IO.File.WriteAllText(path, "<cfg/>");
        var r = new Reader();
        r.Open(path);
        r.Dispose();
        Assert.False(r.File.CanRead);
        Assert.Equal(ReadState.Closed, r.Xml.ReadState);
    }
}
