using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The sketch-note canvas: a white texture shown in imageCanvas, with the stickers turned on by
/// ToggleSticker drawn in a 3x3 grid, in the order they were turned on.
/// </summary>
public class DrawingCanvas : MonoBehaviour
{
    public Image imageCanvas;
    public int canvasWidth = 512;
    public int canvasHeight = 512;

    private Texture2D canvasTexture;
    private List<Texture2D> activeStickers = new List<Texture2D>();

    void Awake()
    {
        if (imageCanvas == null) imageCanvas = GetComponent<Image>();
        canvasTexture = new Texture2D(canvasWidth, canvasHeight);
        redraw();
        if (imageCanvas != null)
            imageCanvas.sprite = Sprite.Create(canvasTexture, new Rect(0, 0, canvasWidth, canvasHeight), new Vector2(0.5f, 0.5f));
    }

    void OnDestroy()
    {
        if (canvasTexture != null) Destroy(canvasTexture);
    }

    public void ClearCanvas()
    {
        activeStickers.Clear();
        redraw();
    }

    /// <summary>
    /// Turns the sticker on if it is off, off if it is on.
    /// </summary>
    public void ToggleSticker(Texture2D sticker)
    {
        if (sticker == null) return;
        if (!activeStickers.Remove(sticker)) activeStickers.Add(sticker);
        redraw();
    }

    public byte[] getImageBytesJPG()
    {
        return canvasTexture.EncodeToJPG();
    }

    private void redraw()
    {
        Color[] pixels = new Color[canvasWidth * canvasHeight];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color(1f, 1f, 1f, 1f);

        int cellWidth = canvasWidth / 3, cellHeight = canvasHeight / 3;
        for (int s = 0; s < activeStickers.Count; s++)
        {
            Texture2D sticker = activeStickers[s];
            Color[] stickerPixels = sticker.GetPixels();
            // Scaled to fit its cell, keeping the aspect ratio; sampled by nearest pixel.
            float scale = System.Math.Min(1f, System.Math.Min((float)cellWidth / sticker.width, (float)cellHeight / sticker.height));
            int drawWidth = (int)(sticker.width * scale), drawHeight = (int)(sticker.height * scale);
            int cell = s % 9;
            int left = (cell % 3) * cellWidth + (cellWidth - drawWidth) / 2;
            int bottom = (2 - cell / 3) * cellHeight + (cellHeight - drawHeight) / 2;
            for (int y = 0; y < drawHeight; y++)
            {
                for (int x = 0; x < drawWidth; x++)
                {
                    Color source = stickerPixels[(int)(y / scale) * sticker.width + (int)(x / scale)];
                    int index = (bottom + y) * canvasWidth + left + x;
                    Color target = pixels[index];
                    pixels[index] = new Color(source.r * source.a + target.r * (1 - source.a),
                        source.g * source.a + target.g * (1 - source.a),
                        source.b * source.a + target.b * (1 - source.a), 1f);
                }
            }
        }
        canvasTexture.SetPixels(pixels);
        canvasTexture.Apply();
    }
}
