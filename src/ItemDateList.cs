/*
 * Shows the camera's content dates as a list of buttons and opens a day's content when one is
 * clicked. On each enable it asks the SonyCameraAPICall on a parent object for the date list and
 * turns the returned JSON array text into DateInfo items. It then rebuilds its children from the
 * prefab, and each button later sends its date's uri back to that parent, which fills the
 * thumbnail grid.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class ItemDateList : MonoBehaviour
{

    public GameObject prefabDate;
    // Use this for initialization
    void Start()
    {

    }

    // Each opening of the panel asks the camera for its dates.
    void OnEnable()
    {
        GetComponentInParent<SonyCameraAPICall>().getContentDateList(jsonResultList =>
        {
            JSONArray dates = JSON.Parse(jsonResultList).AsArray;
            List<DateInfo> dateList = new List<DateInfo>();
            for (int i = 0; i < dates.Count; i++)
                dateList.Add(new DateInfo(dates[i]["date"], dates[i]["uri"]));
            populateListDate(dateList);
        });
    }

    public void populateListDate(List<DateInfo> dateList)
    {
        resetListOfDate();
        foreach(DateInfo item in dateList)
        {
            
            
                   
                Debug.Log("Date: " + item.getDate());
                GameObject insObject = Instantiate(prefabDate, transform);
                insObject.GetComponent<Text>().text = item.getDate();
                insObject.GetComponent<Button>().onClick.AddListener(() => thumbnailResult(item.getUri())) ;

            
        }       
    }

    private void thumbnailResult(string uri)
    {
        GetComponentInParent<SonyCameraAPICall>().getcontentListOfDay(uri);
       
    }

    /// <summary>
    /// Removes each child that carries a Text component, never this object itself. Destroy takes
    /// effect at the end of the frame, so items built in the same call share the frame with the old
    /// ones.
    /// </summary>
    private void resetListOfDate()
    {
        if(gameObject.transform.childCount > 0)
        {
            Text[] textList = gameObject.GetComponentsInChildren<Text>();
            Debug.Log("Children Elements " + textList.Length);
            for (int i = 0; i < textList.Length; i++)
            {
                if (!textList[i].gameObject.Equals(gameObject))
                {
                    Destroy(textList[i].gameObject);
                }
            }
        }
    }
}
