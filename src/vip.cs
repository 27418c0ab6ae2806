/*
 * Drives a popup's Animator: SetSpeed sets its speed once Start has cached the Animator, and
 * AnimEnd hides the object and sets the speed to 0.
 */
using UnityEngine;

public class vip : MonoBehaviour
{
    private Animator _animator;
    // Start is called before the first frame update
    void Start()
    {
        _animator = GetComponent<Animator>();
    }

    public void AnimEnd()
    {
        gameObject.SetActive(false);
        _animator.speed = 0;
    }

    public void SetSpeed(float s)
    {
        if(_animator == null)
        {
            return;
        }
        _animator.speed = s;
    }
}
