/*
 * Popup that unlocks the next normal pet through PetManager each time it is shown, then presents
 * that pet. OnCreate caches the labels and sprite and makes both buttons close the popup. OnShow
 * does the unlock, keeps the result in m_pet and fills in the text and art. OnCloseWindow reads
 * m_pet, so it relies on OnShow having run first. When the goat is unlocked, the challenge chance
 * is refreshed on show, and the challenge list may open on close.
 */
using UnityEngine;

public class UIUnlockPet : UIWindow
{
    private UILabel m_msgLabel;
    private UILabel m_petType;

    private UILabel m_petType1;
    private UILabel m_petTypeDesc;

    private UISprite m_unlockItemImg;
    private PetObj m_pet = null;

    private TweenScale m_lockScale;

    public UIUnlockPet()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_msgLabel = GetChildComponent<UILabel>("MessageLabel");
        m_unlockItemImg = GetChildComponent<UISprite>("UnlockitemImg");
        m_petType = GetChildComponent<UILabel>("PetType");
        m_lockScale = GetChildComponent<TweenScale>("LockedTip");
        m_petType1 = GetChildComponent<UILabel>("LockName");
        m_petTypeDesc = GetChildComponent<UILabel>("LockDes");
        AddChildComponentMouseClick("OKBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        // The unlock happens here, so every showing of the window unlocks a pet; the returned pet
        // is kept for OnCloseWindow.
        m_pet = PetManager.Singleton.UnlockNormalPet();
        if (m_pet.petData.id == PetEnum.Pet_Goat)
        {
            ChallengeManager.RefreshChallengeChance();
        }
        string msg;
        string skilldesc;
        //获取已解锁pet的描述
        PetManager.Singleton.GetPetSkillDescription(m_pet.petData.id, out msg, out skilldesc);
        // Goat unlocked while challenges are still closed (flag 0): the message shows the stage
        // number needed to open challenges instead of the pet's description.
        if (m_pet.petData.id == PetEnum.Pet_Goat && ChallengeManager.HasOpenChallenge == 0)
        {
            m_msgLabel.text = string.Format(Localization.Get("PetUnlock"),CapsConfig.Instance.OpenChallengeStageNum);
        }
        else
        {
            m_msgLabel.text = msg;
        }

        GetChildComponent<UILabel>("FontTxt").text = Localization.Get("Confirm");
        // The sprite name comes from the pet enum's integer value, e.g. a value of 3 gives
        // "BlockBig3".
        m_unlockItemImg.spriteName = "BlockBig" + ((int) (m_pet.petData.id)).ToString();
        switch (m_pet.petData.id)
        {
            case PetEnum.Pet_Bear:
            case PetEnum.Pet_Pirate:
                // Bear and pirate art is drawn at 80% scale; every other pet resets to 1 so a
                // scale left over from an earlier showing does not persist.
                m_unlockItemImg.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                break;
            default:
                m_unlockItemImg.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                break;
        }
        // A freshly unlocked pet is always shown at level 1.
        GetChildComponent<UILabel>("PetLevel").text = string.Format(Localization.Get("PetUnlockLevel"), 1, m_pet.petData.name);
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        MissionManager.Instance.InvokeMission(MissionManager.MissionCase.UnlockPet);
        ArchivementManager.Instance.RefreshArchivement();
        // Only after a goat unlock, and only once challenges are open (flag 1), the challenge list
        // pops up and, if analytics is enabled, an event is sent.
        if (m_pet.petData.id == PetEnum.Pet_Goat)
        {
            if (ChallengeManager.HasOpenChallenge == 1)
            {
                LoginState.Instance.PopChallengeListUI();
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:UnlockPetEnter");
                }
            }
        }
    }

}
