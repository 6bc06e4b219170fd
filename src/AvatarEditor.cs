/*
 * Lets the user pick a square crop region on a texture and returns the cropped pixels through a
 * callback. Edit fits the image inside imageMaxSize and remembers the scale factor in ratio. Scale
 * resizes the square viewport and SetViewportPosition keeps it inside the image, while dragging
 * moves it. Save maps the viewport's rectangle back to texture pixels and copies them into a new
 * texture. Save and Cancel both hide the editor and clear the texture and callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AvatarEditor : MonoBehaviour, IAwakeable, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public RectTransform viewport;
    public RawImage image;
    public Vector2 imageMaxSize;
    public Slider slider;
    public float minSize;
    public Texture2D texture;
    System.Action<Texture2D> callback;
    float ratio;

    bool dragging;

    /// <summary>
    /// Set in OnAwake; Show dereferences it, so OnAwake must run before any Show call.
    /// </summary>
    static AvatarEditor self;

    public void OnAwake()
    {
        self = this;
    }

    public void OnStart()
    {

    }

    public static void Show(Texture2D texture, float minSize, System.Action<Texture2D> callback)
    {
        self.Edit(texture, minSize, callback);
    }

    public void Edit(Texture2D texture, float minSize, System.Action<Texture2D> callback)
    {
        if (texture)
        {
            gameObject.SetActive(true);
            this.texture = texture;
            this.minSize = minSize;
            this.callback = callback;
            image.texture = texture;

            // Textures that fit are shown at native size (ratio 1); larger ones shrink uniformly
            // by the tighter axis, e.g. 1000x500 into 400x400 gives ratio 0.4 and a 400x200 image.
            if (texture.width <= imageMaxSize.x && texture.height <= imageMaxSize.y)
            {
                ratio = 1;
                image.rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
            }
            else
            {
                ratio = Mathf.Min(imageMaxSize.x / texture.width, imageMaxSize.y / texture.height);
                image.rectTransform.sizeDelta = new Vector2(texture.width * ratio, texture.height * ratio);
            }
            
            viewport.localPosition = Vector2.zero;

            // Setting 0 then 1 makes the slider register a change even if it already sat at 1, so
            // its listeners resize the viewport for the new image.
            slider.value = 0;
            slider.value = 1;
        }
    }

    public void Save()
    {
        // Viewport corners are measured from the image centre; adding half the image size makes
        // them offsets from the image's lower-left edge, then dividing by image size normalises
        // them, e.g. image 200 wide, viewport 50 at x 0: tl.x = (0-25+100)/200 = 0.375, dr.x =
        // 0.625.
        Vector2 tl = new Vector2(((Vector2)viewport.localPosition).x - viewport.sizeDelta.x / 2 + image.rectTransform.sizeDelta.x / 2, ((Vector2)viewport.localPosition).y - viewport.sizeDelta.x / 2 + image.rectTransform.sizeDelta.y / 2);
        tl = new Vector2(tl.x / image.rectTransform.sizeDelta.x, tl.y / image.rectTransform.sizeDelta.y);

        Vector2 dr = new Vector2(((Vector2)viewport.localPosition).x + viewport.sizeDelta.x / 2 + image.rectTransform.sizeDelta.x / 2, ((Vector2)viewport.localPosition).y + viewport.sizeDelta.x / 2 + image.rectTransform.sizeDelta.y / 2);
        dr = new Vector2(dr.x / image.rectTransform.sizeDelta.x, dr.y / image.rectTransform.sizeDelta.y);

        Debug.Log(tl + " " + dr);

        // Normalised corners become texture pixels; for a 400-wide texture the example above gives
        // x 150 and width 100.
        int x = (int)(tl.x * texture.width);
        int y = (int)(tl.y * texture.height);
        int width = (int)((dr.x - tl.x) * texture.width);
        int height = (int)((dr.y - tl.y) * texture.height);

        Color[] pixels = texture.GetPixels(x, y, width, height);
        Texture2D cuttedTexture = new Texture2D(width, height);
        cuttedTexture.SetPixels(pixels);
        cuttedTexture.Apply();

        if (callback != null)
            callback(cuttedTexture);

        gameObject.SetActive(false);
        texture = null;
        image.texture = texture;
        callback = null;
    }
    public void Cancel()
    {
        gameObject.SetActive(false);
        texture = null;
        image.texture = texture;
        // A cancelled edit reports null to the caller instead of a texture.
        if (callback != null)
            callback(null);
        callback = null;
    }

    public void Scale(float scale)
    {
        if (texture)
        {
            // The square side is interpolated from the minimum size scaled into display units up
            // to the image's shorter side, e.g. minSize 100, ratio 0.5, image 200x100, scale 0.5
            // gives 75.
            viewport.sizeDelta = new Vector2(Mathf.Lerp(minSize * ratio, Mathf.Min(image.rectTransform.sizeDelta.x, image.rectTransform.sizeDelta.y), scale), Mathf.Lerp(minSize * ratio, Mathf.Min(image.rectTransform.sizeDelta.x, image.rectTransform.sizeDelta.y), scale));
            // Re-clamp because a larger viewport may now overhang the image edge.
            SetViewportPosition(viewport.localPosition);
        }
    }
    void SetViewportPosition(Vector2 newPosition)
    {
        // Half the size difference on each axis is how far the viewport centre may move; image 200
        // and viewport 50 give a range of -75 to 75.
        Vector2 bound = new Vector2((image.rectTransform.sizeDelta.x / 2) - (viewport.sizeDelta.x / 2), (image.rectTransform.sizeDelta.y / 2) - (viewport.sizeDelta.y / 2));
        viewport.localPosition = new Vector2(newPosition.x > bound.x ? bound.x : newPosition.x < -bound.x ? -bound.x : newPosition.x, newPosition.y > bound.y ? bound.y : newPosition.y < -bound.y ? -bound.y : newPosition.y);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (dragging)
            SetViewportPosition((Vector2)viewport.localPosition + eventData.delta);
    }
    public void OnBeginDrag(PointerEventData eventData)
    {
        // Only drags that start on the viewport itself move it.
        if (eventData.pointerCurrentRaycast.gameObject == viewport.gameObject)
            dragging = true;
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        dragging = false;
    }
}
