/*
 * Base for popup managers: it holds the panel, collider and layer, and declares the show, hide and
 * event contract each popup implements. Init fills a null panel or collider from the same
 * GameObject once. It runs from Awake and from isVisible, so a query before Awake still works, and
 * visibility means an enabled collider.
 */
using UnityEngine;

public abstract class ManagerBase : MonoBehaviour
{
	public delegate void ManagerEvent(ManagerBase manager);

	[SerializeField] protected UIPanel _panel = null;
	[SerializeField] protected BoxCollider _collider = null;

	protected int _layer;

	protected bool _isInit = false;

	public abstract event ManagerEvent OnManagerShow;
	public abstract event ManagerEvent OnManagerHide;

	public abstract void ShowPopup(int layer, object[] args = null);
	public abstract void HidePopup();

	public virtual bool isVisible
	{
		get
		{
			Init();
			return _collider != null && _collider.enabled;
		}
	}

	#region MONO_BEHAVIOUR_METHODS
	private void Awake()
	{
		Init();
	}
	#endregion

	#region PUBLIC_METHODS
	public virtual void SetBlock(bool b) { }
	#endregion

	#region PROTECTED_METHODS
	protected virtual void Init()
	{
		if (_isInit) return;

		if (_panel == null)
		{
			_panel = GetComponent<UIPanel>();
		}
		if (_collider == null)
		{			
			_collider = GetComponent<BoxCollider>();
		}

		_isInit = true;
	}
	#endregion
}
