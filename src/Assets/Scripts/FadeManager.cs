/*
 * Fades a video in or out by adding a component to its object that holds an alpha setter, either a
 * UITexture's alpha or a renderer material's _Alpha float. Fade sets the starting alpha at once,
 * then each Update moves it toward the end value by elapsed time and disables the component when
 * done.
 */
using System;
using UnityEngine;

// fades a video in or out frame by frame: the texture's alpha on PC, the material's _Alpha on mobile
public class FadeManager : MonoBehaviour
{
    Action<float> setAlpha;
    bool fadingIn;
    float duration;
    float elapsed;

    public static void TriggerFadeIn(GameObject obj, UITexture texture, float duration)
    {
        Fade(obj, alpha => texture.alpha = alpha, true, duration);
    }

    public static void TriggerFadeIn(GameObject obj, Renderer renderer, float duration)
    {
        Fade(obj, alpha => renderer.material.SetFloat("_Alpha", alpha), true, duration);
    }

    public static void TriggerFadeOut(GameObject obj, UITexture texture, float duration)
    {
        Fade(obj, alpha => texture.alpha = alpha, false, duration);
    }

    public static void TriggerFadeOut(GameObject obj, Renderer renderer, float duration)
    {
        Fade(obj, alpha => renderer.material.SetFloat("_Alpha", alpha), false, duration);
    }

    static void Fade(GameObject obj, Action<float> setAlpha, bool fadingIn, float duration)
    {
        FadeManager fade = obj.AddComponent<FadeManager>();
        fade.setAlpha = setAlpha;
        fade.fadingIn = fadingIn;
        fade.duration = duration;
        setAlpha(fadingIn ? 0f : 1f);
    }

    public void Update()
    {
        elapsed += Time.deltaTime;
        // With duration 0.5 and 1/30 s frames, done reaches 1 on the fifteenth Update.
        float done = Math.Min(1f, elapsed / duration);
        setAlpha(fadingIn ? done : 1f - done);
        if (done >= 1f)
        {
            enabled = false;
        }
    }
}
