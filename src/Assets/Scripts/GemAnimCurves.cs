using UnityEngine;

// The easing curves of the gems' destroy and drop tweens (set in the scene; linear until then).
public class GemAnimCurves : SceneSingleton<GemAnimCurves>
{
    public AnimationCurve destroyCurve = Linear();
    public AnimationCurve dropCurve = Linear();
    public AnimationCurve dropCurve2 = Linear();
    public AnimationCurve dropCurve3 = Linear();

    static AnimationCurve Linear()
    {
        return new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
    }
}
