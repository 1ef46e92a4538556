/*
 * Drives a dissolve effect. Burn, from 0 to 1, is written as 1 minus Burn into the _ErosionValue
 * shader property of the target renderers through a shared property block, and fully burnt
 * renderers can be disabled. BurnOver makes LateUpdate raise Burn to 1 at a constant rate in play
 * mode, and Restore puts it back to 0 at once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CryErosionDriver : MonoBehaviour
{
    [Range(0f, 1f)] public float Burn = 0f;

    public Renderer[] Renderers;

    public bool HideWhenGone = true;

    private static readonly int ErosionValueId = Shader.PropertyToID("_ErosionValue");
    private MaterialPropertyBlock _block;
    private float _burnRate;

    private float _lastApplied = -1f;

    public void BurnOver(float seconds)
    {
        // The rate spreads only the remaining burn over the duration: from 0.4 over 2 seconds it
        // is 0.3 per second. A duration of 0.0001 or less burns at once.
        _burnRate = (seconds > 0.0001f) ? (1f - Burn) / seconds : 0f;
        if (_burnRate <= 0f) Burn = 1f;
    }

    public void Restore()
    {
        _burnRate = 0f;
        Burn = 0f;
        Apply(force: true);
    }

    private void LateUpdate()
    {
        if (_burnRate > 0f && Application.isPlaying)
        {
            Burn = Mathf.Min(1f, Burn + _burnRate * Time.deltaTime);
            if (Burn >= 1f) _burnRate = 0f;
        }
        Apply(force: false);
    }

    private void OnValidate()
    {
        Apply(force: true);
    }

    private void Apply(bool force)
    {
        float b = Mathf.Clamp01(Burn);
        // Unchanged values are skipped, unless the burn just reached 1 and the renderers must hide.
        // _lastApplied starts at -1, so the first call always applies.
        if (!force && Mathf.Approximately(b, _lastApplied) && (b >= 1f) == (_lastApplied >= 1f)) return;
        _lastApplied = b;

        // An empty list is filled once with every child renderer, inactive ones included.
        if (Renderers == null || Renderers.Length == 0)
            Renderers = GetComponentsInChildren<Renderer>(true);
        if (_block == null) _block = new MaterialPropertyBlock();

        bool gone = HideWhenGone && b >= 1f;
        for (int i = 0; i < Renderers.Length; i++)
        {
            var r = Renderers[i];
            if (r == null) continue;
            // Reading the renderer's current block first keeps any other per-renderer values it
            // already holds.
            r.GetPropertyBlock(_block);
            _block.SetFloat(ErosionValueId, 1f - b);
            r.SetPropertyBlock(_block);
            if (HideWhenGone) r.enabled = !gone;
        }
    }
}
