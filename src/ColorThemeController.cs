/*
 * Tints the Graphic on its object once at Start with the project's darker or lighter color, as
 * chosen by graphicColor. In the JALVILIO project, an object named SplashImage keeps its own
 * color.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorThemeController: MonoBehaviour
{
    public enum ColorTheme { DARKER, LIGHTER}

    public ColorTheme graphicColor;

    // Start is called before the first frame update
    void Start()
    {
        if (isAnException())
            return;

        Graphic graphic = GetComponent<Graphic>();
        switch (graphicColor)
        {
            case ColorTheme.DARKER:
                graphic.color = Managers.projectManager.darkerColor;
                break;
            case ColorTheme.LIGHTER:
                graphic.color = Managers.projectManager.lighterColor;
                break;
        }
    }

    private bool isAnException()
    {
        switch (Managers.projectManager.projectType)
        {

            case ProjectManager.PROJECT_TYPES.JALVILIO:                
                // Only the object name is compared, so any object with this name is skipped.
                return gameObject.name == "SplashImage";
            default:
                return false;
        }
    }
}
