/*
 * Fills a panel with the title, description and image of the POI that poiManager reports as
 * closest, and scrolls its content by a fixed step. Awake caches the first Image and the first two
 * Text components under content. OnEnable takes ActualCloserPoi at that moment and refreshes the
 * panel. OnDisable destroys the texture of an image it loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Ixvavo.Core.Models;
using Ixvavo.Core.Helpers.Cache;
using Ixvavo.Core.Helpers.Misc;

public class PoiInfoPanelController : MonoBehaviour
{
    public ScrollRect mScrollRect;
    [Range(50, 500)]
    public int pixelsToScroll = 250;

    public GameObject content;

    private bool isDefaultPoiImage = true;
    private Image poiImage;
    private Text poiTitle;
    private Text poiDescription;
    private ItineraryPOI actualCloserPoi;

    void Awake()
    {
        poiImage = content.GetComponentInChildren<Image>();
        // The title is the first Text under content and the description the second, in hierarchy
        // order.
        poiTitle = content.GetComponentsInChildren<Text>()[0];
        poiDescription = content.GetComponentsInChildren<Text>()[1];
    }

    void OnEnable()
    {
        actualCloserPoi = Managers.poiManager.ActualCloserPoi;
        updatePoiInfo();
    }

    void OnDisable()
    {
        if (!isDefaultPoiImage)
        {
            // isDefaultPoiImage marks a sprite loaded from the cache, so only that texture is
            // destroyed and the panel's own default is kept.
            Destroy(poiImage.sprite.texture);
            isDefaultPoiImage = true;
        }
    }

    public void updatePoiInfo()
    {
        if (actualCloserPoi != null)
        {
            poiDescription.text = "";
            // The fallback text stays unless a content entry matches the current language; if
            // several match, the last one wins.
            poiTitle.text = "This language is not available for this content.";

            foreach (Content c in actualCloserPoi.generic.contents)
            {
                if(c != null)
                {
                    if (c.lang_code == LanguageHelper.getCodeLanguageString(Managers.projectManager.ixvavoSettings.currentLanguage))
                    {
                        poiDescription.text = c.description;
                        poiTitle.text = c.name;
                    }
                }

            }

            if (actualCloserPoi.image != null)
            {
                string path = actualCloserPoi.image.getCachePath();
                poiImage.sprite = FileSystemHelper.readSprite(path, 100);
                poiImage.gameObject.SetActive(true);
                isDefaultPoiImage = false;
            }
            else
            {
                poiImage.gameObject.SetActive(false);
                poiTitle.text = "       " + poiTitle.text;
            }
        }

    }

    public void scrollDown()
    {
        // Down uses a negative step because a vertical normalized position of 1 is the top and 0
        // the bottom.
        scroll(-pixelsToScroll);
    }

    public void scrollUp()
    {
        scroll(pixelsToScroll);
    }

    private void scroll(float quantity)
    {
        float contentHeigth = content.GetComponent<RectTransform>().rect.height;
        // Converts pixels into normalized units: with content 1000 high and a 250-pixel step, the
        // position moves by 0.25.
        float normalizedHeight = 1 / contentHeigth;
        mScrollRect.verticalNormalizedPosition += normalizedHeight * quantity;
    }
}
