/*
 * Resizes a RectTransform about its centre by moving both offsets outward by half the size change.
 */
using UnityEngine;

public static class RectTransformExtensions
{
    public static void SetSize(this RectTransform rectTransform, Vector2 size)
    {
        // centre pivot: the engine stand-in's RectTransform has no pivot
        Vector2 current = rectTransform.rect.size;
        // Width 100 to 140 gives dx 20: offsetMin.x drops by 20 and offsetMax.x rises by 20.
        float dx = (size.x - current.x) * 0.5f;
        float dy = (size.y - current.y) * 0.5f;
        rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x - dx, rectTransform.offsetMin.y - dy);
        rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x + dx, rectTransform.offsetMax.y + dy);
    }
}
