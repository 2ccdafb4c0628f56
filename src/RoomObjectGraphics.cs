/*
 * Sets up and drives material effects on a room object's renderers through EntityGraphics helpers.
 * Enabling builds the material owners and affectors, each update advances those affectors,
 * deactivation resets the graphics, and destruction cleans up the data. With _enableOnStart, setup
 * also runs from Start with no owner passed.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoomObjectGraphics : RoomObjectComponent, IObjectGraphics, IUpdatable
{
    [SerializeField]
    private Renderer _renderer;
    [SerializeField]
    private Renderer[] _addRenderers;
    [SerializeField]
    private EntityGraphics.Data[] _data;
    [SerializeField]
    private EntityGraphics.AltTex[] _altTexs;
    [SerializeField]
    private bool _enableOnStart;

    // instance
    private List<EntityGraphics.MatOwner> matOwners;
    private PoolReference<BaseEffect> shadow;
    private MaterialAffector[] allAffectors;

    MaterialAffector IObjectGraphics.GetAffector(GraphicsMaterialType type)
    {
        return EntityGraphics.GetMaterialAffector(_data, null, type);
    }

    Texture2D IObjectGraphics.GetAltTexture(string name, out string valueName)
    {
        return EntityGraphics.GetMaterialAltTexture(_altTexs, null, name, out valueName);
    }

    void IUpdatable.UpdateObject()
    {
        // Advances the affectors built in DoEnable over the material owners built there.
        EntityGraphics.UpdateAffectors(matOwners, allAffectors);
    }

    private void Start()
    {
        if(_enableOnStart)
        {
            // Calls the hook directly rather than Enable, so this path leaves the owner field
            // unset.
            DoEnable(null);
        }
    }

    protected override void DoEnable(RoomObject owner)
    {
        Mesh mesh;
        Material[] materials;
        // The mesh and material outputs are not kept. Only the material owners and affectors are
        // stored for UpdateObject and DoDeactivate.
        EntityGraphics.EnableGraphics(_renderer, _addRenderers, _data, out mesh, out materials, out matOwners, out allAffectors);
    }

    protected override void DoDeactivate(LevelRoom room)
    {
        EntityGraphics.ResetGraphics(_data, null, matOwners);
    }

    private void OnDestroy()
    {
        EntityGraphics.Cleanup(_data, null);
    }
}
