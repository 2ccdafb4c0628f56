/*
 * Reports progress toward a stat built from several entity variables. On enable, and only if the
 * stat listener is active, it sums each entry's cap into the stat maximum and collects the
 * variable names to watch. While active, a change to a watched key recomputes the capped total and
 * pushes it together with the maximum.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameStatEntityVars : EntityComponent {
	[SerializeField]
	private GameStatId _stat;

	[SerializeField]
	private VarData[] _data;

	private bool isActive;

	private int maxValue;

	private HashSet<string> lookup = new HashSet<string> ();

	protected override void DoEnable (Entity owner) {
		// isActive is captured here, so activation and deactivation subscribe and unsubscribe as a
		// pair even if the listener's state changes later.
		if ((isActive = GameStatListener.Instance.IsActive)) {
			maxValue = 0;
			lookup.Clear ();
			for (int i = 0; i < _data.Length; ++i) {
				VarData dat = _data [i];
				maxValue += _data [i].maxValue;
				if (!String.IsNullOrEmpty (dat.varName)) {
					lookup.Add (dat.varName);
				}
				// Expression entries also watch their listed signal names, because the expression
				// may read variables other than varName.
				if (dat.complexVar != null && dat.varSignals != null) {
					for (int j = dat.varSignals.Length - 1; j >= 0; --j) {
						lookup.Add (dat.varSignals [j]);
					}
				}
			}
		}
	}

	protected override void DoActivate () {
		if (isActive) {
			owner.LocalEvents.VarSetListener += VarUpdated;
		}
	}

	protected override void DoDeactivate () {
		if (isActive) {
			owner.LocalEvents.VarSetListener -= VarUpdated;
		}
	}

	private void VarUpdated(Entity ent, string key, int value) {
		if (lookup.Contains (key)) {
			int v = 0;
			for (int i = _data.Length - 1; i >= 0; --i) {
				VarData dat = _data [i];
				// Each entry counts at most its own maxValue. For example, caps 3 and 2 with
				// values 5 and 1 give 3+1 = 4, pushed against a maximum of 5.
				v += Mathf.Min (dat.GetValue (owner), dat.maxValue);
			}
			GameStatListener.Instance.PushStat (_stat, new GameStatListener.StatData (v, maxValue));
		}
	}

	[Serializable]
	public class VarData {
		public string varName;
		public ExpressionHolder complexVar;
		public string[] varSignals;
		public int maxValue;

		public int GetValue(IExprContext ctx) {
			// An expression, when set, takes precedence over varName, and the entity is its
			// evaluation context.
			if (complexVar != null) {
				return complexVar.Evaluate (ctx);
			}
			return ctx.GetValue (varName);
		}
	}
}
