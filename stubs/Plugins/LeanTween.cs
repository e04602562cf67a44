// Stand-in for LeanTween: value and delayed-call tweens, stepped every frame by a hidden DontDestroyOnLoad runner.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear, easeInOutCubic, easeInOutElastic }

public class LTDescr
{
    public float from;
    public float to;
    public float time;
    public float passed;
    public bool useEstimatedTime;
    public LeanTweenType tweenType = LeanTweenType.linear;
    public Action<float> onUpdate;
    public Action onComplete;

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        this.onUpdate = onUpdate;
        return this;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        tweenType = easeType;
        return this;
    }

    public LTDescr setUseEstimatedTime(bool useEstimatedTime)
    {
        this.useEstimatedTime = useEstimatedTime;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }
}

public class LeanTween : MonoBehaviour
{
    static LeanTween runner;
    static List<LTDescr> tweens = new List<LTDescr>();

    /// <summary>
    /// Here the gameObject argument of value and delayedCall is ignored, whereas LeanTween attaches
    /// each tween to that object.
    /// </summary>
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return Add(new LTDescr { from = from, to = to, time = time });
    }

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        return Add(new LTDescr { time = delayTime, onComplete = callback });
    }

    static LTDescr Add(LTDescr tween)
    {
        // A destroyed runner means the world was reset: its tweens go with it.
        if (runner == null)
        {
            tweens.Clear();
            var go = new GameObject("~LeanTween");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<LeanTween>();
        }
        tweens.Add(tween);
        return tween;
    }

    void Update()
    {
        foreach (var tween in tweens.ToArray())
        {
            tween.passed += tween.useEstimatedTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (tween.passed >= tween.time)
            {
                tweens.Remove(tween);
                tween.onUpdate?.Invoke(tween.to);
                tween.onComplete?.Invoke();
            }
            else if (tween.onUpdate != null)
            {
                tween.onUpdate(tween.from + (tween.to - tween.from) * Ease(tween.tweenType, tween.passed / tween.time));
            }
        }
    }

    /// <summary>
    /// Only three curves exist in this stub, unlike LeanTween's much wider set of ease types.
    /// </summary>
    static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeInOutCubic:
                return t < 0.5f ? 4f * t * t * t : 1f - MathF.Pow(-2f * t + 2f, 3f) / 2f;
            case LeanTweenType.easeInOutElastic:
                float c = 2f * MathF.PI / 4.5f;
                return t < 0.5f
                    ? -(MathF.Pow(2f, 20f * t - 10f) * MathF.Sin((20f * t - 11.125f) * c)) / 2f
                    : MathF.Pow(2f, -20f * t + 10f) * MathF.Sin((20f * t - 11.125f) * c) / 2f + 1f;
            default:
                return t;
        }
    }
}
