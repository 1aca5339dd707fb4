using System.Collections.Generic;

/// <summary>
/// One cell of the city map: the roads leaving it to the four sides, the sight on it and the token.
/// </summary>
public class CityMapCard
{
    public enum ConnectionKind
    {
        noConnected,
        bothDirs
    }

    public int x;
    public int y;
    private int mapWidth;
    private int mapHeight;
    private List<CityMapCard> map;

    /// <summary>top, right, bottom, left</summary>
    public ConnectionKind[] connections = new ConnectionKind[4];
    /// <summary>The step in x and y to the neighbouring cell on each side (top, right, bottom, left).</summary>
    public static readonly int[] DX = { 0, 1, 0, -1 };
    public static readonly int[] DY = { -1, 0, 1, 0 };
    public bool hasToken;
    public bool isStartPoint;
    public bool isGoalPoint;
    public int sightAtPlaceIdx = -1;

    public CityMapCard(int x, int y, int mapWidth, int mapHeight, List<CityMapCard> map = null)
    {
        this.x = x;
        this.y = y;
        this.mapWidth = mapWidth;
        this.mapHeight = mapHeight;
        this.map = map;
    }

    /// <summary>
    /// The card reached over the road to each side (top, right, bottom, left), null where no road
    /// joins both cards.
    /// </summary>
    public List<CityMapCard> Neighbors
    {
        get
        {
            List<CityMapCard> res = new List<CityMapCard>();
            for (int side = 0; side < 4; side++)
            {
                int nx = x + DX[side];
                int ny = y + DY[side];
                CityMapCard other = null;
                if ((map != null) && (nx >= 0) && (ny >= 0) && (nx < mapWidth) && (ny < mapHeight) &&
                    (connections[side] != ConnectionKind.noConnected))
                {
                    other = map[ny * mapWidth + nx];
                    if (other.connections[(side + 2) % 4] == ConnectionKind.noConnected)
                        other = null;
                }
                res.Add(other);
            }
            return res;
        }
    }
}
