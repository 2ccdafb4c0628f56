/*
 * Records the local position, scale and rotation of each direct child when enabled, and writes
 * them back every time the room activates, which undoes movement from earlier visits. Children
 * added after enabling are not tracked, and destroyed ones are skipped by Apply.
 */
using UnityEngine;

public class RoomChildResettable : RoomObjectComponent
{
    ChildData[] data;

    protected override void DoEnable(RoomObject owner)
    {
        // Each index matches the child's sibling index at enable time.
        data = new ChildData[transform.childCount];

        for (int i = transform.childCount - 1; i >= 0; --i)
        {
            data[i] = new ChildData(transform.GetChild(i));
        }
    }

    protected override void DoActivate(LevelRoom room)
    {
        if (data != null)
        {
            for (int i = data.Length - 1; i >= 0; --i)
            {
                data[i].Apply();
            }
        }
    }

    struct ChildData
    {
        Vector3 pos;
        Vector3 scale;
        Quaternion rot;

        Transform tgt;

        public ChildData(Transform t)
        {
            tgt = t;
            pos = t.localPosition;
            scale = t.localScale;
            rot = t.localRotation;
        }

        public void Apply()
        {
            if (tgt != null)
            {
                tgt.localPosition = pos;
                tgt.localScale = scale;
                tgt.localRotation = rot;
            }
        }
    }
}
