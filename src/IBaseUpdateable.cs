/*
 * Anything that reports which update layer it belongs to.
 */
using UnityEngine;

public interface IBaseUpdateable {
    UpdatableLayer Layer { get; }
}
