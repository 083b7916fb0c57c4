/*
 * Keeps a UI icon attached to a 3D model and sets its vertical offset GlobalOffsetPosition.y from
 * the model's mesh bounds. One constructor takes a ready icon; the other takes a pool, and Update
 * then takes an icon from it while Enabled is set and no icon is held. Update computes the offset
 * and tries again each frame until the model has children; NeedUpdateOffsetPosition makes it
 * compute again.
 */
namespace BelriNex.Unity.Game.Ui
{
	using global::Unity.Utils;
	using static global::Unity.Utils.PoolManager;
	using UnityEngine;

	public class UiOverModel : UiJointTransformComponent, IDestroyableComponent
	{
		public const float UiJointMaxY = 2.2f;

		protected float LocalOffsetBoundsScale = 1;
		protected PooledObject? Icon;
		private bool _initedLocalOffset;

		private readonly PoolOne _pool;

		public UiOverModel(GameObject model, PooledObject icon)
			: base(model == null ? null : model.transform, icon.Model.transform as RectTransform, Vector3.zero)
		{
			Icon = icon;
		}

		public UiOverModel(GameObject model, PoolOne pool)
			: base(model == null ? null : model.transform, null, Vector3.zero)
		{
			_pool = pool;
			Enabled = model != null;
		}

		public override void Update()
		{
			if(!_initedLocalOffset && CalcLocalOffsetPosition())
			{
				_initedLocalOffset = true;
			}
			if(Enabled && !Icon.HasValue)
			{
				CreatePooledObject();
			}
			base.Update();
		}

		protected virtual void CreatePooledObject()
		{
			if(Icon.HasValue)
			{
				return;
			}
			Icon = _pool.GetPooledObject();
			UiComponent = Icon.Value.Model.transform as RectTransform;
		}

		protected virtual void NeedUpdateOffsetPosition()
		{
			_initedLocalOffset = false;
		}

		protected virtual bool CalcLocalOffsetPosition()
		{
			if(OwnerTransform == null)
			{
				return true;
			}
			if(OwnerTransform.childCount == 0)
			{
				return false;
			}
			// Height is the top of the mesh bounds above the owner's position, times the scale and
			// capped at UiJointMaxY: with bounds max y 3.5, owner y 0.5 and scale 1, 3.0 becomes
			// 2.2.
			GlobalOffsetPosition.y = Mathf.Min(UiJointMaxY, (Utils.CalcBigBoundOnlyMeshRender(OwnerTransform.gameObject).max - OwnerTransform.position).y * LocalOffsetBoundsScale);
			return true;
		}

		public virtual void Destroy()
		{
			if(Icon.HasValue)
			{
				var icon = Icon.Value;
				if(icon.Model != null)
				{
					Icon.Value.Destroy();
					Enabled = false;
				}
			}
		}
	}
}
