/*
 * Contract each tracking back end implements: start the engine, report tracking state as a flag
 * and text, expose its camera, and give positions either raw or rotated toward north.
 */
using UnityEngine;

public abstract class VioController : MonoBehaviour
{
    public abstract void initVioEngine();
    public abstract bool isTracking();
    public abstract string getTrackingStatusString();
    public abstract string getTrackingProblemString();
    public abstract Camera getVioCamera();
    public abstract Vector3 getPosition();
    public abstract Vector3 getPositionOrientedToNorth();
}
