/*
 * Places instances of configured objects on an entity, equips configured items on it, and returns
 * a tag that can later deactivate those instances. GetAttacher builds one Attacher from the
 * serialized arrays and reuses it. Attacher.Attach gets each instance from the shared object
 * factory at the entity's position and parents it to the entity's transform. It then equips items
 * through the entity's equipable component, if the entity has one. AttachTag.Free deactivates the
 * instances it holds.
 */
using UnityEngine;

public class EntityObjectAttacher : MonoBehaviour {
    [SerializeField]
    private SimpleObject[] _objectsToAttach;
    [SerializeField]
    private EquipType[] _equips;

    private Attacher attacher;

    /// <summary>
    /// Built on the first call and reused, so every caller shares one Attacher that refers to the
    /// same arrays.
    /// </summary>
    public Attacher GetAttacher() {
        if(attacher == null) {
            attacher = new Attacher(_objectsToAttach, _equips);
        }

        return attacher;
    }

    public class AttachTag {
        private SimpleObject[] instObjects;

        public AttachTag(SimpleObject[] instObjects) {
            this.instObjects = instObjects;
        }

        /// <summary>
        /// The field is cleared before deactivating, so a second Free call finds null and does
        /// nothing; instances are handled from last to first.
        /// </summary>
        public void Free() {
            SimpleObject[] objs = instObjects;
            instObjects = null;

            if(objs != null) {
                for(int i = objs.Length - 1; i >= 0; --i) {
                    if(objs[i] != null) {
                        objs[i].Deactivate();
                    }
                }
            }
        }
    }

    public class Attacher {
        private SimpleObject[] objects;
        private EquipType[] equips;

        public Attacher(SimpleObject[] objects, EquipType[] equips) {
            this.objects = objects;
            this.equips = equips;
        }

        public AttachTag Attach(Entity toEnt) {
            if(objects != null) {
                GeneralObjectFactory objectFactory = GeneralObjectFactory.Instance;

                Vector3 pos = toEnt.WorldPosition;

                // Slots stay null where the prototype is null, and Free skips those slots.
                SimpleObject[] instances = new SimpleObject[objects.Length];

                for(int i = 0; i < objects.Length; ++i) {
                    SimpleObject proto = objects[i];

                    if(proto != null) {
                        SimpleObject instance = objectFactory.GetObject(proto, pos);

                        instance.transform.parent = toEnt.RealTransform;
                        instances[i] = instance;
                    }
                }

                if(equips != null && equips.Length > 0) {
                    EntityEquipable equipable = toEnt.GetEntityComponent<EntityEquipable>();

                    if(equipable != null) {
                        // Equips are applied from the last entry to the first, and null entries
                        // are skipped.
                        for(int i = equips.Length - 1; i >= 0; --i) {
                            EquipType equip = equips[i];

                            if(equip != null) {
                                equipable.EquipItem(equip);
                            }
                        }
                    }
                }

                return new AttachTag(instances);
            }

            // With no objects configured, no items are equipped either, and freeing the returned
            // tag does nothing.
            return new AttachTag(null);
        }
    }
}
