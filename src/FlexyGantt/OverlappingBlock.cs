/*
 * Groups task item controls whose time ranges overlap and lays them out in stacked rows.
 * GetBlocksFromEntities greedily packs the group's members into sub-blocks, each holding only
 * items that do not overlap one another. ComputeIndicesAndHeight then gives every item its row
 * index and a share of its height. StartTime and EndTime track the span of all members and are
 * recomputed as members are added or removed.
 */
namespace MelleRa.Windows.Controls.FlexyGantt
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	internal class OverlappingBlock
	{
		private List<TaskItemControl> entities;

		public OverlappingBlock(TaskItemControl entity)
		{
			this.StartTime = entity.StartTime;
			this.EndTime = entity.EndTime;
			this.entities = new List<TaskItemControl>();
			this.entities.Add(entity);
		}

		public List<TaskItemControl> Entities
		{
			get
			{
				return this.entities;
			}
		}

		public DateTime StartTime { get; private set; }

		public DateTime EndTime { get; private set; }

		/*	|-----|
		 *        |----|
		 *   |---------------|
		 *	 |---|
		 *     |---|
		 *   |---------|

		 **/

		internal bool IsOverlappingWithExcludeCurrentItem(TaskItemControl t1)
		{
			// Runs the same test as IsOverlapping against the members, but skips t1 itself, so a
			// member can be checked against the rest of its own block.
			foreach (var t2 in entities)
			{
				if (t2 != t1)
				{
					if (t1.StartTime >= t2.StartTime && t1.StartTime < t2.EndTime)
					{
						return true;
					}

					if (t1.EndTime > t2.StartTime && t1.EndTime <= t2.EndTime)
					{
						return true;
					}

					if (t2.StartTime > t1.StartTime && t2.EndTime < t1.EndTime)
					{
						return true;
					}
				}
			}

			return false;
		}

		internal bool IsOverlapping(TaskItemControl t1, bool compareWithSingleEntity)
		{
			// With compareWithSingleEntity the item is tested against the block's whole span.
			// Otherwise it is tested against each member, so an item that falls in a gap between
			// members does not overlap.
			if (compareWithSingleEntity)
			{
				// Ranges that only touch at an endpoint do not count: an item ending at 10:00
				// fails all three tests against one starting at 10:00. The third test catches a
				// range lying strictly inside t1.
				if (t1.StartTime >= StartTime && t1.StartTime < EndTime)
				{
					return true;
				}

				if (t1.EndTime > StartTime && t1.EndTime <= EndTime)
				{
					return true;
				}

				if (StartTime > t1.StartTime && EndTime < t1.EndTime)
				{
					return true;
				}
			}
			else
			{
				foreach (var t2 in entities)
				{
					if (t1.StartTime >= t2.StartTime && t1.StartTime < t2.EndTime)
					{
						return true;
					}

					if (t1.EndTime > t2.StartTime && t1.EndTime <= t2.EndTime)
					{
						return true;
					}

					if (t2.StartTime > t1.StartTime && t2.EndTime < t1.EndTime)
					{
						return true;
					}
				}
			}

			return false;
		}

		public void AddEntity(TaskItemControl newEntity)
		{
			this.Entities.Add(newEntity);
			this.UpdateTimeLength();
		}

		public bool RemoveEntity(TaskItemControl removeEntity)
		{
			var result = this.Entities.Remove(removeEntity);
			// Removing the last member leaves StartTime and EndTime at their previous span.
			if (result && this.Entities.Count > 0)
			{
				this.UpdateTimeLength();
			}
			return result;
		}

		internal void UpdateTimeLength()
		{
			if (this.Entities.Count > 0)
			{

				this.StartTime = this.Entities.Min(e => e.StartTime);
				this.EndTime = this.Entities.Max(e => e.EndTime);
			}
		}

		public void ComputeIndicesAndHeight()
		{
			// Each sub-block becomes one row: i is the row index, and the height is shared out by
			// the row count.
			var blocks = this.GetBlocksFromEntities();
			for (int i = 0; i < blocks.Count; i++)
			{
				var ob = blocks[i];
				foreach (var e in ob.Entities)
				{
					// The divisor is the row count, unless there are more rows than Height and
					// Height is a number. With Height 30 and 3 rows, each bar gets (30 −
					// 2×MarginForBars)/3. The last argument tells whether there is more than one
					// row.
					var blocksCount = blocks.Count > e.Height && !double.IsNaN(e.Height) ? e.Height : blocks.Count;
					e.UpdateTaskItem(i, (e.Height - TaskItemControl.MarginForBars * 2) / blocksCount, blocks.Count > 1);
				}
			}
		}

		internal List<OverlappingBlock> GetBlocksFromEntities()
		{
			var result = new List<OverlappingBlock>();
			foreach (var e in this.Entities)
			{
				var found = false;
				foreach (var ob in result)
				{
					// Each item joins the first sub-block it overlaps no member of, or starts a
					// new one, so the order of Entities decides the rows. For A 8–10, B 9–11, C
					// 10–12, A and C share row 0 and B gets row 1.
					if (!ob.IsOverlapping(e, false))
					{
						ob.AddEntity(e);
						found = true;
						break;
					}
				}
				if (!found)
				{
					result.Add(new OverlappingBlock(e));
				}
			}
			return result;
		}

		public int GetRowCount()
		{
			// The sub-blocks are rebuilt on every call.
			return GetBlocksFromEntities().Count;
		}
	}
}
