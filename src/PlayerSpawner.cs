using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts the player into the level at its own position and facing: the player entity, the camera
/// and the controller that drives the player. Whoever waits for the player (a menu reopening after
/// a scene change, say) registers a spawn listener; listeners are told once, at the next spawn.
/// </summary>
public class PlayerSpawner : MonoBehaviour {
    public delegate void OnSpawnFunc(Entity player, GameObject camera, PlayerController cont);

    private static List<OnSpawnFunc> spawnListeners = new List<OnSpawnFunc>();

    [SerializeField]
    private Entity _playerPrefab;
    [SerializeField]
    private GameObject _cameraPrefab;
    [SerializeField]
    private PlayerController _controllerPrefab;

    private Entity player;

    public static void RegisterSpawnListener(OnSpawnFunc func) {
        spawnListeners.Add(func);
    }

    public Entity Player {
        get { return player; }
    }

    private void Start() {
        SpawnPlayer();
    }

    private void SpawnPlayer() {
        player = EntityFactory.Instance.GetEntity(_playerPrefab, null, transform.position);
        player.TurnTo(transform.forward, 0);

        GameObject cam = null;
        if (_cameraPrefab != null) {
            cam = (GameObject)Instantiate(_cameraPrefab, transform.position, _cameraPrefab.transform.rotation);
        }

        PlayerController cont = null;
        if (_controllerPrefab != null) {
            cont = (PlayerController)Instantiate(_controllerPrefab);
            cont.ControlEntity(player);
        }

        List<OnSpawnFunc> listeners = new List<OnSpawnFunc>(spawnListeners);
        spawnListeners.Clear();
        for (int i = 0; i < listeners.Count; ++i) {
            listeners[i](player, cam, cont);
        }
    }
}
