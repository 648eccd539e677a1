/*
 * A developer control window whose buttons change saved progress, currency, test flags and the map
 * position. Each handler reads a UIInput child, ignores empty input in most cases, and writes
 * through LocalUser, GlobalVars, DB or a manager singleton. The progress handler also clears and
 * uploads cloud data and moves the map. OnShow sets the sprite of the FTUE toggle from
 * GlobalVars.UseFTUE, and OnHide starts the map FTUE when that flag is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIDevelopControl : UIWindow
{
    private Transform m_adTrans;
    private TelviDor.AdPlatform m_currentAdPlatform;

    public override void OnCreate()
    {
        base.OnCreate();

        m_adTrans = GetChildComponent<Transform>("AdPanel");

        AddChildComponentMouseClick("CancelBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        // Rewrites progress so that the entered stage becomes the next playable one. It also sets
        // the stars of every finished stage.
        AddChildComponentMouseClick("OKBtn4", () =>
        {
            UIInput txt = GetChildComponent<UIInput>("StageTxt1");
            UIInput starTxt = GetChildComponent<UIInput>("StarNum");
            if (string.IsNullOrEmpty(txt.value))
            {
                return;
            }

            if (string.IsNullOrEmpty(starTxt.value))
            {
                return;
            }

            // Stars are capped at 3. Entering stage 15 with 5 stars gives num 3 and index 14, the
            // number of finished stages.
            int num = Math.Min(3, starTxt.value.ToInt());
            int index = txt.value.ToInt() - 1;

            

            // Entering stage 13 or lower resets the saved GuideRewardLevel to 0.
            if (index <= 12)
            {
                DB.SetInt("GuideRewardLevel", 0);
            }

            // Finished count is clamped to the total. Below the total, the next stage becomes
            // available: 14 finished gives 15 available; at the total, available equals finished.
            LocalUser.Current.FinishedStageCount = Math.Min(CapsConfig.TotalStageCount, index);
            if (LocalUser.Current.FinishedStageCount == CapsConfig.TotalStageCount)
            {
                LocalUser.Current.StageAvailableCount = LocalUser.Current.FinishedStageCount;
            }
            else
            {
                LocalUser.Current.StageAvailableCount = LocalUser.Current.FinishedStageCount + 1;
            }

            index = LocalUser.Current.StageAvailableCount;
            // Stages before the finished count get score 99999 and num stars; later stages get
            // zero stars.
            for (int i = 0; i < CapsConfig.TotalStageCount; i++)
            {
                if (i < LocalUser.Current.FinishedStageCount)
                {
                    LocalUser.Current.StageScores[i] = 99999;
                    LocalUser.Current.StageStars[i] = num;
                }
                else
                {
                    LocalUser.Current.StageStars[i] = 0;
                    LocalUser.Current.StageStars[i] = 0;
                }
            }

            LocalUser.Current.StageFTUEFinished = LocalUser.Current.FinishedStageCount;

            DB.SetIntArray("StageStars", LocalUser.Current.StageStars);
            DB.SetIntArray("StageStars", LocalUser.Current.StageStars);
            DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
            DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);

            // The current stage and the map target below both use the available count.
            GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;

            // Customer data is cleared before the upload so the changed progress is what gets
            // sent.
            CloudLoginManager.Instance.CurrentUser.ClearCustomerData(false);
            CloudLoginManager.Instance.UploadUserData();

            int mapIndex = MapController.Instance.GetMapAreaIndex(index);

            ArchivementManager.Instance.RefreshArchivement();

            MapController.Instance.ChangeMapArea(mapIndex);
            MapController.Instance.MoveToStage(index);


            txt.value = string.Empty;            

            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        // Jumps the map to an area of 40 stages, with the entered area clamped to
        // 1..TotalStageCount / 40. Area 3 calls ChangeMapArea(2) and MoveToStage(81).
        AddChildComponentMouseClick("OKBtn1", () =>
        {
            UIInput txt = GetChildComponent<UIInput>("StageTxt");
            if (string.IsNullOrEmpty(txt.value))
            {
                return;
            }

            int index = txt.value.ToInt();
            if (index <= 1)
            {
                index = 1;
            }

            int max = CapsConfig.TotalStageCount / 40;
            if (max < index)
            {
                index = max;
            }

            MapController.Instance.ChangeMapArea(index - 1);
            MapController.Instance.MoveToStage((index - 1) * 40 + 1);
        });

        // Adds the entered number of coins, then clears the field for the next entry.
        AddChildComponentMouseClick("OKBtn2", () =>
        {
            UIInput txt = GetChildComponent<UIInput>("GoldTxt");
            if (string.IsNullOrEmpty(txt.value))
            {
                return;
            }
            PaymentManager.GetInstance().AddCoins(txt.value.ToInt());

            txt.value = string.Empty;
        });

        AddChildComponentMouseClick("OKBtn3", () =>
        {
            UIInput txt = GetChildComponent<UIInput>("PetPointTxt");
            if (string.IsNullOrEmpty(txt.value))
            {
                return;
            }
            PetManager.Singleton.AddPetPoint(txt.value.ToInt());

            txt.value = string.Empty;
        });

        AddChildComponentMouseClick("OKBtn5", () =>
        {
            UIInput txt = GetChildComponent<UIInput>("HardScoreTxt");
            if (string.IsNullOrEmpty(txt.value))
            {
                return;
            }
            // The entered integer is stored as a float hard score and saved under "HardScore".
            float num = txt.value.ToInt();

            LocalUser.Current.HardScore = num;
            DB.SetFloat("HardScore", LocalUser.Current.HardScore);

            PetManager.Singleton.AddPetPoint(txt.value.ToInt());

            txt.value = string.Empty;
        });

        AddChildComponentMouseClick("OKBtn6", () =>
        {
            UIInput txt = GetChildComponent<UIInput>("AdSpaceTxt");
            if (string.IsNullOrEmpty(txt.value))
            {
                return;
            }

            // Sets the interval setting for full-screen ads from the entered number.
            GlobalVars.ShowFullScreenADInterval = txt.value.ToInt();

            PetManager.Singleton.AddPetPoint(txt.value.ToInt());

            txt.value = string.Empty;
        });

        // Test A sets ABTest to 0 with Normal mode; Test B below sets 1 with TestB mode. Both save
        // the flag, reload the current stage data and close the window.
        AddChildComponentMouseClick("TestABtn", () =>
        {
            GlobalVars.ABTest = 0;
            DB.SetInt("ABTest", GlobalVars.ABTest);
            GlobalVars.StageMode = EditStageLoadMode.Normal;
            GlobalVars.CurStageData = StageData.CreateStageData();
            GlobalVars.CurStageData.LoadCurrentStage();
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        AddChildComponentMouseClick("TestBBtn", () =>
        {
            GlobalVars.ABTest = 1;
            GlobalVars.StageMode = EditStageLoadMode.TestB;
            DB.SetInt("ABTest", GlobalVars.ABTest);
            GlobalVars.CurStageData = StageData.CreateStageData();
            GlobalVars.CurStageData.LoadCurrentStage();
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        // Toggles the FTUE flag and swaps the button sprite; the flag takes effect when the window
        // hides.
        AddChildComponentMouseClick("FtueOpen", () =>
        {
            GlobalVars.UseFTUE = !GlobalVars.UseFTUE;

            if (GlobalVars.UseFTUE)
            {
                GetChildComponent<UIButton>("FtueOpen").normalSprite = "BtnCheck";
            }
            else
            {
                GetChildComponent<UIButton>("FtueOpen").normalSprite = "BtnCheckDisable";
            }
        });

        AddChildComponentMouseClick("OKBtn7", () =>
        {
            UIInput txt = GetChildComponent<UIInput>("MissionTxt");
            int num = txt.value.ToInt();

            // Switches the active mission to the entered number; this handler has no empty-input
            // check.
            MissionManager.Instance.ChangeMission(num);
        });

        AddChildComponentMouseClick("ClearDataBtn", () =>
        {
            // The first callback only closes the window. The second clears the cloud user, then
            // deletes and saves the local DB and quits the app.
            UIMessageBox.ShowConfirm("clear your server progress?", true, () =>
            {
                LoginState.Instance.ClosePopUpWindow(true, false);
            }, () =>
            {
                CloudStore.Instance.CurrentUser.Clear(() =>
                {
                    DB.DeleteAll();
                    DB.Save();
                    Application.Quit();
                }, null);
            }, "Cancel", "OK", "UIMessageTitle");
        });

        AddChildComponentMouseClick("OKBtn8", () =>
        {
            UIInput txt = GetChildComponent<UIInput>("ChallengeDay");
            DateTime dt = DateTime.MinValue;
            // Input that does not parse as a date is ignored; a valid date logs that day's
            // challenge stage string.
            if (DateTime.TryParse(txt.value, out dt))
            {
                Debug.Log(ChallengeManager.GetChallengeStageStr(dt));
               
            }
        });
    }


    public override void OnShow()
    {
        base.OnShow();

        // The sprite shows the current FTUE flag each time the window opens.
        if (GlobalVars.UseFTUE)
        {
            GetChildComponent<UIButton>("FtueOpen").normalSprite = "Radio_Open";
        }
        else
        {
            GetChildComponent<UIButton>("FtueOpen").normalSprite = "Radio_Close";
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        // Starting the map FTUE on hide applies a toggle made while the window was open.
        if (GlobalVars.UseFTUE)
        {
            MapController.Instance.StartMapFtue();
        }
    }
}
