/*
 * Levels 0 to 8 equal their own numbers; NoLevel, value 9, means none.
 */
namespace Jaltalia.Office.Word
{
    public enum WordOutlineLevel
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,
        NoLevel = 9
    }
}
