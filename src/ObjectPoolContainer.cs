using System;
using System.Collections.Generic;

/// <summary>
/// An ObjectPool of widgets that is added with the builder. The create method builds each new
/// widget wherever it belongs; the pool only deactivates returned ones and hands them out again.
/// </summary>
public class ObjectPoolContainer : UIObject {
	ObjectPool<UIObject> pool;
	List<UIObject> inUse = new List<UIObject>();

	/// <summary>
	/// Only a holder: a parent layout group gives it no room.
	/// </summary>
	public override void CreateUI() {
		layoutElement.ignoreLayout = true;
	}

	public ObjectPoolContainer SetCreateMethod(Func<UIObject> create) {
		pool = new ObjectPool<UIObject>(create);
		return this;
	}

	public T GetInstance<T>() where T : UIObject {
		UIObject instance = pool.GetInstance();
		inUse.Add(instance);
		return (T)instance;
	}

	public void ReturnToPool(UIObject instance) {
		inUse.Remove(instance);
		pool.ReturnToPool(instance);
	}

	/// <summary>
	/// Returned last first, so the next GetInstance calls hand them out in the order they were
	/// taken and they keep their places among their siblings.
	/// </summary>
	public void ReturnAllToPool() {
		for (int i = inUse.Count - 1; i >= 0; i--) {
			pool.ReturnToPool(inUse[i]);
		}
		inUse.Clear();
	}
}
