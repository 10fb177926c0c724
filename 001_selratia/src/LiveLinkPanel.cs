/*
 * Builds the live-link panel with two checkboxes bound directly to the SyncCamera and SyncSun
 * settings of the scene loader on RootNode, so toggling them changes those settings with no
 * further code here.
 */
using UnityEngine;
using VUI;

class LiveLinkPanel : MonoBehaviour
{
    private SceneLoader sceneLoader;

    public GameObject Initialize()
    {
        // Requires an object named RootNode that carries a SceneLoader; otherwise the lookup fails
        // with a null reference.
        sceneLoader = GameObject.Find("RootNode").GetComponent<SceneLoader>();
        
        var componentFactory = new ComponentFactory(this.gameObject);
        var panel = componentFactory.Create<Panel>("LiveLink").Init();

        panel.AddChild<RowWithLabel>("Link Camera", "main").Init(componentFactory.Create<IconToggle>("").InitCheckbox(true, sceneLoader.SyncCamera),
            label: "<b>Link the View and the Camera Exposure</b>\nSync Vision's camera with the camera in the host application.\nDisable this option if you want to navigate freely in Vision while manipulate the scene in the host app.");
        
        panel.AddChild<RowWithLabel>("Link Sun", "main").Init(componentFactory.Create<IconToggle>("").InitCheckbox(true, sceneLoader.SyncSun),
            label: "<b>Link the Sun Angle and Intensity</b>\nSync Vision's Sun with the one in the host application.\nDisable this option if you want to freely change the sun angle in Vision while manipulate the scene in the host app.");

        return panel.MainGO;
    }
}
