/*
 * Swaps an entity's renderer materials for per-instance copies driven by MaterialAffector objects,
 * and lets other code look up those affectors and alternate textures by material type or name. On
 * enable, EnableGraphics builds one MatOwner per renderer, and each MatOwner maps its
 * shared-material slots to the affectors of Data entries whose source material sits in that slot.
 * Each update, UpdateAffectors pushes affector materials to the renderers only when some affector
 * reports NeedsUpdate. SetMesh switches to another mesh and GfxData set and rebinds every
 * MatOwner, and ResetMesh returns to the mesh and materials recorded at enable. Deactivation
 * restores the renderers' materials, and OnDestroy destroys the material copies of the serialized
 * data and of any data used through SetMesh.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/Entity/Graphics")]
public class EntityGraphics : EntityComponent, IObjectGraphics, IUpdatable {
  /// <summary>
  /// Pairs a source material with a lazily made copy and its affector; the copy belongs to this
  /// entry until Cleanup destroys it.
  /// </summary>
  [Serializable] public class Data {
    public GraphicsMaterialType type;
    public Material mat;
    public string colorValue = "_Color";

    private Material newMat;
    private MaterialAffector affector;

    /// <summary>
    /// After this, the next GetAffector call builds a fresh copy and affector.
    /// </summary>
    public void Cleanup() {
      if (newMat != null) GameObject.Destroy(newMat);
      newMat = null;
      affector = null;
    }

    public void ResetAffector() { if (affector != null) affector.Reset(); }

    /// <summary>
    /// Only the first call copies mat; later calls return the same affector, so every MatOwner
    /// bound to this entry drives the same material copy.
    /// </summary>
    public MaterialAffector GetAffector() {
      if (affector == null) {
        newMat = new Material(mat);
        affector = new MaterialAffector(newMat, mat, colorValue);
      }
      return affector;
    }
  }

  [Serializable] public class AltTex {
    public string name;
    public string value;
    public Texture2D tex;
  }

  [Serializable] public class GfxData {
    public Data[] data;
    public AltTex[] altTexs;
    public GfxData(Data[] data, AltTex[] altTexs) {
      this.data = data;
      this.altTexs = altTexs;
    }
  }

  /// <summary>
  /// Per-renderer slot table: slot i shows affector i's material when one is bound, and otherwise
  /// the material in startMats.
  /// </summary>
  public class MatOwner {
    private Renderer renderer;
    private Material[] startMats; // the ORIGINAL
    private Material[] setMats;
    private MaterialAffector[] affectors;
    
    public MatOwner(Renderer renderer, Data[] data) {
      this.renderer = renderer;
      startMats = renderer.sharedMaterials;
      setMats = new Material[startMats.Length];
      affectors = new MaterialAffector[startMats.Length];
      
      if (data != null) {
        for (int i = 0; i < data.Length; ++i) {
          // potential O(n^2). i hope not.
          int set = GetMaterialIndex(startMats, data[i].mat);
          if (set != -1) affectors[set] = data[i].GetAffector();
        }
      }
    }
    
    /// <summary>
    /// mats replaces startMats, so a later Reset restores these materials rather than the ones read
    /// at construction. Each entry passed in is added to usedData once, so Cleanup can destroy its
    /// copy later.
    /// </summary>
    public void UpdateData(Material[] mats, Data[] data, List<Data> usedData) {
      startMats = mats;
      if (setMats.Length != startMats.Length) Array.Resize(ref setMats, startMats.Length);
      if (affectors.Length != startMats.Length) Array.Resize(ref affectors, startMats.Length);
      // Clears every slot so bindings from the previous data set do not carry over.
      for (int i = 0; i < affectors.Length; ++i) affectors[i] = null;
      
      if (data != null) {
        for (int i = 0; i < data.Length; ++i) {
          // potential O(n^2). i hope not.
          Data next = data[i];
          if (!usedData.Contains(next)) usedData.Add(next);
          int set = GetMaterialIndex(startMats, next.mat);
          if (set != -1) affectors[set] = next.GetAffector();
        }
      }
    }
    
    /// <summary>
    /// Runs Update on each bound affector, so an affector shared by several renderers is updated
    /// once per owner.
    /// </summary>
    public void Update() {
      for (int i = 0; i < setMats.Length; ++i) {
        if (affectors[i] != null) {
          affectors[i].Update();
          setMats[i] = affectors[i].Material;
        } else {
          setMats[i] = startMats[i];
        }
      }
      
      renderer.sharedMaterials = setMats;
    }
    
    public void Reset() {
      renderer.sharedMaterials = startMats;
    }
  }
  
  /// <summary>
  /// Returns the index of the first slot equal to mat, or -1 when none matches.
  /// </summary>
  private static int GetMaterialIndex(Material[] mats, Material mat) {
    for (int i = 0; i < mats.Length; ++i) {
      if (mats[i] == mat) return i;
    }
    return -1;
  }

  [SerializeField] private Renderer _renderer = null;
  [SerializeField] private Renderer[] _addRenderers = null;
  [SerializeField] private BaseEffect _shadowEffect = null;
  [SerializeField] private Transform _shadowRoot = null;
  [SerializeField] private float _shadowPower = 1;
  [SerializeField] private Data[] _data = null;
  [SerializeField] private AltTex[] _altTexs = null;

  /// <summary>
  /// Null while the serialized data is in use; set only by SetMesh.
  /// </summary>
  private GfxData currentData;
  private Mesh baseMesh;
  private Material[] baseMats;
  private List<MatOwner> matOwners;
  private PoolReference<BaseEffect> shadow;
  /// <summary>
  /// One affector per entry of the active data set, polled only for NeedsUpdate.
  /// </summary>
  private MaterialAffector[] allAffectors;
  private List<Data> usedData;


  MaterialAffector IObjectGraphics.GetAffector(GraphicsMaterialType type) {
    return GetMaterialAffector(_data, currentData, type);
  }

  Texture2D IObjectGraphics.GetAltTexture(string name, out string valueName) {
    return GetMaterialAltTexture(_altTexs, currentData, name, out valueName);
  }

  void IUpdatable.UpdateObject() {
    UpdateAffectors(matOwners, allAffectors);
  }

  /// <summary>
  /// Base mesh and materials are recorded only for a SkinnedMeshRenderer and are null otherwise.
  /// With no renderers at all, matOwners and allAffectors come back null.
  /// </summary>
  public static void EnableGraphics(Renderer renderer, Renderer[] addRenderers, Data[] data, 
      out Mesh baseMesh, out Material[] baseMats, 
      out List<MatOwner> matOwners, out MaterialAffector[] allAffectors) {
    SkinnedMeshRenderer skin = renderer as SkinnedMeshRenderer;
    if (skin != null) {
      baseMesh = skin.sharedMesh;
      baseMats = skin.sharedMaterials;
    } else {
      baseMesh = null;
      baseMats = null;
    }

    int count = 0;
    if (renderer != null) ++count;
    if (addRenderers != null) count += addRenderers.Length;
    
    if (count > 0) {
      matOwners = new List<MatOwner>(count);
      if (renderer != null) matOwners.Add(new MatOwner(renderer, data));
      if (addRenderers != null) {
        for (int i = 0; i < addRenderers.Length; ++i) matOwners.Add(new MatOwner(addRenderers[i], data));
      }
      // Affectors are made for every entry, including ones whose material is on no renderer, so
      // IsChanged still sees them.
      allAffectors = GetAffectors(data);
    } else {
      matOwners = null;
      allAffectors = null;
    }
  }

  /// <summary>
  /// Resets the affectors of both the serialized and the active set, then writes each owner's
  /// startMats back to its renderer.
  /// </summary>
  public static void ResetGraphics(Data[] data, GfxData currentData, List<MatOwner> matOwners) {
    ResetAffectors(data);
    if (currentData != null) ResetAffectors(currentData.data);
    if (matOwners != null) {
      for (int i = matOwners.Count - 1; i >= 0; --i) matOwners[i].Reset();
    }
  }

  public static void Cleanup(Data[] data, List<Data> usedData) {
    if (data != null) for (int i = 0; i < data.Length; ++i) data[i].Cleanup();
    if (usedData != null) {
      for (int i = 0; i < usedData.Count; ++i) usedData[i].Cleanup();
      usedData.Clear();
    }
  }

  /// <summary>
  /// While a GfxData is active, lookups search only its entries and do not fall back to the
  /// serialized ones.
  /// </summary>
  public static MaterialAffector GetMaterialAffector(Data[] data, GfxData currentData, GraphicsMaterialType type) {
    if (currentData != null) return DoGetAffector(currentData.data, type);
    return DoGetAffector(data, type);
  }

  public static Texture2D GetMaterialAltTexture(AltTex[] altTexs, GfxData currentData, string name, out string valueName) {
    if (currentData != null) return DoGetAltTexture(currentData.altTexs, name, out valueName);
    return DoGetAltTexture(altTexs, name, out valueName);
  }

  public static void UpdateAffectors(List<MatOwner> matOwners, MaterialAffector[] allAffectors) {
    // Renderers are rewritten only on updates where at least one affector needs it.
    if (matOwners != null && IsChanged(allAffectors)) {
      for (int i = matOwners.Count - 1; i >= 0; --i) matOwners[i].Update();
    }
  }

  private static MaterialAffector[] GetAffectors(Data[] data) {
    if (data == null) return null;
    MaterialAffector[] result = new MaterialAffector[data.Length];
    for (int i = 0; i < data.Length; ++i) result[i] = data[i].GetAffector();
    return result;
  }


  private static void ResetAffectors(Data[] data) {
    if (data != null) {
      for (int i = 0; i < data.Length; ++i) data[i].ResetAffector();
    }
  }

  private static bool IsChanged(MaterialAffector[] allAffectors) {
    if (allAffectors != null) {
      for (int i = 0; i < allAffectors.Length; ++i) {
        if (allAffectors[i] != null && allAffectors[i].NeedsUpdate) return true;
      }
    }
    return false;
  }

  /// <summary>
  /// The first entry with a matching type wins; its affector is created on demand.
  /// </summary>
  private static MaterialAffector DoGetAffector(Data[] data, GraphicsMaterialType type) {
    if (data != null) {
      for (int i = 0; i < data.Length; ++i) {
        if (data[i].type == type) return data[i].GetAffector();
      }
    }
    return null;
  }

  /// <summary>
  /// The first entry with a matching name wins; on a miss, valueName and the result are both null.
  /// </summary>
  private static Texture2D DoGetAltTexture(AltTex[] altTexs, string name, out string valueName) {
    if (altTexs != null) {
      for (int i = 0; i < altTexs.Length; ++i) {
        if (altTexs[i].name == name) {
          valueName = altTexs[i].value;
          return altTexs[i].tex;
        }
      }
    }
    valueName = null;
    return null;
  }

  /// <summary>
  /// Covers the main renderer only, not the additional renderers.
  /// </summary>
  public Bounds Bounds { get { return _renderer.bounds; } }

  protected override void DoEnable(Entity owner) {
    EnableGraphics(_renderer, _addRenderers, _data, out baseMesh, out baseMats, out matOwners, out allAffectors);
  }

  protected override void DoActivate() {
    if (_shadowEffect != null) {
      BaseEffect.EffectData data = owner.MakeEffectData();
      data.power = _shadowPower;
      // The effect target is overridden only when a shadow root is set.
      if (_shadowRoot != null) data.target = _shadowRoot;
      shadow = EffectFactory.Instance.CreateEffect(_shadowEffect, data);
    }
  }

  protected override void DoDeactivate() { StopShadow(); ResetAllMats(); }

  void OnDestroy() {
    Cleanup(_data, usedData);
  }

  public void StopShadow() {
    if (shadow != null && shadow.IsValid) shadow.Object.Stop();
    shadow = null;
  }

  private void ResetAllMats() {
    ResetGraphics(_data, currentData, matOwners);
  }

  /// <summary>
  /// Returns false and changes nothing when data is already the active set, including null while no
  /// set is active. The mesh and materials are applied only to a skinned main renderer, but mats is
  /// handed to every MatOwner.
  /// </summary>
  public bool SetMesh(Mesh mesh, Material[] mats, GfxData data) {
    if (data == currentData) return false;
    SkinnedMeshRenderer skin = _renderer as SkinnedMeshRenderer;
    if (skin != null) {
      skin.sharedMesh = mesh;
      skin.sharedMaterials = mats;
    }
    // Runs while currentData is still the outgoing set, so that set's affectors are reset before
    // the switch.
    ResetAllMats();
    currentData = data;
    if (data == null) allAffectors = GetAffectors(_data);
    else allAffectors = GetAffectors(currentData.data);

    Data[] use = _data;
    if (data != null) use = data.data;
    if (usedData == null) usedData = new List<Data>();
    // Each owner is rebound and then updated at once, so the new materials show without waiting
    // for an affector to report NeedsUpdate.
    for (int i = matOwners.Count - 1; i >= 0; --i) {
      matOwners[i].UpdateData(mats, use, usedData);
      matOwners[i].Update();
    }
    return true;
  }

  public bool ResetMesh() {
    if (currentData != null) {
      // Null data makes SetMesh fall back to the serialized data.
      SetMesh(baseMesh, baseMats, null);
      return true;
    }
    return false;
  }
}
