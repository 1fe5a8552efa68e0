/*
 * Carries a connection's ID and two angles, Azimuth and Altitude, as XML attributes.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public class Connection
{
    [XmlAttribute]
    public int Id { get; set; }

    [XmlAttribute]
    public double Azimuth { get; set; }

    [XmlAttribute]
    public double Altitude { get; set; }
}
