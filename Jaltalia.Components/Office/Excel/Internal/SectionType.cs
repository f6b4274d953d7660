/*
 * Names the three horizontal positions a section can take: left, center, right.
 */
namespace Jaltalia.Office.Excel.Internal
{
    internal enum SectionType
    {
        Left,
        Center,
        Right
    }
}
