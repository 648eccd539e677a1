using UnityEngine;

/// <summary>
/// A player's head picture: one of the game's head sprites ("3" or "Head3" shows sprite "Head3"), or a picture
/// downloaded from an http address, with a loading sign meanwhile. Its parts are the children BeforeLoadingImg
/// (sprite), LoadingImg (loading sign) and HeadImg (downloaded texture).
/// </summary>
public class SocialHeadTexture : MonoBehaviour
{
    public UISprite BeforeLoadingImg { get { return transform.Find("BeforeLoadingImg").GetComponent<UISprite>(); } }
    public UISprite LoadingImg { get { return transform.Find("LoadingImg").GetComponent<UISprite>(); } }
    public UITexture HeadImg { get { return transform.Find("HeadImg").GetComponent<UITexture>(); } }

    public bool hasDestroyed { get; private set; }

    void Show(bool sprite, bool loading, bool texture)
    {
        BeforeLoadingImg.gameObject.SetActive(sprite);
        LoadingImg.gameObject.SetActive(loading);
        HeadImg.gameObject.SetActive(texture);
    }

    public void TryDisplayHead(string head)
    {
        if (string.IsNullOrEmpty(head))
            head = "1";
        if (head.Contains("http"))
        {
            CloudLoginManager.Instance.DownLoadHead(head, this);
            return;
        }
        Show(true, false, false);
        BeforeLoadingImg.spriteName = head.StartsWith("Head") ? head : "Head" + head;
    }

    public void StartLoadingHead()
    {
        Show(true, true, false);
    }

    public void EndLoadingHead(Texture2D img)
    {
        if (img == null)
        {
            TryDisplayHead("Head1");
            return;
        }
        Show(false, false, true);
        HeadImg.mainTexture = img;
    }

    public void HideImg()
    {
        Show(false, false, false);
    }

    void OnDestroy()
    {
        hasDestroyed = true;
    }
}
