/*
 * Spawns a lightning strike that sweeps past a target along the world X or Z axis, and moves it.
 * TryRedLightningAttack checks for room around the target, picks an axis, spawns the prefab at one
 * end and gives a new component the far end and drop height. Start turns the distance into a
 * travel time for the horizontal tween. Each Update then moves along a dip-and-rise path,
 * splatters characters near it and scatters random ground explosions until the tween is done, then
 * destroys the object.
 */
using UnityEngine;
using System.Collections.Generic;

public class RedLightningAttack : MonoBehaviour {

	public float speed = 15;
	/// <summary>
	/// These two bound only the random explosion offsets; the splatter test in Update uses its own
	/// fixed 5 and 40.
	/// </summary>
	public float damageAreaFront = 5;
	public float damageAreaSide = 40;
	public float timeBetweenExplosions = 0.05f;
	public float verticalTravelTime = 0.8f;

	/// <summary>
	/// Set by TryRedLightningAttack; endPos is the sweep's far end, at the same height as the spawn
	/// point.
	/// </summary>
	[HideInInspector]
	public Vector3 endPos;

	[HideInInspector]
	public float yDropOffset;

	private Vector3 startPos;
	private Renderer renderer;
	private float explosionTimer;
	
	private MathUtil.InterpFloat horizontalTween = new MathUtil.InterpFloat();

	public static RedLightningAttack TryRedLightningAttack(GameObject target) {
		Vector3 targetPos = target.transform.position;
		targetPos.y += 2;

		// Only colliders on layer 18 count, both for the overlap check and for the four probes.
		const int collisionMask = 1 << 18;
		const float coneRadius = 0.1f;

		{
			// A tiny sphere 2 units above the target: any overlap means the point is inside a
			// blocker, so null is returned and nothing spawns.
			Collider[] colliders = Physics.OverlapSphere(targetPos, 0.1f, collisionMask);
			if(colliders.Length > 0) {
				L.Log("Inside LargeBlocker, can't do RedLightning!!!!");
				return null;
			}
		}

		// Each half of the beam reaches at most 35 units, and an axis qualifies only if both
		// halves together exceed 70 * 0.45 = 31.5.
		float fullBeamLength = 70;
		float minBeamLengthFactor = 0.45f;
		float radOffset = 2;

		float x1dist = fullBeamLength / 2;
		float x2dist = fullBeamLength / 2;

		RaycastHit hit = new RaycastHit();

		// A hit pulls the reach back 2 units from the obstacle, e.g. a hit at 12 gives 10; with no
		// hit the reach stays 35.
		if(Physics.SphereCast(targetPos, coneRadius, new Vector3(1, 0, 0), out hit, fullBeamLength / 2, collisionMask)) {
			x1dist = hit.distance - radOffset;
		}
		hit = new RaycastHit();
		if(Physics.SphereCast(targetPos, coneRadius, new Vector3(-1, 0, 0), out hit, fullBeamLength / 2, collisionMask)) {
			x2dist = hit.distance - radOffset;
		}


		float z1dist = fullBeamLength / 2;
		float z2dist = fullBeamLength / 2;
		hit = new RaycastHit();
		if(Physics.SphereCast(targetPos, coneRadius, new Vector3(0, 0, 1), out hit, fullBeamLength / 2, collisionMask)) {
			z1dist = hit.distance - radOffset;
		}
		hit = new RaycastHit();
		if(Physics.SphereCast(targetPos, coneRadius, new Vector3(0, 0, -1), out hit, fullBeamLength / 2, collisionMask)) {
			z2dist = hit.distance - radOffset;
		}

		// Example: X reaches 10 and 35 (sum 45 > 31.5), so it fits; Z reaches 8 and 20 (28), so it
		// does not.
		bool xHasRoom = x1dist + x2dist > fullBeamLength * minBeamLengthFactor;
		bool zHasRoom = z1dist + z2dist > fullBeamLength * minBeamLengthFactor;
		// If both axes fit, a coin flip clears one, so only one axis is ever chosen.
		if(xHasRoom && zHasRoom) {
			if(UnityEngine.Random.value < 0.5f) {
				xHasRoom = false;
			} else {
				zHasRoom = false;
			}
		}

		Vector3 dir;
		float startDist, endDist;

		if(xHasRoom) {
			dir = new Vector3(1, 0, 0);
			startDist = x1dist;
			endDist = x2dist;
		} else if(zHasRoom) {
			dir = new Vector3(0, 0, 1);
			startDist = z1dist;
			endDist = z2dist;
		} else {
			L.Log("Not enough room along X or Z to do RedLightning!!!!");
			return null;
		}

		GameObject attackPrefab = (GameObject) Resources.Load("RedLightning");

		// Both ends get a fixed height: y = -17, plus the 15 drop offset, gives -2, whatever the
		// target's height.
		targetPos.y = 0;
		targetPos.y += -17;

		// The sweep starts startDist out on the + side and ends endDist out on the - side, passing
		// over the target.
		Vector3 startPos = targetPos + dir * startDist;
		Vector3 endPos = targetPos - dir *  endDist;

		const float dropOffset = 15;

		startPos.y += dropOffset;
		endPos.y += dropOffset;

		// spawn
		GameObject attackObj = (GameObject) GameObject.Instantiate(attackPrefab, startPos, Quaternion.LookRotation(endPos - startPos));
		// AddComponent does not run Start at once, so the fields set below are in place when Start
		// reads them.
		RedLightningAttack redLightningAttack = attackObj.AddComponent<RedLightningAttack>();
		redLightningAttack.endPos = endPos;
		redLightningAttack.yDropOffset = dropOffset;

		return redLightningAttack;
	}
	
	void Start () {
		startPos = transform.position;
		renderer = gameObject.GetComponentInChildren<Renderer>();
		System.Type t = renderer.GetType();

		Animation anim = gameObject.GetComponentInChildren<Animation>();
		anim.Play("fly");
		anim["fly"].wrapMode = WrapMode.Loop;
		explosionTimer = timeBetweenExplosions;

		// Example: 40 units at speed 15 gives about 2.67 s; the cap below keeps the descent and
		// ascent windows each within half of that.
		float dist = (startPos - endPos).magnitude;
		float timeToTarget = dist / speed;
		horizontalTween.InterpTo(1, timeToTarget);

		verticalTravelTime = Mathf.Min(verticalTravelTime, timeToTarget / 2);
		
	}
	
	void Update () {
		horizontalTween.Update(Time.deltaTime);
		// upperPos drops yDropOffset below the start early in the tween, lowerPos rises back to
		// endPos over its last verticalTravelTime, and the eased tween blends between them.
		Vector3 upperPos = Vector3.Lerp(startPos, startPos - new Vector3(0, yDropOffset, 0), MathUtil.EaseTo(horizontalTween / verticalTravelTime));
		Vector3 lowerPos = Vector3.Lerp(endPos    - new Vector3(0, yDropOffset, 0), endPos, MathUtil.EaseFrom(MathUtil.ClampScale(horizontalTween, horizontalTween.GetEnd() - verticalTravelTime, horizontalTween.GetEnd(), 0, 1)));
		transform.position = Vector3.Lerp(upperPos, lowerPos, MathUtil.EaseBetween(horizontalTween));

		if(horizontalTween.IsDone()) {
			Destroy(gameObject);
			return;
		}

		// Measured from 5 units behind the object on the flat XZ plane; a character splatters on
		// every frame it stays within the rectangle.
		Vector3 attackPos = transform.position - transform.forward * 5;

		Vector3 dirVec = Vector3.zero;

			List<Character> chars = CharacterManagerScript.get().getCharacters();
			for(int i = 0; i < chars.Count; i++) {
				Character c = chars[i];
				if(!c) { continue; }
				dirVec = c.transform.position - attackPos;
				dirVec.y = 0;
				float front = Mathf.Abs(Vector3.Dot(dirVec, transform.forward));
				float side = Mathf.Abs(Vector3.Dot(dirVec, transform.right));

		
				if(front < 5 && side < 40) {
					 (c as ZombieBase).Splatter(null, dirVec);
				}
			}


		// explode
		explosionTimer -= Time.deltaTime;
		if(explosionTimer <= 0) {
			// Next delay is 70–130% of the base, e.g. 0.05 gives 0.035–0.065 s; the integer Range
			// below yields 0–3.
			explosionTimer = timeBetweenExplosions * Random.Range(0.7f, 1.3f);
			GameObject prefab = null;
			switch(Random.Range(0, 4)) {
				case 0: prefab = ((CommonPrefabsScript)CommonPrefabsScript.get()).GenericExplosionSmall; break;
				case 1: prefab = ((CommonPrefabsScript)CommonPrefabsScript.get()).GenericExplosionMed; break;
				case 2: prefab = ((CommonPrefabsScript)CommonPrefabsScript.get()).GenericExplosionHuge; break;
				case 3: prefab = ((CommonPrefabsScript)CommonPrefabsScript.get()).GenericExplosionBig; break;
			}

			// This equals the object's own position; explosions land at y = 0 within the front and
			// side ranges.
			Vector3 explosionPos = attackPos + transform.forward * 5;
			explosionPos.y = 0;
			explosionPos += transform.forward * Random.Range(-damageAreaFront, damageAreaFront);
			explosionPos += transform.right * Random.Range(-damageAreaSide, damageAreaSide);

			GameObject.Instantiate(prefab, explosionPos, Quaternion.identity);
		}
		
	}
	
	
}
