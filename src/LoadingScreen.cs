/*
 * Single overlay kept across scene loads that starts hidden.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
    static LoadingScreen Instance;

    void Awake()
    {
        if(!Instance)
            Instance = this;
        else
        {
            Destroy(gameObject);
            return;
        }

        
        DontDestroyOnLoad(gameObject);

        Hide();
    }

    /// <summary>
    /// Uses Instance, so a LoadingScreen must already have run Awake.
    /// </summary>
    public static void Show()
    {
        Instance.gameObject.SetActive(true);
    }
    public static void Hide()
    {
        Instance.gameObject.SetActive(false);
    }
}
