/*
 * Plain pair of integer coordinates, x then y, in sequential layout.
 */
namespace Jaltalia.Windows.Forms.Runtime.InteropServices.Internal
{
    internal struct Point
    {
        internal int x;
        internal int y;
    }
}
