/*
 * On start, immediately loads the main menu scene by its configured name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Initialization : MonoBehaviour {
	void Start () {
        SceneManager.LoadScene(Room_ConstContainer.SCENE_MAINMENU_NAME);
	}
}
