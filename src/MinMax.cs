/// <summary>
/// Holds an integer min and max as given, without checking their order.
/// </summary>
public class MinMax
{
    public int min;
    public int max;

    public MinMax(int min, int max)
    {
        this.min = min;
        this.max = max;
    }
}
