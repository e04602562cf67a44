/*
 * Turns a click on a RawImage into a point in its texture's pixel space and passes it to the
 * panel's SelectItem. The panel must implement IMapDisplay, or the cast throws.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Jalnovio;

public class RenderTextureDisplay : MonoBehaviour, IPointerClickHandler
{
    public BasePanel panel;

    private Texture renderTexture;

    private void Awake()
    {
        renderTexture = GetComponent<UnityEngine.UI.RawImage>().texture;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Vector2 cursor = GetLocalCursor(eventData);

        if(panel != null)
        {
            ((IMapDisplay)panel).SelectItem(cursor);
        }
    }

    private Vector2 GetLocalCursor(PointerEventData eventData)
    {
        Vector2 localCursor;
        var rt = GetComponent<RectTransform>();


        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, eventData.pressEventCamera, out localCursor))
            return Vector2.zero;


        // convert to texture space
        int x = (int)localCursor.x;
        int y = (int)localCursor.y + (int)(rt.rect.height / 2);

        float wFactor = rt.rect.width/renderTexture.width;
        float hFactor = rt.rect.height/renderTexture.height;

        // For a 400×200 rect and an 800×400 texture, local (50, -20) first becomes y 80 and then
        // (100, 160). x is not shifted, so it stays relative to the pivot.
        return new Vector2(x/wFactor, y/hFactor);
    }
}
