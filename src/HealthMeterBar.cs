/*
 * Shows health by scaling a bar transform between _minScale and _maxScale, times the bar's
 * starting scale, while Update slides the shown HP toward the wanted HP.
 */
using UnityEngine;

//meter that just scales its transform
//could be used with a Shear Mesh
public class HealthMeterBar : HealthMeterBase
{
	[SerializeField]
	private Transform _bar;
	
	[SerializeField]
	private Vector3 _minScale = new Vector3(0.0f, 1.0f, 1.0f);
	[SerializeField]
	private Vector3 _maxScale = new Vector3(1.0f, 1.0f, 1.0f);
	[SerializeField]
	private float _changeSpeed = 1.0f;
	[SerializeField]
	private bool _startAtMax;
	
	private Vector3 baseScale;
	private bool gotBase;
	
	private void UpdateScale()
	{
		if (!gotBase)
		{
			gotBase = true;
			// The first scale is captured once, so later calls multiply the original scale, not an
			// earlier result.
			baseScale = _bar.transform.localScale;
		}
		float mu = Mathf.Clamp01(currentHp / maxHp);
		_bar.transform.localScale = MathUtility.CompMul(baseScale, Vector3.Lerp(_minScale, _maxScale, mu));
	}
	
	private float maxHp;
	private float currentHp;
	private float wantedHp;
	
	public override void SetMaxHealth(float hp, bool instant)
	{
		maxHp = hp;
		if (!_startAtMax)
		{
			// Setting max also resets current health to zero or to the new max, depending on
			// _startAtMax, and ignores instant.
			currentHp = wantedHp = 0.0f;
		}
		else
		{
			currentHp = wantedHp = hp;
		}
		UpdateScale();
	}
	
	public override void SetHealth(float hp, bool instant)
	{
		wantedHp = hp;
		if (instant)
		{
			currentHp = hp;
			UpdateScale();
		}
	}
	
	private void Update()
	{
		float diff = Mathf.Abs(currentHp - wantedHp);
		if (diff > 0.0001f)
		{
			if (_changeSpeed <= 0.0f)
			{
				currentHp = wantedHp;
			}
			else
			{
				// Speed is a fraction of max HP per second: speed 1 fills an empty bar in one
				// second.
				currentHp = Mathf.MoveTowards(currentHp, wantedHp, _changeSpeed * maxHp * Time.deltaTime);
				if (Mathf.Abs(currentHp - wantedHp) <= 0.0001f)
				{
					currentHp = wantedHp;
				}
			}
			UpdateScale();
		}
	}
}
