/*
 * Holds a rectangle as four public, mutable doubles for its position and size, filled in by the
 * constructor.
 */
namespace ZalreVo
{
    public class HandyRect
    {
        public double X, Y, Width, Height;
        public HandyRect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

}
