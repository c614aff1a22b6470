/*
 * Wires the gear control, the keyboard shortcuts object and the secondary view into a scene that
 * Build has already filled. Each script's fields point at the controllers Build created (training,
 * messaging, pager, settings), so AddControls must run after those fields are set. The UI
 * container also receives the secondary view script.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The controls: the gear buttons, the keyboard shortcuts and the secondary view.
/// </summary>
public partial class Scene
{
    public GearingScript gearingScript;
    public KeyboardShortcutsController shortcutsController;
    public SecondaryViewScript secondaryViewScript;

    static partial void AddControls(Scene scene, GameObject ui, GameObject prefabs)
    {
        var gearing = scene.gearingScript = Add<GearingScript>("Gearing", ui);
        gearing.trainingController = scene.trainingController;
        gearing.messagingController = scene.messagingController;
        gearing.minGear = 1;
        gearing.maxGear = 10;
        gearing.gear = 5;
        gearing.gearText = Add<Text>("Gear", gearing.gameObject);
        // Clicking GearPlus or GearMinus, for instance by name through Player.Click, runs the
        // gearing script's matching handler.
        Add<Button>("GearPlus", gearing.gameObject).onClick.AddListener(gearing.ButtonPlusClick);
        Add<Button>("GearMinus", gearing.gameObject).onClick.AddListener(gearing.ButtonMinusClick);

        // With no parent given, the shortcuts object sits at the scene root, not under UI.
        var shortcuts = scene.shortcutsController = Add<KeyboardShortcutsController>("KeyboardShortcuts");
        shortcuts.trainingPager = scene.pagerController;
        shortcuts.trainingController = scene.trainingController;
        shortcuts.gearingScript = gearing;
        shortcuts.settings = scene.settingsController;

        var secondary = scene.secondaryViewScript = Add<SecondaryViewScript>("SecondaryViewScript", ui);
        secondary.settingsController = scene.settingsController;
        secondary.trainingPager = scene.pagerController;
        secondary.routeTrainingController = scene.trainingController;
        secondary.secondaryView = Add<Canvas>("SecondaryView");
        ((RectTransform)secondary.secondaryView.transform).sizeDelta = new Vector2(640, 360);
        scene.uiContainer.secondaryViewScript = secondary;
    }
}
