using UnityEngine;


// Менеджер игровой комнаты
namespace Room
{
    // Задачи для менеджера (задачи - это UI-окна и сцены)
    public class UITask
    {
        public ManagerBase manager;     // UI-менеджер (всплывающее окно или сцена)
        public object[] paramsArray;         // Параметры запуска
        public int layer;                    // Слой для отрисовки
        public ManagerBase.ManagerEvent eventShow;      // Событие - окно было открыто
        public ManagerBase.ManagerEvent eventHide;      // Событие - окно было закрыто    
        
        public UITask(ref ManagerBase Manager, ref object[] ParamsArray, int Layer, ManagerBase.ManagerEvent EventShow, ManagerBase.ManagerEvent EventHide)
        {
            manager = Manager;
            paramsArray = ParamsArray;
            eventShow = EventShow;
            eventHide = EventHide;
            layer = Layer;
        }
        
        /// <summary>
        /// The hide handler unsubscribes both handlers, so every Show must be followed by a hide to
        /// release the manager's events.
        /// </summary>
        public void Show()
        {
            manager.OnManagerShow += OnActivePopupShowed;
            manager.OnManagerHide += OnActivePopupClosed;
            manager.ShowPopup(layer, paramsArray);
        }
        
        void OnActivePopupShowed(ManagerBase manager)
        {
            if(eventShow != null) eventShow(manager);
        }
        
        void OnActivePopupClosed(ManagerBase manager)
        {
            manager.OnManagerShow -= OnActivePopupShowed;
            manager.OnManagerHide -= OnActivePopupClosed;
            if(eventHide != null) eventHide(manager);
            // Tells the room manager this task is finished so it can be removed from the queue.
            RoomManager.Instance.HideTask(this);
        }
    }
}
