/*
 * Splits a walkable grid into rectangular sectors, one set per height level, and links
 * neighbouring sectors into a graph. The constructor runs it in order: IdentifyExternalCorners
 * marks SectorEdgeX/SectorEdgeZ bits on the grid by shooting rays from wall corners and
 * height-change corners. CreateSectors then grows rectangles that stop at those marks and at
 * walls, and CalculateAdjancency connects each sector to the sector just past its right and bottom
 * sides. Cell state lives in the grid's ulong bit flags defined here; finished sectors are looked
 * up through a per-height coordinate dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SectorMap
{
	/// <summary>
	/// Scratch bit marking cells already claimed by a sector during CreateSectors; it is cleared
	/// after each height pass.
	/// </summary>
	public const ulong Done = 1UL;

	public const ulong NonExplorable = 2UL;

	/// <summary>
	/// One bit per height level from -6 up to 10, consecutive bits from 4 to 262144; a cell can
	/// carry several.
	/// </summary>
	public const ulong OpenNeg6 = 4UL;

	public const ulong OpenNeg5 = 8UL;

	public const ulong OpenNeg4 = 16UL;

	public const ulong OpenNeg3 = 32UL;

	public const ulong OpenNeg2 = 64UL;

	public const ulong OpenNeg1 = 128UL;

	public const ulong Open = 256UL;

	public const ulong Open1 = 512UL;

	public const ulong Open2 = 1024UL;

	public const ulong Open3 = 2048UL;

	public const ulong Open4 = 4096UL;

	public const ulong Open5 = 8192UL;

	public const ulong Open6 = 16384UL;

	public const ulong Open7 = 32768UL;

	public const ulong Open8 = 65536UL;

	public const ulong Open9 = 131072UL;

	public const ulong Open10 = 262144UL;

	public const ulong StaffOnlyX = 524288UL;

	public const ulong StaffOnlyZ = 1048576UL;

	public const ulong SectorEdgeX = 2097152UL;

	public const ulong SectorEdgeZ = 4194304UL;

	public const ulong WallX = 8388608UL;

	public const ulong WallZ = 16777216UL;

	public const ulong SideAWallX = 33554432UL;

	public const ulong SideBWallX = 67108864UL;

	public const ulong SideAWallZ = 134217728UL;

	public const ulong SideBWallZ = 268435456UL;

	public const ulong HighAWallX = 536870912UL;

	public const ulong HighBWallX = 1073741824UL;

	public const ulong HighAWallZ = 2147483648UL;

	public const ulong HighBWallZ = 4294967296UL;

	public const ulong UnderAWallX = 8589934592UL;

	public const ulong UnderBWallX = 17179869184UL;

	public const ulong UnderAWallZ = 34359738368UL;

	public const ulong UnderBWallZ = 68719476736UL;

	public const ulong OneWayPosX = 137438953472UL;

	public const ulong OneWayNegX = 274877906944UL;

	public const ulong OneWayPosZ = 549755813888UL;

	public const ulong OneWayNegZ = 1099511627776UL;

	/// <summary>
	/// OR of all seventeen height bits, OpenNeg6 through Open10.
	/// </summary>
	public const ulong AllHeights = 524284UL;

	/// <summary>
	/// Bitwise complement of AllHeights: every bit except the height bits, for masking heights out.
	/// </summary>
	public const ulong CloseAllHeights = 18446744073709027331UL;

	/// <summary>
	/// Sentinel returned by the grid's IsAdjacentHeight when a cell cannot be reached at the given
	/// height; the code below compares against the literal -99.
	/// </summary>
	public const int TooFar = -99;

	public const int AnyHeight = 99;

	public const int MinHeight = -6;

	public const int MaxHeight = 10;

	/// <summary>
	/// WallX | SideAWallX | SideBWallX; the next constants likewise combine the High and Under
	/// pairs, and the Z variants do the same for the Z bits.
	/// </summary>
	public const ulong AllWallX = 109051904UL;

	public const ulong AllHighWallX = 1610612736UL;

	public const ulong AllUnderWallX = 25769803776UL;

	public const ulong AllWallZ = 419430400UL;

	public const ulong AllHighWallZ = 6442450944UL;

	public const ulong AllUnderWallZ = 103079215104UL;

	public List<Sector> sectors;

	/// <summary>
	/// Height -&gt; (cell -&gt; sector); filled cell by cell in CreateSectorStartingAt so every
	/// cell of a sector maps to the same object.
	/// </summary>
	private AutoDictionary<int, Dictionary<Coord, Sector>> sectorsByCoord;

	public Grid grid;

	/// <summary>
	/// Diagnostic counters only logged by the constructor.
	/// </summary>
	private int cornerCount;

	private int sectorCount;

	/// <summary>
	/// Scan bounds taken from the grid; minM/minN are inclusive and maxM/maxN exclusive (min plus
	/// length).
	/// </summary>
	public int minM;

	public int minN;

	public int maxM;

	public int maxN;

	/// <summary>
	/// Ordered from lowest to highest height, so each pass below processes heights from -6 upward.
	/// </summary>
	private static ulong[] HeightFlags = new ulong[]
	{
		OpenNeg6,
		OpenNeg5,
		OpenNeg4,
		OpenNeg3,
		OpenNeg2,
		OpenNeg1,
		Open,
		Open1,
		Open2,
		Open3,
		Open4,
		Open5,
		Open6,
		Open7,
		Open8,
		Open9,
		Open10
	};

	public static int ClampHeight(int h)
	{
		return Mathf.Clamp(h, MinHeight, MaxHeight);
	}

	public static float ClampHeightPosition(float y)
	{
		return Mathf.Clamp(y, -2.1f, 3.5f);
	}

	/// <summary>
	/// Accepts exactly one height bit; a combination or any other bit throws. Example: Open3 (2048)
	/// -&gt; 3.
	/// </summary>
	public static int ConvertHeightFlagToHeight(ulong heightFlag)
	{
		switch (heightFlag)
		{
		case OpenNeg6:
			return -6;
		case OpenNeg5:
			return -5;
		case OpenNeg4:
			return -4;
		case OpenNeg3:
			return -3;
		case OpenNeg2:
			return -2;
		case OpenNeg1:
			return -1;
		case Open:
			return 0;
		case Open1:
			return 1;
		case Open2:
			return 2;
		case Open3:
			return 3;
		case Open4:
			return 4;
		case Open5:
			return 5;
		case Open6:
			return 6;
		case Open7:
			return 7;
		case Open8:
			return 8;
		case Open9:
			return 9;
		case Open10:
			return 10;
		default:
			throw new Exception("Error: heightFlag {0} not recognised.".Insert(new object[]
			{
				heightFlag
			}));
		}
	}

	/// <summary>
	/// Inverse of ConvertHeightFlagToHeight; heights outside -6..10 throw, e.g. 11.
	/// </summary>
	public static ulong ConvertHeightToHeightFlag(int height)
	{
		switch (height)
		{
		case -6:
			return OpenNeg6;
		case -5:
			return OpenNeg5;
		case -4:
			return OpenNeg4;
		case -3:
			return OpenNeg3;
		case -2:
			return OpenNeg2;
		case -1:
			return OpenNeg1;
		case 0:
			return Open;
		case 1:
			return Open1;
		case 2:
			return Open2;
		case 3:
			return Open3;
		case 4:
			return Open4;
		case 5:
			return Open5;
		case 6:
			return Open6;
		case 7:
			return Open7;
		case 8:
			return Open8;
		case 9:
			return Open9;
		case 10:
			return Open10;
		default:
			throw new Exception("Error: height {0} not recognised.".Insert(new object[]
			{
				height
			}));
		}
	}

	/// <summary>
	/// The grid is only used during construction; it is set to null at the end, so afterwards only
	/// sectors and sectorsByCoord are usable.
	/// </summary>
	public SectorMap(Grid grid)
	{
		Debug.Log("grid.minCoord = " + grid.minCoord);
		this.grid = grid;
		this.sectors = new List<Sector>();
		this.sectorsByCoord = new AutoDictionary<int, Dictionary<Coord, Sector>>();
		this.minM = grid.minCoord.m;
		this.minN = grid.minCoord.n;
		this.maxM = grid.minCoord.m + grid.GetMLength();
		this.maxN = grid.minCoord.n + grid.GetNLength();
		// Order matters: edge marks must exist before sectors are grown, and all sectors must
		// exist before adjacency lookups by coordinate.
		this.IdentifyExternalCorners();
		this.CreateSectors();
		this.CalculateAdjancency();
		Debug.Log("cornerCount = " + this.cornerCount);
		Debug.Log("sectorCount = " + this.sectorCount);
		this.grid = null;
	}

	/// <summary>
	/// All wall-corner rays for every height run before any height-corner pass, and the second pass
	/// also writes the edge bits along height boundaries. Loops use k as the m coordinate and j as
	/// the n coordinate.
	/// </summary>
	private void IdentifyExternalCorners()
	{
		ulong[] heightFlags = SectorMap.HeightFlags;
		for (int i = 0; i < heightFlags.Length; i++)
		{
			ulong heightFlag = heightFlags[i];
			for (int j = this.minN; j < this.maxN; j++)
			{
				for (int k = this.minM; k < this.maxM; k++)
				{
					this.DetectCornerAndShootRays(k, j, heightFlag);
				}
			}
		}
		heightFlags = SectorMap.HeightFlags;
		for (int i = 0; i < heightFlags.Length; i++)
		{
			ulong heightFlag = heightFlags[i];
			for (int j = this.minN; j < this.maxN; j++)
			{
				for (int k = this.minM; k < this.maxM; k++)
				{
					this.DetectHeightCornersAndShootRays(k, j, heightFlag);
				}
			}
		}
	}

	/// <summary>
	/// A wall corner is where the X edge at (i,j) blocks while the X edge on the row above or below
	/// it is open; each open Z side there gets a pair of rays. One ray runs along m marking
	/// SectorEdgeZ, one along n marking SectorEdgeX, and cornerCount counts each pair.
	/// </summary>
	private void DetectCornerAndShootRays(int i, int j, ulong heightFlag)
	{
		if (this.IsXBlock(i, j, heightFlag))
		{
			if (this.IsNotXBlock(i, j + 1, heightFlag))
			{
				if (this.IsNotZBlock(i, j, heightFlag))
				{
					this.Shoot(SectorMap.SectorEdgeZ, 0, i, j, -1, 0, heightFlag);
					this.Shoot(SectorMap.SectorEdgeX, 90, i, j + 1, 0, 1, heightFlag);
					this.cornerCount++;
				}
				if (this.IsNotZBlock(i + 1, j, heightFlag))
				{
					this.Shoot(SectorMap.SectorEdgeZ, 0, i + 1, j, 1, 0, heightFlag);
					this.Shoot(SectorMap.SectorEdgeX, 90, i, j + 1, 0, 1, heightFlag);
					this.cornerCount++;
				}
			}
			if (this.IsNotXBlock(i, j - 1, heightFlag))
			{
				if (this.IsNotZBlock(i, j - 1, heightFlag))
				{
					this.Shoot(SectorMap.SectorEdgeZ, 0, i, j - 1, -1, 0, heightFlag);
					this.Shoot(SectorMap.SectorEdgeX, 90, i, j - 1, 0, -1, heightFlag);
					this.cornerCount++;
				}
				if (this.IsNotZBlock(i + 1, j - 1, heightFlag))
				{
					this.Shoot(SectorMap.SectorEdgeZ, 0, i + 1, j - 1, 1, 0, heightFlag);
					this.Shoot(SectorMap.SectorEdgeX, 90, i, j - 1, 0, -1, heightFlag);
					this.cornerCount++;
				}
			}
		}
		if (this.IsZBlock(i, j, heightFlag))
		{
			if (this.IsNotZBlock(i + 1, j, heightFlag))
			{
				if (this.IsNotXBlock(i, j, heightFlag))
				{
					this.Shoot(SectorMap.SectorEdgeX, 90, i, j, 0, -1, heightFlag);
					this.Shoot(SectorMap.SectorEdgeZ, 0, i + 1, j, 1, 0, heightFlag);
					this.cornerCount++;
				}
				if (this.IsNotXBlock(i, j + 1, heightFlag))
				{
					this.Shoot(SectorMap.SectorEdgeX, 90, i, j + 1, 0, 1, heightFlag);
					this.Shoot(SectorMap.SectorEdgeZ, 0, i + 1, j, 1, 0, heightFlag);
					this.cornerCount++;
				}
			}
			if (this.IsNotZBlock(i - 1, j, heightFlag))
			{
				if (this.IsNotXBlock(i - 1, j, heightFlag))
				{
					this.Shoot(SectorMap.SectorEdgeX, 90, i - 1, j, 0, -1, heightFlag);
					this.Shoot(SectorMap.SectorEdgeZ, 0, i - 1, j, -1, 0, heightFlag);
					this.cornerCount++;
				}
				if (this.IsNotXBlock(i - 1, j + 1, heightFlag))
				{
					this.Shoot(SectorMap.SectorEdgeX, 90, i - 1, j + 1, 0, 1, heightFlag);
					this.Shoot(SectorMap.SectorEdgeZ, 0, i - 1, j, -1, 0, heightFlag);
					this.cornerCount++;
				}
			}
		}
	}

	/// <summary>
	/// Finds inner corners of a height area: this cell and both orthogonal neighbours toward a
	/// diagonal have the height bit, but the diagonal lacks it while still being reachable. Rays
	/// are shot only across edges that are not already blocked.
	/// </summary>
	private void DetectHeightCornersAndShootRays(int i, int j, ulong heightFlag)
	{
		if (this.grid.ContainsFlag(i, j, heightFlag))
		{
			if (!this.grid.ContainsFlag(i + 1, j + 1, heightFlag) && this.IsAdjacentHeight(i + 1, j + 1, heightFlag) && this.grid.ContainsFlag(i, j + 1, heightFlag) && this.grid.ContainsFlag(i + 1, j, heightFlag))
			{
				if (!this.grid.IsBlockedEdgeX(i, j, heightFlag, true, false, true, true))
				{
					this.Shoot(SectorMap.SectorEdgeZ, 0, i, j, -1, 0, heightFlag);
				}
				if (!this.grid.IsBlockedEdgeZ(i, j, heightFlag, true, false, true, true))
				{
					this.Shoot(SectorMap.SectorEdgeX, 90, i, j, 0, -1, heightFlag);
				}
				this.cornerCount++;
			}
			if (!this.grid.ContainsFlag(i - 1, j + 1, heightFlag) && this.IsAdjacentHeight(i - 1, j + 1, heightFlag) && this.grid.ContainsFlag(i, j + 1, heightFlag) && this.grid.ContainsFlag(i - 1, j, heightFlag))
			{
				if (!this.grid.IsBlockedEdgeX(i - 1, j, heightFlag, true, false, true, true))
				{
					this.Shoot(SectorMap.SectorEdgeZ, 0, i, j, 1, 0, heightFlag);
				}
				if (!this.grid.IsBlockedEdgeZ(i, j, heightFlag, true, false, true, true))
				{
					this.Shoot(SectorMap.SectorEdgeX, 90, i - 1, j, 0, -1, heightFlag);
				}
				this.cornerCount++;
			}
			if (!this.grid.ContainsFlag(i + 1, j - 1, heightFlag) && this.IsAdjacentHeight(i + 1, j - 1, heightFlag) && this.grid.ContainsFlag(i, j - 1, heightFlag) && this.grid.ContainsFlag(i + 1, j, heightFlag))
			{
				if (!this.grid.IsBlockedEdgeX(i, j, heightFlag, true, false, true, true))
				{
					this.Shoot(SectorMap.SectorEdgeZ, 0, i, j - 1, -1, 0, heightFlag);
				}
				if (!this.grid.IsBlockedEdgeZ(i, j - 1, heightFlag, true, false, true, true))
				{
					this.Shoot(SectorMap.SectorEdgeX, 90, i, j, 0, 1, heightFlag);
				}
				this.cornerCount++;
			}
			if (!this.grid.ContainsFlag(i - 1, j - 1, heightFlag) && this.IsAdjacentHeight(i - 1, j - 1, heightFlag) && this.grid.ContainsFlag(i, j - 1, heightFlag) && this.grid.ContainsFlag(i - 1, j, heightFlag))
			{
				if (!this.grid.IsBlockedEdgeX(i - 1, j, heightFlag, true, false, true, true))
				{
					this.Shoot(SectorMap.SectorEdgeZ, 0, i, j - 1, 1, 0, heightFlag);
				}
				if (!this.grid.IsBlockedEdgeZ(i, j - 1, heightFlag, true, false, true, true))
				{
					this.Shoot(SectorMap.SectorEdgeX, 90, i - 1, j, 0, 1, heightFlag);
				}
				this.cornerCount++;
			}
		}
		// Whenever the height bit differs between this cell and its +m neighbour (or +n
		// neighbour), the cell gets SectorEdgeX (or SectorEdgeZ), so sectors never straddle a
		// height boundary.
		if (this.grid.ContainsFlag(i, j, heightFlag) && !this.grid.ContainsFlag(i + 1, j, heightFlag))
		{
			this.grid.SetFlag(i, j, SectorMap.SectorEdgeX);
		}
		if (!this.grid.ContainsFlag(i, j, heightFlag) && this.grid.ContainsFlag(i + 1, j, heightFlag))
		{
			this.grid.SetFlag(i, j, SectorMap.SectorEdgeX);
		}
		if (this.grid.ContainsFlag(i, j, heightFlag) && !this.grid.ContainsFlag(i, j + 1, heightFlag))
		{
			this.grid.SetFlag(i, j, SectorMap.SectorEdgeZ);
		}
		if (!this.grid.ContainsFlag(i, j, heightFlag) && this.grid.ContainsFlag(i, j + 1, heightFlag))
		{
			this.grid.SetFlag(i, j, SectorMap.SectorEdgeZ);
		}
	}

	/// <summary>
	/// Walks a ray from (startI,startJ) one cell per step in (directionI,directionJ), setting
	/// `flag` on each cell. Angle 0 walks along m and checks Z edges along the ray and X edges
	/// across it; any other angle swaps them.
	/// </summary>
	private void Shoot(ulong flag, int angle, int startI, int startJ, int directionI, int directionJ, ulong heightFlag)
	{
		int i = startI;
		int j = startJ;
		bool isFirstStep = true;
		Func<int, int, ulong, bool, bool, bool, bool, bool> isBlockedAlong;
		Func<int, int, ulong, bool, bool, bool, bool, bool> isBlockedAcross;
		if (angle == 0)
		{
			isBlockedAlong = new Func<int, int, ulong, bool, bool, bool, bool, bool>(this.grid.IsBlockedEdgeZ);
			isBlockedAcross = new Func<int, int, ulong, bool, bool, bool, bool, bool>(this.grid.IsBlockedEdgeX);
		}
		else
		{
			isBlockedAlong = new Func<int, int, ulong, bool, bool, bool, bool, bool>(this.grid.IsBlockedEdgeX);
			isBlockedAcross = new Func<int, int, ulong, bool, bool, bool, bool, bool>(this.grid.IsBlockedEdgeZ);
		}
		// The ray stops when the cell or the one across the marked edge is unreachable, the edge
		// along the ray blocks, or, after the first step, an edge across the ray blocks. The first
		// step may start beside its own corner wall.
		while (this.grid.IsAdjacentHeight(i, j, heightFlag) != -99 && this.grid.IsAdjacentHeight(i + Mathf.Max(0, directionJ), j + Mathf.Max(0, directionI), heightFlag) != -99 && !isBlockedAlong(i, j, heightFlag, true, true, true, true) && (isFirstStep || !isBlockedAcross(i - Mathf.Max(0, directionI), j - Mathf.Max(0, directionJ), heightFlag, true, false, true, true)))
		{
			// The ray follows slopes: at height 0 with a delta of 1 the next step uses Open1; a
			// sum outside -6..10 throws in ConvertHeightToHeightFlag.
			heightFlag = SectorMap.ConvertHeightToHeightFlag(SectorMap.ConvertHeightFlagToHeight(heightFlag) + this.grid.IsAdjacentHeight(i, j, heightFlag));
			this.grid.SetFlag(i, j, flag);
			i += directionI;
			j += directionJ;
			isFirstStep = false;
		}
	}

	/// <summary>
	/// Scans each height row by row; every cell with the height bit and no Done bit starts a new
	/// sector, which then marks its own cells Done.
	/// </summary>
	private void CreateSectors()
	{
		ulong[] heightFlags = SectorMap.HeightFlags;
		for (int i = 0; i < heightFlags.Length; i++)
		{
			ulong heightFlag = heightFlags[i];
			for (int j = this.minN; j < this.maxN; j++)
			{
				for (int k = this.minM; k < this.maxM; k++)
				{
					if (this.grid.ContainsFlag(k, j, heightFlag) && !this.grid.ContainsFlag(k, j, Done))
					{
						this.CreateSectorStartingAt(ref k, ref j, heightFlag);
					}
				}
			}
			// Done is cleared before the next height so the same bit can be reused.
			for (int j = this.minN; j < this.maxN; j++)
			{
				for (int k = this.minM; k < this.maxM; k++)
				{
					this.grid.RemoveFlag(k, j, Done);
				}
			}
		}
	}

	/// <summary>
	/// Grows the sector right along row j, then down along the reached column. The rectangle's size
	/// is decided only by that rightmost column. On return i is left at the right edge and j
	/// unchanged, so the caller's scan continues just past this sector.
	/// </summary>
	private void CreateSectorStartingAt(ref int i, ref int j, ulong heightFlag)
	{
		int height = SectorMap.ConvertHeightFlagToHeight(heightFlag);
		Sector sector = new Sector(i, j, height);
		while (true)
		{
			if (this.grid.ContainsFlag(i, j, SectorMap.StaffOnlyX))
			{
				this.SetRightConnectionIfCloseEnoughInHeight(i, j, heightFlag, Sector.ConnectionType.StaffOnly, sector);
				break;
			}
			if (this.grid.ContainsFlag(i, j, SectorMap.OneWayPosX))
			{
				this.SetRightConnectionIfCloseEnoughInHeight(i, j, heightFlag, Sector.ConnectionType.PosOnly, sector);
				break;
			}
			if (this.grid.ContainsFlag(i, j, SectorMap.OneWayNegX))
			{
				this.SetRightConnectionIfCloseEnoughInHeight(i, j, heightFlag, Sector.ConnectionType.NegOnly, sector);
				break;
			}
			// A blocked edge ends the sector with no right connection recorded.
			if (this.grid.IsBlockedEdgeX(i, j, heightFlag, false, false, false, false))
			{
				break;
			}
			// An edge mark or a neighbour lacking this height ends the sector with an open
			// connection, which is kept only if the neighbour is at an adjacent height.
			if (this.grid.ContainsFlag(i, j, SectorMap.SectorEdgeX) || !this.grid.ContainsFlag(i + 1, j, heightFlag))
			{
				this.SetRightConnectionIfCloseEnoughInHeight(i, j, heightFlag, Sector.ConnectionType.Open, sector);
				break;
			}
			i++;
		}
		// Saved so the caller resumes on the start row at the right edge after the downward growth
		// has moved j.
		int resumeI = i;
		int resumeJ = j;
		while (true)
		{
			if (this.grid.ContainsFlag(i, j, SectorMap.StaffOnlyZ))
			{
				this.SetBottomConnectionIfCloseEnoughInHeight(i, j, heightFlag, Sector.ConnectionType.StaffOnly, sector);
				break;
			}
			if (this.grid.ContainsFlag(i, j, SectorMap.OneWayPosZ))
			{
				this.SetBottomConnectionIfCloseEnoughInHeight(i, j, heightFlag, Sector.ConnectionType.PosOnly, sector);
				break;
			}
			if (this.grid.ContainsFlag(i, j, SectorMap.OneWayNegZ))
			{
				this.SetBottomConnectionIfCloseEnoughInHeight(i, j, heightFlag, Sector.ConnectionType.NegOnly, sector);
				break;
			}
			if (this.grid.IsBlockedEdgeZ(i, j, height, false, false, false, false))
			{
				break;
			}
			if (this.grid.ContainsFlag(i, j, SectorMap.SectorEdgeZ) || !this.grid.ContainsFlag(i, j + 1, heightFlag))
			{
				this.SetBottomConnectionIfCloseEnoughInHeight(i, j, heightFlag, Sector.ConnectionType.Open, sector);
				break;
			}
			j++;
		}
		// The rectangle spans from the sector's left/top to these values, inclusive on both ends.
		sector.right = i;
		sector.bottom = j;
		for (int k = sector.left; k <= sector.right; k++)
		{
			for (int l = sector.top; l <= sector.bottom; l++)
			{
				this.grid.SetFlag(k, l, Done);
				// Each cell is mapped under this height; a rectangle containing any NonExplorable
				// cell flags the whole sector.
				this.sectorsByCoord[height][new Coord(k, l)] = sector;
				if (this.grid.ContainsFlag(k, l, NonExplorable))
				{
					sector.nonExplorable = true;
				}
			}
		}
		sector.Finish();
		this.sectors.Add(sector);
		this.sectorCount++;
		i = resumeI;
		j = resumeJ;
	}

	/// <summary>
	/// Records the connection type and height delta only when the cell to the right is reachable;
	/// otherwise the sector's right connection is left untouched.
	/// </summary>
	private void SetRightConnectionIfCloseEnoughInHeight(int i, int j, ulong heightFlag, Sector.ConnectionType connectionType, Sector s)
	{
		int deltaHeight = this.grid.IsAdjacentHeight(i + 1, j, heightFlag);
		if (deltaHeight != -99)
		{
			s.rightConnection = connectionType;
			s.rightDeltaHeight = deltaHeight;
		}
	}

	private void SetBottomConnectionIfCloseEnoughInHeight(int i, int j, ulong heightFlag, Sector.ConnectionType connectionType, Sector s)
	{
		int deltaHeight = this.grid.IsAdjacentHeight(i, j + 1, heightFlag);
		if (deltaHeight != -99)
		{
			s.bottomConnection = connectionType;
			s.bottomDeltaHeight = deltaHeight;
		}
	}

	/// <summary>
	/// Treats the X edge at (i,j) as a wall when the grid blocks it, or when exactly one side has
	/// this height and the other side cannot be reached from it.
	/// </summary>
	private bool IsXBlock(int i, int j, ulong heightFlag)
	{
		return this.grid.IsBlockedEdgeX(i, j, heightFlag, true, false, true, true) || (this.grid.ContainsFlag(i, j, heightFlag) && !this.IsAdjacentHeight(i + 1, j, heightFlag)) || (this.grid.ContainsFlag(i + 1, j, heightFlag) && !this.IsAdjacentHeight(i, j, heightFlag));
	}

	/// <summary>
	/// Not the negation of IsXBlock: it uses different IsBlockedEdgeX options and requires both
	/// sides to be reachable, so an edge can be neither blocked nor open.
	/// </summary>
	private bool IsNotXBlock(int i, int j, ulong heightFlag)
	{
		return !this.grid.IsBlockedEdgeX(i, j, heightFlag, false, false, false, false) && this.IsAdjacentHeight(i, j, heightFlag) && this.IsAdjacentHeight(i + 1, j, heightFlag);
	}

	private bool IsZBlock(int i, int j, ulong heightFlag)
	{
		return this.grid.IsBlockedEdgeZ(i, j, heightFlag, true, false, true, true) || (this.grid.ContainsFlag(i, j, heightFlag) && !this.IsAdjacentHeight(i, j + 1, heightFlag)) || (this.grid.ContainsFlag(i, j + 1, heightFlag) && !this.IsAdjacentHeight(i, j, heightFlag));
	}

	private bool IsNotZBlock(int i, int j, ulong heightFlag)
	{
		return !this.grid.IsBlockedEdgeZ(i, j, heightFlag, false, false, false, false) && this.IsAdjacentHeight(i, j, heightFlag) && this.IsAdjacentHeight(i, j + 1, heightFlag);
	}

	private bool IsAdjacentHeight(int i, int j, ulong heightFlag)
	{
		return this.grid.IsAdjacentHeight(i, j, heightFlag) != -99;
	}

	/// <summary>
	/// Links are made from the right and bottom side only; each new link is added to both sectors,
	/// so left and top links need no separate pass. Any exception is logged and ends the pass.
	/// </summary>
	private void CalculateAdjancency()
	{
		try
		{
			foreach (Sector current in this.sectors)
			{
				if (current.rightConnection != Sector.ConnectionType.None)
				{
					// The neighbour is looked up in the dictionary for the height across the edge,
					// at the cell just right of the top-right corner. Only that one sector is
					// linked per side, even if several touch it.
					Dictionary<Coord, Sector> dictionary = this.sectorsByCoord[current.height + current.rightDeltaHeight];
					Sector value;
					if (dictionary.TryGetValue(new Coord(current.right + 1, current.top), out value))
					{
						current.AddAdjacent(Sector.Direction.PosHorizontal, value, current.rightConnection);
						value.AddAdjacent(Sector.Direction.NegHorizontal, current, current.rightConnection);
					}
				}
				if (current.bottomConnection != Sector.ConnectionType.None)
				{
					Dictionary<Coord, Sector> dictionary2 = this.sectorsByCoord[current.height + current.bottomDeltaHeight];
					Sector value;
					if (dictionary2.TryGetValue(new Coord(current.left, current.bottom + 1), out value))
					{
						current.AddAdjacent(Sector.Direction.PosVertical, value, current.bottomConnection);
						value.AddAdjacent(Sector.Direction.NegVertical, current, current.bottomConnection);
					}
				}
			}
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
	}

	/// <summary>
	/// Odd heights allow a difference of up to 2, even heights up to 1, as judged by IsWithinXOf;
	/// for example 3 and 5 pass, while 2 and 4 do not.
	/// </summary>
	public static bool IsHeightsAdjacent(int h1, int h2)
	{
		return ((!h1.IsOdd()) ? h1.IsWithinXOf(1, h2) : h1.IsWithinXOf(2, h2));
	}

	/// <summary>
	/// Returns null when no sector covers the coordinate at that height.
	/// </summary>
	public Sector GetSectorForCoord(Coord c, int height)
	{
		Sector result;
		if (this.sectorsByCoord[height].TryGetValue(c, out result))
		{
			return result;
		}
		return null;
	}
}
