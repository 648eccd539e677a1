using UnityEngine;

/// <summary>
/// A player's head picture: one of the game's head sprites ("3" or "Head3" shows sprite "Head3"), or a picture
/// downloaded from an http address, with a loading sign meanwhile. Its parts are the children BeforeLoadingImg
/// (sprite), LoadingImg (loading sign) and HeadImg (downloaded texture).
/// </summary>
public class SocialHeadTexture : MonoBehaviour
{
    public UISprite BeforeLoadingImg;
    public UISprite LoadingImg;
    public UITexture HeadImg;

    public bool hasDestroyed { get; private set; }

    // also called before the parts are used: a head under an inactive parent has not had its Awake yet
    void Awake()
    {
        if (BeforeLoadingImg == null)
            BeforeLoadingImg = Part<UISprite>("BeforeLoadingImg");
        if (LoadingImg == null)
            LoadingImg = Part<UISprite>("LoadingImg");
        if (HeadImg == null)
            HeadImg = Part<UITexture>("HeadImg");
    }

    T Part<T>(string name) where T : Component
    {
        Transform child = transform.Find(name);
        if (child == null)
        {
            child = new GameObject(name).transform;
            child.parent = transform;
        }
        T part = child.GetComponent<T>();
        return part != null ? part : child.gameObject.AddComponent<T>();
    }

    void Show(bool sprite, bool loading, bool texture)
    {
        Awake();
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
