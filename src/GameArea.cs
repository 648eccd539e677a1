/// <summary>
/// The board: a grid of blocks (GameLogic.m_blockArea), null where a cell is empty while blocks fall.
/// </summary>
public class GameArea
{
    public readonly int Width;
    public readonly int Height;
    LogicBlock[,] m_blocks;

    public GameArea(int width, int height)
    {
        Width = width;
        Height = height;
        m_blocks = new LogicBlock[width, height];
    }

    public bool IsInside(Position pos)
    {
        return pos.x >= 0 && pos.y >= 0 && pos.x < Width && pos.y < Height;
    }

    public LogicBlock GetBlock(Position pos)
    {
        return IsInside(pos) ? m_blocks[pos.x, pos.y] : null;
    }

    public void SetBlock(Position pos, LogicBlock block)
    {
        m_blocks[pos.x, pos.y] = block;
    }

    public TBlockColor GetColor(int x, int y)
    {
        LogicBlock b = GetBlock(new Position(x, y));
        return b == null ? TBlockColor.None : b.color;
    }
}
