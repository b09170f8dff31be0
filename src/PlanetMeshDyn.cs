/*
 * Draws a small quad floating above each grown plant cell inside the PlanetMesh window, rebuilt
 * every frame from Update. Generator collects qualifying cells, computes four vertices for each
 * and sums their position hashes. The component then pushes the result into the MeshFilter's
 * shared mesh, and when a UIMeshRenderer is present, an unchanged hash skips the work.
 */
using System.Collections.Generic;
using flip;
using UnityEngine;

public class PlanetMeshDyn : MonoBehaviour
{
	public PlanetMesh PlanetMesh;
	public float Size = 0.2f;
	public float Height = 0.1f;

	UIMeshRenderer uiMeshRen;
	Generator gen;

	public void Awake()
	{
		uiMeshRen = GetComponent<UIMeshRenderer>();
	}

	[ContextMenu("Update Mesh")]
	public void UpdateMesh()
	{
		// A default Generator has no owner, so the first call builds one; as a field, it keeps its
		// vertices and hash between frames.
		if(gen.PlanetMeshDyn == null)
			gen = new Generator(this);

		var changed = gen.UpdateMesh(uiMeshRen != null);

		// Without a UI renderer the mesh is pushed every frame, because growth scaling changes the
		// vertices even when the plant set does not.
		if(!changed && uiMeshRen != null)
			return;

		var meshFilter = GetComponent<MeshFilter>();
		if(meshFilter == null)
			return;

		if(meshFilter.sharedMesh == null)
		{
			meshFilter.sharedMesh = new Mesh { name = "Planet" };
			meshFilter.sharedMesh.MarkDynamic();
		}

		var mesh = meshFilter.sharedMesh;

		if(gen.PushToMesh(mesh) && uiMeshRen != null)
			uiMeshRen.SetVerticesDirty();
	}

	public void Update()
	{
		UpdateMesh();
	}

	public struct Generator
	{
		private static Vector2[] offsets = new Vector2[]
		{
			new Vector2(-PointH.HexHSize / 2f, PointH.HexOuterRadius / 2f),
			new Vector2(-PointH.HexHSize / 2f, -PointH.HexOuterRadius / 2f),

			new Vector2(0f, PointH.HexOuterRadius),
			new Vector2(0f, -PointH.HexOuterRadius),

			new Vector2(PointH.HexHSize / 2f, PointH.HexOuterRadius / 2f),
			new Vector2(PointH.HexHSize / 2f, -PointH.HexOuterRadius / 2f),
		};

		public readonly PlanetMeshDyn PlanetMeshDyn;
		private Vector3[] vertices;
		private int hash;

		public Generator(PlanetMeshDyn planetMesh)
		{
			PlanetMeshDyn = planetMesh;
			vertices = null;
			hash = -1;
		}

		readonly static List<PointH> _points = new List<PointH>();

		public bool UpdateMesh(bool useHash = false)
		{
			var newHash = 0;

			var planetMesh = PlanetMeshDyn.PlanetMesh;
			if(planetMesh == null)
				return false;

			var planet = planetMesh.Planet;

			var worldMan = Game.Instance.WorldManager;

			var world = worldMan.GetWorld(planet);
			if(world == null || world.Data == null)
				return false;

			var cache = planetMesh.Cache;
			var offset = cache.Offset;
			var centre = cache.Centre;

			// Scans the window clipped to the map, with x running from minX up to but not
			// including maxX, and y likewise.
			var minX = Mathf.Max(offset.PackedX, 0);
			var minY = Mathf.Max(offset.PackedY, 0);
			var maxX = Mathf.Min(offset.PackedX + PlanetMesh.GWidth, cache.Width - 1);
			var maxY = Mathf.Min(offset.PackedY + PlanetMesh.GHeight, cache.Height - 1);

			for(var y = minY; y < maxY; y++)
			{
				for(var x = minX; x < maxX; x++)
				{
					var pos = new PointH(x, y);
					var cell = world.GetCell(pos);

					// A loaded world checks the live plant entity; otherwise cells of type 'P' are
					// sampled with the seeded ShouldBeGrown test.
					if(world.IsLoaded)
					{
						var plantFriend = cell.Entity as PlantFriendly;
						if(plantFriend == null)
							continue;
						else if(plantFriend.IsAttacking || !plantFriend.IsGrown || plantFriend.TimeSinceGrown <= float.Epsilon)
							continue;
					}
					else if(cell.Type != 'P')
						continue;
					else if(!PlantFriendly.ShouldBeGrown(pos.GetCellRandomI(), 0.7f))
						continue;

					_points.Add(pos);
					newHash += pos.GetHashCode();
				}
			}

			// In hash mode an unchanged sum returns before any vertex work.
			if(useHash && newHash == hash)
			{
				_points.Clear();
				return false;
			}

			if(vertices == null || vertices.Length != _points.Count * 4)
				vertices = new Vector3[_points.Count * 4];

			var vi = 0;

			for(var i = 0; i < _points.Count; i++)
			{
				var pos = _points[i];

				var scale = 1f;

				// Growth animation applies only outside hash mode: size rises from 0 to 1 over the
				// first 0.5 s, then wobbles by ±10% with a phase taken from the instance id.
				if(!useHash && world.IsLoaded)
				{
					var plant = world.GetCellEntity(pos, true) as PlantFriendly;

					scale *= Mathf.InverseLerp(0f, 0.5f, plant.TimeSinceGrown);
					scale *= 1f + 0.1f * Mathf.Sin(plant.TimeSinceGrown * Mathf.PI + plant.GetInstanceID() % 16);
				}

				var fpos = pos.ToVector2();
				var point = planetMesh.Spherize(fpos) * (1f + PlanetMeshDyn.Height);

				// The quad is aligned to the direction from Centre, falling back to (0, 1) at
				// Centre. Corners sit half of Size along that axis and its perpendicular, ordered
				// (−,−), (−,+), (+,−), (+,+) to match the triangle table.
				var dir = (fpos - centre);
				var norm = dir.sqrMagnitude > float.Epsilon ? dir.normalized : new Vector2(0f, 1f);
				var layered = new Vector2(norm.y, -norm.x);

				for(var y = 0; y < 2; y++)
				{
					for(var x = 0; x < 2; x++)
					{
						var offset3 = ((norm * (y - 0.5f) + layered * (x - 0.5f))).Z(0f);

						offset3 *= PlanetMeshDyn.Size * scale;
						vertices[vi++] = point + offset3;
					}
				}
			}

			_points.Clear();

			if(hash == newHash)
				return false;

			hash = newHash;
			return true;
		}

		static int[] _quadInds = new int[] { 0, 2, 1, 1, 2, 3 };

		public bool PushToMesh(Mesh mesh)
		{
			if(vertices == null)
				return false;

			// Uvs and triangles depend only on the quad count, so they are rebuilt only when it
			// changes. For example, 3 plants give 12 vertices, and quad 1 uses triangles (4,6,5)
			// and (5,6,7).
			if(mesh.vertexCount != vertices.Length)
			{
				var len = vertices.Length / 4;

				mesh.Clear();
				mesh.vertices = vertices;

				var uvs = new Vector2[4 * len];
				var inds = new int[_quadInds.Length * len];

				for(var i = 0; i < len; i++)
				{
					var ste = i * 4;
					var sti = i * _quadInds.Length;
					uvs[ste] = new Vector2(0f, 0f);
					uvs[ste + 1] = new Vector2(1f, 0f);
					uvs[ste + 2] = new Vector2(0f, 1f);
					uvs[ste + 3] = new Vector2(1f, 1f);

					for(var j = 0; j < _quadInds.Length; j++)
					{
						inds[sti + j] = ste + _quadInds[j];
					}
				}

				mesh.uv = uvs;
				mesh.triangles = inds;

				return true;
			}
			else
				mesh.vertices = vertices;

			return true;
		}
	}
}
