/*
 * Builds and drives a horizontal swipe pager of training pages on the HorizontalScrollSnap found
 * on this GameObject. CreatePages appends an optional video page, then the map page, then the
 * statistics page; each add grows pager.ChildObjects and records that page's screen index, which
 * GoToPage and GetCurrentPage use to translate between the fixed Page values and screen positions.
 * The pager's change events switch video and statistics on or off in the training controller.
 * Start must run before CreatePages, and DestroyPages resets the pager and the indices so the
 * pages can be built again.
 */
using Assets.Scripts.Utils;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Assets.Scripts.UI
{
	public class TrainingPagerController : MonoBehaviourWithLog
	{
		/// <summary>
		/// These are stable identifiers, not screen positions: without a video page, Map sits at
		/// screen 0 and Statistics at screen 1.
		/// </summary>
		public enum Page
		{
			NotSet = -1,
			Video = 0,
			Map = 1,
			Statistics = 2
		}

		public RouteTrainingController trainingController;
		public SettingsController settingsController;

		public GameObject videoPagePrefab;
		public GameObject mapPagePrefab;
		public GameObject statisticsPagePrefab;
		public GameObject placeholderPrefab;

		[HideInInspector]
		public Image videoPage;
		[HideInInspector]
		public Image mapPage;
		[HideInInspector]
        public RawImage mapRawImage;

		[HideInInspector]
		public HorizontalScrollSnap pager;

		public int PageCount { get { return pager.ChildObjects.Length; } }

		private int videoPageIndex = -1;
		private int mapPageIndex = -1;
		private int statisticsPageIndex = -1;

		private GameObject mapPageGameObject;
		private GameObject statisticsPageGameObject;
		private GameObject placeholderGameObject;
		
		void Start()
		{
			pager = this.gameObject.GetComponent<HorizontalScrollSnap>();
			pager.OnSelectionChangeStartEvent.AddListener(OnPageChangeStart);
			pager.OnSelectionPageChangedEvent.AddListener(OnPageChanged);
			pager.OnSelectionChangeEndEvent.AddListener(OnPageChangeEnd);
			placeholderGameObject = GameObject.Instantiate (placeholderPrefab);
		}
			
		/// <summary>
		/// Pages are appended, so video (if any) takes index 0, map the next one and statistics the
		/// last; RemoveStatisticsPage depends on statistics being last.
		/// </summary>
		public void CreatePages()
		{
			logger.Info("Create pages");
			//create video page if there is a video route training.
			if (trainingController.HasVideo)
				AddVideoPage();

			//always create a map page.
			AddMapPage ();
			mapPage.gameObject.SetActive (true);
			mapRawImage.gameObject.SetActive (false);

			//create a statistics page
			AddStatisticsPage();
		}

		public void DestroyPages()
		{
			logger.Info("Destroy pages");
			GameObject[] childObjects;
            pager.RemoveAllChildren(out childObjects);
			foreach (var go in childObjects)
			{
				GameObject.Destroy(go);
			}
			
			// Emptying the array keeps PageCount, and so the index arithmetic in the Add methods,
			// correct when CreatePages runs again.
			pager.ChildObjects = new GameObject[0];

			videoPageIndex = -1;
			mapPageIndex = -1;
			statisticsPageIndex = -1;

			videoPage = null;
			mapPage = null;
			mapRawImage = null;
		}

		/// <summary>
		/// The int is cast straight to Page; values outside Video, Map and Statistics, or pages
		/// that were not created, give -1 and nothing happens. For example, GoToPage(0) without a
		/// video page does nothing.
		/// </summary>
		public void GoToPage(int pageIndex)
		{
			Page page = (Page)pageIndex;
			int screenIndex = GetScreenIndex(page);
			if (screenIndex > -1)
			{
				pager.GoToScreen(screenIndex);
			}
		}

		public Page GetCurrentPage()
		{
			if (pager.CurrentPage == videoPageIndex) return Page.Video;
			if (pager.CurrentPage == mapPageIndex) return Page.Map;
			if (pager.CurrentPage == statisticsPageIndex) return Page.Statistics;
			return Page.NotSet;
		}

		private int GetScreenIndex(Page page)
		{
			switch (page)
			{
				case Page.Video: return videoPageIndex; 
				case Page.Map: return mapPageIndex; 
				case Page.Statistics: return statisticsPageIndex; 
			}
			return -1;
		}
		
		public void OnPageChangeStart()
		{
			logger.Info ("OnPageChangeStart");
		}

		public void OnPageChanged()
		{
			logger.Info ("Page changed, current page = {0}", pager.CurrentPage);
			// Video stays active on the statistics page as well as the video page, so it is
			// switched off only on the map page or an unrecorded screen.
			trainingController.SetVideoActive (pager.CurrentPage == videoPageIndex || pager.CurrentPage == statisticsPageIndex);
			if (pager.CurrentPage == statisticsPageIndex)
				trainingController.SetStatisticsActive (true);
		}

		public void OnPageChangeEnd()
		{
			logger.Info ("OnPageChangeEnd");
			// Statistics is switched on as soon as the page changes to it, but switched off only
			// here, once the swipe has settled on another page.
			if (pager.CurrentPage != statisticsPageIndex)
				trainingController.SetStatisticsActive (false);
		}

		public void NextPage(bool cyclic)
		{
			// Null entries are not counted. With 3 pages and CurrentPage 2, 2 < 2 fails, so a
			// cyclic call goes to screen 0 and a non-cyclic one stays put.
			var pageCount = pager.ChildObjects.Count(c => c != null);
			logger.Info("NextPage, cyclic = {0}, pageCount = {1}, pager.CurrentPage = {2}", cyclic, pageCount, pager.CurrentPage);
			if(pager.CurrentPage < pageCount - 1)
			{
				pager.NextScreen();
			}
			else if(cyclic)
			{
				pager.GoToScreen(0);
			}
		}

		public GameObject GetPlaceholderGameObject()
		{
			return placeholderGameObject;
		}

		public GameObject GetMapPageGameObject()
		{
			return mapPageGameObject;
		}

		public GameObject GetStatisticsPageGameObject()
		{
			return statisticsPageGameObject;
		}

		private void AddVideoPage()
		{
			GameObject videoPageGameObject = GameObject.Instantiate(videoPagePrefab);

			AddPage(videoPageGameObject);

			videoPageIndex = this.PageCount - 1;
			videoPage = videoPageGameObject.GetComponent<Image>();
		}

		private void AddMapPage()
		{
			mapPageGameObject = GameObject.Instantiate(mapPagePrefab);

			AddPage(mapPageGameObject);

			mapPageIndex = this.PageCount - 1;
			mapPage = mapPageGameObject.GetComponent<Image>();
			// Transform.Find looks for a direct child named MapRawImage; if the prefab lacks it,
			// Find returns null and GetComponent throws.
			var mapRawImageGameobject = mapPageGameObject.transform.Find("MapRawImage");
			mapRawImage = mapRawImageGameobject.GetComponent<RawImage>();
		}

		private void AddStatisticsPage()
		{
			statisticsPageGameObject = GameObject.Instantiate(statisticsPagePrefab);
			AddPage(statisticsPageGameObject);
			statisticsPageIndex = this.PageCount - 1;
		}

		public void RemoveStatisticsPage()
		{
			if (statisticsPageIndex == -1) return;
			
			// Statistics is appended last, so removing it does not shift videoPageIndex or
			// mapPageIndex.
			RemovePage(statisticsPageIndex);
			statisticsPageIndex = -1;
		}

		private void AddPage(GameObject page)
		{
			// The pager's children and ChildObjects must grow together, because PageCount and the
			// recorded indices read ChildObjects.
			pager.AddChild(page);
			Array.Resize(ref pager.ChildObjects, pager.ChildObjects.Length + 1);
			pager.ChildObjects[pager.ChildObjects.Length - 1] = page;
		}

		private void RemovePage(int index)
		{
			GameObject removedChild;
			pager.RemoveChild(index, out removedChild);
			GameObject.Destroy(removedChild);

	
			// The entry is dropped through a list, then ChildObjects shrinks by one and takes the
			// remaining entries back in order; [video, map, stats] with index 2 becomes [video,
			// map].
			var childObjects = new System.Collections.Generic.List<GameObject>(pager.ChildObjects);
			childObjects.RemoveAt (index);
			Array.Resize (ref pager.ChildObjects, pager.ChildObjects.Length - 1);
			Array.Copy (childObjects.ToArray(), pager.ChildObjects, pager.ChildObjects.Length);
		}
	}
}
