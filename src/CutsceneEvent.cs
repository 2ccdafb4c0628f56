/*
 * Base for named cutscene actions; Fire calls the subclass's DoFire with the calling cutscene.
 */
using UnityEngine;

abstract public class CutsceneEvent : MonoBehaviour {
    abstract protected void DoFire(CutsceneBase owner);

    public void Fire(CutsceneBase owner) {
        DoFire(owner);
    }
}
