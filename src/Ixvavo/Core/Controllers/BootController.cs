/*
 * On start, asks the assigned PanelsController to open the boot panel; nothing else happens here.
 */
using UnityEngine;

namespace Ixvavo.Core.Controllers
{

    public class BootController : MonoBehaviour
    {
        public PanelsController panelsController;

        // Use this for initialization
        void Start()
        {
            panelsController.openBootPanel();
        }

    }
}
