/*
 * Runs a two-step picker: first an underwater site, then one of that site's dive profiles, each
 * shown as rows built from listRowPrefab. selectionMode routes the public scrollUp and scrollDown
 * calls to one list at a time, and an overlay image greys out the inactive list. Moving the site
 * selection rebuilds the profile list and resets its index. Confirming a profile hands both picks
 * to the project manager and hides the panel, so the next enable rebuilds everything.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Ixvavo.Core.Models;
using System.Collections.Generic;
using Ixvavo.Core.Helpers.Misc;

public class DiveProfileSelectionPanelController : MonoBehaviour
{
    public GameObject underwaterSiteListContent;
    public GameObject diveProfileListContent;
    public GameObject listRowPrefab;

    public Image uwsListDisabledImage;
    public Image dpListDisabledImage;

    /// <summary>
    /// Parents of the row objects; their child order matches the order of uwsList and dpList.
    /// </summary>
    private Transform underwaterSitesFather;
    private Transform diveProfilesFather;

    /// <summary>
    /// Row background and text colors; a selected row swaps the two.
    /// </summary>
    private Color imageNormalColor;
    private Color textNormalColor;

    private List<UnderwaterSite> uwsList;
    private List<DiveProfile> dpList;

    private enum SELECTION_MODE { UWS_SELECTION, DP_SELECTION };
    private SELECTION_MODE selectionMode = SELECTION_MODE.UWS_SELECTION;

    private int selectedUwsIndex = 0;
    private int selectedDpIndex = 0;

    private void Awake()
    {
        underwaterSitesFather = underwaterSiteListContent.transform;
        diveProfilesFather = diveProfileListContent.transform;   
        
        setListEnabled();
    }

    private void OnEnable()
    {
        //used not only the first time                       

        imageNormalColor = Managers.projectManager.lighterColor;
        textNormalColor = Managers.projectManager.darkerColor;

        // Each enable resets both indices and starts at the first site; selectionMode and the
        // overlays keep the state they had when the panel closed.
        initUwsList();
        highlightSelectedUws();
        updateDiveProfileList();
    }

    public void scrollDown(){
        switch (selectionMode)
        {
            case SELECTION_MODE.UWS_SELECTION:
                scrollDownUws();
                break;
            case SELECTION_MODE.DP_SELECTION:
                scrollDownDp();
                break;
            default:
                break;
        }
    }

    public void scrollUp(){
        switch (selectionMode)
        {
            case SELECTION_MODE.UWS_SELECTION:
                scrollUpUws();
                break;
            case SELECTION_MODE.DP_SELECTION:
                scrollUpDp();
                break;
            default:
                break;
        }
    }

    public void confirmUnderwaterSiteSelection(){
        
        selectionMode = SELECTION_MODE.DP_SELECTION;
        setListEnabled();
    }

    public void backToUnderwaterSiteSelection()
    {
        selectionMode = SELECTION_MODE.UWS_SELECTION;
        setListEnabled();
    }

    public void confirmDiveProfileSelection(){

        // Needs at least one site and at least one listed profile for these indices to be valid.
        UnderwaterSite selectedUws = uwsList[selectedUwsIndex];
        DiveProfile selectedDp = dpList[selectedDpIndex];       

        Managers.projectManager.loadDiveProfile(selectedDp, selectedUws);

        gameObject.SetActive(false);
    }

    private void setListEnabled(){
        switch (selectionMode)
        {
            case SELECTION_MODE.UWS_SELECTION:
                uwsListDisabledImage.enabled = false;
                dpListDisabledImage.enabled = true;
                break;
            case SELECTION_MODE.DP_SELECTION:
                uwsListDisabledImage.enabled = true;
                dpListDisabledImage.enabled = false;                
                break;
        }
    }

    private void scrollDownUws(){        
        selectedUwsIndex++;
        // Wraps around: with 3 sites, moving down from index 2 gives 0.
        if (selectedUwsIndex >= uwsList.Count)
        {
            selectedUwsIndex = 0;
        }
        highlightSelectedUws();
        // The profile list depends on the site, so it is rebuilt after every move.
        updateDiveProfileList();
    }

    private void scrollUpUws(){        
        selectedUwsIndex--;
        if (selectedUwsIndex < 0)
        {
            // Wraps to the end: with 3 sites, moving up from 0 gives 2.
            selectedUwsIndex = uwsList.Count - 1;
        }        
        highlightSelectedUws();
        updateDiveProfileList();
    }

    private void scrollDownDp(){        
        selectedDpIndex++;
        if (selectedDpIndex >= dpList.Count)
        {
            selectedDpIndex = 0;
        }
        // Only the highlight moves; the profile rows stay as built.
        highlightSelectedDp();
    }

    private void scrollUpDp(){
        selectedDpIndex--;
        if (selectedDpIndex < 0)
        {
            selectedDpIndex = dpList.Count - 1;
        }
        highlightSelectedDp();
    }

    private void initUwsList(){
        // Filled in the same order as the rows below, so one index selects both a site and its
        // row.
        uwsList = new List<UnderwaterSite>();
        selectedUwsIndex = 0;
        selectedDpIndex = 0;
        
        //Delete old list if exists
        foreach (Transform child in underwaterSitesFather)
        {
            // Destroy takes effect later in the frame, so the old rows are still children at this
            // point; the highlight coroutines wait for them to go.
            Destroy(child.gameObject);
        }

        //Populate new list
        foreach (Place place in Managers.projectManager.places)
        {
            foreach (UnderwaterSite uws in place.underwater_sites)
            {
                uwsList.Add(uws);

                GameObject listEntry = Instantiate(listRowPrefab, underwaterSitesFather);
                // The label is city, country and the name of the site's first content entry.
                listEntry.GetComponentInChildren<Text>().text = place.city + ", " + place.country + ", " + uws.contents[0].name;
            }
        }
    }

    private void updateDiveProfileList(){
        dpList = new List<DiveProfile>();
        // Any change of site restarts the profile selection at its first entry.
        selectedDpIndex = 0;

        //Delete old list if exists
        foreach (Transform child in diveProfilesFather)
        {
            Destroy(child.gameObject);
        }

        //Populate new list        
        UnderwaterSite mUwsToFill = uwsList[selectedUwsIndex];
        foreach (DiveProfile dp in mUwsToFill.dive_profiles)
        {
            // When offline, only profiles the project manager reports as cached are listed, so
            // dpList can be shorter than the site's profile list.
            if (Managers.projectManager.workingOffline)
            {
                if (!Managers.projectManager.diveProfileIsCached(dp, mUwsToFill))
                {
                    //if we are on offline and this DP is not cached, do not show it as valid option
                    continue;
                }
            }

            dpList.Add(dp);
            // Labeled from the British English content; a missing content or an empty name shows
            // "No name".
            Content content = dp.getContentByLanguage(LanguageHelper.LANGUAGE.enGB);
            GameObject listEntry = Instantiate(listRowPrefab, diveProfilesFather);
            string name;
            if (content == null || content.name == "")
                name = "No name";
            else
                name = content.name;
            listEntry.GetComponentInChildren<Text>().text = name;
        }

        highlightSelectedDp();
    }

    private IEnumerator coroutine_highlightSelectedUws(){
        
        // Waiting until end of frame lets the destroyed rows leave the hierarchy, so GetChild
        // below indexes only the newly built rows.
        yield return new WaitForEndOfFrame();
        setNormalColorsToAllChilds(underwaterSitesFather);
        // Valid only because rows and list entries are added together in the same order.
        Transform selectedChild = underwaterSitesFather.GetChild(selectedUwsIndex);
        setSelectedColorsTo(selectedChild);        
    }

    private void highlightSelectedUws()
    {
        StartCoroutine(coroutine_highlightSelectedUws());
    }

    private IEnumerator coroutine_highlightSelectedDp()
    {

        yield return new WaitForEndOfFrame();
        setNormalColorsToAllChilds(diveProfilesFather);
        Transform selectedChild = diveProfilesFather.GetChild(selectedDpIndex);
        setSelectedColorsTo(selectedChild);
    }

    private void highlightSelectedDp()
    {
        StartCoroutine(coroutine_highlightSelectedDp());
    }

    private void setNormalColorsToAllChilds(Transform father){

        foreach (Transform child in father)
        {
            Image image = child.GetComponentInChildren<Image>();
            Text text = child.GetComponentInChildren<Text>();

            if (image != null)
                image.color = imageNormalColor;
            if (text != null)
                text.color = textNormalColor;
        }
    }

    private void setSelectedColorsTo(Transform child)
    {
        Image image = child.GetComponentInChildren<Image>();
        Text text = child.GetComponentInChildren<Text>();

        // Swaps the normal colors, so a light background with dark text becomes a dark background
        // with light text.
        if (image != null)
            image.color = textNormalColor;
        if (text != null)
            text.color = imageNormalColor;
    }

}
