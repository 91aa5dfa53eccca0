/*
 * Wraps a BoxCollider that is created on first use, whose size, centre and enabled state follow
 * this component. It also links the collider to the VisualObject on the same GameObject or on its
 * parent.
 */
using UnityEngine;

public class SubCollider : MonoBehaviour
{
    BoxCollider _boxCollider;
    private VisualObject vo;

    public BoxCollider boxCollider
    {
        get
        {
            // Any access through size, center, bounds, SetBounds or the enable and disable hooks
            // adds the BoxCollider if it is not there yet.
            if (_boxCollider == null)
            {
                _boxCollider = gameObject.AddComponent<BoxCollider>();
            }
            return _boxCollider;
        }
    }

    public Vector3 size
    {
        get
        {
            return boxCollider.size;
        }
        set
        {
            boxCollider.size = value;
        }
    }

    public Vector3 center
    {
        get
        {
            return boxCollider.center;
        }
        set
        {
            boxCollider.center = value;
        }
    }

    public Bounds bounds
    {
        get
        {
            return boxCollider.bounds;
        }
    }

    void Start()
    {
        vo = GetComponent<VisualObject>();
        // Falls back to the parent's VisualObject; if neither object has one, the whole GameObject
        // is destroyed.
        if(vo == null)
        {
            vo = transform.parent.GetComponent<VisualObject>();
        }
        if (vo == null)
        {
            Debug.LogWarning("SubCollider could not find a parent VisualObject. Destroying self");
            GameObject.Destroy(gameObject);
        }
    }

    public void SetBounds(Bounds bounds)
    {
        center = bounds.center;
        size = bounds.size;
    }

    internal VisualObject GetVisualObject()
    {
        return vo;
    }

    private void OnEnable()
    {
        // Keeps the collider's enabled state in step with this component's.
        boxCollider.enabled = true;
    }

    private void OnDisable()
    {
        boxCollider.enabled = false;
    }
}
