/*
 * Creates the general network controller and the online-race network controller, each on its own
 * root object and sharing the scene's training controller and UI container, and hands both to the
 * messaging controller. AddOnline reads scene.trainingController and scene.messagingController, so
 * it runs after Build has set them.
 */
using Assets.Scripts.Network;
using UnityEngine;

public partial class Scene
{
    public NetworkController networkController;
    public OnlineRaceNetworkController onlineRaceNetworkController;

    /// <summary>
    /// The two network controllers, each on its own object; the online race's starts disabled.
    /// </summary>
    static partial void AddOnline(Scene scene, GameObject ui, GameObject prefabs)
    {
        scene.networkController = NetworkControllerOf<NetworkController>("Network", scene);
        scene.onlineRaceNetworkController = NetworkControllerOf<OnlineRaceNetworkController>("OnlineRaceNetwork", scene);
        scene.onlineRaceNetworkController.enabled = false;
        scene.messagingController.networkController = scene.networkController;
        scene.messagingController.onlineRaceNetworkController = scene.onlineRaceNetworkController;
    }

    /// <summary>
    /// Sets the two references that every controller kind shares; T is NetworkController or one of
    /// its subclasses.
    /// </summary>
    private static T NetworkControllerOf<T>(string name, Scene scene) where T : NetworkController
    {
        var controller = Add<T>(name);
        controller.trainingController = scene.trainingController;
        controller.uIContainer = scene.uiContainer;
        return controller;
    }
}
