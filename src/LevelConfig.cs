/*
 * One level's size and its list of coloured grid rectangles, read from the levels config.
 */
using System.Collections.Generic;

public class LevelConfig
{
    public int id;
    public int width;
    public int height;
    public List<GridConfig> grids;

    public List<GridConfig> GetGridConfigs()
    {
        return grids;
    }
}
