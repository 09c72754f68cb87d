/*
 * A tutorial actor that brings the main screen back to its swipe state before the tutorial goes
 * on. Start closes an open stage or challenge panel, or waits on an open guardian box, then
 * assigns the check that the updator delegate runs every frame until EndActor is called.
 */
using TelteLor;
using GarriNex.Popup;
using GarriNex.SandBox;
using UnityEngine;

namespace GarriNex
{
  namespace MainUI
  {
    public class TA_Dummy : UI_Tutorial_Actor
    {
      delegate void delegate_update();
      delegate_update updator;

      public TA_Dummy()
      {
      }

      public override void Start()
      {
        base.Start();

        if (IsPopupPanel_Opened(UI_Stage_Normal.instance))
        {
          UI_Stage_Normal.instance.OnBtnClose(null);
          // After the panel is closed, the actor waits in wait_update for the background to reach
          // swipe instead of ending at once.
          updator = wait_update;
          return;
        }

        if(VersionConfig.IsPatchApplied("new_challenge_mode"))
        {
          if (IsPopupPanel_Opened(UI_NewChallenge.instance))
          {
            UI_NewChallenge.instance.OnBtnClose(null);
            updator = wait_update;
            return;
          }
        }
        else if (IsPopupPanel_Opened(UI_Challenge.instance))
        {
          UI_Challenge.instance.OnBtnClose(null);
          updator = wait_update;
          return;
        }

        if (IsPopupPanel_Opened(UI_GuardianBoxV2.instance))
        {
          updator = wait_popup;

          // Input filters are cleared and collision is enabled, so the player can use the guardian
          // box freely while wait_popup watches the special-function popup.
          InputModule.col_filters = null;
          InputModule.enable_collision = true;
          return;
        }

        // If nothing matched and the background is not in swipe state, wait until it reaches
        // the swipe state.
        if (BgManager.instance.GetStep() == BgManager.Step.Swipe)
          EndActor();
        else
          updator = wait_update;
      }

      public override void Update()
      {
        updator.Invoke();
      }

      void wait_popup()
      {
        if (UI_Popup_NewSpecialFuncion.instance.gameObject.activeSelf == false)
        {
          EndActor();
        }
      }

      void wait_update()
      {
        if (BgManager.instance.GetStep() == BgManager.Step.Swipe)
        {
          EndActor();
        }
      }
    }

  }//! MainUI
} //! GarriNex
