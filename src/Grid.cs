using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Helper structure for storing information on bitmasks
/// </summary>
public struct MapBitmask
{
	public readonly int Width;
	public readonly int Height;
	private uint[] maskData;

	/// <summary>
	/// Initialise a bitmask for the given resolution
	/// </summary>
	public MapBitmask(int width, int height)
	{
		this.Width = width;
		this.Height = height;
		// One bit per cell, rounded up to whole 32-bit words, e.g. 10x7 = 70 cells needs 3 uints.
		this.maskData = new uint[(Width * Height + 31) / 32];
	}

	private int GetIndex(PointH pnt)
	{
		// Row-major index using packed coordinates; the point must already be in bounds, nothing
		// here wraps it.
		return pnt.PackedX + pnt.PackedY * Width;
	}

	/// <summary>
	/// Access the bitmask value with a point ref
	/// </summary>
	public bool this[PointH pnt]
	{
		get { return this[GetIndex(pnt)]; }
		set { this[GetIndex(pnt)] = value; }
	}

	private bool this[int index]
	{
		get { return (maskData[index >> 5] & (1 << (index & 127))) != 0; }
		set {
			// Bit position within the 32-bit word holding this cell; index >> 5 selects that word.
			uint mask = (uint)1 << (index % 32);

			if(value)
				maskData[index >> 5] |= mask;
			else
				maskData[index >> 5] &= ~mask;
		}
	}



	/// <summary>
	/// Iterator helper for Masks
	/// </summary>
	public struct Iterator
	{
		public readonly MapBitmask Bitmask;
		public int Index;

		/// <summary>
		/// Create an iterator for the mask
		/// Pre-jumps the iterator to the first valid entry
		/// </summary>
		public Iterator(MapBitmask bitmask)
		{
			this.Bitmask = bitmask;
			// Starts before the first bit so the Next call below lands on the first set bit, or
			// past the end when the mask is empty.
			this.Index = -1;

			Next();
		}

		/// <summary>
		/// If the iterator is has reached the end
		/// </summary>
		public bool HasCurrent
		{
			// Runs over every bit in the backing words, including padding bits past Width *
			// Height; those are never set through the point indexer.
			get { return Index < Bitmask.maskData.Length * 32; }
		}

		/// <summary>
		/// The current grid point
		/// </summary>
		public PointH Point
		{
			get { return new PointH((Index % Bitmask.Width), (Index / Bitmask.Width)); }
		}

		/// <summary>
		/// Jump to the next grid point
		/// </summary>
		public void Next()
		{
			while (true)
			{
				Index++;

				if (!HasCurrent)
					break;

				uint data = Bitmask.maskData[Index >> 5];
				int bit = Index % 32;

				if ((data & (1 << bit)) != 0)
					break;

				// No set bit remains at or above this position in the current word, so skip the
				// rest of it.
				if((data & ~((1 << bit) - 1)) == 0)
				{
					// Lands on the last bit of this word so the Index++ at the top of the loop
					// moves to the start of the next word.
					Index = ((Index >> 5) + 1) * 32 - 1;
				}
			}
		}
	}
}

/// <summary>
/// Contains all the information necessary for a parial map and manages entities on those cells
/// </summary>
public partial class Map : MonoBehaviour
{
	/// <summary>Terrain data for each cell of the map</summary>
	public struct Cell
	{
		/// <summary>The cell's terrain type  </summary>
		public char Type;

		/// <summary>If the cell has been discovered</summary>
		public bool Revealed;

		/// <summary>The entity on the cell</summary>
		public MapEntity Entity;

		/// <summary>Any additional data from the entity</summary>
		public char Data;

		/// <summary>
		/// Data starts as '\0', which everywhere else in this class means "no extra data".
		/// </summary>
		public Cell(char type, bool revealed = false)
		{
			this.Type = type;
			this.Revealed = revealed;
			this.Entity = null;
			this.Data = '\0';
		}

        /// <summary>Convenience for obtaining just the type from the cell</summary>
        public static implicit operator char(Cell cell) { return cell.Type; }
	}
	private static readonly char[] _NewLines = new char[] { '\r', '\n' };

	/// <summary>The horizontal width of the grid</summary>
	public int Width;

	/// <summary>The vertical height of the grid</summary>
	public int Height;

	/// <summary>
	/// Readonly center of the grid in game units
	/// Does not take into account the height offset
	/// </summary>
	public Vector2 Centre { get { return new Vector2(Width * PointH.HexHSize / 2f, Height * PointH.HexVSize / 2f); } }

	/// <summary>Data and metrics supporting extended cell values </summary>
	public CellTypeCollection CellTypes;
	/// <summary>The grid chunk prefab to display</summary>
	public GridChunk ChunkPrefab;
	public GridIslands Islands;
	/// <summary>Asset managing the assignment of data and functionality per cell</summary>
	public GridDataTex GridDataTex;
	public ScarMap ShadowMap;

	/// <summary>All distinct chunks spawned for rendering this grid</summary>
	[HideInInspector]
	public List<GridChunk> Chunks;
	/// <summary>Terrain data for every cell of the map (use LoadMap to change the map)</summary>
	public Cell[,] Data;

	/// <summary>
	/// Initialise the map with necessary data
	/// </summary>
	public void Initiaise()
	{
		if (GridDataTex != null)
		{
			GridDataTex.Initialise(this);
		}

		UpateIslands();
	}

	/// <summary>
	/// Make sure Data is loaded (a plain map has no source of its own)
	/// </summary>
	protected virtual void RequireData()
	{
	}

	/// <summary>
	/// Retrive the original source of the map
	/// </summary>
	protected virtual Cell[,] ReadSourceData(TextAsset source)
	{
		return ReadMapData(source);
	}

	[ContextMenu("Update Islands")]
	private void UpateIslands()
	{
		if (Islands != null)
		{
			Islands.Initialise(this);

			// Marks every cell that is not '.' as part of an island before handing the set over.
			MapBitmask islandSet = new MapBitmask(Width, Height);
			for (int x = 0; x < Width; x++)
			{
				for (int y = 0; y < Height; y++)
				{
					PointH gpos = new PointH(x, y);
					if(Data[gpos.PackedX, gpos.PackedY] != '.')
						islandSet[gpos] = true;
				}
			}

			Islands.UpdateWithHexes(islandSet);
		}
	}

	/// <summary>
	/// Parse map information from asset names
	/// </summary>
	public static Cell[,] ReadMapData(TextAsset asset)
	{
		return ReadMapData(asset.text);
	}

	/// <summary>
	/// Parse map information from a string
	/// </summary>
	private static Cell[,] ReadMapData(string asset)
	{
		// Spaces are stripped so files can be laid out freely; blank lines are dropped, and the
		// first remaining line sets the map width.
		string[] lines = asset.Replace(" ", string.Empty).Split(_NewLines, System.StringSplitOptions.RemoveEmptyEntries);

		// Width counts cells: a data digit belongs to the cell before it.
		Cell[,] data = new Cell[System.Text.RegularExpressions.Regex.Replace(lines[0], @"(.)\d", "$1").Length, lines.Length];
		int caveData = 0;
		for (int i = 0; i < lines.Length; i++)
		{
			// Text lines are read bottom-up so that row 0 of the grid is the last line of the
			// file.
			string line = lines[lines.Length - i -1];
			int lineRead = 0;

			for (int j = 0; lineRead < line.Length; j++)
			{
				// A cell is a type character, optionally followed by one digit of data, e.g. "a3"
				// gives Type 'a', Data '3'.
				Cell cell = new Cell(line[lineRead++]);
				if (lineRead < line.Length && char.IsNumber(line[lineRead]))
				{
					cell.Data = line[lineRead++];
				}

				if(cell.Type == 'c')
				{
					// Each 'c' cell gets a sequential number in read order, replacing any digit
					// read for it.
					cell.Data = (char)caveData++;
				}

				// j counts cells rather than characters, so a line with fewer cells than the first
				// line leaves default cells at the end of the row.
				data[j, i] = cell;
			}
		}

		return data;
	}

	/// <summary>
	/// Destroy the current map and load information from the given asset
	/// </summary>
	public void LoadMap(TextAsset asset)
	{
		LoadMap(ReadSourceData(asset));
	}

	/// <summary>
	/// Destroy the current map and load information from the given data
	/// </summary>
	public void LoadMap(Cell[,] data)
	{
		// Order matters: entities must exist before they are initialised, and chunks are built
		// last so they see the final cell state.
		SetMapData(data);
		LoadEntities();
		InitialiseEntities();
		LoadChunks();
	}

	/// <summary>
	/// Destroy the current map and load information from the given data
	/// </summary>
	public void SetMapData(Cell[,] data)
	{
		Data = data;
		Width = Data.GetLength(0);
		Height = Data.GetLength(1);

	}

	/// <summary>
	/// Instantiate all entities for every cell in the map (without initialising them)
	/// </summary>
	public virtual void LoadEntities()
	{
		for (int x = 0; x < Width; x++)
		{
			for (int y = 0; y < Height; y++)
			{
				// Entities are only spawned here; InitialiseEntities passes their data afterwards
				// in a second pass.
				RequireCellEntity_Wrap(new PointH(x, y), false);
			}
		}
	}

	/// <summary>
	/// Passes per-entity data to all map entities
	/// </summary>
	public virtual void InitialiseEntity(MapEntity entity, bool full = true)
	{
		Cell cell = GetCell(entity.GridPosition);
		if (full)
		{
			entity.gameObject.SetActive(cell.Revealed);
		}

		// Cell data is handed to the entity once, then cleared so later initialisations do not
		// reapply it.
		if (cell.Data != 0)
		{
			cell.Entity.SetData(cell.Data);
			cell.Data = '\0';
			SetCell(entity.GridPosition, cell);
		}
	}

	/// <summary>
	/// Passes per-entity data to all map entities
	/// </summary>
	public void InitialiseEntities()
	{
		//Pass true-length data to revealed entities before chunks can load them
		for (int x = 0; x < Width; x++)
		{
			for (int y = 0; y < Height; y++)
			{
				Cell cell = GetCell_Wrap(new PointH(x, y));
				MapEntity entity = cell.Entity;
				if (entity == null)
					continue;

				InitialiseEntity(entity);
			}
		}
	}

	/// <summary>
	/// Instantiate chunks prefabs to visually represent this grid/map
	/// </summary>
	public virtual void LoadChunks()
	{
		//Remove destroyed chunks from the collection
		for (int i = 0; i < Chunks.Count; i++)
		{
			if (Chunks[i] == null)
			{
				// Decrement keeps the loop on the same index after the list shifts down.
				Chunks.RemoveAt(i--);
			}
		}

		bool firstLoad = Chunks.Count == 0;
		// Chunks cover 4x4 cells; counts round up, e.g. a width of 10 gives 3 chunk columns.
		for (int y = 0; y < (Height + GridChunk.Size - 1) / GridChunk.Size; y++)
		{
			for (int x = 0; x < (Width + GridChunk.Size - 1) / GridChunk.Size; x++)
			{
				GridChunk chunk = null;
				PointH min = new PointH(x * GridChunk.Size, y * GridChunk.Size);
				// On a reload, chunks that already cover this origin are reused instead of
				// spawning duplicates.
				if (!firstLoad)
				{
					for (int i = 0; i < Chunks.Count; i++)
					{
						if (Chunks[i].Min == min)
						{
							chunk = Chunks[i];
							break;
						}
					}
				}

				if (chunk == null)
				{
					chunk = ChunkPrefab.Instantiate(transform, true, true);
					chunk.Initialise(this, min);
					Chunks.Add(chunk);
				}

				chunk.MarkDirty();
				chunk.UpdateMesh();
			}
		}
	}

	/// <summary>
	/// Reveal cells around the given centre
	/// </summary>
	public void RevealRange(PointH pos, int revealRange)
	{
		HexAreaIterator iter = new HexAreaIterator(pos, revealRange);

		while (iter.IsValid)
		{
			// The reveal area may cross the map edge, so each point is wrapped onto the grid.
			PointH gpos = WrapPoint(iter.Get());

			Cell cell = GetCell(gpos);
			if (!cell.Revealed)
			{
				cell.Revealed = true;
				SetCell(gpos, cell);
			}

			//Hex alg
			iter.Next();
		}
	}

	/// <summary>
	/// Returns the first cell of the given type revealed
	/// Returns PointH.Invalid if none can be found
	/// </summary>
	public PointH FindCellRevealed(char type)
	{
		for (int y = 0; y < Height; y++)
		{
			for (int x = 0; x < Width; x++)
			{
				Cell cell = GetCell_Wrap(new PointH(x, y));
				if (cell == type && cell.Revealed)
				{
					return new PointH(x, y);
				}
			}
		}

		return PointH.Invalid;
	}

	/// <summary>
	/// Returns the first cell of the given type
	/// Returns PointH.Invalid if none can be found
	/// </summary>
	public PointH FindCell(char type)
	{
		return FindCell(type, new PointH(0,0));
	}

	/// <summary>
	/// Returns the first cell of the given type
	/// Returns PointH.Invalid if none can be found
	/// </summary>
	public PointH FindCell(char type, PointH start)
	{
		for (int y = start.PackedY; y < Height; y++)
		{
			for (int x = y == start.PackedY ? start.PackedX : 0; x < Width; x++)
			{
				if (GetCell_Wrap(new PointH(x, y)) == type)
				{
					return new PointH(x, y);
				}
			}
		}

		return PointH.Invalid;
	}

	/// <summary>
	/// Returns all cells of the given type
	/// </summary>
	public PointH[] FindCells(char type)
	{
		List<PointH> points = new List<PointH>();

		PointH found = new PointH(0, 0);
		while (true)
		{
			found = FindCell(type, found);
			if (found == PointH.Invalid)
				break;

			points.Add(found);
			// Resume the scan one cell past the last hit; FindCell restarts the next row at x = 0.
			found.PackedX++;
		}

		return points.ToArray();
	}

	/// <summary>
	/// Convert an invalid grid point to a valid one
	/// </summary>
	public PointH WrapPoint(PointH pnt)
	{
		// Floor division for negatives, e.g. with Width 10, x = -1 gives (-1 - 9) / 10 = -1, so x
		// becomes 9.
		int divPackedX = (pnt.PackedX - (pnt.PackedX < 0 ? Width - 1 : 0)) / Width;
		int divPackedY = (pnt.PackedY - (pnt.PackedY < 0 ? Height - 1 : 0)) / Height;
		pnt.PackedX -= Width * divPackedX;
		pnt.PackedY -= Height * divPackedY;

		return pnt;
	}

	/// <summary>
	/// Get the type of the given cell
	/// </summary>
	public CellType GetCellType(char type)
	{
		return CellTypes.GetCellType(type);
	}

	/// <summary>
	/// Returns true if the given co-ordinate can be found on the grid
	/// </summary>
	public bool IsInBounds(PointH pos)
	{
		return pos.PackedX >= 0 && pos.PackedY >= 0 &&
			pos.PackedX < Width && pos.PackedY < Height;
	}

	/// <summary>
	/// Retrieve the entity at the given grid position
	/// Returns null if no entity is found
	/// </summary>
	public MapEntity GetCellEntity_Wrap(PointH gpos, bool allowUnrevealed = true)
	{
		return GetCellEntity(WrapPoint(gpos), allowUnrevealed);
	}

	/// <summary>
	/// Retrieve the entity at the given grid position
	/// Returns null if no entity is found
	/// </summary>
	public MapEntity GetCellEntity(PointH gpos, bool allowUnrevealed = true)
	{
		Cell cell = GetCell(gpos);
		if (!allowUnrevealed && !cell.Revealed)
			return null;

		return cell.Entity;
	}

	/// <summary>
	/// Set the entity at the given grid position
	/// </summary>
	protected void SetCellEntity(PointH pos, MapEntity entity, bool initialise = true)
	{
		Cell cell = GetCell(pos);
		// The previous entity is destroyed unless it is the one being set again.
		if (cell.Entity != null && cell.Entity != entity)
		{
			UnityEngine.Object.Destroy(cell.Entity.gameObject);
		}

		cell.Entity = entity;
		SetCell(pos, cell);

		if(initialise && entity != null)
			InitialiseEntity(entity);
	}

	/// <summary>
	/// Remove an entity from map data when its destroyed somehow
	/// </summary>
	public void UnbindEntity(MapEntity entity)
	{
		Cell cell = GetCell(entity.GridPosition);
		cell.Entity = null;
		SetCell(entity.GridPosition, cell);
	}

	/// <summary>
	/// Retrieve the entity at the given grid position
	/// Spawns in a new entity if none is found
	/// </summary>
	public MapEntity RequireCellEntity_Wrap(PointH pos, bool initialise = true)
	{
		pos = WrapPoint(pos);

		MapEntity entity = GetCellEntity(pos);
		if (entity == null)
		{
			// Loading the cell data is expected to create the entity, so it is looked up again
			// afterwards.
			LoadCellData(pos, initialise
				? EntityLoadState.Initialised
				: EntityLoadState.Loaded
			);

			entity = GetCellEntity(pos);
		}

		return entity;
	}

	/// <summary>
	/// Set the entity at the given grid position
	/// </summary>
	public void SetCellRevealed(PointH pos, bool revealed)
	{
		Cell cell = GetCell(pos);
		cell.Revealed = revealed;
		SetCell(pos, cell);
	}

	/// <summary>
	/// If the cell at the given grid position isnt of the given type, set it and reload its data
	/// </summary>
	public bool RequireCellType_Wrap(PointH pos, char type, EntityLoadState entity = EntityLoadState.Initialised)
	{
		pos = WrapPoint(pos);

		// Compared through the implicit conversion, so only the terrain type is checked.
		if(GetCell(pos) != type)
		{
			SetCellType(pos, type, entity);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Sets the cell at the given grid position to the given type
	/// Destroys the entity (if any)
	/// </summary>
	public void SetCellType(PointH pos, char type, EntityLoadState entity = EntityLoadState.Initialised)
	{
		Cell cell = GetCell(pos);
		if (cell.Entity != null)
		{
			UnityEngine.Object.Destroy(cell.Entity.gameObject);
			cell.Entity = null;
		}

		cell.Type = type;
		SetCell(pos, cell);
		LoadCellData(pos, entity);
	}

	/// <summary>
	/// Initiaise a cell with data
	/// </summary>
	protected virtual void LoadCellData(PointH pos, EntityLoadState entity = EntityLoadState.Initialised)
	{
		Cell cell = GetCell(pos);
		CellType data = GetCellType(cell);
		if(data.RevealRange >= 0)
		{
			RevealRange(pos, data.RevealRange);
		}
	}

	/// <summary>
	/// Retrieve cell data at the given co-ordinate
	/// </summary>
	public Cell GetCell(PointH pos)
	{
		return Data[pos.PackedX, pos.PackedY];
	}

	/// <summary>
	/// Retrieve cell data at the given co-ordinate
	/// </summary>
	public Cell GetCell_Wrap(PointH pos)
	{
		pos = WrapPoint(pos);

		return GetCell(pos);
	}

	/// <summary>
	/// Set cell data at the given co-ordinate
	/// </summary>
	protected virtual void SetCell_Wrap(PointH pos, Cell data)
	{
		pos = WrapPoint(pos);

		SetCell(pos, data);
	}

	/// <summary>
	/// Set cell data at the given co-ordinate
	/// </summary>
	protected void SetCell(PointH pos, Cell newCell)
	{
		Cell oldCell = Data[pos.PackedX, pos.PackedY];

		// Unregistering the old cell and registering the new one lets subclasses keep their own
		// indexes in step.
		RegisterCell(Data[pos.PackedX, pos.PackedY], false);
		Data[pos.PackedX, pos.PackedY] = newCell;
		RegisterCell(Data[pos.PackedX, pos.PackedY], true);
		NotifyCellChanged(pos, oldCell, newCell);

		//Refresh chunk rendering
		for (int i = 0; i < Chunks.Count; i++)
		{
			GridChunk chunk = Chunks[i];
			// A margin of 1 also dirties neighbouring chunks whose edges depend on this cell.
			if (chunk.Contains(pos, 1))
			{
				chunk.MarkDirty();
			}
		}

		//Display/Hide data as applicable
		newCell = Data[pos.PackedX, pos.PackedY];
		// Visibility is only toggled for entities already attached to a world.
		if (newCell.Entity != null && newCell.Entity.World != null)
		{
			newCell.Entity.gameObject.SetActive(newCell.Revealed);
		}
	}

	public virtual void RegisterCell(Cell cell, bool enable)
	{
	}

	public virtual void NotifyCellChanged(PointH pos, Cell oldCell, Cell newCell)
	{
	}

	/// <summary>
	/// Find the chunk spawned at the given position, if any
	/// </summary>
	public GridChunk GetChunkAt(PointH pnt)
	{
		for (int i = 0; i < Chunks.Count; i++)
		{
			GridChunk chunk = Chunks[i];
			if(chunk.Contains(pnt, 0))
				return chunk;
		}

		return null;
	}

	/// <summary>
	/// Serialise a given map packaged with its source data
	/// </summary>
	public static void Serialize(Serializer serializer, Map map, TextAsset sourceAsset)
	{
		//Find out how big we are
		Cell[,] source = map != null ? map.ReadSourceData(sourceAsset) : null;
		Cell[,] truth = map != null ? map.Data : null;
		// Dimensions are stored as single bytes, so sizes above 255 do not survive.
		byte truthWidth = (byte)(truth != null ? truth.GetLength(0) : 0);
		byte truthHeight = (byte)(truth != null ? truth.GetLength(1) : 0);

		//Write this metadata to hint the reader what size the map is expected
		serializer.Serialize(ref truthWidth);
		serializer.Serialize(ref truthHeight);

		//Store the data (trying to keep the size smaller). We will only save the difference between the truth and level source
		string data = null;
		if (serializer.IsWriting && source != null)
		{
			BufferWriter writer = new BufferWriter();
			for(int y = 0; y < truthHeight; y++)
			{
				for (int x = 0; x < truthWidth; x++)
				{
					Cell topologyData = source[x, y];
					// From version 16 on, cells that are not available in the source layout are
					// neither written nor read; both sides must apply the same test in the same
					// order.
					if (serializer.Version >= 17)
					{
						if (!CellType.IsAvailable(topologyData))
							continue;
					}
					else if (serializer.Version >= 16)
					{
						if (!CellType.IsAvailable16(topologyData))
							continue;
					}

					Cell saveData = truth[x, y];
					char cellData = saveData.Entity != null ? saveData.Entity.GetData() : saveData.Data;

					// '-' means the type matches the source layout; data equal to the source
					// becomes '\0'. Both are restored from the source on read.
					char typeData = topologyData == saveData ? '-' : saveData;
					if(cellData == source[x, y].Data)
						cellData = '\0';

					writer.Push(typeData, cellData);
				}
			}

			writer.Flush();
			data = writer.GetData();
		}

		//Read/write to the local file pointed to by these stream pointers
		if (serializer.Serialize(ref data))
		{
			// Reading hides every cell first; the loop below then applies each saved cell through
			// SetCell. The format holds no revealed flag: cell types, entities and grown plants
			// (through their data) reveal their ranges again as the entities load.
			if(truthWidth * truthHeight > 0)
			{
				//We are assuming that the level state is always smaller than the mapbound map
				//Everything can be achieved with settype, we are just cheating by recording less data
				//As we assume everything is of type '-' (hold source truth)
				if (map != null && map.Data == null)
				{
					map.RequireData();
				}

				BufferReader reader = new BufferReader(data);

				if (source != null)
				{
					if (map != null)
					{
						//Start by hiding everything
						for (int y = 0; y < truthHeight; y++)
						{
							for (int x = 0; x < truthWidth; x++)
							{
								map.SetCellRevealed(new PointH(x, y), false);
							}
						}
					}

					//We want to also persist data
					for (int y = 0; y < truthHeight; y++)
					{
						for (int x = 0; x < truthWidth; x++)
						{
							PointH gpos = new PointH(x, y);
							Cell cellSource = source[x, y];
							if (serializer.Version >= 17)
							{
								if (!CellType.IsAvailable(cellSource))
									continue;
							}
							else if (serializer.Version >= 16)
							{
								if (!CellType.IsAvailable16(cellSource))
									continue;
							}

							Packet sourcePacket = reader.Pull();
							if (sourcePacket.Type == '-')
							{
								sourcePacket.Type = cellSource.Type;
							}

							// Still '-' only when the source cell itself is '-'; such cells are
							// left untouched.
							if(sourcePacket.Type == '-')
							{
								continue;
							}

							if(sourcePacket.Data == '\0')
							{
								sourcePacket.Data = cellSource.Data;
							}

							if (map != null)
							{
								// Entities are not loaded here, so restored data stays on the cell
								// until entities are initialised.
								map.SetCellType(gpos, sourcePacket.Type, EntityLoadState.None);
								Cell cellData = map.GetCell(gpos);
								cellData.Data = sourcePacket.Data;
								map.SetCell(gpos, cellData);
							}
						}
					}
				}
			}
		}
	}

	private class BufferWriter
	{
		Packet previous;
		string data = string.Empty;

		public BufferWriter()
		{
		}

		public void Push(char c, char data)
		{
			// Consecutive identical cells are merged into one run of at most 127 so the count fits
			// in 7 bits.
			if (previous.Type == c && previous.Data == data && previous.Repeats < 127)
			{
				previous.Repeats++;
			}
			else
			{
				Flush();

				previous = new Packet()
				{
					Type = c,
					Data = data,
					Repeats = 1
				};
			}
		}

		public void Flush()
		{
			// A Type of 0 marks an empty packet, e.g. before the first Push.
			if (previous.Type == 0)
				return;

			char typeTxt = previous.Type;
			char repTxt = (char)previous.Repeats;

			// Bit 7 on the type means a count follows; bit 7 on the count means a data character
			// follows. A single cell with no data takes one character.
			if (previous.Data != 0 || previous.Repeats != 1)
				typeTxt = (char)(typeTxt | 0x80);
			if (previous.Data != 0)
				repTxt = (char)(repTxt | 0x80);

			data += typeTxt;
			if((typeTxt & 0x80) != 0)
				data += repTxt;
			if((repTxt & 0x80) != 0)
				data += previous.Data;

			previous = default(Packet);
		}

		public string GetData()
		{
			return data;
		}
	}

	private class BufferReader
	{
		public readonly string Data;
		public int Index;
		Packet previous;

		public BufferReader(string data)
		{
			this.Data = data;
		}

		public bool HasMoreData
		{
			get { return Index < Data.Length; }
		}

		public Packet PullFullPacket()
		{
			char type = '-';
			char repeat = (char)1;
			char data = '\0';

			// Past the end of the buffer, reads fall back to '-' with a count of 1, meaning "same
			// as source".
			if (Index < Data.Length)
				type = Data[Index++];
			if ((type & 0x80) != 0 && Index < Data.Length)
				repeat = Data[Index++];
			if ((repeat & 0x80) != 0 && Index < Data.Length)
				data = Data[Index++];

			return new Packet()
			{
				Type = (char)(type & 0x7F),
				Repeats = repeat & 0x7F,
				Data = data
			};
		}

		public Packet Pull()
		{
			// A new packet is read only once the current run is used up.
			if (previous.Repeats <= 0)
			{
				previous = PullFullPacket();
			}

			previous.Repeats--;
			return previous;
		}
	}

	private struct Packet
	{
		public char Type;
		public char Data;
		public int Repeats;
	}
}
