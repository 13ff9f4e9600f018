using UnityEngine;

public class BloodSplashCtrl : EffectCtrl
{
    // Found by PlayerManager.Awake, so it hides only now.
    void Start()
    {
        gameObject.SetActive(false);
    }

    public void Set_BloodEffect(Transform _parent)
    {
        transform.position = _parent.position;
        Show_Effect(0.5f);
    }
}
