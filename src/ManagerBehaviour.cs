/*
 * Applies ShowCursor to the system cursor each frame and quits on Escape, and its public methods
 * load the menu or the main scene by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ManagerBehaviour : MonoBehaviour
{
    public bool ShowCursor;

    public void Update()
    {
        Cursor.visible = ShowCursor;
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            ExitGame();
        }

    }
    public void LoadMainLevel()
    {
        SceneManager.LoadScene("MainLevel");
    }
    public void LoadMenu()
    {
        SceneManager.LoadScene("Menu");
    }

    public void ExitGame()
    {
        Application.Quit();
    }
}
