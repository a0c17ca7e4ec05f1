/*
 * On start, loads the main menu level, deactivates the economy manager's object, and removes this
 * component after 100 ms.
 */
using System.Threading.Tasks;
using UnityEngine;

public class OnStartUp : MonoBehaviour
{
    async void Start()
    {
        LevelManager.instance.LoadLevel("MainMenu", null);
        EconomyManager.Instance.gameObject.SetActive(false);

        await Task.Delay(100);

        Destroy(this);
    }
}
