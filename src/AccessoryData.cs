/*
 * Applies an accessory's spec to the object it is attached to, through event callbacks registered
 * on the owner object `o`. Every modifier callback returns a neutral value (0, 1, empty string or
 * true) unless the model reports accessories present. When the spec has a prestige aura and the
 * host can move freely, the component follows the host's `EnteredCoord` event. It keeps itself
 * registered as an interaction listener on the host's cell and its non-diagonal neighbours, so
 * entering guests get a one-time prestige thought. `registerdCoords` is the state shared between
 * attach, detach and cell tracking.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AccessoryData : ObjectDataChild
{
	/// <summary>
	/// Accessory section of the owner's spec, assigned at the end of RegisterCallbacks; every
	/// handler below reads it, so events must not fire before registration completes.
	/// </summary>
	private AccessorySpec spec;

	/// <summary>
	/// Cells where this object is currently registered as an interaction listener; created lazily
	/// on the first prestige-aura attach and emptied on detach.
	/// </summary>
	private HashSet<CoordHeight> registerdCoords;

	public override void RegisterCallbacks()
	{
		this.o.RegisterDo(this, Events.Load, new Action(this.Load));
		this.o.RegisterGet(this, Events.GetSkillChange, new Func<string, int, int, string, int>(this.GetSkillChange));
		this.o.RegisterGet(this, Events.GetCapacityChange, new Func<string, int, int>(this.GetCapacityChange));
		this.o.RegisterGet(this, Events.GetTalentChange, new Func<string, int>(this.GetTalentChange));
		this.o.RegisterGet(this, Events.GetSkillString, new Func<string, int, string>(this.GetSkillString));
		this.o.RegisterGet(this, Events.GetSkillNote, new Func<string, int, string>(this.GetSkillNote));
		this.o.RegisterGet(this, Events.GetTalentString, new Func<string, string>(this.GetTalentString));
		this.o.RegisterGet(this, Events.GetSpeedModifier, new Func<float>(this.GetSpeedModifier));
		this.o.RegisterGet(this, Events.IsCanHoldItemOfClass, new Func<string, bool>(this.IsCanHoldItemOfClass));
		this.o.RegisterDo(this, Events.AfterBeingAttached, new Action(this.AfterBeingAttached));
		this.o.RegisterDo(this, Events.AfterBeingDetached, new Action<ObjectData>(this.AfterBeingDetached));
		this.o.RegisterDo(this, Events.ObjectEntered, new Action<ObjectData>(this.ObjectEntered));
		this.o.RegisterDo(this, Events.AddPrestigeData, new Action<List<PrestigeData>, ObjectData>(this.AddPrestigeData));
		this.o.RegisterDo(this, Events.UpdateTalkStats, new Action<AnimalStats>(this.UpdateTalkStats));
		this.spec = this.o.GetSpec().accessory;
	}

	/// <summary>
	/// Re-runs the attach logic on load so a restored accessory subscribes to its host's movement
	/// again and re-applies its item restrictions.
	/// </summary>
	private void Load()
	{
		this.AfterBeingAttached();
	}

	private int GetSkillChange(string skillId, int currentSkill, int difficulty, string taskItem)
	{
		return (!this.o.model.IsAccessoriesPresent()) ? 0 : this.spec.GetSkillChange(skillId, currentSkill, difficulty, taskItem, false, false);
	}

	private int GetCapacityChange(string item, int currentCapacity)
	{
		return (!this.o.model.IsAccessoriesPresent()) ? 0 : this.spec.GetCapacityChange(item, currentCapacity);
	}

	private int GetTalentChange(string talentId)
	{
		return (!this.o.model.IsAccessoriesPresent()) ? 0 : this.spec.GetTalentChange(talentId);
	}

	/// <summary>
	/// Multiplier for the host's walk speed; a spec value of exactly 0 is treated as unset, so it
	/// yields 1 (no change) rather than freezing the host.
	/// </summary>
	private float GetSpeedModifier()
	{
		if (!this.o.model.IsAccessoriesPresent())
		{
			return 1f;
		}
		if (this.spec.multiplyWalkSpeed != 0f)
		{
			return this.spec.multiplyWalkSpeed;
		}
		return 1f;
	}

	/// <summary>
	/// With accessories absent there is no restriction, so this returns true for every class.
	/// </summary>
	public bool IsCanHoldItemOfClass(string itemClass)
	{
		return !this.o.model.IsAccessoriesPresent() || this.spec.CanHoldItemOfClass(itemClass);
	}

	private string GetSkillString(string skillId, int currentSkill)
	{
		if (!this.o.model.IsAccessoriesPresent())
		{
			return string.Empty;
		}
		// int.MinValue as difficulty and a null task item ask the spec for the change as shown in
		// the UI, independent of any particular task.
		int skillChange = this.spec.GetSkillChange(skillId, currentSkill, int.MinValue, null, false, false);
		// A zero change yields no line; negative changes use the negative colour and positive ones
		// the positive colour.
		if (skillChange != 0)
		{
			return "\n" + SS.Get("talentBonus", new object[]
			{
				skillChange.ToStringWithSign(),
				SS.Get(this.o.specId)
			}).ColoriseText((skillChange <= 0) ? AnimalStats.negColor : AnimalStats.posColor);
		}
		return string.Empty;
	}

	private string GetSkillNote(string skillId, int currentSkill)
	{
		if (!this.o.model.IsAccessoriesPresent())
		{
			return string.Empty;
		}
		// Only a positive change with a localised "<specId>.skillNote" string produces text,
		// prefixed by a blank line; anything else returns empty.
		return (this.spec.GetSkillChange(skillId, currentSkill, 0, null, true, true) <= 0 || !SS.Exists(this.o.specId + ".skillNote")) ? string.Empty : ("\n\n" + SS.Get(this.o.specId + ".skillNote"));
	}

	private string GetTalentString(string talentId)
	{
		if (!this.o.model.IsAccessoriesPresent())
		{
			return string.Empty;
		}
		int talentChange = this.spec.GetTalentChange(talentId);
		if (talentChange != 0)
		{
			return "\n" + SS.Get("talentBonus", new object[]
			{
				talentChange.ToStringWithSign(),
				SS.Get(this.o.specId)
			}).ColoriseText((talentChange <= 0) ? AnimalStats.negColor : AnimalStats.posColor);
		}
		return string.Empty;
	}

	private void AfterBeingAttached()
	{
		if (!this.o.model.IsAccessoriesPresent())
		{
			return;
		}
		// Any item the host already carries whose class this accessory forbids is returned at
		// attach time.
		if (this.o.hosting.hostObject != null)
		{
			foreach (string itemClass in this.spec.CycleCannotHoldItemOfClass())
			{
				ItemData.ReturnItemOfClass(this.o.hosting.hostObject, itemClass);
			}
		}
		if (this.spec.prestigeAura == null)
		{
			return;
		}
		// Tracking is needed only for hosts with a free-movement component; other hosts never
		// trigger EnteredCoord, so no listener cells are registered for them.
		if (this.IsObjectFreeMover(this.o.hosting.hostObject))
		{
			this.o.hosting.hostObject.free.move.EnteredCoord += new Action<CoordHeight>(this.EnteredCoord);
			if (this.registerdCoords == null)
			{
				this.registerdCoords = new HashSet<CoordHeight>();
			}
		}
	}

	private void AfterBeingDetached(ObjectData oldHostObject)
	{
		if (!this.o.model.IsAccessoriesPresent())
		{
			return;
		}
		if (this.spec.prestigeAura == null)
		{
			return;
		}
		// Unsubscribing uses the old host passed in, since the hosting link may already point
		// elsewhere; then every listener cell is released so no stale aura remains.
		if (this.IsObjectFreeMover(oldHostObject))
		{
			oldHostObject.free.move.EnteredCoord -= new Action<CoordHeight>(this.EnteredCoord);
		}
		if (this.registerdCoords != null)
		{
			foreach (CoordHeight registeredCoord in this.registerdCoords)
			{
				this.o.model.interaction.UnregisterListenerAtCoord(registeredCoord, this.o);
			}
			this.registerdCoords.Clear();
		}
	}

	private bool IsObjectFreeMover(ObjectData obj)
	{
		return obj != null && obj.free != null && obj.free.move != null;
	}

	/// <summary>
	/// On each move the previous registrations are dropped before the new cell and its four
	/// non-diagonal neighbours are registered, so the aura covers the host's neighbourhood. It
	/// relies on the set created when the subscription was made.
	/// </summary>
	private void EnteredCoord(CoordHeight ch)
	{
		foreach (CoordHeight registeredCoord in this.registerdCoords)
		{
			this.o.model.interaction.UnregisterListenerAtCoord(registeredCoord, this.o);
		}
		this.o.model.interaction.RegisterListenerAtCoord(ch, this.o);
		this.registerdCoords.Add(ch);
		foreach (CoordHeight coordHeight in ch.NonDiagonalAdjacents())
		{
			this.o.model.interaction.RegisterListenerAtCoord(coordHeight, this.o);
			this.registerdCoords.Add(coordHeight);
		}
	}

	private void ObjectEntered(ObjectData enteringObject)
	{
		// `seen.unique` keyed by this object's modified id makes the thought one-time per guest;
		// re-entering does nothing.
		if (this.spec.prestigeAura != null && enteringObject.guest != null && !enteringObject.guest.seen.unique.ContainsKey(this.o.GetModifiedId()))
		{
			enteringObject.guest.AddThought(this.spec.prestigeAura.value, this.spec.prestigeAura.GetThought(this.o), "Misc", this.o.GetCountsAsSpec().GetModifiedId());
			enteringObject.guest.seen.unique[this.o.GetModifiedId()] = 1;
		}
	}

	private void AddPrestigeData(List<PrestigeData> list, ObjectData guest)
	{
		if (!this.o.model.IsAccessoriesPresent())
		{
			return;
		}
		if (this.spec.prestigeAura == null)
		{
			return;
		}
		// Assumes the passed object has a guest component.
		SeenHistory seen = guest.guest.seen;
		// Shares the same seen marker as ObjectEntered, so a guest receives either this prestige
		// entry or the aura thought, never both.
		if (!seen.unique.ContainsKey(this.o.GetModifiedId()))
		{
			list.Add(new PrestigeData(this.spec.prestigeAura.value, this.spec.prestigeAura.GetThought(this.o), null, guest, "Misc", this.o.GetCountsAsSpec().GetModifiedId()));
			seen.unique[this.o.GetModifiedId()] = 1;
		}
	}

	private void UpdateTalkStats(AnimalStats stats)
	{
		// Talk stats are changed only when the spec defines a talk-to-prestige conversion.
		if (this.spec.talkConvertPointsToPrestige != null)
		{
			this.spec.talkConvertPointsToPrestige.UpdateTalkStats(stats);
		}
	}
}
