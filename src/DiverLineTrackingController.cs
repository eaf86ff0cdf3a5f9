/*
 * Records a trail of the tracked object as a LineRenderer polyline. It adds the object's position,
 * lowered by 0.01, whenever more than secondsTrigger seconds have passed since the last point.
 * addLinePoint skips a point equal to the last one once two points exist, and clearPoints empties
 * the line. A static Mutex shared by all instances wraps both changes to the point list.
 */
using UnityEngine;
using System.Threading;
using System;
public class DiverLineTrackingController : MonoBehaviour
{
    public int secondsTrigger = 1;
    public GameObject toTrack;
    public GameObject lineRender;
    public DateTime lastTime;
    private static Mutex mutex_linerender = new Mutex();
    // Start is called before the first frame update
    void Start()
    {
        lastTime = DateTime.Now;
    }

    void Update()
    {
        DateTime nowTime = DateTime.Now;
        double interval = (nowTime - lastTime).TotalSeconds;
        // A strict comparison: with secondsTrigger 1, points land just over a second apart, at
        // frame granularity.
        if (interval > secondsTrigger)
        {
            lastTime = nowTime;
            Vector3 linepoint = toTrack.transform.position;
            linepoint.y = linepoint.y - 0.01f;
            addLinePoint(linepoint);
        }
    }

    //Add new point to draw the line
    public void addLinePoint(Vector3 linePoint)
    {
        mutex_linerender.WaitOne();

        // The first two points are always added, even if identical; the duplicate check applies
        // from the third point on.
        if (lineRender.GetComponent<LineRenderer>().positionCount < 2)
        {
            int index = lineRender.GetComponent<LineRenderer>().positionCount;
            lineRender.GetComponent<LineRenderer>().positionCount = index + 1;
            lineRender.GetComponent<LineRenderer>().SetPosition(index, linePoint);
        }
        else
        {
            int index = lineRender.GetComponent<LineRenderer>().positionCount;
            int indexLast = index - 1;
            // Uses Unity's Vector3 equality, which tolerates tiny float differences.
            if (lineRender.GetComponent<LineRenderer>().GetPosition(indexLast) == linePoint)
            {
                //Si es igual al ultimo no nos interesa.
                mutex_linerender.ReleaseMutex();
                return;
            }
            lineRender.GetComponent<LineRenderer>().positionCount = index + 1;
            lineRender.GetComponent<LineRenderer>().SetPosition(index, linePoint);
        }
        mutex_linerender.ReleaseMutex();
    }

    //Clear all points
    public void clearPoints()
    {
        mutex_linerender.WaitOne();
        lineRender.GetComponent<LineRenderer>().positionCount = 0;
        mutex_linerender.ReleaseMutex();
    }

    //toogle the route drawing
    public void toogleRoute(bool visibility)
    {
        // Only hides the renderer object; Update keeps adding points while it is hidden.
        lineRender.SetActive(visibility);
    }
}
