using System;
using System.Collections.Generic;

/// <summary>
/// An ObjectPool of widgets that is added with the builder. The create method builds each new
/// widget wherever it belongs; returned ones are deactivated and moved into this container, so
/// callers place them again when they are handed out.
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
		instance.rectTransform.SetParent(rectTransform, false);
	}

	/// <summary>
	/// Returned last first, so the next GetInstance calls hand them out in the order they were
	/// taken.
	/// </summary>
	public void ReturnAllToPool() {
		for (int i = inUse.Count - 1; i >= 0; i--) {
			pool.ReturnToPool(inUse[i]);
			inUse[i].rectTransform.SetParent(rectTransform, false);
		}
		inUse.Clear();
	}
}
