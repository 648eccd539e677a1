using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The race scene shown with a challenge stage (JellyJam skin): the player's runner passing the competitors' heads
/// while the scene's layers (LayerMovement) scroll at SceneMoveSpeed.
/// </summary>
public class UIPassOthers : UIWindow
{
    /// <summary>How fast the scene's layers scroll: 1 while passing others, 0 when stopped.</summary>
    public static float SceneMoveSpeed;

    Transform m_competitor;
    readonly List<GameObject> m_competitors = new List<GameObject>();

    public override void OnCreate()
    {
        base.OnCreate();
        m_competitor = GetChildComponent<Transform>("Competitor");
        m_competitor.gameObject.SetActive(false);
    }

    public void SetMyPos(int newRank, int oldRank)
    {
        GetChildComponent<UILabel>("MyRank").text = newRank.ToString();
        GetChildComponent<UILabel>("PassCount").text = (oldRank - newRank).ToString();
    }

    public void ChangeRunState(RunState state)
    {
        SceneMoveSpeed = state == RunState.Passing ? 1f : 0f;
        GetChildComponent<UISprite>("Runner").spriteName = "Runner" + state;
    }

    /// <summary>A head in the race for the competitor; the caller shows the picture.</summary>
    public SocialHeadTexture AddCompetitor(string userId)
    {
        GameObject go = UIToolkits.Instantiate(m_competitor.gameObject);
        go.name = userId;
        go.SetActive(true);
        go.transform.LocalPositionX(m_competitor.localPosition.x + 120 * m_competitors.Count);
        m_competitors.Add(go);
        return go.GetComponent<SocialHeadTexture>();
    }

    public override void OnHide()
    {
        base.OnHide();
        SceneMoveSpeed = 0f;
        foreach (GameObject go in m_competitors)
            Destroy(go);
        m_competitors.Clear();
    }
}
