/// <summary>
/// A cell of the board: x is the column (0 = left), y the row (0 = top).
/// </summary>
public struct Position
{
    public static readonly Position UnAvailablePos = new Position(-1, -1);

    public int x;
    public int y;

    public Position(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public bool IsAvailable()
    {
        return x >= 0 && y >= 0;
    }

    public override string ToString()
    {
        return x + "_" + y;
    }
}
