/*
 * Shows a logout confirmation popup. Confirming uploads the user data first and logs out of the
 * social login only after the success callback. On failure it shows the confirm button again with
 * an error message. OnShow resets the prompt each time the popup opens.
 */
using UnityEngine;

#pragma warning disable 0649
public class UISocialLogout : UIWindow
{
    UILabel m_messageLabel;
    UISprite m_socialLoading;
    UIButton m_okBtn;


    public override void OnCreate()
	{
		base.OnCreate();
        m_messageLabel = GetChildComponent<UILabel>("MessageLabel");          
        m_okBtn = GetChildComponent<UIButton>("FBOKBtn");
        m_socialLoading = GetChildComponent<UISprite>("SocialLoadingFB");        
        UIToolkits.AddChildComponentMouseClick(m_okBtn.gameObject, delegate()
        {
            Debug.Log("Logout clicked");
            // The button is hidden and the spinner shown, so the button cannot be pressed again
            // while the upload runs.
            m_okBtn.gameObject.SetActive(false);
            m_socialLoading.gameObject.SetActive(true);
            m_messageLabel.text = Localization.Get("WaitUploading");
            // The first callback logs out. The second callback undoes the loading view so the user
            // can retry.
            CloudLoginManager.Instance.UploadUserData(delegate() {
				SocialLoginManager.Instance.LogOut();
			}, delegate(){
				m_socialLoading.gameObject.SetActive(false);
				m_okBtn.gameObject.SetActive(true);
                m_messageLabel.text = Localization.Get("UploadFailed");
			});
        });


        AddChildComponentMouseClick("CloseBtn", delegate()
		{
            // Closing does not upload anything or log out.
            LoginState.Instance.ClosePopUpWindow(true, false);
		});
	}
    public override void OnShow()
    {
        base.OnShow();
        Debug.Log("Logout UI Showed");
        m_okBtn.gameObject.SetActive(true);
        m_socialLoading.gameObject.SetActive(false);
        m_messageLabel.text = Localization.Get("FacebookLogOut");
     
    }
}
