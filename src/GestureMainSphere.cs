/*
 * Moves this object to the room-camera world point under a screen position, with z forced to 0.
 */
using UnityEngine;

public class GestureMainSphere : MonoBehaviour
{
    public void SetPosition(Vector3 ScreenPosition)
    {
        ScreenPosition.z = Room.RoomManager.Instance.cameraRoom.transform.position.z;
        Vector3 worldPosition = Room.RoomManager.Instance.cameraRoom.ScreenToWorldPoint(ScreenPosition);
        worldPosition.z = 0;
        transform.position = worldPosition;
    }
}
