/*
 * Handles pointer gestures on the solar overview pages, which are a planet page or a galaxy page,
 * each with its own SolarManager. A press records the nearest entity under the pointer. A drag, or
 * a press on empty space, pans the manager's camera inside bounds computed once per gesture from
 * the entity extents. A release without a drag acts on the recorded entity according to its type.
 * After release, Update eases the camera back inside those bounds.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

public class SolarActions : UIBehaviour, IInteractionValid
{
	/// <summary>
	/// Entity under the press; null when the press began on empty space.
	/// </summary>
	private SolarEntity target;
	/// <summary>
	/// Set when a gesture ends after the bounds were computed; cleared on enable and on each new
	/// press.
	/// </summary>
	private bool rubberBand;
	/// <summary>
	/// Created with MinMaxRect(1000, 1000, -1000, -1000), so its width is negative, which marks the
	/// bounds as not yet computed for this gesture.
	/// </summary>
	private Rect camBounds;

    [HideInInspector]
	public UIGamePage GamePageUI;

    [HideInInspector]
	public SolarManager SolarManager;

	public bool IsInteractionValid
	{
		get
		{
			return this.GamePageUI.IsActive;
		}
	}

	/// <summary>
	/// Any page that is not a UIPlanet is cast to UIGalaxy, so this component must sit under one of
	/// those two.
	/// </summary>
	public new void Awake()
	{
		base.Awake();
		this.GamePageUI = this.GetComponentInParent<UIGamePage>();
		this.SolarManager = (this.GamePageUI is UIPlanet) ? ((UIPlanet)this.GamePageUI).PlanetManager : ((UIGalaxy)this.GamePageUI).GalaxyManager;
	}

	public new void OnEnable()
	{
		base.OnEnable();
		this.camBounds = Rect.MinMaxRect(1000, 1000, -1000, -1000);
		this.rubberBand = false;
	}

    /// <summary>
    /// Reports whether a solar entity lies under the screen point, using the same hit test as a
    /// press.
    /// </summary>
    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        var mray = Scene.Instance.CameraManager.MainCamera.ScreenPointToRay(sp);
        var entity = this.HitTestEntity(mray);
        return entity != null;
    }

	/// <summary>
	/// Fills the static XZExtents buffer through the manager for the four directions in XZBounds
	/// (-x, -z, +x, +z). The first two are negated into minimums, so an extent of 10 toward -x
	/// gives xMin = -10.
	/// </summary>
	Rect SolarBounds()
	{
		for (var i = 0; i < XZExtents.Length; ++i)
			XZExtents[i] = float.MinValue;

		this.SolarManager.AugmentExtents(XZExtents, XZBounds, 0);

		var bounds = Rect.MinMaxRect(-XZExtents[0], -XZExtents[1], XZExtents[2], XZExtents[3]);
		return bounds;
	}

	public void BeginInteraction(Performance performance)
	{
		if (Coordinator.HasActiveConversation)
		{
			performance.Cancel();
			return;
		}

		// While a merchant is selected, a press only clears the selection and cancels the gesture.
		if ((this.GamePageUI.SelectedItem is SMerchant))
		{
			// Ignore this.
			this.GamePageUI.Select(null);
			performance.Cancel();
			return;
		}

		var mray = Scene.Instance.CameraManager.MainCamera.ScreenPointToRay(performance.CurrentPosition);
		this.target = this.HitTestEntity(mray);

		this.rubberBand = false;
		this.camBounds = Rect.MinMaxRect(1000, 1000, -1000, -1000);
	}

	public void UpdateInteraction(Performance performance)
	{
		// A press that began on empty space pans at once; one that began on an entity pans only
		// after more than 8 of drag.
		if (performance.TotalDrag > 8f || this.target == null)
		{
			var cameraManager = Scene.Instance.CameraManager;

			var targetCamera = this.SolarManager.Camera;

			// Computed only once per gesture, since OnEnable and BeginInteraction reset the width
			// to negative.
			if (this.camBounds.width < 0f)
			{
				this.camBounds = this.SolarBounds();

				this.camBounds = this.camBounds.Inset(-0.7f);

				// Unproject the corners of the screenspace of camera, from the camera point, to Y=0
				// Compute the delta between XZ of each corner and that camera center, as the bounds.
				// Then, the camera XZ must lie between the world bounds AND the corner bounds. Which
				// is equivalent to an inset.

				var cameraCenter = targetCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f)).ProjectTo(Vector3.up);

				// Starts inverted (xMin 1000, xMax -1000) so that the corner offsets define it.
				Rect inBounds = new Rect(1000, 1000, -2000, -2000);

				for (var i = 0; i < 4; ++i)
				{
					// i % 2 and i / 2 give the viewport corners (0,0), (1,0), (0,1) and (1,1).
					var inc = (targetCamera.ViewportPointToRay(new Vector3(i % 2, i / 2)).ProjectTo(Vector3.up) - cameraCenter);

					inBounds = inBounds.ExpandToInclude(inc.XZ());
				}

				// Pulls each edge in by the corner offset so the view's edges, not its centre,
				// stay inside. World x of -10..10 with corner offsets of -3..3 limits the centre
				// to -7..7.
				this.camBounds.xMin -= inBounds.xMin;
				this.camBounds.yMin -= inBounds.yMin;
				this.camBounds.xMax -= inBounds.xMax;
				this.camBounds.yMax -= inBounds.yMax;

				// Keeps the current centre inside, so a gesture never starts out of bounds.
				this.camBounds = this.camBounds.ExpandToInclude(cameraCenter.XZ());

				// When the view is wider than the world, the range collapses to its midpoint. For
				// example, xMin 2 and xMax -2 give x = 0 with width 0.
				if (this.camBounds.width < 0)
				{
					this.camBounds.x += this.camBounds.width / 2;
					this.camBounds.width = 0;
				}

				if (this.camBounds.height < 0)
				{
					this.camBounds.y += this.camBounds.height / 2;
					this.camBounds.height = 0;
				}

				this.rubberBand = false;
			}

			var oldRay    = cameraManager.MainCamera.ScreenPointToRay(performance.OldPosition);
			var screenRay  = cameraManager.MainCamera.ScreenPointToRay(performance.CurrentPosition);
			var oldPoint = oldRay.ProjectTo(Vector3.down);
			var screenPoint = screenRay.ProjectTo(Vector3.down);
			// The ground movement is negated so the content follows the pointer.
			var delta = -(screenPoint.XZ() - oldPoint.XZ());

			var cameraRay = targetCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f));
			var cameraXZ  = cameraRay.ProjectTo(Vector3.up).XZ();

			// Restrict ray to our original camera viewrect, according to the world's
			// amount of extents which were visible from the camera.
			cameraXZ = Mathf2.SoftClamp(cameraXZ, delta, this.camBounds, 2f);

			// Recompose XZ with ray into world XZ
			cameraRay.origin = cameraXZ.Y(0);
			// Keeps the camera's height and places it so its centre ray lands on the clamped XZ.
			targetCamera.transform.position = cameraRay.ProjectTo(Vector3.up, targetCamera.transform.position.y);

			// Raise the time quality to at least 0.5 so that UI is closer to the intended
			// performance during navigation.
			Scene.Instance.TimeQuality.Require(0.5f, 0f);

			this.SolarManager.UpdateEntities();
		}
	}

	/// <summary>
	/// Starts the rubber band only when a pan computed bounds during this gesture.
	/// </summary>
	public void CancelInteraction(Performance performance)
	{
		if (this.camBounds.width >= 0f)
		{
			this.rubberBand = true;
		}
	}

	public void EndInteraction(Performance performance)
	{
		// Only a release with 8 or less of drag acts on the target. Each entity type has its own
		// action, and a locked planet is refused.
		var isDrag = performance.TotalDrag > 8f;

		var core = (this.target as SPlanetCore);
		if (core != null && !isDrag)
		{
			core.Take();
		}

		var merchant = (this.target as SMerchant);
		if (merchant != null && !isDrag)
		{
			this.GamePageUI.Select(merchant);
		}

		var planet = (this.target as Planet);
		if (planet != null && !isDrag)
		{
			if (planet.IsUnlocked)
			{
				this.GamePageUI.Select(planet);
			}
			else
			{
				Debug.Log("Cannot select locked planet");
			}
		}

		var galaxy = (this.target as Galaxy);
		if (galaxy != null && !isDrag)
		{
			this.GamePageUI.Select(galaxy);
		}

		if ((this.target as GCentre) && !isDrag)
		{
			((this.GamePageUI as UIGalaxy)).Prestige();
		}

		if (((this.target as SFarGate) || (this.target as SEntryGate)) && !isDrag)
		{
			this.GamePageUI.Select(this.target);
		}

		if (this.camBounds.width >= 0f)
		{
			this.rubberBand = true;
		}
	}

	/// <summary>
	/// Same direction order as the XZExtents slots and the rect built in SolarBounds.
	/// </summary>
	private static readonly Vector3[] XZBounds = new[]
	{
		new Vector3(-1, 0, 0),
		new Vector3(0, 0, -1),
		new Vector3(1, 0, 0),
		new Vector3(0, 0, 1),
	};

	/// <summary>
	/// One static buffer shared by every instance; SolarBounds fills it and reads it within a
	/// single call.
	/// </summary>
	private static readonly float[] XZExtents = new float[4];

	/// <summary>
	/// Eases the view centre toward the nearest point inside camBounds at a rate of Time.deltaTime
	/// * 3. Entities are refreshed only when the position actually changed.
	/// </summary>
	public void Update()
	{
		if (this.rubberBand)
		{
			var targetCamera = this.SolarManager.Camera;
			var cameraRay = targetCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f));

			var cameraXZ  = cameraRay.ProjectTo(Vector3.up).XZ();

			// Restrict ray to our original camera viewrect, according to the world's
			// amount of extents which were visible from the camera.
			var clamped = this.camBounds.RestrictToWithin(cameraXZ);

			cameraXZ = Easing.PowerEase(cameraXZ, clamped, 4f, Time.deltaTime * 3f);

			cameraRay.origin = cameraXZ.Y(0);
			var restricted = cameraRay.ProjectTo(Vector3.up, targetCamera.transform.position.y);

			if (targetCamera.transform.position != restricted)
			{
				targetCamera.transform.position = restricted;
				this.SolarManager.UpdateEntities();
			}
		}
	}

	/// <summary>
	/// Skips inactive entities and those with a negative ExtentsSize. A hit needs a squared ray
	/// distance within 1 for most entities, or 0.25 for planet cores, so a core 0.6 units away
	/// (0.36 squared) is missed. The nearest hit wins.
	/// </summary>
	private SolarEntity HitTestEntity(Ray ray)
	{
		var minDist = 4f;
		SolarEntity minEntity = null;
		for (var i = 0; i < this.SolarManager.Entities.Count; ++i)
		{
			var entity = this.SolarManager.Entities[i];

			if (!entity.isActiveAndEnabled)
				continue;
			
			if (entity.ExtentsSize < 0f)
				continue;
			
			var dist = ray.DistanceSqrTo(entity.transform.position);
			var mul = entity is Planet ? 1f : (entity is SPlanetCore) ? 0.5f : 1f;
			if (dist > mul * mul)
				continue;

			if (dist < minDist)
			{
				minDist   = dist;
				minEntity = entity;
			}
		}

		return minEntity;
	}
}
