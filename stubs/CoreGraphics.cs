// Stand-in for the iOS CoreGraphics namespace: points, sizes and rectangles in points.
namespace CoreGraphics;

public readonly record struct CGPoint(double X, double Y);

public readonly record struct CGSize(double Width, double Height);

public readonly record struct CGRect(double X, double Y, double Width, double Height)
{
    public CGSize Size => new(Width, Height);
}
