using UnityEngine;

/// <summary>
/// A block on the board with its object under the game area: named Block_x_y after its cell, with a UISprite whose
/// spriteName is the colour (a time bomb also shows its steps left in a "Bomb" label).
/// </summary>
public class GameBlock : LogicBlock
{
    public Transform m_blockTransform;
    Vector3 m_targetPos;
    UISprite m_sprite;
    UILabel m_bombLabel;

    public GameBlock(Transform parent, TBlockColor c)
    {
        color = c;
        GameObject go = new GameObject("Block");
        m_blockTransform = go.transform;
        m_blockTransform.parent = parent;
        m_blockTransform.localScale = Vector3.one;
        m_sprite = go.AddComponent<UISprite>();
        m_sprite.width = m_sprite.height = (int)GameLogic.BLOCKWIDTH - 4;
        Refresh();
    }

    /// <summary>Puts the block in a cell: renames it and sets where it moves to (at once when rapid).</summary>
    public void SetCell(Position pos, bool rapid)
    {
        m_blockTransform.name = "Block_" + pos;
        m_targetPos = new Vector3(GameLogic.GetXPos(pos), -GameLogic.GetYPos(pos), 0);
        if (rapid)
        {
            m_blockTransform.localPosition = m_targetPos;
        }
    }

    /// <summary>Moves toward its cell by at most step; true while it has not arrived.</summary>
    public bool Move(float step)
    {
        Vector3 d = m_targetPos - m_blockTransform.localPosition;
        if (d.magnitude <= step)
        {
            m_blockTransform.localPosition = m_targetPos;
            return false;
        }
        m_blockTransform.localPosition += d.normalized * step;
        return true;
    }

    public void Refresh()
    {
        m_sprite.spriteName = color.ToString();
        if (m_isTimeBomb && m_bombLabel == null)
        {
            GameObject bomb = new GameObject("Bomb");
            bomb.transform.parent = m_blockTransform;
            bomb.transform.localPosition = Vector3.zero;
            m_bombLabel = bomb.AddComponent<UILabel>();
        }
        if (m_bombLabel != null)
        {
            m_bombLabel.gameObject.SetActive(m_isTimeBomb);
            m_bombLabel.text = m_timeBombStep > 0 ? m_timeBombStep.ToString() : "TimeBombBombed";
        }
    }

    public void SetSelected(bool selected)
    {
        m_blockTransform.localScale = selected ? new Vector3(1.2f, 1.2f, 1f) : Vector3.one;
    }

    public void SetDim(bool dim)
    {
        m_sprite.alpha = dim ? 0.5f : 1f;
    }

    public void Destroy()
    {
        Object.Destroy(m_blockTransform.gameObject);
    }
}
