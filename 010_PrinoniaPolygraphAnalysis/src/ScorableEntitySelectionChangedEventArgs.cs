/*
 * Carries the entities whose selection changed, keeping the first one and flagging whether the
 * change is one chart, one question or several entities. Entities sit in a hash set, so duplicates
 * count once.
 */
using System;

using System.Collections.Generic;
using CPSCore.CPS;

namespace Prinonia.Polygraph.Analysis
{
	public class ScorableEntitySelectionChangedEventArgs : EventArgs
	{
		private object _firstEntity;
		private HashSet<object> _modifiedEntities = new HashSet<object>();

		public ScorableEntitySelectionChangedEventArgs(IEnumerable<object> entities)
		{
			this._modifiedEntities = new HashSet<object>(entities);
			// The set already holds every entity, so each Add here changes nothing. The loop's
			// work is picking the first non-null entity.
			foreach (var entity in entities)
			{
				if (this._firstEntity == null)
				{
					this._firstEntity = entity;
				}

				this._modifiedEntities.Add(entity);
			}

			if (this._modifiedEntities.Count == 0)
			{
				throw new Exception("At least one entity is required to create a ScorableEntitySelectionChangedEventArgs");
			}

			// The count is of distinct entities, so passing the same chart twice still gives
			// IsChart, not IsMultiEntity.
			if (this._modifiedEntities.Count == 1) {
				IsChart = this._firstEntity is Chart;
				IsQuestion = this._firstEntity is Question;
			}
			else {
				IsMultiEntity = true;
			}
		}

		public ScorableEntitySelectionChangedEventArgs(object entity)
		{
			// There is no empty check here. A null entity is stored as the only member, and
			// IsChart and IsQuestion stay false.
			this._firstEntity = entity;
			IsChart = this._firstEntity is Chart;
			IsQuestion = this._firstEntity is Question;
			this._modifiedEntities = new HashSet<object>();
			this._modifiedEntities.Add(this._firstEntity);
		}

		public bool IsChart { get; private set; }
		public bool IsQuestion { get; private set; }
		public bool IsMultiEntity { get; private set; }

		public object FirstEntity
		{
			get
			{
				return this._firstEntity;
			}
		}

		public IEnumerable<object> Entities
		{
			get
			{
				return this._modifiedEntities;
			}
		}

		public int EntityCount
		{
			get {
				return this._modifiedEntities.Count;
			}
		}
	}
}
