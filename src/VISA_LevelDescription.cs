/// <summary>
/// One level of VISAConst.Levels, read from its ';'-separated string.
/// </summary>
public class VISA_LevelDescription
{
    public int mapWidth;
    public int mapHeigth;
    public int numMissingCards;
    public bool userNeedsToRotate;
    public int instructionIdx;
    public int gamePointsPerItem;
    public int numSights;

    public VISA_LevelDescription(string level)
    {
        string[] parts = level.Split(';');
        mapWidth = int.Parse(parts[0]);
        mapHeigth = int.Parse(parts[1]);
        numMissingCards = int.Parse(parts[2]);
        userNeedsToRotate = int.Parse(parts[3]) != 0;
        instructionIdx = int.Parse(parts[4]);
        gamePointsPerItem = int.Parse(parts[5]);
        numSights = int.Parse(parts[6]);
    }
}
