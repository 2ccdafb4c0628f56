/*
 * Registry of drop substitutions. Callers register a rule and get a tag; stopping the tag removes
 * the rule. Transform swaps a dropped item for the target of the first rule that matches and wins
 * its random roll. Instance creates the object on first access, while WeakInstance does not.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ItemDropTransformer : MonoBehaviour {

	[Serializable]
	public class PerItemData {
		public ItemBase from;
		public ItemBase[] moreFrom;

		public ItemBase to;
		public float chance;
	}

	private static ItemDropTransformer instance;

	public static ItemDropTransformer WeakInstance {
		get {
			return instance;
		}
	}

	public static ItemDropTransformer Instance {
		get {
			if (instance == null) {
				instance = SystemRoot.FindOrMakeSystemObject<ItemDropTransformer> ("ItemDropTransformer", true);
			}
			return instance;
		}
	}

	List<Tag> allTags = new List<Tag> ();

	private void RemoveTag(Tag tag) {
		allTags.Remove (tag);
	}

	public Tag AddTransformer(PerItemData data) {
		Tag t = new Tag (this, data);
		allTags.Add (t);
		return t;
	}

	public ItemBase Transform(ItemBase input) {
		// Rules are tried in registration order. A rule that matches but loses its roll lets later
		// rules try, and if none succeed the input comes back unchanged.
		for (int i = 0; i < allTags.Count; ++i) {
			ItemBase to;
			if (allTags [i].Transform (input, out to)) {
				return to;
			}
		}
		return input;
	}

	public class Tag {
		ItemDropTransformer owner;
		PerItemData data;

		public Tag(ItemDropTransformer owner, PerItemData data) {
			this.owner = owner;
			this.data = data;
		}

		private bool Matches (ItemBase from) {
			// The primary source is compared first; moreFrom lists extra source items for the same
			// rule.
			if (from == data.from) {
				return true;
			} else if (data.moreFrom != null && data.moreFrom.Length > 0) {
				return Array.IndexOf (data.moreFrom, from) != -1;
			}
			return false;
		}

		public bool Transform (ItemBase from, out ItemBase to) {
			// A chance of 0 never swaps, and 0.3 swaps roughly three matches in ten.
			if (Matches (from) && UnityEngine.Random.value < data.chance) {
				to = data.to;
				return true;
			}
			to = from;
			return false;
		}

		public void Stop () {
			var tmp = owner;
			// Clearing owner first means only the first Stop removes the rule; later calls do
			// nothing.
			owner = null;

			if (tmp != null) {
				tmp.RemoveTag (this);
			}
		}
	}
}
