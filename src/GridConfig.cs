/// <summary>
/// A rectangle of cells of one colour.
/// </summary>
public class GridConfig
{
    public int x;
    public int y;
    public int width;
    public int height;
    public int color;
}
