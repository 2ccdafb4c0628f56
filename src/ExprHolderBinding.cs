/*
 * Evaluates its expression against an entity found by _entityName, or against _fallbackCtx when no
 * such entity is found.
 */
using UnityEngine;

public class ExprHolderBinding : MonoBehaviour
{
    [SerializeField]
    private ExpressionHolder _expr;
    [SerializeField]
    private string _entityName;
    [SerializeField]
    private ExprVarHolderBase _fallbackCtx;

    private Entity savedEnt;

    private Entity Ent {
        get {
            // The lookup repeats on every access until it finds an entity, and again after a found
            // entity is destroyed, since Unity then treats it as null.
            if(savedEnt == null && !string.IsNullOrEmpty(_entityName)) {
                savedEnt = TransformUtility.GetByName<Entity>(_entityName);
            }

            return savedEnt;
        }
    }

    private IExprContext Context {
        get {
            Entity ent = Ent;

            if(ent != null) {
                return ent;
            }
            else {
                return _fallbackCtx;
            }
        }
    }

    public bool BoolEvaluate() {
        return _expr.BoolEvaluate(Context);
    }

    public int Evaluate() {
        return _expr.Evaluate(Context);
    }
}
