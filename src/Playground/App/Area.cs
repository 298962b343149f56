/*
 * Keeps one Area per listened area name in a static registry, filled when a listener registration
 * succeeds and emptied by Unregister or OnDestroy. Each Area holds the latest info, merged props
 * and per-layer entity lists. OnUpdate applies a pushed payload, changing those lists from its
 * incoming, updated and outgoing entities, matched by Key.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Playground.App
{
	/// <summary>
	/// The areas this client listens to, by name: each keeps the area's info, props and the entities on each layer
	/// as the area pushes tell them.
	/// </summary>
	public class Area
	{
		private static readonly Dictionary<string, Area> sInstances = new Dictionary<string, Area>();

		private readonly Dictionary<int, List<AreaEntity>> mEntities = new Dictionary<int, List<AreaEntity>>();

		public InfoArea Info { get; private set; }
		public HybridDictionary Props { get; private set; }

		public static Area Instance(string name)
		{
			Area area;
			sInstances.TryGetValue(name, out area);
			return area;
		}

		/// <summary>
		/// The Area is created only on success and replaces any earlier one under the name; del
		/// gets the error either way.
		/// </summary>
		public static void Register(string name, byte[] options, ReqDel del = null)
		{
			Manager.Instance.ProtoArea.RequestListenerRegister(name, options, delegate(InfoArea info, byte[] props, byte[] profile,
				List<List<AreaEntity>> incoming, List<List<AreaEntity>> outgoing, List<List<AreaEntity>> updated, Error err) {
				if (err == Error.NONE) {
					Area area = new Area();
					sInstances[name] = area;
					area.OnUpdate(new PayloadArea { Base = info, Props = props, Incoming = incoming, Outgoing = outgoing, Updated = updated });
				}
				if (del != null)
					del(err);
			});
		}

		public static void Unregister(string name, ReqDel del = null)
		{
			Manager.Instance.ProtoArea.RequestListenerUnregister(name, delegate(Error err) {
				if (err == Error.NONE)
					sInstances.Remove(name);
				if (del != null)
					del(err);
			});
		}

		/// <summary>
		/// An unseen layer gets an empty list that is stored, so callers hold the same list later
		/// updates change.
		/// </summary>
		public List<AreaEntity> Entities(int layer)
		{
			List<AreaEntity> list;
			if (!mEntities.TryGetValue(layer, out list)) {
				list = new List<AreaEntity>();
				mEntities[layer] = list;
			}
			return list;
		}

		public void OnUpdate(PayloadArea data)
		{
			if (data.Base != null)
				Info = data.Base;
			if (data.Props != null)
				Props = Utils.Convert.ProcessPropsMap(Props ?? new HybridDictionary(), Utils.Convert.ToProps(data.Props));
			// Outgoing runs last, so an entity listed as both incoming and outgoing in one payload
			// ends up removed.
			Apply(data.Incoming, OnEntityEnter);
			Apply(data.Updated, OnEntityUpdate);
			Apply(data.Outgoing, OnEntityExit);
		}

		/// <summary>
		/// No app-side listener hears area dispatches.
		/// </summary>
		public void OnDispatch(string type, byte[] data)
		{
		}

		public void OnEntityEnter(int layer, AreaEntity entity)
		{
			// Removing by Key first makes a repeated enter or update replace the entity, moving it
			// to the end of the list.
			OnEntityExit(layer, entity);
			Entities(layer).Add(entity);
		}

		public void OnEntityExit(int layer, AreaEntity entity)
		{
			Entities(layer).RemoveAll(e => e.Key == entity.Key);
		}

		public void OnEntityMove(int layer, byte[] srcLoc, AreaEntity entity)
		{
			OnEntityEnter(layer, entity);
		}

		public void OnEntityUpdate(int layer, AreaEntity entity)
		{
			OnEntityEnter(layer, entity);
		}

		public void OnDestroy()
		{
			// An area that never got Info stays in the registry.
			if (Info != null)
				sInstances.Remove(Info.Name);
		}

		private static void Apply(List<List<AreaEntity>> layers, System.Action<int, AreaEntity> action)
		{
			if (layers == null)
				return;
			// The layer number is the position in the outer list: [[a],[],[b]] gives action(0,a)
			// and action(2,b).
			for (int layer = 0; layer < layers.Count; layer++)
				foreach (AreaEntity e in layers[layer])
					action(layer, e);
		}
	}
}
