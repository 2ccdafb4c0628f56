/*
 * Stacks tags vertically. GetTag appends a tag of a given height, and a tag's Offset is the summed
 * height of tags added before it that are still present, so stopping a tag moves later ones down.
 */
using System.Collections.Generic;
using UnityEngine;

public class StackingObjectHolder : MonoBehaviour
{
    public class Tag
    {
      private StackingObjectHolder owner;
      private float height;

      public Tag(StackingObjectHolder owner, float height)
      {
          this.owner = owner;
          this.height = height;
      }

      public float Offset
      {
          get { return owner.GetHeightForTag(this); }
      }

      public float Height
      {
          get { return height; }
      }

      public void Stop()
      {
          var prevOwner = owner;
          // Clearing owner first makes a repeated Stop do nothing.
          owner = null;
          if (prevOwner != null)
              prevOwner.RemoveTag(this);
      }
    }

    private List<Tag> allTags = new List<Tag>();

    void RemoveTag(Tag tag)
    {
        allTags.Remove(tag);
    }

    float GetHeightForTag(Tag tag)
    {
        float accumulatedHeight = 0;
        // Sums heights up to the given tag; a tag not in the list gets the total of all heights.
        // With heights 1, 2 and 0.5, the third tag's offset is 3.
        for (int i = 0; i < allTags.Count; i++)
        {
            Tag currTag = allTags[i];
            if (currTag == tag)
                break;
            accumulatedHeight += currTag.Height;
        }
        return accumulatedHeight;
    }

    public Tag GetTag(float height)
    {
        var tag = new Tag(this, height);
        allTags.Add(tag);
        return tag;
    }
}
