/*
 * Animates water by writing wave and wetness values into material copies. Awake clones each water
 * material and, in advanced mode, prepares a separate material with height and direction vectors.
 * GatherMaterials then swaps the clones into the renderers found in the scene that use an
 * original. Each update advances a looping wave phase: advanced mode sends phase and wetness
 * vectors to the shaders, while otherwise the object bobs on a sine and the water and wet heights
 * are set. The copies are destroyed with the component, and level rebuild messages rerun the swap.
 */
using UnityEngine;

public class Water : UpdateBehaviour, IUpdatable {
    [SerializeField]
    private float _height = 0.3f;
    [SerializeField]
    private float _waveTime = 2;
    [SerializeField]
    private Vector2 _waveOffset = Vector2.zero;

    [SerializeField]
    private float _heightOffset;

    [SerializeField]
    private float _wetOffset;
    [SerializeField]
    private float _wetSpeed = 0.15f;

    [SerializeField]
    private Material[] _waterMats;

    [SerializeField]
    private Vector2 _direction = Vector2.up;

    [SerializeField]
    private Renderer _advancedMesh;

    [SerializeField]
    private Material _advancedMat;

    [SerializeField]
    private bool _updateChildren = true;

    private Vector3 startP;
    private float timer;
    private float wetH;

    private Material advancedMat;

    void IUpdatable.UpdateObject() {
        //handle wave offset
        timer += Time.deltaTime / _waveTime;
        timer = Mathf.Repeat(timer, 1);

        // advancedMat is set in Awake only when an advanced mesh or material is assigned.
        if (advancedMat != null) {
            float t = timer * Mathf.PI * 2;

            advancedMat.SetFloat("_Value", t);

            Vector4 offset = new Vector4(
                t,
                _height,
                transform.position.z + _heightOffset,
                0
                );
            Vector4 wet = new Vector4(
                _wetSpeed,
                _height,
                transform.position.z + _heightOffset + _wetOffset,
                0
                );

            for (int i = 0; i < newMats.Count; i++) {
                Material m = newMats[i];

                m.SetVector("_WaveOffset", offset);
                m.SetVector("_Wetness", wet);
            }
        } else {
            Vector3 p = transform.position;

            // The object moves _height above and below its start; e.g. timer 0.25 gives sin(π/2) =
            // 1, so y = start + 0.3 with the default height.
            float height = startP.y + Mathf.Sin(timer * Mathf.PI * 2) * _height;
            p.y = height;
            transform.position = p;

            height += _heightOffset;

            //wetness
            //0.0 is high
            //0.5 is low
            //1.0 is high
            float lateTimer = 1 - Mathf.Repeat(timer - 0.25f, 1) * _wetSpeed;

            wetH = Mathf.Max(height, startP.y + lateTimer * _height + _heightOffset);

            foreach (var mat in newMats) {
                mat.SetFloat("_WaterHeight", height);
                mat.SetFloat("_WetHeight", wetH);
            }
        }
    }

    private void GatherMaterials() {
        System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();

        var rends = FindObjectsOfType<Renderer>();
        int replaces = 0;
        foreach (var rend in rends) {
            //check materials
            var mats = rend.sharedMaterials;
            bool changeMats = false;
            for (int i = 0; i < mats.Length; i++) {
                for (int waterIndex = 0; waterIndex < _waterMats.Length; waterIndex++) {
                    if (mats[i] == _waterMats[waterIndex]) {
                        //replace
                        mats[i] = newMats[waterIndex];
                        changeMats = true;
                        replaces++;
                    }
                }
                if (mats[i] == _advancedMat) {
                    mats[i] = advancedMat;
                    changeMats = true;
                    replaces++;
                }
            }

            if (changeMats) {
                rend.sharedMaterials = mats;
            }
        }
        watch.Stop();

        Debug.Log("finding " + replaces + " mats in " + rends.Length + " renderers took " + watch.ElapsedMilliseconds + " ms");
    }

    /// <summary>
    /// Clones of _waterMats, kept at the same indices.
    /// </summary>
    System.Collections.Generic.List<Material> newMats;

    void Awake() {
        newMats = new System.Collections.Generic.List<Material>();

        for (int i = 0; i < _waterMats.Length; i++) {
            newMats.Add(new Material(_waterMats[i]));
        }

        startP = transform.position;

        if (_advancedMesh != null || _advancedMat != null) {
            if (_advancedMesh == null) {
                advancedMat = new Material(_advancedMat);
            } else {
                // Renderer.material hands back a copy owned by that renderer, which OnDestroy
                // later destroys.
                advancedMat = _advancedMesh.material;
            }
            advancedMat.SetFloat("_Height", _height);

            Vector4 dir = new Vector4(
                _direction.x,
                _direction.y,
                startP.x,
                startP.z
                );

            advancedMat.SetVector("_Direction", dir);

            // _waveOffset.x shifts along the direction and .y along its perpendicular; e.g.
            // direction (0, 1) and offset (2, 1) give (1, 2).
            Vector2 offset = new Vector2(dir.x, dir.y) * _waveOffset.x + new Vector2(dir.y, -dir.x) * _waveOffset.y;

            Vector4 waveDir = new Vector4(
                dir.x,
                dir.y,
                startP.x + offset.x,
                startP.z + offset.y
                );

            foreach (var mat in newMats) {
                mat.SetVector("_WaveDir", waveDir);
            }

            if (_updateChildren) {
                var rends = GetComponentsInChildren<Renderer>();

                for (int i = 0; i < rends.Length; i++) {
                    rends[i].sharedMaterial = advancedMat;
                }
            }
        }

        GatherMaterials();
    }

    void OnDestroy() {
        if (newMats != null) {
            foreach (var mat in newMats) {
                Object.Destroy(mat);
            }
        }

        if (advancedMat != null) {
            Object.Destroy(advancedMat);
        }
    }

    /// <summary>
    /// Rerun after a level rebuild, so renderers present after the rebuild also receive the clones.
    /// </summary>
    void OnLevelPrioRebuild() {
        GatherMaterials();
    }

    void OnLevelRebuild() {
        GatherMaterials();
    }
}
