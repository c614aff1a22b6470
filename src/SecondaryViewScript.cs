/*
 * Moves the route map between the training pager and a secondary-view canvas so the map stays
 * visible while the pager shows video or statistics. Update compares the pager's current page with
 * the last page handled and, only on a change, either moves the map to the secondary view with a
 * placeholder taking its pager slot, or returns the map to the pager and detaches the placeholder.
 * When the secondary-view setting is off, the map goes back to the pager. Objects in the pager are
 * found by their instance names under its first child.
 */
#region Imports

using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using UnityEngine;

#endregion
/// <summary>
/// Controls the behaviour of the secondary view
/// In the secondary view we are able to show the map / live statistics or video
/// </summary>
public class SecondaryViewScript : MonoBehaviourWithLog
{
    /// <summary>
    /// Unity names instantiated prefab copies with the (Clone) suffix; these names are matched
    /// against the children of the pager holder.
    /// </summary>
    private const string PlaceholderGameObjectName = "PlaceholderPrefab(Clone)";
    private const string MapGameObjectName = "MapPage(Clone)";

    /// <summary>
    /// The instance of the settings controller
    /// </summary>
    public SettingsController settingsController;
    /// <summary>
    /// The pager with all all training (map) pages
    /// </summary>
    public TrainingPagerController trainingPager;

    public RouteTrainingController routeTrainingController;

    /// <summary>
    /// The canvas on which we draw the content of the secondary view
    /// </summary>
    public Canvas secondaryView;

    /// <summary>
    /// The map object
    /// </summary>
    private GameObject mapObject;

    /// <summary>
    /// NotSet means no layout has been applied, so the next Update with the setting on rearranges
    /// for whatever page is showing.
    /// </summary>
    private TrainingPagerController.Page currentPage = TrainingPagerController.Page.NotSet;

    // Use this for initialization
    void Start()
    {
        // Disabled at startup, so Update runs only after the component is enabled again.
        enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (!routeTrainingController.Initialized)
        {
            return;
        }

        if (!settingsController.Settings.secondaryView)
        {
            // Acts only while something sits in the secondary view, so after the setting is turned
            // off this runs once.
            if (secondaryView.transform.childCount > 0)
            {
                var map = trainingPager.GetMapPageGameObject();

                routeTrainingController.GetComponentInChildren<MapController>().SecondaryViewMode = false;
                // Done before RemovePlaceholder, because AddObjectToPager copies the placeholder's
                // layout and sibling index into the map while the placeholder is still in the
                // pager.
                AddObjectToPager(map);

                RemovePlaceholder();

                // Reset so that turning the setting back on places the map again even if the page
                // has not changed.
                currentPage = TrainingPagerController.Page.NotSet;
            }
            return;
        }

        // Layout changes only when the page differs from the last one handled.
        if(trainingPager.GetCurrentPage() == currentPage)
            return;

        mapObject = trainingPager.GetMapPageGameObject();
        var placeholder = trainingPager.GetPlaceholderGameObject();

        currentPage = trainingPager.GetCurrentPage();
        routeTrainingController.SetMapActive(true);

        switch (currentPage)
        {
            case TrainingPagerController.Page.Video:
                logger.Info("Showing video, add map to secondary view");
                // The placeholder goes in first: with no placeholder in the pager it copies the
                // map's rectangle and sibling index, taking the map's slot before the map is moved
                // out.
                AddObjectToPager(placeholder);
                AddObjectToSecondaryView(mapObject);
                routeTrainingController.GetComponentInChildren<MapController>().SecondaryViewMode = true;
                break;
            case TrainingPagerController.Page.Map:
                // Nothing to do when the map is already in the pager.
                if(MapAddedInPager())
                    break;

                logger.Info("Showing map, add map to pager");
                AddObjectToPager(mapObject);
                routeTrainingController.GetComponentInChildren<MapController>().SecondaryViewMode = false;
                RemovePlaceholder();
                break;
            case TrainingPagerController.Page.Statistics:
                logger.Info("Showing statistics, add map to secondary view");
                AddObjectToPager(placeholder);
                AddObjectToSecondaryView(mapObject);
                routeTrainingController.GetComponentInChildren<MapController>().SecondaryViewMode = true;
                break;
        }
    }

    /**
     * <summary>Removes the placeholder from container.</summary>
     */
    private void RemovePlaceholder()
    {
        var placeholder = GetPlaceholder();

        if (placeholder != null)
        {
            // Detached to the scene root rather than destroyed.
            placeholder.transform.SetParent(null);
        }
    }

    private void AddObjectToSecondaryView(GameObject go)
    {
        // After reparenting, the object is sized to the secondary view's width and height and
        // moved to its position with no rotation.
        go.transform.SetParent(secondaryView.transform);

        go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
            secondaryView.GetComponent<RectTransform>().GetWidth());
        go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
            secondaryView.GetComponent<RectTransform>().GetHeight());
        go.GetComponent<RectTransform>().SetPositionAndRotation(secondaryView.transform.position, Quaternion.Euler(Vector3.zero));
    }

    private void AddObjectToPager(GameObject go)
    {
        var placeholder = GetPlaceholder();

        var rect = go.GetComponent<RectTransform>();

        // Layout comes from the placeholder when it is in the pager, else from the map, so the
        // object coming in takes the slot of the one already there.
        SetValues(rect, placeholder == null ? mapObject.GetComponent<RectTransform>() : placeholder.GetComponent<RectTransform>());

        // The pager's first child holds the pages; MapAddedInPager and GetPlaceholder search the
        // same holder.
        var holder = trainingPager.pager.transform.GetChild(0).transform;

        rect.transform.SetParent(holder);
        rect.transform.SetSiblingIndex(placeholder == null ? mapObject.transform.GetSiblingIndex() : placeholder.transform.GetSiblingIndex());
    }

    private void SetValues(RectTransform rt, RectTransform valuesSource)
    {
        rt.anchoredPosition = valuesSource.anchoredPosition;
        rt.anchorMin = valuesSource.anchorMin;
        rt.anchorMax = valuesSource.anchorMax;
        rt.pivot = valuesSource.pivot;
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
            valuesSource.GetWidth());
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
            valuesSource.GetHeight());
        // World position is copied last, after anchors and size, and rotation is reset to zero.
        rt.SetPositionAndRotation(valuesSource.transform.position, Quaternion.Euler(Vector3.zero));
    }

    private bool MapAddedInPager()
    {
        var holder = trainingPager.pager.transform.GetChild(0).transform;

        for (var i = 0; i < holder.childCount; i++)
        {
            // Matches by name only, so any child with the map instance's name counts.
            if (holder.GetChild(i).name == MapGameObjectName)
            {
                return true;
            }
        }

        return false;
    }

    private GameObject GetPlaceholder()
    {
        var holder = trainingPager.pager.transform.GetChild(0).transform;

        for (var i = 0; i < holder.childCount; i++)
        {
            if (holder.GetChild(i).name == PlaceholderGameObjectName)
            {
                return holder.GetChild(i).gameObject;
            }
        }

        // Null when no placeholder is in the pager, a case that AddObjectToPager and
        // RemovePlaceholder both handle.
        return null;
    }

    public void Disable()
    {
        // Hides the view and stops Update so the map is no longer moved; the next route's map is placed again.
        secondaryView.gameObject.SetActive(false);
        enabled = false;
        currentPage = TrainingPagerController.Page.NotSet;
    }
}
