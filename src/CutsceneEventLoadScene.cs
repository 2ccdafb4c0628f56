/*
 * When fired, starts loading the configured scene with a fade and saver, arriving at an optional
 * door.
 */
using UnityEngine;

public class CutsceneEventLoadScene : CutsceneEvent {
    [SerializeField]
    string _scene;
    [SerializeField]
    string _targetDoor;
    [SerializeField]
    FadeEffectData _fadeEffect;

    [SerializeField]
    SaverOwner _saver;

    protected override void DoFire(CutsceneBase owner) {
        // A null door name is passed on as an empty string.
        var door = _targetDoor == null ? string.Empty : _targetDoor;
        SceneDoor.StartLoad(_scene, door, _fadeEffect, _saver);
    }
}
