// Stand-in for the NGUI widgets this project calls (UITexture, UISprite, EventDelegate, UICamera),
// written from the callers. Nothing is drawn: the widgets hold their state.
using UnityEngine;

public class UITexture : MonoBehaviour
{
    public Texture mainTexture;
    public float alpha = 1f;
}

public class UISprite : MonoBehaviour
{
    public Color color = new Color(1f, 1f, 1f, 1f);
}

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback callback;

    public EventDelegate(Callback callback)
    {
        this.callback = callback;
    }

    public void Execute()
    {
        callback();
    }
}

public static class UICamera
{
    public enum ControlScheme { Mouse, Touch, Controller }

    public static ControlScheme currentScheme = ControlScheme.Mouse;
}
