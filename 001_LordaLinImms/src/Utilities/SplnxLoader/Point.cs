/*
 * Two float coordinates stored as XML elements; the constructor takes integers and widens them.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public struct Point
{
    [XmlElement]
    public float X { get; set; }

    [XmlElement]
    public float Y { get; set; }

    public Point(int x, int y)
    {
        X = x;
        Y = y;
    }
}
