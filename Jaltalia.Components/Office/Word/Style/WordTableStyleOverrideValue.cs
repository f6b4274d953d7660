/*
 * Table regions a style override can target. Values run 0 to 12 without gaps, one per region,
 * ending with the four corner cells.
 */
namespace Jaltalia.Office.Word.Style
{
    public enum WordTableStyleOverrideValue
    {
        FirstRow = 0,
        LastRow = 1,
        WholeTable = 2,
        FirstColumn = 3,
        LastColumn = 4,
        Band1Vertical = 5,
        Band2Vertical = 6,
        Band1Horizontal = 7,
        Band2Horizontal = 8,
        NortheastCell = 9,
        NorthwestCell = 10,
        SoutheastCell = 11,
        SouthwestCell = 12
    }
}
