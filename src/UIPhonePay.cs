/*
 * Declares a UIWindow subclass holding phone and SMS-code inputs, labels, two buttons, a float
 * field, and an empty constructor.
 */
using UnityEngine;

public class UIPhonePay : UIWindow
{
    UIInput m_phoneNumber;
    UIInput m_smsCode;
    UILabel m_title;
    UILabel m_countDown;
    UILabel m_payMsg;

    float m_lastGetCodeTime;
    UIButton m_getCodeBtn;
    UIButton m_payBtn;
    public UIPhonePay()
    {
    }
}
