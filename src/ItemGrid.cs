/*
 * Fills a grid with one thumbnail button per Photothumbnails item and opens an item through
 * ContentView when its button is clicked. populateGridThumbnail first clears the previous grid.
 * For each item it instantiates the prefab, starts a coroutine that downloads the thumbnail into a
 * sprite, and labels the button with the content type. The sprites those downloads create are kept
 * in a list so resetGridList can destroy them, with their textures, together with the old buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemGrid : MonoBehaviour
{
    public GameObject prefabThumbnail;
    public ContentView contentView;

    // The thumbnails' own sprites, destroyed with their textures when the grid is reset.
    List<Sprite> thumbnailSprites = new List<Sprite>();

    public void populateGridThumbnail( List<Photothumbnails> itemList)
    {
        resetGridList();
        foreach (Photothumbnails item in itemList)
        {
            GameObject insObject;
           insObject =  Instantiate(prefabThumbnail, transform);
            
            // Each download runs on its own, so thumbnails may appear in any order.
            StartCoroutine(thumbnailImage(insObject.GetComponent<Image>(), item.getThumbnailUrl()));
            insObject.GetComponent<Button>().onClick.AddListener(() => openImage(item.getUrlFile(), item.getTypeFile(), item.getUri()));
            insObject.GetComponentInChildren<Text>().text = item.getTypeFile();

            

        }

    }

    IEnumerator thumbnailImage(Image thumbnail, string urlThumb)
    {
        Debug.Log("UrlThumb :" + urlThumb);
        WWW www = new WWW(urlThumb);
        float elapsedTime = 0.0f;


        while (!www.isDone)
        {
            elapsedTime += Time.deltaTime;
            // Gives up waiting after 10 seconds; the check below then drops the unfinished
            // download.
            if (elapsedTime >= 10.0f)
            {



                break;
            }
            yield return null;
        }

        // when download is done, start display process
        if (!www.isDone || !string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Load Failed");
            www.Dispose();
            yield break;
        }
        // A new grid has destroyed this thumbnail meanwhile.
        if (thumbnail == null)
        {
            www.Dispose();
            yield break;
        }
        // The 2x2 size is only a starting point, because LoadImageIntoTexture replaces the
        // texture's contents and size with the downloaded image.
        Texture2D texTmp = new Texture2D(2, 2);
        www.LoadImageIntoTexture(texTmp);
        www.Dispose();
        // The sprite covers the whole texture, with its pivot at the bottom-left corner.
        thumbnail.sprite = Sprite.Create(texTmp, new Rect(0, 0, texTmp.width, texTmp.height), Vector2.zero);
        thumbnailSprites.Add(thumbnail.sprite);
    }

    /// <summary>
    /// Sprites made with Sprite.Create and their textures are not freed by destroying the buttons,
    /// so they are destroyed here first. Only children carrying an Image are removed.
    /// </summary>
    public void resetGridList()
    {
        foreach (Sprite sprite in thumbnailSprites)
        {
            Destroy(sprite.texture);
            Destroy(sprite);
        }
        thumbnailSprites.Clear();
        if (gameObject.transform.childCount > 0)
        {
            Image[] imageArray = gameObject.GetComponentsInChildren<Image>();
            Debug.Log("Children Elements " + imageArray.Length);
            for (int i = 0; i < imageArray.Length; i++)
            {
                if (!imageArray[i].gameObject.Equals(gameObject))
                {
                    Destroy(imageArray[i].gameObject);
                }
            }
        }
    }



    private void openImage(string url, string typefile, string uri) {
        contentView.viewContent(url, true, typefile, uri);
    }
}
