/*
 * Scene singleton; a second instance destroys its own GameObject. Player prefabs and spawn points
 * are set in the inspector.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;

    [SerializeField]
    NetworkPlayer[] networkPlayerPrefabs;
    [SerializeField]
    Transform[] spawnPoints;

    private void Awake()
    {
        if(!Instance)
            Instance = this;
        else
            Destroy(gameObject);
    }
}
