/// <summary>
/// Holds two integers, x and y, set by the constructor.
/// </summary>
public class Pair
{
    public int x;
    public int y;

    public Pair(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}
