using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Spec for objects placed at several sizes. PreLoad turns one full-size spec into a store entry
/// for every size from minSize to baseSize, with ids suffixed "_m_n".
/// </summary>
public class MultisizeSpec : AbstractObjectSpec
{
	// Multisize objects are given size variation through repeatedly removing rows
	// or columns of tiles. When the spec is PreLoaded we need to create a version
	// of the spec for each version of the object required. These are cached until
	// the object is placed, when the correct version is then chosen.
	private ObjectSpec cachedSpec;

	// Some multisize objects use specific tags in their spec. When there are multiple
	// copies of the spec, we must designate one copy as the SpecMenu original.
	[Newtonsoft.Json.JsonIgnore]
	public ObjectSpec originalMultiSpec;

	/// <summary>
	/// A row index taken from row1 on one side of splitColumn and from row2 on the other. Split
	/// rows are removed in order of the larger of the two rows, highest first.
	/// </summary>
	public class SplitRow
	{
		public int row1;
		public int row2;
		public int splitColumn;

		//rows
		//splitRow1	splitRow2				
		//*****##### split Column = 0
		//#####***** split Columns = 5
		//*****##### split Column = 10
	}

	public Coord baseSize;
	public Coord minSize;

	public int removeRow;
	public int[] removeRows;
	public SplitRow[] removeRowsSplit;

	public int removeColumn;
	public int[] removeColumns;

	public string menuTag;

	public bool setRotationBasedOnDragDirection;
	public int posXRotation;
	public bool divideInto1x1s;

	// The master multisize spec must be called once per object before any copies are made.
	// This spec is the one with the largest size.
	public override void PreLoad(ObjectSpec spec)
	{
		// This calculates the order in which the rows and columns are removed as the size is reduced.
		if (removeRowsSplit == null && removeRows == null)
		{
			// Default row order counts down from removeRow. For example, baseSize.n 5, minSize.n 2
			// and removeRow 3 give {3, 2, 1}.
			this.removeRows = new int[this.baseSize.n - this.minSize.n];
			for (int i = 0; i < this.removeRows.Length; i++)
			{
				this.removeRows[i] = this.removeRow - i;
			}
		}
		if (this.removeColumns == null)
		{
			// Default column order counts up from removeColumn. For example, 3 columns to drop
			// with removeColumn 2 give {2, 3, 4}.
			this.removeColumns = new int[this.baseSize.m - this.minSize.m];
			for (int i = 0; i < this.removeColumns.Length; i++)
			{
				this.removeColumns[i] = this.removeColumn + i;
			}
		}
		// GetId is applied to the unsuffixed spec.id throughout the loop. The base spec is renamed
		// only after the loop, so copies never get a double suffix.
		spec.fbx.name = GetId(spec.id, baseSize.m, baseSize.n);
		for (int m = this.baseSize.m; m >= this.minSize.m; m--)
		{
			for (int n = this.baseSize.n; n >= this.minSize.n; n--)
			{
				// The base sized spec is already available, so we don't need to recreate it.
				if (m != this.baseSize.m || n != this.baseSize.n)
				{
					// Create a copy of the spec.
					ObjectSpec newSpec = spec.CloneSpec();

					// Give the copy a unique name.
					newSpec.id = GetId(spec.id, m, n);

					// Remove tiles from the map to create the copy object.
					if (removeRowsSplit != null)
					{
						// Takes the first (baseSize.n - n) entries. Min(-row1, -row2) is
						// -Max(row1, row2), so the highest of the two rows sorts first.
						newSpec.map.RemoveSplitRowsAt(removeRowsSplit.Select(x => x).Take(
							(baseSize.n - n)).OrderBy(x => Mathf.Min(-x.row1, -x.row2)).ToArray());
					}
					else
					{
						// Takes the first (baseSize.n - n) rows to drop and passes them highest
						// index first.
						newSpec.map.RemoveRowsAt(this.removeRows.Select(x => x).Take(
							(baseSize.n - n)).OrderBy(x => -x).ToArray());
					}
					newSpec.map.RemoveColumnsAt(this.removeColumns.Select(x => x).Take(
							(baseSize.m - m)).OrderBy(x => x).ToArray());

					// Recenter the object so that it is exactly halfway along each axis.
					newSpec.fbx.center = new SerializableVector3(spec.fbx.center.x - (baseSize.m - m) / 2f,
															spec.fbx.center.y,
															spec.fbx.center.z - (baseSize.n - n) / 2f);

					if (newSpec.container != null)
					{
						newSpec.container.SetMax(baseSize.m - m, baseSize.n - n);
					}

					// The object also needs to be resized on-screen by a proportional amount.
					// The GUI scale will need to be grabbed out of the spec.
					newSpec.fbx.guiScale = spec.fbx.guiScale * Mathf.Min((float)this.baseSize.m / m, (float)this.baseSize.n / n);
					newSpec.fbx.name = newSpec.id;
					if (spec.sound != null)
					{
						// The average side length. For example, a 4x2 copy gets 3.
						newSpec.sound.minDistance = (m + n) / 2f;
					}

					// All the other specs don't need dynamically created data as they never get placed.
					newSpec.multisize = null;

					// Only the smallest spec keeps its menu tag and unlockable.
					if (m == this.minSize.m && n == this.minSize.n)
					{
						if (this.menuTag != null && newSpec.menuTag == null)
						{
							newSpec.tags.Add(this.menuTag);
						}
						newSpec.unlockable = spec.unlockable;
						originalMultiSpec = newSpec;
					}
					else
					{
						newSpec.unlockable = null;
						newSpec.menuButton = null;
						newSpec.menuTag = null;
					}

					// Register the new spec with the game's store system.
					Backbone.instance.store.PostProcessSingle(newSpec);
					Backbone.instance.store.allObjectSpecs[newSpec.id] = newSpec;
					// multisize is null while the store post-processes the copy and is restored
					// afterwards.
					newSpec.multisize = this;

					// Make sure calls to GetSpecId return the id without the size suffix.
					newSpec.RegisterGet<ObjectSpec, string>(this, EventsSpec.GetSpecId, this.GetSpecId);

					// The draggable sticker goes only on the smallest copy, and only when more
					// than one size exists.
					if (m == this.minSize.m && n == this.minSize.n && minSize != baseSize)
					{
						newSpec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, this.GetStickers);
					}
				}
				else
				{
					if (spec.sound != null)
					{
						spec.sound.minDistance = (m + n) / 2f;
					}
				}
			}
		}

		// The base sized spec needs to be renamed. Unless it is also the smallest size, it has no menu tag.
		Backbone.instance.store.allObjectSpecs.Remove(spec.id);
		spec.id = GetId(spec.id, this.baseSize.m, this.baseSize.n);
		Backbone.instance.store.allObjectSpecs[spec.id] = spec;
		if (baseSize.m > minSize.m || baseSize.n > minSize.n)
		{
			spec.unlockable = null;
			spec.menuButton = null;
			spec.menuTag = null;
		}
		else
		{
			if (this.menuTag != null && spec.menuTag == null)
			{
				spec.tags.Add(this.menuTag);
			}
			originalMultiSpec = spec;
		}

		// Cache the spec for fast retrieval later and register name call.
		cachedSpec = spec;
		spec.RegisterGet<ObjectSpec, string>(this, EventsSpec.GetSpecId, GetSpecId);
	}

	public override void CreateData (ObjectData o)
	{
		if (o.multisize == null)
		{
			o.multisize = new MultisizeData();
		}
	}

	internal Tuple<ObjectSpec, Coord> GetClosestSize (Coord downCoord, int angle, Coord dragTo)
	{
		
		// Builds the rectangle spanned by the press point and the drag end, extended to at least
		// minSize in the rotated frame.
		Coord squareMin, squareMax;
		if (angle == 0)
		{
			squareMin = Coord.Min(dragTo, downCoord);
			squareMax = Coord.Max(dragTo + new Coord(1, 1), downCoord + minSize);
		}
		else if (angle == 90)
		{
			squareMin = Coord.Min(dragTo - new Coord(0, 1), new Coord(downCoord.m, downCoord.n - minSize.m));
			squareMax = Coord.Max(dragTo + new Coord(1, 0), new Coord(downCoord.m + minSize.n, downCoord.n));
		}
		else if (angle == 180)
		{
			squareMin = Coord.Min(dragTo - new Coord(1, 1), downCoord - minSize);
			squareMax = Coord.Max(dragTo, downCoord);
		}
		else
		{
			squareMin = Coord.Min(dragTo - new Coord(1, 0), new Coord(downCoord.m - minSize.n, downCoord.n));
			squareMax = Coord.Max(dragTo + new Coord(0, 1), new Coord(downCoord.m, downCoord.n + minSize.m));
		}
		Coord size = squareMax - squareMin;
		// At 90 and 270 degrees the footprint is rotated, so the axes are swapped back before
		// clamping.
		if (angle == 90 || angle == 270)
		{
			size = new Coord(size.n, size.m);
		}
		size = Coord.Clamp(size, minSize, baseSize);
		Coord newPos;
		if (angle == 0)
		{
			newPos = Coord.Clamp(dragTo - downCoord, minSize - baseSize, new Coord(0, 0));
		}
		else if (angle == 90)
		{
			// For example, base 6x4 and min 2x2 limit the m offset to [-2, 0] and the n offset to
			// [0, 4].
			newPos = new Coord(Mathf.Clamp(dragTo.m - downCoord.m, minSize.n - baseSize.n, 0),
				Mathf.Clamp(dragTo.n - downCoord.n, 0, baseSize.m - minSize.m));
		}
		else if (angle == 180)
		{
			newPos = Coord.Clamp(dragTo - downCoord, new Coord(0, 0), baseSize - minSize);
		}
		else
		{
			newPos = new Coord(Mathf.Clamp(dragTo.m - downCoord.m, 0, baseSize.n - minSize.n),
				Mathf.Clamp(dragTo.n - downCoord.n, minSize.m - baseSize.m, 0));
		}
		Coord closestCoord = downCoord + newPos;
		try
		{
			// Every size clamped to [minSize, baseSize] was registered in PreLoad. A miss is
			// rethrown with the requested id.
			return new Tuple<ObjectSpec, Coord>(Backbone.instance.store.allObjectSpecs[ReplaceId(cachedSpec.id, size.m, size.n)], closestCoord);
		}
		catch (KeyNotFoundException)
		{
			throw new Exception("Could not find spec with name: {0}, when choosing size of multisize object.".Insert(ReplaceId(cachedSpec.id, size.m, size.n)));
		}
	}

	private string GetId(string id, int i, int j)
	{
		return id + "_{0}_{1}".Insert(i, j);
	}

	/// <summary>
	/// Replaces only the last two '_' segments, so base ids containing underscores keep them. For
	/// example, "bench_6_4" with 3, 4 gives "bench_3_4".
	/// </summary>
	public static string ReplaceId(string id, int i, int j)
	{
		string[] idSplit = id.Split(new[] { '_' });
		string newId = string.Empty;
		for (int k = 0; k < idSplit.Length - 2; k++)
		{
			newId += idSplit[k] + "_";
		}
		newId += "{0}_{1}".Insert(i, j);
		return newId;
	}

	// Return the id of the object without the scaling suffix.
	private string GetSpecId(ObjectSpec spec)
	{
		string[] idSplit = spec.id.Split(new [] { '_' });
		// Trims both number segments and their two underscores. For example, "bench_6_4" loses 1 +
		// 1 + 2 = 4 characters.
		return spec.id.TrimEnd(idSplit[idSplit.Length - 1].Length + idSplit[idSplit.Length - 2].Length + 2);
	}

	internal static int GetMFromId (string id)
	{
		string[] idSplit = id.Split(new[] { '_' });
		// int.Parse throws if the segment is not a number.
		return int.Parse(idSplit[idSplit.Length - 2]);
	}

	internal static int GetNFromId (string id)
	{
		string[] idSplit = id.Split(new[] { '_' });
		return int.Parse(idSplit[idSplit.Length - 1]);
	}

	internal ObjectSpec GetMaxSpec()
	{
		return Backbone.instance.store.allObjectSpecs[ReplaceId(cachedSpec.id, baseSize.m, baseSize.n)];
	}

	internal int ChooseAngle(Coord downCoord, int angle, Coord dragTo)
	{
		if (setRotationBasedOnDragDirection == false)
		{
			return angle;
		}
		int posX = dragTo.m - downCoord.m;
		int posZ = dragTo.n - downCoord.n;
		// The longer drag axis decides the rotation. Ties, including no movement, use the z
		// branch, so a zero drag gives posXRotation + 90.
		if (Mathf.Abs(posX) > Mathf.Abs(posZ))
		{
			if (posX > 0)
			{
				return posXRotation;
			}
			else
			{
				return (posXRotation + 180) % 360;
			}
		}
		else
		{
			if (posZ > 0)
			{
				return (posXRotation + 270) % 360;
			}
			else
			{
				return (posXRotation + 90) % 360;
			}
		}
	}

	private List<StickerData> GetStickers(Model m)
	{
		var stickers = new List<StickerData>();
		stickers.Add(new StickerData("draggable", null, SS.Get("draggableSticker"), 99, 0));
		return stickers;
	}
}
