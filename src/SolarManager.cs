/*
 * Frames a private camera around its registered entities and places those entities to match the
 * view. SetBestCamera builds four side planes from the frustum edges and pushes each out to the
 * farthest entity extent via AugmentExtents. It intersects the planes for a camera position and
 * refines that along the view direction. CentreCamera instead aims the camera at one entity. Both
 * briefly activate the object and camera, call UpdateEntities and restore the previous state.
 * UpdateEntities also runs each LateUpdate, moving every active entity to where the private camera
 * sees it, offset relative to the main camera.
 */
using System.Collections.Generic;
using UnityEngine;

public class SolarManager : MonoBehaviour
{
	public Camera Camera;
    public List<SolarEntity> Entities = new List<SolarEntity>();

    public Game Game;

    public virtual float DesiredDistance
    {
        get
        {
            // Negated in SetBestCamera as the target depth along the view direction that the
            // fitted corner points are pulled toward.
            return 13f + 8f;
        }
    }

    public virtual void NotifyUniverseActiveChanged(int oldId, int newId)
    {
        // A negative id means no galaxy. The old galaxy's planet parent is hidden before the new
        // one is shown.
        SetUniverseActive(oldId >= 0 ? Game.Galaxies[oldId] : null, false);
        SetUniverseActive(newId >= 0 ? Game.Galaxies[newId] : null, true);
    }

    public virtual void NotifyPlanetActiveChanged(int oldId, int newId)
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        SetGlobeActive(oldId >= 0 ? Game.Planets[oldId] : null, false);
        SetGlobeActive(newId >= 0 ? Game.Planets[newId] : null, true);
    }

    private void SetGlobeActive(Planet planet, bool active)
    {
    }

    private void SetUniverseActive(Galaxy universe, bool active)
    {
        if (universe == null)
        {
            return;
        }
		
        universe.PlanetsParent.gameObject.SetActive(active);
    }

    public void CentreCamera(SolarEntity entity)
    {
        Scene.Instance.CameraManager.UpdateCamera();
        // The active state is saved so the object can be returned to it after the temporary
        // activation below.
        var wasActive = gameObject.activeSelf;
        gameObject.SetActive(true);
        Camera.enabled = true;
        // Copying the main camera's rect keeps viewport rays consistent with the main view's
        // aspect.
        Camera.rect = Scene.Instance.CameraManager.MainCamera.rect;
        var ray = Camera.ViewportPointToRay(new Vector3(0.5f, 0.6f, 0f));
        var lookAtPos = ray.ProjectTo(Vector3.up, entity.InitialPosition); // Position in space we want to be looking at

        // Re-origins the same ray at the entity, then places the camera where ProjectTo puts that
        // line for height 20, so the entity lies on the line through the camera along that view
        // ray.
        ray.origin = entity.InitialPosition;
        this.Camera.transform.position = ray.ProjectTo(Vector3.up, 20f);

        this.UpdateEntities();
        Camera.enabled = false;
        gameObject.SetActive(wasActive);
    }

    [ContextMenu("Set best camera")]
    public void SetBestCamera()
    {
        Scene.Instance.CameraManager.UpdateCamera();
        var wasActive = gameObject.activeSelf;
        gameObject.SetActive(true);
        Camera.enabled = true;
        Camera.rect = Scene.Instance.CameraManager.MainCamera.rect;

        // Right, up, left and down in viewport and camera-local terms; index k and k+1 give an
        // edge and the next axis.
        var axes = new[]
        {
            new Vector3(1f, 0f, 0f),
            new Vector3(0f, 1f, 0f),
            new Vector3(-1f, 0f, 0f),
            new Vector3(0f, -1f, 0f),
        };
        var axesDirs = new Vector3[axes.Length];
        var planeDirs = new Vector3[axes.Length];
        var planeC = new float[axes.Length];

        var planeC2 = new float[axes.Length];
        var lookDir = this.Camera.transform.forward;

        for (var k = 0; k < axes.Length; k++)
        {
            var nextK = (k + 1) % axes.Length;
            var axis = axes[k];
            var nextAxis = axes[nextK];

            // Ray through the middle of viewport edge k; for k = 0 this is viewport point (1,
            // 0.5), the right edge.
            axesDirs[k] = Camera.ViewportPointToRay(new Vector3(0.5f, 0.5f) + 0.5f * axis).direction;
            // A unit normal perpendicular to both the edge ray and the next axis in world space,
            // giving the side plane of the frustum for that edge.
            planeDirs[k] = Vector3.Cross(Camera.transform.TransformDirection(nextAxis), axesDirs[k]).normalized;
            // MinValue lets the first Max in AugmentExtents take any entity's value.
            planeC[k] = float.MinValue;
            planeC2[k] = float.MinValue;
        }

        // The base AugmentExtents ignores importanceThreshold and adds every entity; overrides can
        // filter by it.
        AugmentExtents(planeC, planeDirs, 2);
        // A value still near MinValue means nothing contributed on the first pass, so a second
        // pass is made at the next lower threshold.
        if (planeC[0] < -1000f)
        {
            AugmentExtents(planeC, planeDirs, 1);
        }

        for (var k = 0; k < planeC.Length; k++)
        {
            planeC[k] += 0.7f; // Add padding to edges
        }

        // With unit normals, planeDirs[k] * planeC[k] is a point on plane k, and each ray runs
        // from it along that plane's edge direction.
        var ray1 = new Ray(planeDirs[0] * planeC[0], axesDirs[0]);
        var ray2 = new Ray(planeDirs[1] * planeC[1], axesDirs[1]);

        var pt0 = ray1.ProjectTo(planeDirs[2], planeC[2]);
        var pt1 = ray2.ProjectTo(planeDirs[3], planeC[3]);

        var cameraPos = Vector3.zero;
        var pln0 = new Ray(pt0, Vector3.Cross(planeDirs[0], planeDirs[2]));
        cameraPos = pln0.ProjectTo(pln0.direction, pt1); // Ideally this is the camera position if we were not adjusting for view direction
        // Slides cameraPos along lookDir to y = 0: for y 5 and lookDir.y -0.5, the step is (0 - 5)
        // / -0.5 = 10, and 5 + (-0.5 * 10) = 0. lookDir.y must be non-zero.
        cameraPos += lookDir * (0f - cameraPos.y) / lookDir.y;

        // Passes run at thresholds 1 then 0. planeC2 is not reset between them, so first-pass
        // values, already padded, carry into the second pass and get another 0.7.
        for (int iter = 1; iter >= 0; iter--)
        {
            AugmentExtents(planeC2, planeDirs, iter);
            for (var k = 0; k < planeC2.Length; k++)
            {
                planeC2[k] += 0.7f; // Add padding to edges
            }

            var ray12 = new Ray(planeDirs[0] * planeC2[0], axesDirs[0]);
            var ray22 = new Ray(planeDirs[1] * planeC2[1], axesDirs[1]);

            var pt02 = ray12.ProjectTo(planeDirs[2], planeC2[2]);
            var pt12 = ray22.ProjectTo(planeDirs[3], planeC2[3]);

            // Need to force pt0 & pt1 to be behind cameraPos along X, but leaves them not touching.
            var updatedC = -DesiredDistance; // Desired position in the plane we need things to pass through

            // Depths along lookDir relative to the first camera estimate, for the current and the
            // newly fitted corner points.
            var dot0 = Vector3.Dot(pt0 - cameraPos, lookDir);
            var dot02 = Vector3.Dot(pt02 - cameraPos, lookDir);
            var dot1 = Vector3.Dot(pt1 - cameraPos, lookDir);
            var dot12 = Vector3.Dot(pt12 - cameraPos, lookDir);

            // The target depth is the smallest of -DesiredDistance and both current depths.
            updatedC = Mathf.Min(updatedC, Mathf.Min(dot0, dot1));
            // Fraction of the way toward the new point that reaches the target depth, used only
            // when the new point is strictly nearer. Example: dot0 -15, dot02 -25, target -21
            // gives (-21 + 15) / (-25 + 15) = 0.6. Vector3.Lerp clamps t to [0, 1].
            var t0 = (dot02 - dot0) < -1e-45f ? (updatedC - dot0) / (dot02 - dot0) : 0f;
            var t1 = (dot12 - dot1) < -1e-45f ? (updatedC - dot1) / (dot12 - dot1) : 0f;
            pt0 = Vector3.Lerp(pt0, pt02, t0);
            pt1 = Vector3.Lerp(pt1, pt12, t1);
        }

        var pln = new Ray(pt0, Vector3.Cross(planeDirs[0], planeDirs[2]));
        var cameraPos2 = pln.ProjectTo(pln.direction, pt1); // Ideally this is the camera position if we were not adjusting for view direction
        // Because transform.forward is unit length, this step puts the nearer of pt0 and pt1 at
        // zero depth from the camera along lookDir.
        cameraPos2 += lookDir * Mathf.Min(Vector3.Dot(lookDir, pt0 - cameraPos2), Vector3.Dot(lookDir, pt1 - cameraPos2));
        this.Camera.transform.position = cameraPos2;

        this.UpdateEntities();
        Camera.enabled = false;
        gameObject.SetActive(wasActive);
    }

    /// <summary>
    /// Draws each side-plane normal as a unit line from the camera while the object is selected in
    /// the editor.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        var axes = new[]
        {
            new Vector3(1f, 0f, 0f),
            new Vector3(0f, 1f, 0f),
            new Vector3(-1f, 0f, 0f),
            new Vector3(0f, -1f, 0f),
        };
        var axesDirs = new Vector3[axes.Length];
        var planeDirs = new Vector3[axes.Length];
        var planeC = new float[axes.Length];
        var planeC2 = new float[axes.Length];

        var camPos = this.Camera.transform.position;

        for (var k = 0; k < axes.Length; k++)
        {
            var nextK = (k + 1) % axes.Length;
            var axis = axes[k];
            var nextAxis = axes[nextK];

            axesDirs[k] = Camera.ViewportPointToRay(new Vector3(0.5f, 0.5f) + 0.5f * axis).direction;
            planeDirs[k] = Vector3.Cross(Camera.transform.TransformDirection(nextAxis), axesDirs[k]).normalized;
            planeC[k] = float.MinValue;

            Gizmos.DrawLine(camPos, camPos + planeDirs[k]);
        }
    }

    /// <summary>
    /// Takes the larger sum of opposite plane offsets: C = {3, 2, 4, 1} gives max(4 + 3, 1 + 2) =
    /// 7.
    /// </summary>
    protected static float GetExtentsSize(float[] planeC, Vector3[] planeDirs)
    {
        return Mathf.Max(planeC[2] + planeC[0], planeC[3] + planeC[1]);
    }

    public virtual void AugmentExtents(float[] planeC, Vector3[] planeDirs, int importanceThreshold)
    {
        for (var i = 0; i < Entities.Count; i++)
        {
            AugmentExtents(Entities[i], planeC, planeDirs);
        }
    }

    protected static void AugmentExtents(SolarEntity entity, float[] planeC, Vector3[] planeDirs)
    {
        // A negative size opts the entity out. An InitialPosition of exactly zero is replaced by
        // the current transform position.
        var size = entity.ExtentsSize;
        if (size < 0f)
        {
            return;
        }

        var pos = entity.InitialPosition;
        if (pos == Vector3.zero) // Force override wrong positions, perhaps a bad place to do this
        {
            pos = entity.transform.position;
        }

        AugmentExtents(pos, size, planeC, planeDirs);
    }

    protected static void AugmentExtents(Vector3 pos, float size, float[] planeC, Vector3[] planeDirs)
    {
        for (var k = 0; k < planeDirs.Length; k++)
        {
            // Each offset grows to the entity's distance along the normal plus its size: current
            // 3, dot 4 and size 1 give 5.
            planeC[k] = Mathf.Max(planeC[k], Vector3.Dot(planeDirs[k], pos) + size);
        }
    }

    public void LateUpdate()
    {
        this.UpdateEntities();
    }

    public void UpdateEntities()
    {
        var mainCamera = Scene.Instance.CameraManager.MainCamera;

        var cameraY = this.Camera.transform.position.y;
        var mainCameraY = mainCamera.transform.position.y;
        var desiredRatio = mainCameraY / cameraY;
        // desiredRatio is main camera height over this camera's height. offset is their position
        // difference divided by it, so in the final placement the ratio cancels.
        var offset = (this.Camera.transform.position - mainCamera.transform.position) / desiredRatio;

        for (int i = 0; i < Entities.Count; i++)
        {
            var entity = Entities[i];

            var core = entity as SPlanetCore;
            if (core != null && core.Visuals != null)
            {
                // Core visuals are toggled before the activeInHierarchy check, so inactive cores
                // are still updated.
                core.Visuals.gameObject.SetActive(core.GetIsUnlocked());
            }

            if (!entity.gameObject.activeInHierarchy)
            {
                continue;
            }

            // Put it at the same position seen through our viewport
            var viewportPos = this.Camera.WorldToViewportPoint(entity.InitialPosition);
            // Height in [-1, 1] is a negated fraction of camera height (0.5 with camera y 20 gives
            // -10). Below -1 it is an offset from camera height (-3 gives 17). Above 1 it is used
            // as is.
            var height = entity.Height >= -1f && entity.Height <= 1f ? this.Camera.transform.position.y * -entity.Height : (entity.Height < 0f) ? this.Camera.transform.position.y + entity.Height : (entity.Height);
            var centreRay = this.Camera.ViewportPointToRay(new Vector3(0.5f, 0.5f));

            var ray1 = this.Camera.ViewportPointToRay(viewportPos);
            var newPos1 = ray1.ProjectTo(Vector3.up, height);

            var ray2 = new Ray(entity.InitialPosition, centreRay.direction);
            var newPos2 = ray2.ProjectTo(Vector3.up, height);

            // Blends 40% from the viewport-matched point toward the point reached along the centre
            // view direction. The offset term vanishes for heights at or below 0.
            entity.transform.position = Vector3.LerpUnclamped(newPos1, newPos2, 0.4f) + offset * 5f * desiredRatio * Mathf.Max(0f, height) / cameraY;
        }
    }

    /// <summary>
    /// Returns the distance along the ray, in multiples of its direction, to the plane with normal
    /// nrm through pos. A ray parallel to the plane divides by zero and yields an infinity or NaN.
    /// </summary>
    public static float ProjectTo(Ray ray, Vector3 nrm, Vector3 pos)
    {
        var planeDist = Vector3.Dot(pos, nrm);
        var dist = (planeDist - Vector3.Dot(ray.origin, nrm)) / Vector3.Dot(ray.direction, nrm);
        return dist;
    }
}
