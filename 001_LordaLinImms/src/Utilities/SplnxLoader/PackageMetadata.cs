/*
 * Describes a package with a format version, user, view and document names, a timestamp, and a
 * width and height, and reads and writes it as XML through XmlSerializer. SplnxParserSelector
 * picks a parser from its Version string, so Empty (1.1) selects the V1 parser and Default (1.4)
 * selects the V3 parser. Two instances are equal when all seven properties are equal.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public class PackageMetadata
{
    /// <summary>
    /// Each access builds a new instance, so a caller that changes the result does not affect later
    /// reads.
    /// </summary>
    internal static PackageMetadata Empty => new PackageMetadata
    {
        Version = "1.1"
    };

    public static PackageMetadata Default => new PackageMetadata
    {
        Version = "1.4"
    };

    [XmlElement]
    public string Version { get; set; }

    [XmlElement]
    public string UserName { get; set; }

    [XmlElement]
    public string View { get; set; }

    [XmlElement]
    public string Document { get; set; }

    [XmlElement]
    public DateTime TimeStamp { get; set; }

    [XmlElement]
    public double Width { get; set; }

    [XmlElement]
    public double Height { get; set; }

    public static PackageMetadata Load(Stream stream)
    {
        var s = new XmlSerializer(typeof (PackageMetadata));
        return (PackageMetadata) s.Deserialize(stream);
    }

    public void Save(Stream stream)
    {
        // This uses the runtime type, so a derived instance is written with its own members, while
        // Load always reads the XML back as PackageMetadata.
        var s = new XmlSerializer(GetType());
        s.Serialize(stream, this);
    }

    private bool Equals(PackageMetadata other)
    {
        return string.Equals(Version, other.Version) && string.Equals(UserName, other.UserName)
            && string.Equals(View, other.View) && string.Equals(Document, other.Document) && TimeStamp.Equals(other.TimeStamp)
            && Width.Equals(other.Width) && Height.Equals(other.Height);
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        // Requiring the exact same runtime type keeps a derived instance from being equal to a
        // base one.
        return obj.GetType() == GetType() && Equals((PackageMetadata) obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // A null string adds 0 to the hash; each step multiplies by 397 and XORs in the next
            // field, and unchecked lets the product wrap around.
            var hashCode = (Version != null ? Version.GetHashCode() : 0);
            hashCode = (hashCode*397) ^ (UserName != null ? UserName.GetHashCode() : 0);
            hashCode = (hashCode*397) ^ (View != null ? View.GetHashCode() : 0);
            hashCode = (hashCode*397) ^ (Document != null ? Document.GetHashCode() : 0);
            hashCode = (hashCode*397) ^ TimeStamp.GetHashCode();
            hashCode = (hashCode*397) ^ Width.GetHashCode();
            hashCode = (hashCode*397) ^ Height.GetHashCode();
            return hashCode;
        }
    }
}
