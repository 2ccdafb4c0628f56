using UnityEngine;

/**
 * \brief Singleton class for generic projectile creation
 */
public class ProjectileFactory : ComponentFactory<Projectile> {
	private static ProjectileFactory instance;
	
	protected override void InitObject(Projectile obj, Projectile prefab) {
		// Reused instances get the prefab's local scale and rotation, relative to whatever parent
		// they are given.
		obj.transform.localScale = prefab.transform.localScale;
		obj.transform.localRotation = prefab.transform.localRotation;
	}
	
	protected override void DeactivateObject(Projectile obj) {
		obj.Deactivate();
	}

	/**
	 * \brief Get a projectile from the factory of the given type
	 * 
	 * Activates the projectile with the given parameters on retrieval.
	 */
	public Projectile GetProjectile(Projectile prefab, Transform parent, Vector3 P, Projectile.ProjectileData data) {
		var proj = GetObject(prefab, parent, P);
		
		// Activated only after GetObject has placed and parented the projectile.
		proj.Activate(data);
		
		return proj;
	}
	
	/**
	 * \brief Property to retrieve or create the global projectile factory
	 */
	public static ProjectileFactory Instance {
		get {
			if(instance == null) {
				instance = SystemRoot.FindOrMakeSystemObject<ProjectileFactory>("ProjectileFactory", true);
			}
			return instance;
		}
	}
}
