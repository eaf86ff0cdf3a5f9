/*
 * Holds a date string and a uri, set once and read through two getters.
 */
using UnityEngine;

public class DateInfo
{
    string mDate;
    string mUri;
    

    public DateInfo(string date, string uri)
    {
        mDate = date;
        mUri = uri;
    }

    public string getDate()
    {
        return mDate;
    }

    public string getUri()
    {
        return mUri;
    }
    
}
