/*
 * A popup panel that registers itself as the static instance and starts hidden. Show activates it
 * and fades it in, Hide only starts a fade-out, and OnFadeEnd deactivates the object once a
 * fade-out ends.
 */
using TelteLor;
using TelteLor.UI;
using GarriNex.Field;
using GarriNex.SandBox;
using GarriNex.MainUI;
using UnityEngine;
using GarriNex.Effect;
using TelteLor.Audio;

namespace GarriNex.CinemaIntro
{

public class CI_SkillGuide : PopupPanel
{
    public static CI_SkillGuide instance = null;


    private void InitSingleton()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        this.FadeIn();
    }

    public void OnDestroy()
    {
        CI_SkillGuide.instance = null;
    }

    public void Hide()
    {
        this.FadeOut();
    }

    void OnFadeEnd(bool is_fade_out)
    {
        if (is_fade_out) gameObject.SetActive(false);
    }


}


} // namespace GarriNex.CinemaIntro
