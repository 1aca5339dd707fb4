using System.Collections.Generic;
using HAExtensionMethods;

/// <summary>
/// One city map of a level: the cards with their roads, the cells the patient has to fill, the
/// start, the goal, the sights, and the steps of the shortest tour from start over all sights to
/// the goal.
/// </summary>
public class VISATask
{
    public List<CityMapCard> map = new List<CityMapCard>();
    public List<int> cardsToInsertIdx = new List<int>();
    public int numMinSightsSteps;

    public VISATask(int level, VISATrainingSceneScript trainingScene)
    {
        VISA_LevelDescription desc = new VISA_LevelDescription(VISAConst.Levels[level]);
        int w = desc.mapWidth;
        int h = desc.mapHeigth;
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                map.Add(new CityMapCard(x, y, w, h, map));

        // roads: a random spanning tree (every cell reachable), then a few more roads for detours
        bool[] visited = new bool[w * h];
        Stack<int> stack = new Stack<int>();
        stack.Push(0);
        visited[0] = true;
        while (stack.Count > 0)
        {
            int idx = stack.Peek();
            List<int> sides = new List<int>();
            for (int side = 0; side < 4; side++)
            {
                int n = NeighborIdx(idx, side, w, h);
                if (n >= 0 && !visited[n])
                    sides.Add(side);
            }
            if (sides.Count == 0)
            {
                stack.Pop();
                continue;
            }
            int s = sides[UnityEngine.Random.Range(0, sides.Count)];
            int next = NeighborIdx(idx, s, w, h);
            Connect(idx, s, next);
            visited[next] = true;
            stack.Push(next);
        }
        for (int i = 0; i < (w * h) / 4; i++)
        {
            int idx = UnityEngine.Random.Range(0, w * h);
            int side = UnityEngine.Random.Range(0, 4);
            int n = NeighborIdx(idx, side, w, h);
            if (n >= 0)
                Connect(idx, side, n);
        }

        // start, goal and sights on distinct cells
        List<int> cells = new List<int>();
        for (int i = 0; i < map.Count; i++)
            cells.Add(i);
        cells.MultiListShuffle();
        map[cells[0]].isStartPoint = true;
        map[cells[0]].hasToken = true;
        map[cells[1]].isGoalPoint = true;
        for (int i = 0; i < desc.numSights && i + 2 < cells.Count; i++)
            map[cells[i + 2]].sightAtPlaceIdx = i;

        // cells to fill: only cells that one of the four stock pieces (2 to 4 roads) can fill
        cells.MultiListShuffle();
        foreach (int idx in cells)
        {
            if (cardsToInsertIdx.Count >= desc.numMissingCards)
                break;
            int roads = 0;
            foreach (CityMapCard.ConnectionKind c in map[idx].connections)
                if (c != CityMapCard.ConnectionKind.noConnected)
                    roads++;
            if (roads >= 2)
                cardsToInsertIdx.Add(idx);
        }

        numMinSightsSteps = ShortestTour();
    }

    private static int NeighborIdx(int idx, int side, int w, int h)
    {
        int x = idx % w + CityMapCard.DX[side];
        int y = idx / w + CityMapCard.DY[side];
        if (x < 0 || y < 0 || x >= w || y >= h)
            return -1;
        return y * w + x;
    }

    private void Connect(int idx, int side, int other)
    {
        map[idx].connections[side] = CityMapCard.ConnectionKind.bothDirs;
        map[other].connections[(side + 2) % 4] = CityMapCard.ConnectionKind.bothDirs;
    }

    /// <summary>
    /// Breadth-first search over (card, sights seen so far): the fewest steps from the start that
    /// end on the goal with every sight seen.
    /// </summary>
    private int ShortestTour()
    {
        int start = map.FindIndex(c => c.isStartPoint);
        int allSights = 0;
        foreach (CityMapCard c in map)
            if (c.sightAtPlaceIdx >= 0)
                allSights |= 1 << c.sightAtPlaceIdx;
        int[,] dist = new int[map.Count, allSights + 1];
        for (int i = 0; i < map.Count; i++)
            for (int m = 0; m <= allSights; m++)
                dist[i, m] = -1;
        Queue<(int, int)> queue = new Queue<(int, int)>();
        int startMask = map[start].sightAtPlaceIdx >= 0 ? 1 << map[start].sightAtPlaceIdx : 0;
        dist[start, startMask] = 0;
        queue.Enqueue((start, startMask));
        while (queue.Count > 0)
        {
            (int idx, int mask) = queue.Dequeue();
            if (map[idx].isGoalPoint && mask == allSights)
                return dist[idx, mask];
            foreach (CityMapCard n in map[idx].Neighbors)
            {
                if (n == null)
                    continue;
                int nIdx = map.IndexOf(n);
                int nMask = n.sightAtPlaceIdx >= 0 ? mask | (1 << n.sightAtPlaceIdx) : mask;
                if (dist[nIdx, nMask] < 0)
                {
                    dist[nIdx, nMask] = dist[idx, mask] + 1;
                    queue.Enqueue((nIdx, nMask));
                }
            }
        }
        return 0;
    }
}
