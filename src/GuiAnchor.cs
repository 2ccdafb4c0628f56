/*
 * Places this object at an anchor point that OverlayWindow computes from an overlay camera. It
 * does so on enable and again whenever the optional ParentChangeListener reports a parent change,
 * in edit mode as well as at runtime. The camera is looked up by name, cached, and falls back to
 * the main camera.
 */
using UnityEngine;


[ExecuteInEditMode]
public class GuiAnchor : MonoBehaviour
{
	[SerializeField]
	Vector2				_anchor		= Vector2.zero;
	[SerializeField]
	Vector3				_offset;
	[SerializeField]
	Vector3				_posMask	= new Vector3 (1f, 1f, 0f);
	[SerializeField]
	string				_overlayCamera	= "OverlayCamera";
	[SerializeField]
	ParentChangeListener		_parentChange;

	Camera				overlayCam;


    Camera RealCam
    {
        get
        {
            // The lookup only runs while the cache is null, which includes a camera that has since
            // been destroyed, so a lost camera is found again.
            if (overlayCam == null)
            {
                overlayCam = OverlayWindow.GetCamera (_overlayCamera);
                if (overlayCam == null)
                {
                    overlayCam  = Camera.main;
                }
            }
            return overlayCam;
        }
    }

    void UpdatePos()
    {
        Camera      cam     = RealCam;
        // If neither the named camera nor a main camera exists, the position is left untouched.
        if (cam != null)
        {
            Vector3     wanted  = OverlayWindow.CalcAnchorPos (_anchor, _offset, RealCam, transform);
            // The local position is captured before the world assignment so that both the old and
            // the new local values can be handed to CompLerp with _posMask, whose default of
            // (1,1,0) is given per axis.
            Vector3     current = transform.localPosition;
        	transform.position			= wanted;
            transform.localPosition = MathUtility.CompLerp(current, transform.localPosition, _posMask);
        }
    }
    void    OnEnable ()
    {
    	UpdatePos ();
    	if (_parentChange != null)
    	{
    		// Subscribing here and unsubscribing in OnDisable keeps handlers from piling up across
    		// re-enables.
    		_parentChange.OnParentChange	+= ChangedParent;
    	}
    }
    void	OnDisable ()
    {
    	if (_parentChange != null)
    	{
    		_parentChange.OnParentChange	-= ChangedParent;
    	}
    }
    void	ChangedParent (Transform t, Transform p)
    {
    	UpdatePos ();
    }
}
