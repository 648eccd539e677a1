using System;
using UnityEngine;

/// <summary>
/// The message box: a title and a text with an OK button (Show) or a cancel and an OK button (ShowConfirm).
/// bSubWindow true opens it above the current popup, which is back when it closes; false opens it as the only popup.
/// Show's OK closes the box, then runs its callback; ShowConfirm's buttons run their callbacks, which close the box
/// (a button without a callback just closes it).
/// </summary>
public class UIMessageBox : UIWindow
{
    public enum ButtonMode
    {
        LeftCancle_RightOk,
        LeftOk_RightCancle,
    }

    /// <summary>Where the next ShowConfirm puts its buttons; it goes back to LeftCancle_RightOk after that one.</summary>
    public static ButtonMode MessageMode = ButtonMode.LeftCancle_RightOk;

    static int s_fontSize;

    UILabel m_titleLabel;
    UILabel m_messageLabel;
    GameObject m_okBtn;
    GameObject m_leftBtn;
    GameObject m_rightBtn;
    int m_defaultFontSize;
    bool m_confirm;
    ButtonMode m_mode;
    Action m_okCallback;
    Action m_cancelCallback;

    public override void OnCreate()
    {
        base.OnCreate();
        m_titleLabel = GetChildComponent<UILabel>("TitleLabel");
        m_messageLabel = GetChildComponent<UILabel>("MessageLabel");
        m_defaultFontSize = m_messageLabel.fontSize;
        m_okBtn = GetChildComponent<UIButton>("OKBtn").gameObject;
        m_leftBtn = GetChildComponent<UIButton>("LeftBtn").gameObject;
        m_rightBtn = GetChildComponent<UIButton>("RightBtn").gameObject;
        AddChildComponentMouseClick("OKBtn", OnOk);
        AddChildComponentMouseClick("LeftBtn", () =>
        {
            if (m_mode == ButtonMode.LeftCancle_RightOk) OnCancel(); else OnOk();
        });
        AddChildComponentMouseClick("RightBtn", () =>
        {
            if (m_mode == ButtonMode.LeftCancle_RightOk) OnOk(); else OnCancel();
        });
    }

    public static void Show(string msg, bool bSubWindow = true, Action callback = null, string title = "UIMessageTitle")
    {
        UIMessageBox box = UIWindowManager.Singleton.GetUIWindow<UIMessageBox>();
        box.m_confirm = false;
        box.m_okCallback = callback;
        box.m_cancelCallback = null;
        box.m_okBtn.SetActive(true);
        box.m_leftBtn.SetActive(false);
        box.m_rightBtn.SetActive(false);
        box.m_okBtn.transform.FindComponent<UILabel>("Label").text = Localization.Get("Confirm");
        box.Open(msg, title, bSubWindow);
    }

    public static void ShowConfirm(string msg, bool bSubWindow, Action cancelCallback, Action okCallback,
        string cancelText = null, string okText = null, string title = "UIMessageTitle")
    {
        UIMessageBox box = UIWindowManager.Singleton.GetUIWindow<UIMessageBox>();
        box.m_confirm = true;
        box.m_mode = MessageMode;
        MessageMode = ButtonMode.LeftCancle_RightOk;
        box.m_okCallback = okCallback;
        box.m_cancelCallback = cancelCallback;
        box.m_okBtn.SetActive(false);
        box.m_leftBtn.SetActive(true);
        box.m_rightBtn.SetActive(true);
        GameObject okBtn = box.m_mode == ButtonMode.LeftCancle_RightOk ? box.m_rightBtn : box.m_leftBtn;
        GameObject cancelBtn = box.m_mode == ButtonMode.LeftCancle_RightOk ? box.m_leftBtn : box.m_rightBtn;
        okBtn.transform.FindComponent<UILabel>("Label").text = okText ?? Localization.Get("Confirm");
        cancelBtn.transform.FindComponent<UILabel>("Label").text = cancelText ?? Localization.Get("Cancel");
        box.Open(msg, title, bSubWindow);
    }

    /// <summary>The font size of the next box's text.</summary>
    public static void SetFontSize(int size)
    {
        s_fontSize = size;
    }

    void Open(string msg, string title, bool bSubWindow)
    {
        m_titleLabel.text = Localization.Get(title);
        m_messageLabel.text = msg;
        m_messageLabel.fontSize = s_fontSize > 0 ? s_fontSize : m_defaultFontSize;
        s_fontSize = 0;
        if (bSubWindow)
            mCurGameState.PopUpSubWindow(this);
        else
            mCurGameState.PopUpWindow(this);
    }

    /// <summary>The back key: the cancel button of a confirm box, else OK.</summary>
    public void OnBackKey()
    {
        if (m_confirm)
            OnCancel();
        else
            OnOk();
    }

    void OnOk()
    {
        Action callback = m_okCallback;
        if (!m_confirm || callback == null)
            Close();
        if (callback != null)
            callback();
    }

    void OnCancel()
    {
        if (m_cancelCallback == null)
            Close();
        else
            m_cancelCallback();
    }

    void Close()
    {
        if (mCurGameState.GetPopUpWindow() == this)
            mCurGameState.ClosePopUpWindow();
        else
            HideWindow();
    }
}
