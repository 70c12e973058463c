namespace VELDELIA.RevitServices;

/// <summary>A point of a pattern segment, in feet. A class, so a segment's end can be moved in place.</summary>
internal class PatternPoint
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    public PatternPoint(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public PatternPoint Clone() => new PatternPoint(X, Y, Z);
}

/// <summary>One dash of a pattern line: a positive stroke draws, a negative one is a gap.</summary>
internal class PatternPen
{
    public double Stroke { get; }

    public PatternPen(double stroke)
    {
        Stroke = stroke;
    }
}
