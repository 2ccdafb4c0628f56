using System;
using UnityEngine;

/**
 * \brief Holder for a reference into a pool.
 * 
 * Used for references that may expire when the object a pool reference refers
 * to is returned to a pool.
 */
public class PoolReferenceHolder {
	
	/**
	 * \brief Create a poolreferenceholder from the given object
	 */
	public PoolReferenceHolder(UnityEngine.Object obj) {
		this.obj = obj;
		// Several PoolReferences can share one holder. Clearing isValid expires them all at once.
		this.isValid = true;
	}
	
	/**
	 * \brief Create a dummy poolreference to an unset object
	 */
	public PoolReferenceHolder() {
		this.obj = null;
		this.isValid = false;
	}
	
	/**
	 * \brief Variable holding the object this reference holds, or null if this
	 * reference is dead.
	 */
	public UnityEngine.Object obj;
	
	/**
	 * \brief Whether this reference is valid or not.
	 */
	public bool isValid;
}

/**
 * \brief A reference into a component pool.
 */
public class PoolReference<T> where T : Component {
	
	/**
	 * \brief Create a new poolreference from the given holder
	 */
	public PoolReference(PoolReferenceHolder holder) {
		this.refObj = holder;
		// Throws InvalidCastException when holder.obj is not a T. A null obj passes.
		this.obj = (T)holder.obj;
	}
	
	/**
	 * \brief Whether this reference is presently valid and the object can be
	 * retrieved.
	 */
	public bool IsValid {
		// Also false for a destroyed component, through Unity's null check. Object checks only the
		// holder flag, so IsValid is the stricter test.
		get { return this.obj != null && this.refObj.isValid; }
	}
	
	/**
	 * \brief The object this reference references, or null if it is invalid.
	 * 
	 * You should check the IsValid property before dereferencing this object to
	 * make sure this reference is still pointing at a valid object.
	 */
	public T Object {
		get { return refObj.isValid ? obj : null; }
	}
	
	private PoolReferenceHolder refObj;
	private T obj;
}
