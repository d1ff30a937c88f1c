/*
 * Coordinates the room scene as a singleton. It switches between the room view and the match-3
 * board by toggling UI roots and moving the room camera. ShowPopup maps a PopupType to one of the
 * serialized managers, wraps it in a UITask and appends it to that layer's list. Only the highest
 * layer shows tasks, one at a time per layer. HideTask must be called for each closed task so the
 * next queued one opens, and OnLastTaskClosed fires once every layer is empty. At Start it
 * requests bonuses from NetManager and shows them as a Gift popup once play begins.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Match3;
using UnityEngine;

namespace Room
{
	public class RoomManager : MonoBehaviour
	{
		/// <summary>
		/// Raised at the end of SetRoomMode, after the camera has moved back to the room pose.
		/// </summary>
		public static Action OnSetRoomMode;
		/// <summary>
		/// Raised by HideTask when the last queued task of every layer has closed.
		/// </summary>
		public static Action OnLastTaskClosed;

		private static RoomManager _instance;

		public Camera cameraRoom;
		public Camera cameraUI;

		public UIRoot rootMatch3;
		public UIRoot rootRoom;

		public UIPanel panelMain;

		[SerializeField] private GiftManager managerGift;
		[SerializeField] private ShopPopupManager managerShopPopup;
		[SerializeField] private ShopBonusesManager managerShopBonuses;
		[SerializeField] private ShopClothesManager managerShopClothes;
		[SerializeField] private ShopInteriorManager managerShopInterior;
		[SerializeField] private SettingsManager managerSettings;
		[SerializeField] private StartGamePopup popupStartGame;
		[SerializeField] private LevelUpBonusesManager popupLevelUpBonuses;
		[SerializeField] private MessageManager managerMessage;
		[SerializeField] private WinPopup popupWin;
		[SerializeField] private LosePopup popupLose;

		[SerializeField] private UIPanel _panelBlock;

		/// <summary>
		/// The task currently shown on each layer, at most one per layer; ShowTask adds by key, and
		/// Dictionary.Add throws on a duplicate, so callers check ContainsKey first.
		/// </summary>
		private Dictionary<int, UITask> _dicCurrentTasks;
		/// <summary>
		/// Every queued task per layer, including the one shown, with index 0 next to show. A layer
		/// key exists only while its list is non-empty, because HideTask removes emptied layers.
		/// </summary>
		private Dictionary<int, List<UITask>> _dicTasks;


		public static RoomManager Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// Counts layers that hold tasks, not tasks: two tasks on layer 0 and one on layer 1 give
		/// 2. Zero means nothing is queued.
		/// </summary>
		public int TasksCount
		{
			get { return _dicTasks == null ? 0 : _dicTasks.Count; }
		}


		/// <summary>
		/// In tutorial mode the component stays inert, so no instance is set and the dictionaries
		/// stay null; Start and OnDestroy skip as well. A second copy removes only this component,
		/// not its game object.
		/// </summary>
		private void Awake()
		{
			if (GameManager.isTutorial)
			{
				return;
			}

			if (_instance == null)
			{
				_instance = this;
				_dicTasks = new Dictionary<int, List<UITask>>();
				_dicCurrentTasks = new Dictionary<int, UITask>();
			}
			else if (_instance != this)
			{
				Destroy(this);
			}
		}

		private void OnDestroy()
		{
			if (GameManager.isTutorial)
			{
				return;
			}

			NetManager.OnBonusesLoadedFail -= OnBonusesLoadedFail;
			NetManager.OnBonusesLoadedSuccess -= OnBonusesLoadedSuccess;

			if (_instance == this)
			{
				_instance = null;
			}
		}

		private void Start()
		{
			if (GameManager.isTutorial)
			{
				return;
			}

			// Both handlers unsubscribe both events, so a single server reply, success or failure,
			// ends the subscription; OnDestroy ends it when no reply came.
			NetManager.OnBonusesLoadedFail += OnBonusesLoadedFail;
			NetManager.OnBonusesLoadedSuccess += OnBonusesLoadedSuccess;
			NetManager.Instance.GetBonuses();
		}

		private void OnBonusesLoadedFail()
		{
			NetManager.OnBonusesLoadedFail -= OnBonusesLoadedFail;
			NetManager.OnBonusesLoadedSuccess -= OnBonusesLoadedSuccess;
		}

		private void OnBonusesLoadedSuccess(List<Gift> list)
		{
			NetManager.OnBonusesLoadedFail -= OnBonusesLoadedFail;
			NetManager.OnBonusesLoadedSuccess -= OnBonusesLoadedSuccess;

			StartCoroutine(ShowGiftCoroutine(list));
		}

		private IEnumerator ShowGiftCoroutine(List<Gift> list)
		{
			// Polls every 5 seconds until the board exists and is in the Play state, so gifts only
			// appear once play has started.
			while (Match3_Manager.Instance == null || Match3_Manager.Instance.GameState != Match3_GameState.Play)
			{
				yield return new WaitForSeconds(5.0f);
			}
			// The block panel covers the screen for one second before the gift popup opens on
			// layer 0, with the gift list as its single argument.
			SetBlock(true);
			yield return new WaitForSeconds(1.0f);
			ShowPopup(PopupType.Gift, 0, new System.Object[] {list});
			SetBlock(false);
		}
		
		/// <summary>
		/// Clears the static at once, since Unity destroys the object later in the frame; its
		/// OnDestroy then finds _instance no longer equal to itself and leaves it alone.
		/// </summary>
		public static void DestroyInstance()
		{
			if (_instance != null)
			{
				Destroy(_instance.gameObject);
			}
			_instance = null;
		}

		public void SetBlock(bool b)
		{
			MiniGameHelper.SetUIWidgetVisible(_panelBlock, b);
		}

		/// <summary>
		/// Requires Match3_Manager.Instance to exist; the board loads whatever map path GameManager
		/// holds at call time.
		/// </summary>
		public void SetMatch3Mode()
		{
			MiniGameHelper.SetUIWidgetVisible(panelMain, false);
			MiniGameHelper.SetGameObjectVisible(rootMatch3.gameObject, true);
			cameraRoom.transform.localPosition = new Vector3(0.5f, 2.2f, 7.0f);
			cameraRoom.transform.localRotation = Quaternion.Euler(30.0f, 180.0f, 0.0f);
			Match3_Manager.Instance.LoadMap(GameManager.Instance.CurrentMapPath);
		}

		public void SetRoomMode()
		{
			MiniGameHelper.SetGameObjectVisible(rootMatch3.gameObject, false);
			MiniGameHelper.SetUIWidgetVisible(panelMain, true);
			Match3_Manager.Instance.Hide();
			cameraRoom.transform.localPosition = new Vector3(0.0f, 1.8f, 4.2f);
			cameraRoom.transform.localRotation = Quaternion.Euler(5.0f, 180.0f, 0.0f);
			if (OnSetRoomMode != null)
			{
				OnSetRoomMode();
			}
		}

		/// <summary>
		/// Forwards the block to the manager behind a popup type; types without a manager are
		/// ignored.
		/// </summary>
		public void SetBlock(PopupType type, bool b)
		{
			ManagerBase manager = GetManager(type);
			if (manager != null)
			{
				manager.SetBlock(b);
			}
		}

		/// <summary>
		/// Does nothing for a type that GetManager maps to null. A high-priority task goes to the
		/// front of its layer's list, ahead of any task already shown there.
		/// </summary>
		public void ShowPopup(
			PopupType type, 
			int layer = 0, 
			System.Object[] paramsArray = null, 
			ManagerBase.ManagerEvent eventShow = null, 
			ManagerBase.ManagerEvent eventHide = null,
			bool isHighPriority = false)
		{
			ManagerBase manager = GetManager(type);
			if (manager != null)
			{
				UITask task = new UITask(ref manager, ref paramsArray, layer, eventShow, eventHide);
				
				if (!_dicTasks.ContainsKey(layer))
				{
					List<UITask> tasks = new List<UITask>();
					tasks.Add(task);
					_dicTasks.Add(layer, tasks);
				}
				else
				{
					List<UITask> tasks = _dicTasks[layer];
					if (isHighPriority)
					{
						tasks.Insert(0, task);
					}
					else
					{
						tasks.Add(task);
					}
				}
				
				// A task opens at once only if its layer is the highest and shows nothing yet.
				// Example: with settings open on layer 0, a message queued on layer 1 makes 1 the
				// highest, so the message opens over the settings, which stay shown. A task queued
				// on layer 0 while layer 1 exists waits.
				if (layer >= GetMaxLayer() && !_dicCurrentTasks.ContainsKey(layer))
				{
					ShowTask(task);
				}
			}
		}

		private void ShowTask(UITask task)
		{
			_dicCurrentTasks.Add(task.layer, task);
			task.Show();
		}

		/// <summary>
		/// Expects a task that was queued earlier; a layer with no list makes the indexer throw
		/// KeyNotFoundException.
		/// </summary>
		public void HideTask(UITask task)
		{
			_dicCurrentTasks.Remove(task.layer);

			List<UITask> tasks = _dicTasks[task.layer];
			tasks.Remove(task);

			if (tasks.Count == 0)
			{
				_dicTasks.Remove(task.layer);
				// The layer below now on top shows its next task if none of its own is open.
				int topLayer = GetMaxLayer();
				if (TasksCount > 0 && !_dicCurrentTasks.ContainsKey(topLayer))
				{
					ShowTask(_dicTasks[topLayer][0]);
				}
			}
			else
			{
				// Only the highest layer advances its queue. When a lower layer closes, its next
				// task waits until the layers above it have closed.
				if (task.layer >= GetMaxLayer())
				{
					ShowTask(tasks[0]);
				}
			}
			
			if (TasksCount == 0)
			{
				if (OnLastTaskClosed != null)
				{
					OnLastTaskClosed();
				}
			}
		}

		/// <summary>
		/// Returns -1 when no layer is queued, so in ShowPopup any layer of 0 or more counts as
		/// highest.
		/// </summary>
		private int GetMaxLayer()
		{
			int max = -1;
			foreach (int layer in _dicTasks.Keys.ToList())
			{
				if (layer > max)
				{
					max = layer;
				}
			}
			return max;
		}

		/// <summary>
		/// Unknown types fall to default and return null, which ShowPopup and SetBlock skip.
		/// </summary>
		private ManagerBase GetManager(PopupType type)
		{
			switch (type)
			{
				case PopupType.Gift:
					return managerGift;
				case PopupType.LevelUpBonuses:
					return popupLevelUpBonuses;
				case PopupType.Lose:
					return popupLose;
				case PopupType.Message:
					return managerMessage;
				case PopupType.Settings:
					return managerSettings;
				case PopupType.Shop:
					return managerShopPopup;
				case PopupType.ShopBonuses:
					return managerShopBonuses;
				case PopupType.ShopClothes:
					return managerShopClothes;
				case PopupType.ShopInterior:
					return managerShopInterior;
				case PopupType.StartGame:
					return popupStartGame;
				case PopupType.Win:
					return popupWin;
				default:
					return null;
			}
		}
	}
}
